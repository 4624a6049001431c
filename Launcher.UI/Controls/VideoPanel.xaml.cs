/*
 * Plays the video addressed by VideoUrl, either in a MediaElement for direct video or in a
 * WebView2 page for YouTube, and otherwise shows a text fallback with an optional button that
 * opens the address externally. Both a URL change and the Loaded event go through
 * ApplyVideoUrlAsync, which stops current playback, asks the video service what kind of source the
 * URL is, and dispatches to the matching player. The WebView2 runtime is created once under a
 * semaphore and remembered as ready or unavailable, so later YouTube requests go straight to
 * navigation or to the fallback. Hiding or unloading the control stops playback without changing
 * VideoUrl.
 */
using System.Windows;
using System.Windows.Controls;
using Launcher.Services;
using Launcher.UI.Helpers;
using Microsoft.Web.WebView2.Core;

namespace Launcher.UI.Controls;

public partial class VideoPanel : UserControl
{
    /// <summary>
    /// Every change, including one made before the control has loaded, is routed through
    /// OnVideoUrlChanged.
    /// </summary>
    public static readonly DependencyProperty VideoUrlProperty = DependencyProperty.Register(
        nameof(VideoUrl),
        typeof(string),
        typeof(VideoPanel),
        new PropertyMetadata(string.Empty, OnVideoUrlChanged));

    public string VideoUrl
    {
        get => (string)GetValue(VideoUrlProperty);
        set => SetValue(VideoUrlProperty, value);
    }

    private readonly IVideoService _videoService = new VideoService();
    /// <summary>
    /// Lets only one caller initialize at a time, so two overlapping YouTube loads cannot both
    /// create a WebView2 environment.
    /// </summary>
    private readonly SemaphoreSlim _initLock = new(1, 1);

    private bool _webViewInitialized;
    /// <summary>
    /// Set after a failed initialization and never cleared, so later YouTube URLs go directly to
    /// the browser fallback without retrying.
    /// </summary>
    private bool _webViewUnavailable;
    private string _pendingUrl = string.Empty;
    /// <summary>
    /// Address launched by the browser button; StopPlayback clears it, and each failure path sets
    /// it before showing the fallback.
    /// </summary>
    private string? _browserFallbackUrl;

    public VideoPanel()
    {
        InitializeComponent();
        Loaded += OnLoadedAsync;
        Unloaded += OnUnloaded;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    /// <summary>Detiene la reproducción (incrustada y WebView) sin tocar la URL persistida.</summary>
    public void StopPlayback()
    {
        // Each stop step has its own try, so a failing media element cannot keep the WebView from
        // being blanked or the panels from being hidden.
        try
        {
            MediaPlayer.Stop();
            MediaPlayer.Close();
            MediaPlayer.Source = null;
        }
        catch
        {
        }

        try
        {
            if (_webViewInitialized && VideoWebView.CoreWebView2 is not null)
            {
                // Navigating to about:blank unloads the embedded page so its audio stops, while
                // the WebView itself stays initialized for reuse.
                VideoWebView.CoreWebView2.Navigate("about:blank");
            }
        }
        catch
        {
        }

        HideAllPlayers();
        _browserFallbackUrl = null;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        StopPlayback();
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Only the change to hidden stops playback; becoming visible again does not restart it.
        if (e.NewValue is bool visible && !visible)
            StopPlayback();
    }

    private async void OnLoadedAsync(object sender, RoutedEventArgs e)
    {
        // ConfigureAwait(true) keeps the continuation on the UI thread, which the player controls
        // require.
        await ApplyVideoUrlAsync(VideoUrl).ConfigureAwait(true);
    }

    private static void OnVideoUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is VideoPanel panel)
        {
            panel._pendingUrl = e.NewValue as string ?? string.Empty;
            // The property callback is synchronous, so the returned task is discarded rather than
            // awaited.
            _ = panel.ApplyVideoUrlAsync(panel._pendingUrl);
        }
    }

    private async Task ApplyVideoUrlAsync(string videoUrl)
    {
        // Before Loaded nothing is played; the Loaded handler later applies whatever VideoUrl
        // holds at that point.
        if (!IsLoaded)
        {
            _pendingUrl = videoUrl ?? string.Empty;
            return;
        }

        // Clears the previous source first, so switching from a YouTube URL to a direct file does
        // not leave the old player running or visible.
        StopPlayback();

        switch (_videoService.GetVideoKind(videoUrl))
        {
            case VideoSourceKind.None:
                ShowFallback("No hay video configurado.");
                break;

            case VideoSourceKind.DirectVideo:
                PlayDirectVideo(videoUrl);
                break;

            case VideoSourceKind.YouTube:
                await PlayYouTubeAsync(videoUrl).ConfigureAwait(true);
                break;
        }
    }

    private void PlayDirectVideo(string videoUrl)
    {
        try
        {
            // A relative or malformed address makes the Uri constructor throw, which lands in the
            // catch and offers the browser button; errors raised later while opening arrive
            // through OnMediaFailed instead.
            MediaPlayer.Source = new Uri(videoUrl, UriKind.Absolute);
            MediaPlayer.Visibility = Visibility.Visible;
            MediaPlayer.Play();
        }
        catch (Exception ex)
        {
            _browserFallbackUrl = videoUrl;
            ShowFallback($"No se pudo reproducir el video.{Environment.NewLine}{ex.Message}", showBrowserButton: true);
        }
    }

    private async Task PlayYouTubeAsync(string videoUrl)
    {
        // Set up front so every fallback below can offer the original YouTube address.
        _browserFallbackUrl = videoUrl;

        if (_webViewUnavailable)
        {
            ShowYouTubeBrowserFallback();
            return;
        }

        var ready = await EnsureWebViewInitializedAsync().ConfigureAwait(true);
        if (!ready)
        {
            ShowYouTubeBrowserFallback("WebView2 no está instalado.");
            return;
        }

        try
        {
            var coreWebView = VideoWebView.CoreWebView2;
            if (coreWebView is null)
                throw new InvalidOperationException("WebView2 is not ready.");

            // A null CoreWebView2 and a blank video id are thrown as exceptions so they share the
            // same fallback as navigation errors.
            var videoId = _videoService.GetYouTubeVideoId(videoUrl);
            if (string.IsNullOrWhiteSpace(videoId))
                throw new InvalidOperationException("Invalid YouTube URL.");

            YouTubeEmbedHelper.ConfigureCoreWebView(coreWebView);
            var embedUrl = YouTubeEmbedHelper.PrepareEmbedPage(videoId);
            VideoWebView.Visibility = Visibility.Visible;
            coreWebView.Navigate(embedUrl.AbsoluteUri);
        }
        catch
        {
            ShowYouTubeBrowserFallback();
        }
    }

    private async Task<bool> EnsureWebViewInitializedAsync()
    {
        // Checked before and again after taking the lock: the first check skips waiting once the
        // outcome is known, and the second sees a result set by a caller that held the lock
        // meanwhile.
        if (_webViewInitialized)
            return true;

        if (_webViewUnavailable)
            return false;

        await _initLock.WaitAsync().ConfigureAwait(true);
        try
        {
            if (_webViewInitialized)
                return true;

            // If the control unloaded while waiting, this returns false without marking WebView2
            // unavailable, so a later load can still try.
            if (_webViewUnavailable || !IsLoaded)
                return false;

            // Browser profile data is kept under the local application-data folder;
            // CreateDirectory does nothing if the folder already exists.
            var userDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "BraveTra", "WebView2");
            Directory.CreateDirectory(userDataFolder);

            // A null executable folder lets WebView2 use the installed runtime; any exception here
            // or in EnsureCoreWebView2Async marks it unavailable for the life of this panel.
            var environment = await CoreWebView2Environment.CreateAsync(
                browserExecutableFolder: null,
                userDataFolder: userDataFolder).ConfigureAwait(true);

            await VideoWebView.EnsureCoreWebView2Async(environment).ConfigureAwait(true);

            _webViewInitialized = true;
            return true;
        }
        catch
        {
            _webViewUnavailable = true;
            return false;
        }
        finally
        {
            // Released in finally so neither an exception nor an early return leaves later callers
            // waiting.
            _initLock.Release();
        }
    }

    private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
    {
        // Uses the current VideoUrl because this failure is reported asynchronously, after
        // PlayDirectVideo has already returned.
        _browserFallbackUrl = VideoUrl;
        ShowFallback(
            $"No se pudo reproducir el video en este equipo.{Environment.NewLine}Probá abrirlo en el navegador.",
            showBrowserButton: true);
    }

    private void OnOpenBrowserClick(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_browserFallbackUrl))
            return;

        // UseShellExecute hands the address to the shell, which opens it with its default handler.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_browserFallbackUrl)
        {
            UseShellExecute = true
        });
    }

    private void ShowYouTubeBrowserFallback(string? reason = null)
    {
        // With a reason, that reason leads the message; otherwise a generic embed-failure text is
        // shown.
        var message = string.IsNullOrWhiteSpace(reason)
            ? $"No se pudo reproducir YouTube embebido.{Environment.NewLine}Usá el botón para ver el video."
            : $"{reason}{Environment.NewLine}Usá el botón para ver el video en YouTube.";

        ShowFallback(message, showBrowserButton: true);
    }

    private void HideAllPlayers()
    {
        MediaPlayer.Visibility = Visibility.Collapsed;
        VideoWebView.Visibility = Visibility.Collapsed;
        FallbackPanel.Visibility = Visibility.Collapsed;
        OpenBrowserButton.Visibility = Visibility.Collapsed;
    }

    private void ShowFallback(string message, bool showBrowserButton = false)
    {
        try
        {
            // Stopping the media element here keeps audio from continuing behind the fallback
            // panel.
            MediaPlayer.Stop();
        }
        catch
        {
        }

        HideAllPlayers();
        FallbackText.Text = message;
        FallbackPanel.Visibility = Visibility.Visible;
        OpenBrowserButton.Visibility = showBrowserButton ? Visibility.Visible : Visibility.Collapsed;
    }
}
