/*
 * Contract for downloading a list of manifest files into an installation folder, with optional
 * progress and cancellation.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Launcher.Models;

namespace Launcher.Services;

public interface IDownloadService
{
    Task DownloadFilesAsync(
        IReadOnlyList<ManifestFile> files,
        string installationFolder,
        IProgress<DownloadProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
