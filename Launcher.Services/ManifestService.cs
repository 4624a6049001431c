/*
 * Downloads the manifest JSON from the configured URL and cuts its file list down to the player's
 * game language. ToEntries then turns those files into the entries the checksum service verifies.
 * FetchManifestAsync replaces manifest.Files in place, so later use of the same manifest sees only
 * the filtered list.
 */
using System.Net.Http.Json;
using Launcher.Models;
using Launcher.Utils;

namespace Launcher.Services;

/// <summary>
/// Fetches the server manifest and keeps the files of the chosen game language.
/// </summary>
public sealed class ManifestService : IManifestService
{
    private readonly HttpClient _httpClient;
    private readonly IConfigurationService _configurationService;

    public ManifestService(HttpClient httpClient, IConfigurationService configurationService)
    {
        _httpClient = httpClient;
        _configurationService = configurationService;
    }

    /// <summary>
    /// HTTP and JSON failures are thrown to the caller.
    /// </summary>
    public async Task<Manifest> FetchManifestAsync(CancellationToken cancellationToken = default)
    {
        // A body that deserializes to null, such as the JSON literal null, becomes an
        // InvalidOperationException.
        var manifest = await _httpClient
            .GetFromJsonAsync<Manifest>(_configurationService.Config.ManifestUrl, cancellationToken)
            .ConfigureAwait(false) ?? throw new InvalidOperationException("The manifest is empty.");

        var language = _configurationService.UserSettings.GameLanguage;
        if (string.IsNullOrWhiteSpace(language))
        {
            language = ManifestSecurity.DefaultGameLanguage();
        }

        // Untagged files are kept for every language. With "eng" chosen, files tagged "" or "ENG"
        // stay and files tagged "esp" are dropped.
        manifest.Files = manifest.Files
            .Where(file => string.IsNullOrWhiteSpace(file.Language) || string.Equals(file.Language, language, StringComparison.OrdinalIgnoreCase))
            .ToList();
        return manifest;
    }

    /// <summary>
    /// Only verification fields are copied, so anything that downloads still needs the original
    /// manifest files.
    /// </summary>
    public IReadOnlyList<ManifestFileEntry> ToEntries(Manifest manifest) =>
        manifest.Files.Select(file => new ManifestFileEntry
        {
            RelativePath = file.RelativePath,
            Crc32 = file.Crc32,
            Sha256 = file.Sha256,
            FileSize = file.FileSize,
            InstallOnly = file.InstallOnly
        }).ToList();
}
