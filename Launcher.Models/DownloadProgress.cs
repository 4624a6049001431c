namespace Launcher.Models;

/// <summary>
/// Represents download progress information.
/// </summary>
public class DownloadProgress
{
    /// <summary>
    /// Overall download progress percentage (0-100).
    /// </summary>
    public double OverallProgress { get; set; }
    
    /// <summary>
    /// Current download speed in bytes per second.
    /// </summary>
    public double DownloadSpeed { get; set; }
    
    /// <summary>
    /// Number of files remaining to download.
    /// </summary>
    public int RemainingFiles { get; set; }
    
    /// <summary>
    /// Estimated time remaining for the download.
    /// </summary>
    public TimeSpan EstimatedRemainingTime { get; set; }
    
    /// <summary>
    /// Total bytes downloaded so far.
    /// </summary>
    public long BytesDownloaded { get; set; }
    
    /// <summary>
    /// Total bytes to download.
    /// </summary>
    public long TotalBytes { get; set; }

    /// <summary>
    /// Name of the file currently being downloaded.
    /// </summary>
    public string CurrentFile { get; set; } = "";

    /// <summary>
    /// Download progress for the current file (0.0-1.0).
    /// </summary>
    public double CurrentFileProgress { get; set; }
}
