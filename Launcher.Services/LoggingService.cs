/*
 * Appends lines of the form "[yyyy-MM-dd HH:mm:ss] [LEVEL] [category] message" in local time to
 * launcher.log in the application base directory. The three public methods differ only in the
 * level text, and an error with an exception adds the exception's text on the following lines.
 */
using System.Text;

namespace Launcher.Services;

public sealed class LoggingService : ILoggingService
{
    private readonly string _logFilePath;
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public LoggingService()
    {
        _logFilePath = Path.Combine(AppContext.BaseDirectory, "launcher.log");
    }

    public Task LogInfoAsync(string category, string message)
    {
        return WriteAsync("INFO", category, message);
    }

    public Task LogWarningAsync(string category, string message)
    {
        return WriteAsync("WARN", category, message);
    }

    public Task LogErrorAsync(string category, string message, Exception? exception = null)
    {
        var details = exception is null ? message : $"{message}{Environment.NewLine}{exception}";
        return WriteAsync("ERROR", category, details);
    }

    private async Task WriteAsync(string level, string category, string message)
    {
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        var entry = $"[{timestamp}] [{level}] [{category}] {message}";

        // A SemaphoreSlim is used instead of lock because the append is awaited; one writer at a
        // time keeps lines from interleaving, and finally releases it even when the append throws.
        await _writeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await File.AppendAllTextAsync(_logFilePath, entry + Environment.NewLine, Encoding.UTF8).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }
}
