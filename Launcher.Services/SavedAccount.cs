using System.Text.Json.Serialization;

namespace Launcher.Services;

/// <summary>
/// A game account kept by the launcher; the password, when remembered, only in its protected form.
/// </summary>
public sealed class SavedAccount
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Alias { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The password encrypted with DPAPI for the current Windows user, as base64.
    /// </summary>
    public string? ProtectedPassword { get; set; }

    [JsonIgnore]
    public string DisplayName => string.IsNullOrWhiteSpace(Alias) ? Name : Alias;

    [JsonIgnore]
    public bool HasPassword => !string.IsNullOrEmpty(ProtectedPassword);
}
