/*
 * Classifies a video link and builds a YouTube thumbnail URL, embed URI or embed HTML from it.
 * Every YouTube helper relies on one regex that pulls an 11-character ID from watch, embed or
 * youtu.be links; a second regex tests for a known video file extension. Any other absolute http
 * or https URL is still classed as a direct video.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Launcher.Services;

public sealed class VideoService : IVideoService
{
    /// <summary>
    /// Group 1 captures the ID; for example youtu.be/abcdefghijk?t=5 yields abcdefghijk. The
    /// pattern is not anchored, so any scheme or prefix may come before it.
    /// </summary>
    private static readonly Regex YouTubeIdRegex = new(
        @"(?:youtube\.com/(?:watch\?v=|embed/)|youtu\.be/)([A-Za-z0-9_-]{11})",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The extension must end the string or precede a query, so a.mp4?x=1 matches but a.mp4#t does
    /// not.
    /// </summary>
    private static readonly Regex DirectVideoRegex = new(
        @"\.(mp4|webm|ogv|m4v)(\?.*)?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public VideoSourceKind GetVideoKind(string? videoUrl)
    {
        if (string.IsNullOrWhiteSpace(videoUrl))
        {
            return VideoSourceKind.None;
        }

        if (IsYouTubeUrl(videoUrl))
        {
            return VideoSourceKind.YouTube;
        }

        if (IsDirectVideoUrl(videoUrl))
        {
            return VideoSourceKind.DirectVideo;
        }

        // An absolute http or https link without a known extension is still treated as direct
        // video, while a relative path or another scheme gives None.
        if (Uri.TryCreate(videoUrl, UriKind.Absolute, out var uri)
            && uri.Scheme is "http" or "https")
        {
            return VideoSourceKind.DirectVideo;
        }

        return VideoSourceKind.None;
    }

    public bool IsYouTubeUrl(string? url)
    {
        return !string.IsNullOrWhiteSpace(url) && YouTubeIdRegex.IsMatch(url);
    }

    public bool IsDirectVideoUrl(string? url)
    {
        return !string.IsNullOrWhiteSpace(url)
               && Uri.TryCreate(url, UriKind.Absolute, out _)
               && DirectVideoRegex.IsMatch(url);
    }

    public string? GetYouTubeVideoId(string? videoUrl)
    {
        if (!IsYouTubeUrl(videoUrl))
        {
            return null;
        }

        // IsYouTubeUrl has already rejected null and non-matching input, so the match here always
        // succeeds.
        return YouTubeIdRegex.Match(videoUrl!).Groups[1].Value;
    }

    public string? GetYouTubeThumbnailUrl(string? videoUrl)
    {
        var videoId = GetYouTubeVideoId(videoUrl);
        return string.IsNullOrWhiteSpace(videoId)
            ? null
            : $"https://img.youtube.com/vi/{videoId}/mqdefault.jpg";
    }

    /// <summary>
    /// Uses the youtube-nocookie embed host with autoplay off and the JS API enabled; returns null
    /// for non-YouTube links.
    /// </summary>
    public Uri? GetYouTubeEmbedUri(string? videoUrl)
    {
        var videoId = GetYouTubeVideoId(videoUrl);
        if (string.IsNullOrWhiteSpace(videoId))
        {
            return null;
        }

        return new Uri(
            $"https://www.youtube-nocookie.com/embed/{videoId}?autoplay=0&rel=0&playsinline=1&modestbranding=1&enablejsapi=1&origin=https%3A%2F%2Fcyrinix.local");
    }

    /// <summary>
    /// Returns an empty string for non-YouTube input; otherwise a full-page black document whose
    /// iframe fills the viewport. The ID is inserted as is, and the regex limits it to letters,
    /// digits, hyphen and underscore.
    /// </summary>
    public string BuildYouTubeEmbedHtml(string? videoUrl)
    {
        if (!IsYouTubeUrl(videoUrl))
        {
            return string.Empty;
        }

        var videoId = YouTubeIdRegex.Match(videoUrl!).Groups[1].Value;

        var html = new StringBuilder();
        html.AppendLine("<!DOCTYPE html><html><head><meta charset=\"utf-8\" />");
        html.AppendLine("<style>html,body{margin:0;padding:0;background:#000;height:100%;overflow:hidden;}");
        html.AppendLine("iframe{border:0;width:100%;height:100%;}</style></head><body>");
        html.Append("<iframe src=\"https://www.youtube.com/embed/");
        html.Append(videoId);
        html.AppendLine("?rel=0&autoplay=0\" allowfullscreen></iframe></body></html>");
        return html.ToString();
    }
}
