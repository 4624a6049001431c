/*
 * Keeps a game installation in step with a server manifest. VerifyIntegrityAsync and UpdateAsync
 * both fetch the manifest, turn it into entries and check CRC32 sums against the installed files.
 * UpdateAsync then downloads only the failing entries, split into game files and files under the
 * "Launcher/" prefix. With the game closed, game files go straight into the install folder and
 * launcher files are staged in a temp folder; with the game running, game files are staged too and
 * the work is queued. ApplyPendingQueuedUpdateAsync later moves queued game files in, and
 * ApplyPendingLauncherUpdateAndRestart hands the launcher stage to a batch script that copies it
 * once this process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Models;
using Launcher.Utils;

namespace Launcher.Services;

public sealed class UpdateService : IUpdateService
{
    private readonly IManifestService _manifestService;
    private readonly ICrc32Service _crc32Service;
    private readonly IDownloadService _downloadService;
    private readonly IConfigurationService _configurationService;
    private readonly ILoggingService _loggingService;
    private readonly ILaunchService _launchService;
    private readonly HttpClient _httpClient = new();
    /// <summary>
    /// Temp folder holding verified launcher files, consumed by
    /// ApplyPendingLauncherUpdateAndRestart; UpdateAsync nulls it at the start of every run so an
    /// earlier path is not reused.
    /// </summary>
    private string? _pendingLauncherStageDirectory;
    /// <summary>
    /// State for a queued game update: the temp stage folder, the manifest entries downloaded into
    /// it, and the version to record once they are applied. ClearQueuedGameStage resets all three
    /// together.
    /// </summary>
    private string? _queuedGameStageDirectory;
    private List<ManifestFile> _queuedGameFiles = new();
    private string? _queuedManifestVersion;

    /// <summary>
    /// Full verification skips launcher files and files larger than this size.
    /// </summary>
    private const long FullCheckMaxFileSize = 128L * 1024L * 1024L;

    /// <summary>
    /// Set to true only when a launcher stage folder holds at least one staged file;
    /// ApplyPendingLauncherUpdateAndRestart returns at once while it is false.
    /// </summary>
    public bool IsLauncherRestartRequired { get; private set; }
    /// <summary>
    /// True while queued game files or a launcher stage wait for ApplyPendingQueuedUpdateAsync;
    /// cleared by ClearQueuedGameStage, by an up-to-date UpdateAsync run and by the apply itself.
    /// </summary>
    public bool HasPendingQueuedUpdate { get; private set; }

    public UpdateService(
        IManifestService manifestService,
        ICrc32Service crc32Service,
        IDownloadService downloadService,
        IConfigurationService configurationService,
        ILoggingService loggingService,
        ILaunchService launchService)
    {
        _manifestService = manifestService;
        _crc32Service = crc32Service;
        _downloadService = downloadService;
        _configurationService = configurationService;
        _loggingService = loggingService;
        _launchService = launchService;
    }

    /// <summary>
    /// Returns the manifest as fetched, with no comparison against the installed version.
    /// </summary>
    public async Task<Manifest> CheckForUpdatesAsync(CancellationToken cancellationToken = default)
    {
        return await _manifestService.FetchManifestAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Quick mode (fullCheck false) checks only .dll and .exe entries; full mode checks every entry
    /// up to 128 MiB that is not under "Launcher/". For example, a 200 MiB asset is skipped in full
    /// mode and a .json file is skipped in quick mode. The result only counts failures, it does not
    /// name them.
    /// </summary>
    public async Task<IntegrityCheckResult> VerifyIntegrityAsync(bool fullCheck = false, CancellationToken cancellationToken = default)
    {
        var installationFolder = PathUtilities.DetectInstallationFolder(
            _configurationService.UserSettings.InstallationFolder,
            _configurationService.Config.GameExecutable);

        // If detection finds nothing but the configured folder exists on disk, verification falls
        // back to that folder instead of throwing.
        if (string.IsNullOrWhiteSpace(installationFolder)
            && Directory.Exists(_configurationService.UserSettings.InstallationFolder))
        {
            installationFolder = _configurationService.UserSettings.InstallationFolder;
        }

        if (string.IsNullOrWhiteSpace(installationFolder))
        {
            throw new InvalidOperationException("Game installation folder could not be found.");
        }

        var manifest = await _manifestService.FetchManifestAsync(cancellationToken).ConfigureAwait(false);
        var entries = _manifestService.ToEntries(manifest)
            .Where(e => fullCheck
                ? e.FileSize <= FullCheckMaxFileSize &&
                  !e.RelativePath.StartsWith("Launcher/", StringComparison.OrdinalIgnoreCase)
                : e.RelativePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                  || e.RelativePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // An empty filtered list is reported as valid with zero invalid files rather than as an
        // error.
        if (entries.Count == 0)
        {
            return new IntegrityCheckResult { IsValid = true, InvalidFiles = 0 };
        }

        // A null progress argument means this check reports no per-file progress.
        var results = await _crc32Service.VerifyFilesParallelAsync(entries, installationFolder, null, cancellationToken).ConfigureAwait(false);
        var invalidCount = results.Count(result => !result.IsValid);

        return new IntegrityCheckResult
        {
            IsValid = invalidCount == 0,
            InvalidFiles = invalidCount
        };
    }

    /// <summary>
    /// Two progress channels are used: verifyProgress during the CRC pass and progress during
    /// downloads. The token is passed to every await, so cancelling can stop the run between the
    /// delay, fetch, verify and download steps.
    /// </summary>
    public async Task UpdateAsync(
        IProgress<DownloadProgress>? progress = null,
        IProgress<(int completed, int total, string currentFile)>? verifyProgress = null,
        CancellationToken cancellationToken = default)
    {
        IsLauncherRestartRequired = false;
        _pendingLauncherStageDirectory = null;

        // Any queued stage left from an earlier run is discarded here, its temp folder deleted,
        // before a fresh decision is made.
        ClearQueuedGameStage();

        var installationFolder = PathUtilities.DetectInstallationFolder(
                                     _configurationService.UserSettings.InstallationFolder,
                                     _configurationService.Config.GameExecutable)
                                 ?? throw new InvalidOperationException("Game installation folder could not be found.");

        // If the game is already running, perform a light update: download missing launcher
        // files for the next cycle and apply only game assets after the process exits.
        var gameRunning = _launchService.IsGameProcessRunning();
        // The 400 ms delay honours the token, so a cancellation here throws before the manifest is
        // fetched.
        if (!gameRunning)
        {
            // Stop any leftover processes and release file handles before replacing launcher assets.
            _launchService.TerminateRunningGameProcesses();
            await Task.Delay(400, cancellationToken).ConfigureAwait(false);
        }

        var manifest = await _manifestService.FetchManifestAsync(cancellationToken).ConfigureAwait(false);
        var entries = _manifestService.ToEntries(manifest);
        await _loggingService.LogInfoAsync(
            "Update",
            gameRunning
                ? $"Game running — verifying {entries.Count} files for queued update."
                : $"Verifying {entries.Count} files before update.").ConfigureAwait(false);

        // Unlike VerifyIntegrityAsync, this pass covers every manifest entry with no size or type
        // filter.
        var verificationResults = await _crc32Service.VerifyFilesParallelAsync(entries, installationFolder, verifyProgress, cancellationToken).ConfigureAwait(false);
        // Each failed result is mapped back to its ManifestFile by case-insensitive path match,
        // and names such as settings.json are dropped so the user's local copies are not
        // downloaded over.
        var filesToDownload = verificationResults
            .Where(result => !result.IsValid)
            .Select(result => manifest.Files.First(file =>
                string.Equals(file.RelativePath, result.File.RelativePath, StringComparison.OrdinalIgnoreCase)))
            .Where(file => !IsLauncherLocalOnlyFile(file.RelativePath))
            .ToList();
        // Nothing to download still records the manifest version and clears both flags, so a
        // leftover queue or restart request is not acted on later.
        if (filesToDownload.Count == 0)
        {
            await _loggingService.LogInfoAsync("Update", "All files are up to date.").ConfigureAwait(false);
            _configurationService.UserSettings.InstalledVersion = manifest.Version;
            await _configurationService.SaveUserSettingsAsync().ConfigureAwait(false);
            HasPendingQueuedUpdate = false;
            IsLauncherRestartRequired = false;
            return;
        }

        await _loggingService.LogInfoAsync("Update", $"{filesToDownload.Count} file(s) require download.").ConfigureAwait(false);

        // Backslashes are turned into slashes before the prefix test, so Launcher\x.dll and
        // Launcher/x.dll both count as launcher files.
        const string launcherPrefix = "Launcher/";
        var launcherFiles = filesToDownload
            .Where(file => file.RelativePath.Replace('\\', '/')
                .StartsWith(launcherPrefix, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Everything not picked as a launcher file is handled as a game file.
        var gameFiles = filesToDownload.Except(launcherFiles).ToList();

        if (gameRunning)
        {
            // Park freshly downloaded game files in a temp stage; they apply when the
            // game process exits (see ApplyPendingQueuedUpdateAsync).
            await QueueUpdateWhilePlayingAsync(gameFiles, launcherFiles, manifest.Version, progress, cancellationToken).ConfigureAwait(false);
            // Returning here leaves InstalledVersion unchanged; it is written only when the queue
            // is applied.
            return;
        }

        if (gameFiles.Count > 0)
        {
            // No game process is running on this path, so game files are written straight into the
            // live installation folder.
            await _downloadService.DownloadFilesAsync(gameFiles, installationFolder, progress, cancellationToken).ConfigureAwait(false);
        }

        if (launcherFiles.Count > 0)
        {
            // Require a self-restart only if at least one launcher file was actually staged.
            var stageDirectory = await StageLauncherFilesAsync(launcherFiles, cancellationToken).ConfigureAwait(false);
            // A null stage means every launcher entry was skipped, for instance all were
            // local-only names or bare prefix paths.
            if (!string.IsNullOrWhiteSpace(stageDirectory))
            {
                _pendingLauncherStageDirectory = stageDirectory;
                IsLauncherRestartRequired = true;
            }
            else
            {
                IsLauncherRestartRequired = false;
                await _loggingService.LogInfoAsync("Update", "No launcher files needed staging (local-only or empty). Skipping self-restart.").ConfigureAwait(false);
            }
        }

        // The version is saved even though launcher files are only staged; they reach the launcher
        // folder later through ApplyPendingLauncherUpdateAndRestart.
        _configurationService.UserSettings.InstalledVersion = manifest.Version;
        await _configurationService.SaveUserSettingsAsync().ConfigureAwait(false);

        await _loggingService.LogInfoAsync("Update", $"Update completed. Version: {manifest.Version}.").ConfigureAwait(false);
    }

    /// <summary>
    /// Applies the stage built by QueueUpdateWhilePlayingAsync, then records the queued version.
    /// Launcher files are not copied here; they stay staged for
    /// ApplyPendingLauncherUpdateAndRestart, which is only logged as pending.
    /// </summary>
    public async Task ApplyPendingQueuedUpdateAsync(CancellationToken cancellationToken = default)
    {
        if (!HasPendingQueuedUpdate)
        {
            return;
        }

        var installationFolder = PathUtilities.DetectInstallationFolder(
                                     _configurationService.UserSettings.InstallationFolder,
                                     _configurationService.Config.GameExecutable)
                                 ?? throw new InvalidOperationException("Game installation folder could not be found.");

        // Release DLLs/EXEs in the game folder before copying new game assets in place.
        _launchService.TerminateRunningGameProcesses();
        await Task.Delay(500, cancellationToken).ConfigureAwait(false);

        // The game stage may be absent when only launcher files were queued; the version and flags
        // below are still updated.
        if (!string.IsNullOrWhiteSpace(_queuedGameStageDirectory) && Directory.Exists(_queuedGameStageDirectory))
        {
            await _loggingService.LogInfoAsync("Update", $"Applying queued game files from {_queuedGameStageDirectory}").ConfigureAwait(false);
            // Entries failing re-verification are logged and skipped rather than thrown, so the
            // remaining files still apply.
            await ApplyStageDirectoryAsync(_queuedGameStageDirectory, installationFolder, _queuedGameFiles, cancellationToken).ConfigureAwait(false);
            // Deletion errors are ignored, and the field is cleared either way so the same stage
            // cannot be applied a second time.
            TryDeleteDirectory(_queuedGameStageDirectory);
            _queuedGameStageDirectory = null;
        }

        if (!string.IsNullOrWhiteSpace(_queuedManifestVersion))
        {
            _configurationService.UserSettings.InstalledVersion = _queuedManifestVersion;
            await _configurationService.SaveUserSettingsAsync().ConfigureAwait(false);
        }

        HasPendingQueuedUpdate = false;
        _queuedManifestVersion = null;
        await _loggingService.LogInfoAsync("Update", "Queued game update applied.").ConfigureAwait(false);
        if (IsLauncherRestartRequired && !string.IsNullOrWhiteSpace(_pendingLauncherStageDirectory))
        {
            await _loggingService.LogInfoAsync("Update", "Launcher self-update pending after queue apply.").ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns without effect unless launcher files were staged. The running launcher cannot
    /// overwrite its own files, so the copy is left to a detached cmd script that first waits for
    /// this process ID to end; the copy therefore happens only after this process exits.
    /// </summary>
    public void ApplyPendingLauncherUpdateAndRestart()
    {
        if (!IsLauncherRestartRequired || string.IsNullOrWhiteSpace(_pendingLauncherStageDirectory))
        {
            return;
        }

        _launchService.TerminateRunningGameProcesses();

        var launcherDir = PathUtilities.GetLauncherDirectory();
        var launcherExe = Path.Combine(launcherDir, "CyriNixLauncher.exe");
        // A GUID in the file name keeps scripts from different runs apart; the script removes
        // itself at the end through %~f0.
        var scriptPath = Path.Combine(Path.GetTempPath(), $"lanrozo-launcher-update-{Guid.NewGuid():N}.cmd");
        var launcherPid = Environment.ProcessId;

        // Script order: switch cmd to the UTF-8 code page the script is written in, so non-ASCII
        // paths read as written, wait for the PID to exit, pause one more second, copy the stage
        // (subfolders included, 10 retries one second apart, local-only files excluded), restart
        // the exe if present, remove the stage, then delete the script itself.
        var script = new StringBuilder()
            .AppendLine("@echo off")
            .AppendLine("chcp 65001 >nul")
            .AppendLine("setlocal")
            .AppendLine($"set \"STAGE={_pendingLauncherStageDirectory}\"")
            .AppendLine($"set \"TARGET={launcherDir}\"")
            .AppendLine($"set \"EXE={launcherExe}\"")
            .AppendLine($"set \"PID={launcherPid}\"")
            .AppendLine(":waitloop")
            .AppendLine("tasklist /FI \"PID eq %PID%\" 2>nul | find \"%PID%\" >nul")
            .AppendLine("if not errorlevel 1 (")
            .AppendLine("  timeout /t 1 /nobreak >nul")
            .AppendLine("  goto waitloop")
            .AppendLine(")")
            .AppendLine("timeout /t 1 /nobreak >nul")
            .AppendLine("robocopy \"%STAGE%\" \"%TARGET%\" /E /R:10 /W:1 /XF settings.json launcher.log >nul")
            .AppendLine("if exist \"%EXE%\" (")
            .AppendLine("  start \"\" \"%EXE%\"")
            .AppendLine(")")
            .AppendLine("rmdir /S /Q \"%STAGE%\" >nul 2>nul")
            .AppendLine("del \"%~f0\" >nul 2>nul")
            .ToString();

        // Written without a byte-order mark, since cmd would read those bytes as part of the first
        // command; UTF-8 matches the chcp 65001 line.
        File.WriteAllText(scriptPath, script, new UTF8Encoding(false));

        // The returned Process is not kept; the script runs on its own and outlives the launcher.
        Process.Start(new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = $"/c \"{scriptPath}\"",
            UseShellExecute = true,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        });
    }

    /// <summary>
    /// Downloads game files into a fresh temp stage instead of the install folder, stages launcher
    /// files as usual, and records the manifest version for the later apply.
    /// </summary>
    private async Task QueueUpdateWhilePlayingAsync(
        IReadOnlyList<ManifestFile> gameFiles,
        IReadOnlyList<ManifestFile> launcherFiles,
        string manifestVersion,
        IProgress<DownloadProgress>? progress,
        CancellationToken cancellationToken)
    {
        if (gameFiles.Count > 0)
        {
            _queuedGameStageDirectory = Path.Combine(Path.GetTempPath(), $"lanrozo-game-stage-{Guid.NewGuid():N}");
            Directory.CreateDirectory(_queuedGameStageDirectory);
            await _downloadService.DownloadFilesAsync(gameFiles, _queuedGameStageDirectory, progress, cancellationToken).ConfigureAwait(false);
            // The entries are stored so ApplyStageDirectoryAsync copies and re-verifies exactly
            // these paths from the stage.
            _queuedGameFiles = gameFiles.ToList();
            await _loggingService.LogInfoAsync("Update", $"Queued {gameFiles.Count} game file(s) at {_queuedGameStageDirectory}").ConfigureAwait(false);
        }

        if (launcherFiles.Count > 0)
        {
            var launcherStage = await StageLauncherFilesAsync(launcherFiles, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(launcherStage))
            {
                _pendingLauncherStageDirectory = launcherStage;
                IsLauncherRestartRequired = true;
                await _loggingService.LogInfoAsync("Update", "Queued launcher files for restart after apply.").ConfigureAwait(false);
            }
        }

        _queuedManifestVersion = manifestVersion;
        // A queue counts as pending when game files were staged or a launcher stage exists.
        // Example: only local-only launcher files changed and no game files did, so
        // StageLauncherFilesAsync returns null and the flag stays false.
        HasPendingQueuedUpdate = gameFiles.Count > 0 || (IsLauncherRestartRequired && !string.IsNullOrWhiteSpace(_pendingLauncherStageDirectory));
        await _loggingService.LogInfoAsync("Update", "Update queued. Files will apply automatically when the game closes.").ConfigureAwait(false);
    }

    /// <summary>
    /// Downloads each launcher entry into a new temp folder, keeping the part of its path after
    /// "Launcher/", and returns that folder or null when nothing was staged. Example:
    /// Launcher/ui/skin.png lands at the stage root as ui/skin.png.
    /// </summary>
    private async Task<string?> StageLauncherFilesAsync(IReadOnlyList<ManifestFile> launcherFiles, CancellationToken cancellationToken)
    {
        var stageDirectory = Path.Combine(Path.GetTempPath(), $"lanrozo-launcher-stage-{Guid.NewGuid():N}");
        Directory.CreateDirectory(stageDirectory);
        var stagedCount = 0;

        foreach (var file in launcherFiles)
        {
            var rel = file.RelativePath.Replace('\\', '/');
            const string launcherPrefix = "Launcher/";
            // A path equal to or shorter than the bare prefix has no file part and is skipped
            // without being counted.
            if (rel.Length <= launcherPrefix.Length)
            {
                continue;
            }

            var inPackagePath = rel[launcherPrefix.Length..];
            // Local-only names match on the file name alone, at any depth in the tree.
            if (IsLauncherLocalOnlyFile(rel))
            {
                await _loggingService.LogInfoAsync("Update", $"Skipping staging of local-only file: {file.RelativePath}").ConfigureAwait(false);
                continue;
            }
            // Manifest paths are server-controlled: resolve every staging write inside the stage folder.
            var destinationPath = ManifestSecurity.ResolveInside(stageDirectory, inPackagePath);
            PathUtilities.EnsureParentDirectory(destinationPath);

            // Downloads use this service's own HttpClient, one file at a time, not the download
            // service used for game files.
            var remoteUrl = PathUtilities.BuildRemoteUrl(_configurationService.Config.ServerUrl, ManifestSecurity.RemotePathOf(file));
            using var response = await _httpClient.GetAsync(remoteUrl, cancellationToken).ConfigureAwait(false);
            // A non-success status throws and stops staging of the remaining files.
            response.EnsureSuccessStatusCode();
            await using var sourceStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            await FileIOHelper.WriteStreamToFileAsync(sourceStream, destinationPath, cancellationToken).ConfigureAwait(false);

            // Integrity of staged launcher files matters too: they get executed by the update script.
            if (!await ManifestSecurity.VerifyFileAsync(destinationPath, file.Sha256, file.FileSize, cancellationToken).ConfigureAwait(false))
            {
                // The mismatching file is removed before throwing so the stage holds no unverified
                // bytes.
                FileIOHelper.DeleteFileIfExists(destinationPath);
                await _loggingService.LogErrorAsync("Update", $"Post-download SHA-256 verification failed for launcher file {file.RelativePath}.", null).ConfigureAwait(false);
                throw new InvalidOperationException("Downloaded launcher file failed integrity check: " + file.RelativePath);
            }

            stagedCount++;
        }

        // An empty stage folder is removed and null returned, which both callers read as no
        // restart needed.
        if (stagedCount == 0)
        {
            TryDeleteDirectory(stageDirectory);
            await _loggingService.LogInfoAsync("Update", "No launcher package files to stage.").ConfigureAwait(false);
            return null;
        }

        await _loggingService.LogInfoAsync("Update", $"Launcher files staged at {stageDirectory} ({stagedCount} file(s)).").ConfigureAwait(false);
        return stageDirectory;
    }

    /// <summary>
    /// User settings and log names, matched case-insensitively; they are kept out of downloads and
    /// staging, and the script's robocopy /XF list excludes the same two names.
    /// </summary>
    private static readonly HashSet<string> LauncherLocalOnlyFileNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "settings.json",
        "launcher.log"
    };

    /// <summary>
    /// Compares the file name only, so Launcher/settings.json and data\Settings.JSON both return
    /// true.
    /// </summary>
    private static bool IsLauncherLocalOnlyFile(string relativePath)
    {
        var fileName = Path.GetFileName(relativePath.Replace('\\', '/'));
        return LauncherLocalOnlyFileNames.Contains(fileName);
    }

    /// <summary>
    /// Deletes the temp stage and resets all queued-game state; the launcher stage fields are left
    /// as they are.
    /// </summary>
    private void ClearQueuedGameStage()
    {
        if (!string.IsNullOrWhiteSpace(_queuedGameStageDirectory))
        {
            TryDeleteDirectory(_queuedGameStageDirectory);
        }

        _queuedGameStageDirectory = null;
        _queuedGameFiles = new List<ManifestFile>();
        _queuedManifestVersion = null;
        HasPendingQueuedUpdate = false;
    }

    /// <summary>
    /// Each file is copied to a .new file beside its target and then swapped in with ReplaceFile,
    /// so the live file is not written in place.
    /// </summary>
    private async Task ApplyStageDirectoryAsync(string stageRoot, string installRoot, IReadOnlyList<ManifestFile> files, CancellationToken cancellationToken)
    {
        // Both ends of every path come from the manifest: confine reads to the stage folder
        // and writes to the install folder. File bytes are re-verified against the manifest
        // before they replace anything in the live installation.
        foreach (var file in files)
        {
            var sourcePath = ManifestSecurity.ResolveInside(stageRoot, file.RelativePath);
            var destinationPath = ManifestSecurity.ResolveInside(installRoot, file.RelativePath);
            if (!await ManifestSecurity.VerifyFileAsync(sourcePath, file.Sha256, file.FileSize, cancellationToken).ConfigureAwait(false))
            {
                await _loggingService.LogErrorAsync("Update", $"Queued file changed or missing, not applied: {file.RelativePath}", null).ConfigureAwait(false);
                continue;
            }

            PathUtilities.EnsureParentDirectory(destinationPath);
            // Work-in-progress copy lives next to the destination.
            var tempDest = destinationPath + ".new";
            // The copy goes through ExecuteWithRetry with 12 and 150, since file handles may
            // linger just after the game exits.
            FileIOHelper.ExecuteWithRetry(() => File.Copy(sourcePath, tempDest, overwrite: true), 12, 150);
            FileIOHelper.ReplaceFile(tempDest, destinationPath);
        }
    }

    /// <summary>
    /// Removes the folder if it exists and swallows any exception, so a cleanup failure never
    /// interrupts an update.
    /// </summary>
    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch
        {
        }
    }
}
