/*
 * Modal sign-in dialog that passes a user name and password to an injected async login delegate
 * and closes with DialogResult true only when it returns MarketWebError.None. While the call runs,
 * the inputs are disabled and _busy blocks repeat submits; a failure re-enables them, clears the
 * password and shows a localized message. In first-run mode the hint text changes and Cancel
 * becomes a skip button.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Launcher.Services;
using Launcher.UI.Localization;

namespace Launcher.UI.Dialogs;

public partial class WebLoginDialog : Window
{
    private readonly UiStrings _s;
    private readonly Func<string, string, Task<MarketWebError>> _login;
    private bool _busy;
    private readonly string? _registerUrl;
    /// <summary>
    /// Set once the dialog is closed, e.g. cancelled while the login call is awaited.
    /// </summary>
    private bool _closed;

    public WebLoginDialog(UiStrings strings,
        Func<string, string, Task<MarketWebError>> login,
        string? registerUrl = null,
        bool firstRun = false)
    {
        InitializeComponent();
        _s = strings;
        _login = login;
        _registerUrl = registerUrl;
        Title = strings.MarketWebDialogTitle;
        TitleText.Text = strings.MarketWebDialogTitle;
        HintText.Text = firstRun ? strings.MarketWebFirstRunHint : strings.MarketWebHint;
        UserLabel.Text = strings.MarketWebUserLabel;
        PasswordLabel.Text = strings.MarketWebPassLabel;
        OkButton.Content = strings.MarketWebConnect;
        CancelButton.Content = firstRun ? strings.MarketWebSkip : strings.Cancel;

        // The register link text and its row are shown only when a URL was supplied; OnRegister
        // checks the same condition.
        if (!string.IsNullOrWhiteSpace(registerUrl))
        {
            RegisterLink.Inlines.Add(strings.MarketWebRegister);
            RegisterText.Visibility = Visibility.Visible;
        }

        Loaded += (_, _) => UserBox.Focus();
        Closed += (_, _) => _closed = true;
    }

    private void OnRegister(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_registerUrl)) return;
        try
        {
            // Shell execute hands the URL to the system's default handler; a failure to launch is
            // ignored and the dialog stays open.
            Process.Start(new ProcessStartInfo(_registerUrl) { UseShellExecute = true });
        }
        catch { }
    }

    private async void OnOk(object sender, RoutedEventArgs e)
    {
        // Guards against a second submit, e.g. Enter pressed again while the previous login is
        // still awaited.
        if (_busy) return;
        var user = UserBox.Text.Trim();
        var pass = PasswordBox.Password;
        if (user.Length == 0 || pass.Length == 0)
        {
            ShowError(_s.MarketWebErrLogin);
            return;
        }

        _busy = true;
        OkButton.IsEnabled = false;
        UserBox.IsEnabled = false;
        PasswordBox.IsEnabled = false;
        ErrorText.Visibility = Visibility.Collapsed;
        OkButton.Content = _s.MarketWebConnecting;

        var result = MarketWebError.ServerError;
        // A thrown exception is treated the same as a server error rather than escaping this async
        // void handler.
        try { result = await _login(user, pass); }
        catch { result = MarketWebError.ServerError; }

        _busy = false;
        // A closed window refuses a DialogResult; the user already left it.
        if (_closed) return;
        if (result == MarketWebError.None)
        {
            PasswordBox.Clear();
            DialogResult = true;
            return;
        }

        OkButton.Content = _s.MarketWebConnect;
        OkButton.IsEnabled = true;
        UserBox.IsEnabled = true;
        PasswordBox.IsEnabled = true;
        PasswordBox.Clear();
        PasswordBox.Focus();
        // Unlisted results, including ServerError from a thrown call, fall back to the generic
        // server message.
        var msg = result switch
        {
            MarketWebError.BadLogin => _s.MarketWebErrLogin,
            MarketWebError.NotVerified => _s.MarketWebErrNotVerified,
            MarketWebError.RateLimited => _s.MarketWebErrWait,
            MarketWebError.Network => _s.MarketWebErrNetwork,
            _ => _s.MarketWebErrServer
        };
        ShowError(msg);
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }
}
