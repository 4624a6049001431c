using System.Globalization;

namespace Launcher.Utils;

/// <summary>
/// Texts of the download statistics.
/// </summary>
public static class FormatUtilities
{
    /// <summary>
    /// "512 B/s", "1.5 KB/s", "3.2 MB/s".
    /// </summary>
    public static string FormatSpeed(double bytesPerSecond)
    {
        if (bytesPerSecond < 1024)
        {
            return $"{bytesPerSecond:0} B/s";
        }

        return bytesPerSecond < 1024 * 1024
            ? (bytesPerSecond / 1024).ToString("0.0", CultureInfo.InvariantCulture) + " KB/s"
            : (bytesPerSecond / (1024 * 1024)).ToString("0.0", CultureInfo.InvariantCulture) + " MB/s";
    }

    /// <summary>
    /// "mm:ss", or "h:mm:ss" past an hour.
    /// </summary>
    public static string FormatRemainingTime(TimeSpan remaining) =>
        remaining.TotalHours >= 1
            ? $"{(int)remaining.TotalHours}:{remaining.Minutes:00}:{remaining.Seconds:00}"
            : $"{remaining.Minutes:00}:{remaining.Seconds:00}";
}
