/*
 * Serves a YouTube iframe-player page to WebView2 from a local folder exposed under a virtual
 * https host, and makes video requests carry that host as their origin. ConfigureCoreWebView must
 * run on a core before it navigates to the Uri from PrepareEmbedPage, since only that mapping
 * makes the virtual host resolve to the written file.
 */
using System;
using System.IO;
using System.Text.Encodings.Web;
using Microsoft.Web.WebView2.Core;

namespace Launcher.UI.Helpers;

public static class YouTubeEmbedHelper
{
    public const string VirtualHost = "cyrinix.local";
    public const string Origin = "https://cyrinix.local";

    /// <summary>
    /// Last configured core; only a repeat call with this same instance is skipped, so switching to
    /// another core configures the new one.
    /// </summary>
    private static CoreWebView2? _configuredCore;

    /// <summary>
    /// Resolved under the current user's local application data, giving the same path for both
    /// methods.
    /// </summary>
    public static string GetWwwFolder()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "BraveTra", "www");
    }

    public static void ConfigureCoreWebView(CoreWebView2 core)
    {
        if (_configuredCore == core) return;

        var folder = GetWwwFolder();
        Directory.CreateDirectory(folder);
        core.SetVirtualHostNameToFolderMapping(
            VirtualHost, folder, CoreWebView2HostResourceAccessKind.Allow);

        // The filters decide which requests raise WebResourceRequested; the handler below then
        // matches host substrings again before touching headers.
        core.AddWebResourceRequestedFilter("*youtube.com/*", CoreWebView2WebResourceContext.All);
        core.AddWebResourceRequestedFilter("*youtube-nocookie.com/*", CoreWebView2WebResourceContext.All);
        core.AddWebResourceRequestedFilter("*googlevideo.com/*", CoreWebView2WebResourceContext.All);
        core.AddWebResourceRequestedFilter("*ytimg.com/*", CoreWebView2WebResourceContext.All);

        core.WebResourceRequested += (_, args) =>
        {
            var url = args.Request.Uri;
            if (url.Contains("youtube", StringComparison.OrdinalIgnoreCase) ||
                url.Contains("googlevideo", StringComparison.OrdinalIgnoreCase) ||
                url.Contains("ytimg", StringComparison.OrdinalIgnoreCase))
            {
                var headers = args.Request.Headers;
                // Every matched request, including video and thumbnail hosts, is sent as coming
                // from the virtual origin, the same value passed to the player as its origin.
                headers.SetHeader("Referer", Origin + "/");
                headers.SetHeader("Origin", Origin);
            }
        };

        _configuredCore = core;
    }

    public static Uri PrepareEmbedPage(string videoId)
    {
        var folder = GetWwwFolder();
        Directory.CreateDirectory(folder);

        var html = new System.Text.StringBuilder();
        html.AppendLine("<!DOCTYPE html>");
        html.AppendLine("<html><head>");
        html.AppendLine("<meta charset=\"utf-8\">");
        html.AppendLine("<meta name=\"referrer\" content=\"strict-origin-when-cross-origin\">");
        html.AppendLine("<style>html,body{margin:0;padding:0;width:100%;height:100%;background:#000;overflow:hidden}");
        html.AppendLine(".wrap{position:relative;width:100%;height:100%;background:#000}");
        html.AppendLine("iframe{position:absolute;inset:0;border:0;width:100%;height:100%}</style>");
        html.AppendLine("</head><body><div class=\"wrap\">");
        html.AppendLine("<div id=\"player\"></div>");
        html.AppendLine("<script src=\"https://www.youtube.com/iframe_api\"></script>");
        html.AppendLine("<script>");
        html.AppendLine("let player;");
        html.AppendLine("function onYouTubeIframeAPIReady(){");
        html.AppendLine("  player = new YT.Player('player', {");
        // The id is JavaScript-encoded because it lands inside a single-quoted script string; a
        // null id becomes an empty one.
        html.AppendLine($"    videoId: '{JavaScriptEncoder.Default.Encode(videoId ?? string.Empty)}',");
        html.AppendLine($"    playerVars: {{ autoplay: 0, rel: 0, playsinline: 1, modestbranding: 1, controls: 1, fs: 1, iv_load_policy: 3, disablekb: 0, origin: '{Origin}', vq: 'hd720' }},");
        html.AppendLine("    events: {");
        html.AppendLine("      onReady: function(e){");
        // The quality calls are wrapped in try blocks so a player lacking these methods still
        // plays; they repeat each time playback starts.
        html.AppendLine("        try { e.target.setPlaybackQuality('hd720'); e.target.setPlaybackQualityRange('hd720'); } catch(_) {}");
        html.AppendLine("      },");
        html.AppendLine("      onStateChange: function(e){");
        html.AppendLine("        if (e.data === YT.PlayerState.PLAYING) {");
        html.AppendLine("          try { e.target.setPlaybackQuality('hd720'); e.target.setPlaybackQualityRange('hd720'); } catch(_) {}");
        html.AppendLine("        }");
        html.AppendLine("      }");
        html.AppendLine("    }");
        html.AppendLine("  });");
        html.AppendLine("}");
        html.AppendLine("</script>");
        html.AppendLine("</div></body></html>");

        // A fixed file name, so each call overwrites the page left by the previous video id.
        var file = Path.Combine(folder, "youtube.html");
        File.WriteAllText(file, html.ToString());
        return new Uri($"https://{VirtualHost}/youtube.html");
    }
}
