/*
 * Repairs an installation. It finds the installation folder, fetches the language-filtered
 * manifest and verifies every entry outside Launcher/. It then downloads only the files that
 * failed and records the manifest version as installed. Data passes from configuration to
 * ManifestService, then Crc32Service, then DownloadService, and finally back to the saved
 * settings. The two progress parameters report verification and downloading separately.
 */
using Launcher.Models;
using Launcher.Utils;

namespace Launcher.Services;

/// <summary>
/// Verifies every game file and downloads the invalid ones. Launcher/ entries are left to
/// UpdateService's staging, since the running launcher holds them.
/// </summary>
public sealed class RepairService : IRepairService
{
    private readonly IConfigurationService _configurationService;
    private readonly IManifestService _manifestService;
    private readonly ICrc32Service _crc32Service;
    private readonly IDownloadService _downloadService;
    private readonly ILoggingService _loggingService;

    public RepairService(
        IConfigurationService configurationService,
        IManifestService manifestService,
        ICrc32Service crc32Service,
        IDownloadService downloadService,
        ILoggingService loggingService)
    {
        _configurationService = configurationService;
        _manifestService = manifestService;
        _crc32Service = crc32Service;
        _downloadService = downloadService;
        _loggingService = loggingService;
    }

    public async Task RepairAsync(
        IProgress<DownloadProgress>? progress = null,
        IProgress<(int completed, int total, string currentFile)>? verifyProgress = null,
        CancellationToken cancellationToken = default)
    {
        var settings = _configurationService.UserSettings;
        // The folder is first detected through the game executable. If that finds nothing, the
        // saved folder is used as long as it exists; otherwise repair stops with an exception.
        var installationFolder = PathUtilities.DetectInstallationFolder(settings.InstallationFolder, _configurationService.Config.GameExecutable);
        if (string.IsNullOrWhiteSpace(installationFolder) && Directory.Exists(settings.InstallationFolder))
        {
            installationFolder = settings.InstallationFolder;
        }

        if (string.IsNullOrWhiteSpace(installationFolder))
        {
            throw new InvalidOperationException("Game installation folder could not be found.");
        }

        var manifest = await _manifestService.FetchManifestAsync(cancellationToken).ConfigureAwait(false);
        // Backslashes are normalized and case is ignored, so "Launcher\x.dll" and "launcher/x.dll"
        // are both excluded.
        var entries = _manifestService.ToEntries(manifest)
            .Where(e => !e.RelativePath.Replace('\\', '/').StartsWith("Launcher/", StringComparison.OrdinalIgnoreCase))
            .ToList();
        var results = await _crc32Service.VerifyFilesParallelAsync(entries, installationFolder, verifyProgress, cancellationToken).ConfigureAwait(false);
        // Failed entries are collected by relative path, ignoring case, and matched back to
        // manifest.Files, because the manifest files carry what downloading needs. Valid entries,
        // including present InstallOnly files, are never fetched.
        var invalid = results.Where(r => !r.IsValid).Select(r => r.File.RelativePath).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var filesToDownload = manifest.Files.Where(f => invalid.Contains(f.RelativePath)).ToList();

        // The count is logged even when it is zero.
        await _loggingService.LogInfoAsync("Repair", $"{filesToDownload.Count} file(s) to repair.").ConfigureAwait(false);
        await _downloadService.DownloadFilesAsync(filesToDownload, installationFolder, progress, cancellationToken).ConfigureAwait(false);

        // The version is recorded only after DownloadFilesAsync returns, so any exception before
        // this point leaves InstalledVersion unchanged.
        settings.InstalledVersion = manifest.Version;
        await _configurationService.SaveUserSettingsAsync().ConfigureAwait(false);
    }
}
