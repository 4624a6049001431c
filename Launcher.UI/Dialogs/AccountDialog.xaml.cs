/*
 * Modal dialog that collects an account alias, name, password and remember choice, or only a
 * password when the alias and name panels are hidden. OnOk fills the public properties and sets
 * DialogResult only after validation passes, so callers should read them after ShowDialog returns
 * true.
 */
using System;
using System.Windows;
using Launcher.UI.Localization;

namespace Launcher.UI.Dialogs;

public partial class AccountDialog : Window
{
    private readonly UiStrings _s;
    private readonly bool _passwordOnly;
    private readonly bool _hasStoredPassword;
    public bool Remember { get; private set; }
    public bool KeepExistingPassword { get; private set; }
    public string AliasText { get; private set; } = string.Empty;
    public string NameText { get; private set; } = string.Empty;
    public string PasswordText { get; private set; } = string.Empty;

    public AccountDialog(UiStrings strings, string title, bool passwordOnly,
        string? alias = null, string? name = null, bool hasStoredPassword = false)
    {
        InitializeComponent();
        _s = strings;
        _passwordOnly = passwordOnly;
        _hasStoredPassword = hasStoredPassword;
        Title = title;
        TitleText.Text = title;
        AliasLabel.Text = strings.AccountAlias;
        NameLabel.Text = strings.AccountNameLabel;
        PasswordLabel.Text = strings.PasswordLabel;
        RememberCheck.Content = strings.RememberPassword;
        OkButton.Content = strings.SaveButton;
        CancelButton.Content = strings.Cancel;

        AliasBox.Text = alias ?? string.Empty;
        NameBox.Text = name ?? string.Empty;
        // Checked for a full entry or when a password is stored; password-only mode forces it off
        // just below.
        RememberCheck.IsChecked = hasStoredPassword || !passwordOnly;

        if (passwordOnly)
        {
            AliasPanel.Visibility = Visibility.Collapsed;
            NamePanel.Visibility = Visibility.Collapsed;
            RememberCheck.IsChecked = false;
        }

        Loaded += (_, _) =>
        {
            // Focus goes to the name box only when it is shown and blank, e.g. adding a new
            // account; otherwise it goes straight to the password.
            if (!_passwordOnly && string.IsNullOrEmpty(NameBox.Text)) NameBox.Focus();
            else PasswordBox.Focus();
        };
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        var name = NameBox.Text.Trim();
        var password = PasswordBox.Password;
        var remember = RememberCheck.IsChecked == true;

        if (!_passwordOnly && name.Length == 0)
        {
            ShowError(_s.AccountInvalid);
            return;
        }

        // Editing an account that has a stored password, leaving the password blank and keeping
        // Remember checked means keeping the saved one; PasswordText is then empty and
        // KeepExistingPassword true.
        var keepPassword = !_passwordOnly && _hasStoredPassword
            && password.Length == 0 && remember;

        // A blank password is rejected in password-only mode, or when Remember is checked with
        // nothing to keep; a full entry with Remember unchecked may stay blank.
        if (password.Length == 0 && (_passwordOnly || remember) && !keepPassword)
        {
            ShowError(_s.AccountInvalid);
            return;
        }

        AliasText = AliasBox.Text.Trim();
        NameText = name;
        PasswordText = keepPassword ? string.Empty : password;
        Remember = remember;
        KeepExistingPassword = keepPassword;
        PasswordBox.Clear();
        DialogResult = true;
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }
}
