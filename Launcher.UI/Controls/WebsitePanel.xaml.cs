using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace Launcher.UI.Controls;

public partial class WebsitePanel : UserControl
{
    public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(
        nameof(Url),
        typeof(string),
        typeof(WebsitePanel),
        new PropertyMetadata(string.Empty, OnUrlChanged));

    public string Url
    {
        get => (string)GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    private bool _initialized;
    /// <summary>
    /// Set while the first initialization is awaited, so a Url change meanwhile doesn't start a
    /// second one.
    /// </summary>
    private bool _initializing;

    public WebsitePanel()
    {
        InitializeComponent();
        // Runs on every Loaded, so the page loads again each time the panel returns to the tree.
        Loaded += async (_, _) => await NavigateAsync().ConfigureAwait(true);
    }

    private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Before loading, changes only update Url, and Loaded reads it.
        if (d is WebsitePanel panel && panel.IsLoaded)
            _ = panel.NavigateAsync();
    }

    private async Task NavigateAsync()
    {
        // An empty Url leaves the current page as it is.
        if (string.IsNullOrWhiteSpace(Url))
            return;

        try
        {
            if (!_initialized)
            {
                // The running initialization navigates to the Url current when it ends.
                if (_initializing)
                    return;
                _initializing = true;
                // This is the same folder VideoPanel uses, so both views share one profile.
                var userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "BraveTra", "WebView2");
                Directory.CreateDirectory(userDataFolder);

                var environment = await CoreWebView2Environment.CreateAsync(
                    userDataFolder: userDataFolder).ConfigureAwait(true);
                await SiteWebView.EnsureCoreWebView2Async(environment).ConfigureAwait(true);
                // Pop-ups and new-window links open in this same view.
                SiteWebView.CoreWebView2.NewWindowRequested += (_, args) =>
                {
                    args.Handled = true;
                    SiteWebView.CoreWebView2.Navigate(args.Uri);
                };
                _initialized = true;
            }

            StatusText.Visibility = Visibility.Collapsed;
            SiteWebView.Visibility = Visibility.Visible;
            SiteWebView.CoreWebView2.Navigate(Url);
        }
        catch
        {
            // Any failure, such as a missing runtime or a bad Url, shows the address as text. A
            // failed initialization is tried again on the next call.
            _initializing = false;
            SiteWebView.Visibility = Visibility.Collapsed;
            StatusText.Text = $"No se pudo cargar la web.{Environment.NewLine}{Url}";
            StatusText.Visibility = Visibility.Visible;
        }
    }
}
