namespace Launcher.Utils;

/// <summary>
/// File operations used when files are downloaded, staged and put in place.
/// </summary>
public static class FileIOHelper
{
    public static void DeleteFileIfExists(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Moves source over destination, replacing it.
    /// </summary>
    public static void ReplaceFile(string source, string destination) => File.Move(source, destination, overwrite: true);

    /// <summary>
    /// Writes the stream to a new or truncated file.
    /// </summary>
    public static async Task WriteStreamToFileAsync(Stream stream, string path, CancellationToken cancellationToken = default)
    {
        await using var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 81920, FileOptions.Asynchronous);
        await stream.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Retries after an IOException or UnauthorizedAccessException up to attempts times, delayMs
    /// apart; the last failure is thrown.
    /// </summary>
    public static void ExecuteWithRetry(Action action, int attempts, int delayMs)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException) && attempt < attempts)
            {
                Thread.Sleep(delayMs);
            }
        }
    }
}
