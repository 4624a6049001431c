/*
 * Checks installed files against manifest checksums, one file at a time or a whole manifest in
 * parallel. ComputeFileCrc32Async streams a file into System.IO.Hashing's Crc32. MatchesAsync
 * compares that digest with an expected value. VerifyFileAsync and VerifyFilesParallelAsync both
 * run the checks in the same order: existence, then size, then checksum. Nothing is shared between
 * calls except the parallel method's own result array and counter.
 */
using System.IO.Hashing;
using Launcher.Utils;

namespace Launcher.Services;

/// <summary>
/// CRC-32 checks of installed files, as 8 hex digits compared without regard to case.
/// </summary>
public sealed class Crc32Service : ICrc32Service
{
    public async Task<string> ComputeFileCrc32Async(string filePath, CancellationToken cancellationToken = default)
    {
        var crc = new Crc32();
        // FileShare.Read lets other readers open the file during hashing but blocks writers.
        // FileOptions.Asynchronous with an 81920-byte buffer lets AppendAsync read without holding
        // a thread.
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.Asynchronous);
        await crc.AppendAsync(stream, cancellationToken).ConfigureAwait(false);
        // X8 pads to a fixed width, so a hash of 0x1A becomes "0000001A".
        return crc.GetCurrentHashAsUInt32().ToString("X8");
    }

    public async Task<bool> VerifyFileAsync(string filePath, string expectedCrc32, long expectedSize, CancellationToken cancellationToken = default)
    {
        // The length check is cheap, so a missing or wrongly sized file returns false without its
        // contents being read.
        if (!File.Exists(filePath) || new FileInfo(filePath).Length != expectedSize)
        {
            return false;
        }

        return await MatchesAsync(filePath, expectedCrc32, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// One result per entry, in the entries' order. An InstallOnly entry is valid whenever its
    /// file exists.
    /// </summary>
    public async Task<IReadOnlyList<FileVerificationResult>> VerifyFilesParallelAsync(IReadOnlyList<ManifestFileEntry> files, string installationFolder, IProgress<(int completed, int total, string currentFile)>? progress = null, CancellationToken cancellationToken = default)
    {
        // Each iteration writes only its own index, so the array keeps manifest order whatever
        // order the tasks finish in.
        var results = new FileVerificationResult[files.Count];
        // This counter is shared by concurrent iterations and changes only through
        // Interlocked.Increment.
        var completed = 0;
        await Parallel.ForEachAsync(Enumerable.Range(0, files.Count), cancellationToken, async (index, token) =>
        {
            var entry = files[index];
            // ResolveInside throws InvalidOperationException for a path that leaves the folder,
            // and that exception ends the whole parallel run.
            var path = ManifestSecurity.ResolveInside(installationFolder, entry.RelativePath);
            string? reason = null;
            // The first failing check decides the reason. InstallOnly entries skip the size and
            // hash checks, so a player's edited copy still counts as valid.
            if (!File.Exists(path))
            {
                reason = "missing";
            }
            else if (!entry.InstallOnly && new FileInfo(path).Length != entry.FileSize)
            {
                reason = "size";
            }
            else if (!entry.InstallOnly && !await MatchesAsync(path, entry.Crc32, token).ConfigureAwait(false))
            {
                reason = "checksum";
            }

            results[index] = new FileVerificationResult { File = entry, IsValid = reason is null, Reason = reason };
            // Counts run 1..Count, but the file names may arrive in any order.
            progress?.Report((Interlocked.Increment(ref completed), files.Count, entry.RelativePath));
        }).ConfigureAwait(false);
        return results;
    }

    /// <summary>
    /// Only the expected side is trimmed, so "abcd1234 " matches a computed "ABCD1234".
    /// </summary>
    private async Task<bool> MatchesAsync(string filePath, string expectedCrc32, CancellationToken cancellationToken) =>
        string.Equals(await ComputeFileCrc32Async(filePath, cancellationToken).ConfigureAwait(false), expectedCrc32.Trim(), StringComparison.OrdinalIgnoreCase);
}
