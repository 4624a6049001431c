/*
 * Borderless sign-in gate: the user either logs in through the injected login delegate, which
 * closes the window with DialogResult true, or picks the exit link, which closes it with false.
 * Unlike the plain login dialog, it cannot be closed while a login is in flight, because OnClosing
 * cancels any close while _busy is set; for the same reason OnOk needs no closed check after the
 * await. Dragging anywhere outside the input controls moves the window.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Launcher.Services;
using Launcher.UI.Localization;

namespace Launcher.UI.Dialogs;

public partial class WebLoginGateWindow : Window
{
    private readonly UiStrings _s;
    private readonly Func<string, string, Task<MarketWebError>> _login;
    private readonly string? _registerUrl;
    private bool _busy;

    public WebLoginGateWindow(UiStrings strings,
        Func<string, string, Task<MarketWebError>> login,
        string? registerUrl)
    {
        InitializeComponent();
        _s = strings;
        _login = login;
        _registerUrl = registerUrl;
        Title = strings.MarketWebGateTitle;
        TitleText.Text = strings.MarketWebGateTitle;
        HintText.Text = strings.MarketWebGateHint;
        UserLabel.Text = strings.MarketWebUserLabel;
        PasswordLabel.Text = strings.MarketWebPassLabel;
        OkButton.Content = strings.MarketWebConnect;
        ExitLink.Inlines.Add(strings.MarketWebExit);

        // Without a register URL the whole register row is collapsed rather than left with an
        // empty link.
        if (!string.IsNullOrWhiteSpace(registerUrl))
            RegisterLink.Inlines.Add(strings.MarketWebRegister);
        else
            RegisterText.Visibility = Visibility.Collapsed;

        Loaded += (_, _) => UserBox.Focus();
    }

    private void OnDrag(object sender, MouseButtonEventArgs e)
    {
        // Walks up from the clicked element to the window; a hit inside a text box, password box,
        // button or content element such as a hyperlink leaves the click to that control instead
        // of dragging.
        var src = e.OriginalSource as DependencyObject;
        while (src != null && src != this)
        {
            if (src is TextBox or System.Windows.Controls.PasswordBox or System.Windows.Controls.Primitives.ButtonBase
                or ContentElement)
                return;
            // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so any other node climbs
            // through the logical tree.
            src = src is Visual or Visual3D ? VisualTreeHelper.GetParent(src) : LogicalTreeHelper.GetParent(src);
        }
        if (e.ButtonState == MouseButtonState.Pressed)
        {
            // DragMove throws if the left button is no longer down when it runs, so that case is
            // swallowed.
            try { DragMove(); } catch { }
        }
    }

    private void OnExit(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        // Setting DialogResult closes the modal window; the exit link is ignored while a login is
        // pending.
        DialogResult = false;
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        if (_busy) { e.Cancel = true; return; }
        base.OnClosing(e);
    }

    private void OnRegister(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_registerUrl)) return;
        try { Process.Start(new ProcessStartInfo(_registerUrl) { UseShellExecute = true }); }
        catch { }
    }

    private async void OnOk(object sender, RoutedEventArgs e)
    {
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
        // An exception from the delegate counts as a server error, so the controls are re-enabled
        // below.
        try { result = await _login(user, pass); }
        catch { result = MarketWebError.ServerError; }

        _busy = false;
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
