namespace Launcher.Services;

/// <summary>
/// What AccountStore keeps on disk: the accounts and the selected one.
/// </summary>
public sealed class AccountStoreData
{
    public string? SelectedId { get; set; }
    public List<SavedAccount> Accounts { get; set; } = [];
}
