/*
 * Contract for CRC32 checksums of files: hash one file, check one file against an expected
 * checksum and size, or check a whole ManifestFileEntry list under an installation folder.
 */
namespace Launcher.Services;

public interface ICrc32Service
{
    Task<string> ComputeFileCrc32Async(string filePath, CancellationToken cancellationToken = default);
    Task<bool> VerifyFileAsync(string filePath, string expectedCrc32, long expectedSize, CancellationToken cancellationToken = default);
    /// <summary>
    /// Progress, when given, carries the completed count, the total and the current file name.
    /// </summary>
    Task<IReadOnlyList<FileVerificationResult>> VerifyFilesParallelAsync(IReadOnlyList<ManifestFileEntry> files, string installationFolder, IProgress<(int completed, int total, string currentFile)>? progress = null, CancellationToken cancellationToken = default);
}
