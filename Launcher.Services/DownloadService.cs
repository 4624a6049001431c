/*
 * Downloads a list of manifest files into the installation folder one at a time and reports
 * progress as it goes. DownloadFilesAsync resolves each file's local path and remote URL, then
 * passes the file to DownloadSingleFileAsync. That method resumes from a ".partial" file with an
 * HTTP Range request, caps the byte count at the manifest size, and replaces the target only after
 * the SHA-256 check passes, retrying once from scratch on a mismatch. ReportProgress turns running
 * byte counts and elapsed time into a percentage, a speed and a remaining-time estimate.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using Launcher.Models;
using Launcher.Utils;

namespace Launcher.Services;

public sealed class DownloadService : IDownloadService
{
    private readonly HttpClient _httpClient;
    private readonly IConfigurationService _configurationService;
    private readonly ICrc32Service _crc32Service;
    private readonly ILoggingService _loggingService;

    public DownloadService(
        HttpClient httpClient,
        IConfigurationService configurationService,
        ICrc32Service crc32Service,
        ILoggingService loggingService)
    {
        _httpClient = httpClient;
        _configurationService = configurationService;
        _crc32Service = crc32Service;
        _loggingService = loggingService;
    }

    public async Task DownloadFilesAsync(
        IReadOnlyList<ManifestFile> files,
        string installationFolder,
        IProgress<DownloadProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (files.Count == 0)
        {
            return;
        }

        // The sum of manifest sizes is the denominator for the overall percentage; downloadedBytes
        // grows only when a whole file completes.
        var totalBytes = files.Sum(static manifestFile => manifestFile.FileSize);
        var downloadedBytes = 0L;
        var remainingFiles = files.Count;
        var stopwatch = Stopwatch.StartNew();

        for (var index = 0; index < files.Count; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var file = files[index];
            var localPath = ManifestSecurity.ResolveInside(installationFolder, file.RelativePath);
            var remoteUrl = PathUtilities.BuildRemoteUrl(_configurationService.Config.ServerUrl, ManifestSecurity.RemotePathOf(file));

            await _loggingService.LogInfoAsync("Download", $"Downloading {file.RelativePath}").ConfigureAwait(false);

            // The lambda reads downloadedBytes when it runs, and that value is only updated after
            // this call returns, so mid-file reports show finished files plus this file's bytes so
            // far: 3000 bytes done and 500 into the current file reports 3500.
            var fileDownloaded = await DownloadSingleFileAsync(
                remoteUrl,
                localPath,
                file,
                fileProgress => ReportProgress(progress, downloadedBytes + fileProgress, totalBytes, file.RelativePath, remainingFiles, stopwatch.Elapsed.TotalSeconds),
                cancellationToken).ConfigureAwait(false);

            // The returned count includes bytes resumed from an earlier partial file, so a resumed
            // file still adds its full size.
            downloadedBytes += fileDownloaded;
            remainingFiles--;

            // Passing 100 marks the file finished; reports from inside the transfer leave this
            // argument null, which ReportProgress sends as 0.
            ReportProgress(progress, downloadedBytes, totalBytes, file.RelativePath, remainingFiles, stopwatch.Elapsed.TotalSeconds, 100);
        }
    }

    /// <summary>
    /// Brings one file to localPath and returns its byte count. retried is false on the first call
    /// and true on the single extra attempt after a failed hash check.
    /// </summary>
    private async Task<long> DownloadSingleFileAsync(
        string remoteUrl,
        string localPath,
        ManifestFile file,
        Action<long> bytesDownloadedCallback,
        CancellationToken cancellationToken,
        bool retried = false)
    {
        // Size is the hard cap; the SHA-256 is the actual integrity check.
        var expectedSize = file.FileSize;

        PathUtilities.EnsureParentDirectory(localPath);

        // Data goes to this side file first, so an interrupted run leaves the target untouched and
        // the next run can resume.
        var tempPath = localPath + ".partial";
        var existingBytes = 0L;
        if (File.Exists(tempPath))
        {
            existingBytes = new FileInfo(tempPath).Length;
        }

        // A partial file longer than the manifest size cannot be a prefix of the expected file, so
        // it is discarded.
        if (existingBytes > expectedSize)
        {
            FileIOHelper.DeleteFileIfExists(tempPath);
            existingBytes = 0;
        }

        var fileBytes = existingBytes;
        // When the partial file already holds the full size, no request is made and the file goes
        // straight to verification.
        if (existingBytes < expectedSize || expectedSize == 0)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, remoteUrl);
            if (existingBytes > 0)
            {
                request.Headers.Range = new RangeHeaderValue(existingBytes, null);
            }

            using var response = await _httpClient
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);

            // A 416 after a resume means the partial file is deleted, so the recursive call finds
            // no partial and sends no Range header.
            if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && existingBytes > 0)
            {
                // Partial file no longer matches what the server serves: start over.
                FileIOHelper.DeleteFileIfExists(tempPath);
                return await DownloadSingleFileAsync(remoteUrl, localPath, file, bytesDownloadedCallback, cancellationToken, retried).ConfigureAwait(false);
            }

            response.EnsureSuccessStatusCode();

            // Resetting existingBytes makes the file mode below Create, which truncates the stale
            // partial instead of appending a full copy to it.
            if (existingBytes > 0 && response.StatusCode != HttpStatusCode.PartialContent)
            {
                // Server ignored the Range request and sent the whole file: restart.
                existingBytes = 0;
                fileBytes = 0;
            }

            await using (var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
            {
                // Append continues after the resumed bytes; Create starts the partial file empty.
                var fileMode = existingBytes > 0 ? FileMode.Append : FileMode.Create;
                var buffer = new byte[1048576];
                await using var fileStream = new FileStream(
                    tempPath,
                    fileMode,
                    FileAccess.Write,
                    FileShare.Read,
                    1048576,
                    FileOptions.Asynchronous);

                while (true)
                {
                    var read = await contentStream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
                    if (read <= 0)
                    {
                        break;
                    }

                    // This is checked before writing, so the partial file never exceeds the
                    // manifest size: with 1000 expected, 900 written and 200 read, the chunk is
                    // rejected and an exception is thrown.
                    if (fileBytes + read > expectedSize)
                    {
                        throw new InvalidOperationException($"Downloaded file is larger than the manifest says: {file.RelativePath}");
                    }

                    await fileStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                    fileBytes += read;
                    bytesDownloadedCallback(fileBytes);
                }

                await fileStream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        // Runs on the partial file whether it was just downloaded or was already complete from an
        // earlier run.
        if (!await ManifestSecurity.VerifyFileAsync(tempPath, file.Sha256, expectedSize, cancellationToken).ConfigureAwait(false))
        {
            FileIOHelper.DeleteFileIfExists(tempPath);

            await _loggingService.LogErrorAsync(
                "Download",
                $"SHA-256 verification failed for {file.RelativePath}{(retried ? " (second attempt)." : ".")}")
                .ConfigureAwait(false);

            // The partial was deleted above, so the second attempt downloads from zero; a second
            // mismatch throws instead of recursing again.
            if (!retried)
            {
                return await DownloadSingleFileAsync(remoteUrl, localPath, file, bytesDownloadedCallback, cancellationToken, retried: true).ConfigureAwait(false);
            }

            throw new InvalidOperationException($"Downloaded file failed integrity check: {file.RelativePath}");
        }

        FileIOHelper.ReplaceFile(tempPath, localPath);
        return fileBytes;
    }

    private static void ReportProgress(
        IProgress<DownloadProgress>? progress,
        long downloadedBytes,
        long totalBytes,
        string currentFile,
        int remainingFiles,
        double elapsedSeconds,
        double? currentFileProgress = null)
    {
        if (progress is null)
        {
            return;
        }

        // With no bytes to download the percentage is 100. Example: 250 of 1000 bytes after 5
        // seconds gives 25%, 50 bytes per second, 750 remaining bytes and 15 seconds left.
        var overallProgress = totalBytes > 0 ? (downloadedBytes * 100.0) / totalBytes : 100;
        // Speed is the average since the stopwatch started, and resumed bytes count toward it.
        var downloadSpeed = elapsedSeconds > 0 ? downloadedBytes / elapsedSeconds : 0;
        var remainingBytes = Math.Max(0, totalBytes - downloadedBytes);
        var remainingSeconds = downloadSpeed > 0 ? remainingBytes / downloadSpeed : 0;

        progress.Report(new DownloadProgress
        {
            OverallProgress = overallProgress,
            CurrentFile = currentFile,
            DownloadSpeed = downloadSpeed,
            RemainingFiles = remainingFiles,
            EstimatedRemainingTime = TimeSpan.FromSeconds(remainingSeconds),
            BytesDownloaded = downloadedBytes,
            TotalBytes = totalBytes,
            CurrentFileProgress = currentFileProgress ?? 0
        });
    }
}
