/*
 * Contract for the update cycle: check for a new manifest, verify installed files in quick or full
 * mode, download updates with separate download and verification progress, and apply a queued
 * update or a launcher update with restart.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Launcher.Models;

namespace Launcher.Services;

public interface IUpdateService
{
    /// <summary>
    /// Read-only flags that expose whether a launcher restart or a queued update is outstanding.
    /// </summary>
    bool IsLauncherRestartRequired { get; }
    bool HasPendingQueuedUpdate { get; }

    Task<Manifest> CheckForUpdatesAsync(CancellationToken cancellationToken = default);
    Task<IntegrityCheckResult> VerifyIntegrityAsync(bool fullCheck = false, CancellationToken cancellationToken = default);
    Task UpdateAsync(IProgress<DownloadProgress>? progress = null, IProgress<(int completed, int total, string currentFile)>? verifyProgress = null, CancellationToken cancellationToken = default);
    Task ApplyPendingQueuedUpdateAsync(CancellationToken cancellationToken = default);
    void ApplyPendingLauncherUpdateAndRestart();
}
