using System.Text.Json.Serialization;

namespace Launcher.Models;

/// <summary>
/// Represents a file entry in the manifest.
/// </summary>
public class ManifestFile
{
    /// <summary>
    /// Path to the file on the remote server.
    /// </summary>
    [JsonPropertyName("RemotePath")]
    public string RemotePath { get; set; } = "";

    /// <summary>
    /// Relative path where the file should be saved.
    /// </summary>
    [JsonPropertyName("RelativePath")]
    public string RelativePath { get; set; } = "";
    
    /// <summary>
    /// Expected file size in bytes.
    /// </summary>
    [JsonPropertyName("FileSize")]
    public long FileSize { get; set; }
    
    /// <summary>
    /// CRC32 checksum of the file.
    /// </summary>
    [JsonPropertyName("CRC32")]
    public string Crc32 { get; set; } = "";
    
    /// <summary>
    /// SHA256 checksum of the file (optional).
    /// </summary>
    [JsonPropertyName("SHA256")]
    public string Sha256 { get; set; } = "";
    
    /// <summary>
    /// Whether this file should only be installed on first install and never overwritten during updates.
    /// </summary>
    [JsonPropertyName("InstallOnly")]
    public bool InstallOnly { get; set; }
    
    /// <summary>
    /// Language identifier for this file (e.g., "English", "French", "German").
    /// </summary>
    [JsonPropertyName("Language")]
    public string Language { get; set; } = "";
}
