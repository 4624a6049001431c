using System.Text.Json.Serialization;

namespace Launcher.Models;

/// <summary>
/// Client manifest containing file information.
/// </summary>
public class Manifest
{
    /// <summary>
    /// Manifest serial/revision number.
    /// </summary>
    [JsonPropertyName("Serial")]
    public long Serial { get; set; } = 0;

    /// <summary>
    /// Manifest version string.
    /// </summary>
    [JsonPropertyName("Version")]
    public string Version { get; set; } = "1.0.0";

    /// <summary>
    /// List of files in the manifest.
    /// </summary>
    [JsonPropertyName("Files")]
    public List<ManifestFile> Files { get; set; } = [];
}
