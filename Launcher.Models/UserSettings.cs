using System.Text.Json.Serialization;

namespace Launcher.Models;

/// <summary>
/// User-specific settings that override the main config.
/// </summary>
public class UserSettings
{
    /// <summary>
    /// Installation folder for the game files.
    /// </summary>
    [JsonPropertyName("InstallationFolder")]
    public string InstallationFolder { get; set; } = string.Empty;

    /// <summary>
    /// Run the game in windowed mode.
    /// </summary>
    [JsonPropertyName("WindowMode")]
    public bool WindowMode { get; set; }
    
    /// <summary>
    /// Mute the game.
    /// </summary>
    [JsonPropertyName("NoSound")]
    public bool NoSound { get; set; }

    /// <summary>
    /// Enable 3dfx renderer.
    /// </summary>
    [JsonPropertyName("ThreeDfxRenderer")]
    public bool ThreeDfxRenderer { get; set; } = true;

    /// <summary>
    /// Window width before maximize.
    /// </summary>
    [JsonPropertyName("WindowWidth")]
    public double WindowWidth { get; set; }
    
    /// <summary>
    /// Window height before maximize.
    /// </summary>
    [JsonPropertyName("WindowHeight")]
    public double WindowHeight { get; set; }
    
    /// <summary>
    /// Whether window was maximized when closed.
    /// </summary>
    [JsonPropertyName("WindowMaximized")]
    public bool WindowMaximized { get; set; }
    
    /// <summary>
    /// Use test server.
    /// </summary>
    [JsonPropertyName("UseTestServer")]
    public bool UseTestServer { get; set; }
    
    /// <summary>
    /// Whether the test server choice dialog has been answered.
    /// </summary>
    [JsonPropertyName("ServerChoiceMade")]
    public bool ServerChoiceMade { get; set; }
    
    /// <summary>
    /// Whether the Web Login (marketplace) prompt has been shown.
    /// </summary>
    [JsonPropertyName("WebLoginAsked")]
    public bool WebLoginAsked { get; set; }
    
    /// <summary>
    /// The last successfully verified manifest Serial number.
    /// </summary>
    [JsonPropertyName("LastManifestSerial")]
    public long LastManifestSerial { get; set; }

    /// <summary>
    /// Installed client version.
    /// </summary>
    [JsonPropertyName("InstalledVersion")]
    public string InstalledVersion { get; set; } = string.Empty;

    /// <summary>
    /// Game language (e.g. English, French, Italian, Polish, Russian).
    /// </summary>
    [JsonPropertyName("GameLanguage")]
    public string GameLanguage { get; set; } = string.Empty;
}
