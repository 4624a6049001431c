/*
 * Contract for classifying a video URL as none, direct video or YouTube, and for deriving the
 * YouTube ID, thumbnail, embed URI and embed HTML from it.
 */
namespace Launcher.Services;

public interface IVideoService
{
    VideoSourceKind GetVideoKind(string? videoUrl);
    bool IsYouTubeUrl(string? url);
    bool IsDirectVideoUrl(string? url);
    string? GetYouTubeVideoId(string? videoUrl);
    string? GetYouTubeThumbnailUrl(string? videoUrl);
    /// <summary>
    /// Unlike the nullable ID and thumbnail results, the embed URI and HTML are declared
    /// non-nullable, even for a null URL.
    /// </summary>
    Uri GetYouTubeEmbedUri(string? videoUrl);
    string BuildYouTubeEmbedHtml(string? videoUrl);
}

/// <summary>
/// Result of GetVideoKind, where None is the default value 0.
/// </summary>
public enum VideoSourceKind
{
    None,
    DirectVideo,
    YouTube
}
