/*
 * Contract for asynchronous logging by category at info, warning and error levels, where errors
 * may carry an exception.
 */
namespace Launcher.Services;

public interface ILoggingService
{
    Task LogInfoAsync(string category, string message);
    Task LogWarningAsync(string category, string message);
    Task LogErrorAsync(string category, string message, Exception? exception = null);
}
