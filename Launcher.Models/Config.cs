using System.Text.Json.Serialization;

namespace Launcher.Models;

/// <summary>
/// Configuration model for the launcher.
/// </summary>
public class Config
{
    /// <summary>
    /// The base URL for downloading game patches.
    /// </summary>
    [JsonPropertyName("ServerUrl")]
    public string ServerUrl { get; set; } = "http://203.0.113.10/client/";

    /// <summary>
    /// The URL of the remote manifest file.
    /// </summary>
    [JsonPropertyName("ManifestUrl")]
    public string ManifestUrl { get; set; } = "http://203.0.113.10/client/manifest_v2.json";
    
    /// <summary>
    /// The URL of the remote manifest signature file (JWS detached signature).
    /// </summary>
    [JsonPropertyName("ManifestSignatureUrl")]
    public string ManifestSignatureUrl { get; set; } = "";

    /// <summary>
    /// The URL of the news JSON file.
    /// </summary>
    [JsonPropertyName("NewsUrl")]
    public string NewsUrl { get; set; } = "http://203.0.113.10/client/news.json";

    /// <summary>
    /// Discord community URL.
    /// </summary>
    [JsonPropertyName("DiscordUrl")]
    public string DiscordUrl { get; set; } = "https://discord.gg/ExampleInvite";

    /// <summary>
    /// Website URL.
    /// </summary>
    [JsonPropertyName("WebsiteUrl")]
    public string WebsiteUrl { get; set; } = "https://gameportal.example";
    
    /// <summary>
    /// Server status URL (optional).
    /// </summary>
    [JsonPropertyName("StatusUrl")]
    public string StatusUrl { get; set; } = "";

    /// <summary>
    /// Donations URL (optional).
    /// </summary>
    [JsonPropertyName("DonateUrl")]
    public string DonateUrl { get; set; } = "https://gameportal.example/donations.php";
    
    /// <summary>
    /// WhatsApp group URL (optional).
    /// </summary>
    [JsonPropertyName("WhatsAppUrl")]
    public string WhatsAppUrl { get; set; } = "https://chat.whatsapp.com/ExampleGroupInvite";
    
    /// <summary>
    /// Wiki URL (optional).
    /// </summary>
    [JsonPropertyName("WikiUrl")]
    public string WikiUrl { get; set; } = "https://gameportal.example/wiki.php";
    
    /// <summary>
    /// Forum URL (optional).
    /// </summary>
    [JsonPropertyName("ForumUrl")]
    public string ForumUrl { get; set; } = "https://forum.gameportal.example/";

    /// <summary>
    /// Default launch parameters.
    /// </summary>
    [JsonPropertyName("DefaultLaunchParameters")]
    public string DefaultLaunchParameters { get; set; } = "";

    /// <summary>
    /// The game executable filename.
    /// </summary>
    [JsonPropertyName("GameExecutable")]
    public string GameExecutable { get; set; } = "Game.exe";

    /// <summary>
    /// The client version.
    /// </summary>
    [JsonPropertyName("ClientVersion")]
    public string ClientVersion { get; set; } = "1.13c";

    /// <summary>
    /// The main gateway server address.
    /// </summary>
    [JsonPropertyName("MainGateway")]
    public string MainGateway { get; set; } = "gateway.gameportal.example";

    /// <summary>
    /// The main gateway display name.
    /// </summary>
    [JsonPropertyName("MainGatewayName")]
    public string MainGatewayName { get; set; } = "Realm One";

    /// <summary>
    /// The test gateway server address.
    /// </summary>
    [JsonPropertyName("TestGateway")]
    public string TestGateway { get; set; } = "";

    /// <summary>
    /// The test gateway display name.
    /// </summary>
    [JsonPropertyName("TestGatewayName")]
    public string TestGatewayName { get; set; } = "Realm One TEST";

    /// <summary>
    /// South America server IP for status check.
    /// </summary>
    [JsonPropertyName("StatusSouthAmerica")]
    public string StatusSouthAmerica { get; set; } = "203.0.113.20";

    /// <summary>
    /// North America server IP for status check.
    /// </summary>
    [JsonPropertyName("StatusNorthAmerica")]
    public string StatusNorthAmerica { get; set; } = "203.0.113.10";

    /// <summary>
    /// Europe server IP for status check.
    /// </summary>
    [JsonPropertyName("StatusEurope")]
    public string StatusEurope { get; set; } = "203.0.113.30";

    /// <summary>
    /// The video URL to open when launcher starts.
    /// </summary>
    [JsonPropertyName("VideoUrl")]
    public string VideoUrl { get; set; } = "";

    /// <summary>
    /// Enable test server by default.
    /// </summary>
    [JsonPropertyName("TestByDefault")]
    public bool TestByDefault { get; set; } = false;

    /// <summary>
    /// Enable market note feature.
    /// </summary>
    [JsonPropertyName("MarketNote")]
    public bool MarketNote { get; set; } = false;

    /// <summary>
    /// List of trailer/video URLs to open when launcher starts.
    /// </summary>
    [JsonPropertyName("VideoUrls")]
    public List<string> VideoUrls { get; set; } = new()
    {
        "https://www.youtube.com/watch?v=exampleVid01",
        "https://www.youtube.com/watch?v=exampleVid02",
        "https://www.youtube.com/watch?v=exampleVid03"
    };

    /// <summary>
    /// UI theme name.
    /// </summary>
    [JsonPropertyName("Theme")]
    public string Theme { get; set; } = "Dark";

    /// <summary>
    /// Background wallpaper image filename.
    /// </summary>
    [JsonPropertyName("BackgroundImage")]
    public string BackgroundImage { get; set; } = "bg.png";
    
    /// <summary>
    /// Enable self-update of the launcher.
    /// </summary>
    [JsonPropertyName("SelfUpdate")]
    public bool SelfUpdate { get; set; } = true;
    
    /// <summary>
    /// List of files that should not be overwritten during update.
    /// </summary>
    [JsonPropertyName("ProtectedFiles")]
    public List<string> ProtectedFiles { get; set; } = [];

    /// <summary>
    /// Installation folder for the game files.
    /// </summary>
    [JsonPropertyName("InstallationFolder")]
    public string InstallationFolder { get; set; } = "";

    /// <summary>
    /// Market session URL (optional).
    /// </summary>
    [JsonPropertyName("MarketSessionUrl")]
    public string MarketSessionUrl { get; set; } = "";
}
