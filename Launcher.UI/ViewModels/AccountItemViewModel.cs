using Launcher.Services;

namespace Launcher.UI.ViewModels;

/// <summary>
/// One row of the ACCOUNTS list: a saved account, or the manual-login entry when Model is null.
/// </summary>
public sealed class AccountItemViewModel
{
    public AccountItemViewModel(SavedAccount? account, string manualLabel, string savedBadge, string askBadge)
    {
        Model = account;
        DisplayName = account?.DisplayName ?? manualLabel;
        Badge = account is null ? string.Empty : account.HasPassword ? savedBadge : askBadge;
    }

    public SavedAccount? Model { get; }
    public string DisplayName { get; }
    public string Badge { get; }
}
