/*
 * Contract for one repair run that reports download progress and verification progress separately,
 * each optional, with cancellation.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Launcher.Models;

namespace Launcher.Services;

public interface IRepairService
{
    Task RepairAsync(
        IProgress<DownloadProgress>? progress = null,
        IProgress<(int completed, int total, string currentFile)>? verifyProgress = null,
        CancellationToken cancellationToken = default);
}
