using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Launcher.Services;

/// <summary>
/// The player's saved game accounts, in one JSON file in the per-user folder. Passwords are kept
/// encrypted for the current Windows user (DPAPI), never in plain text.
/// </summary>
public sealed class AccountStore
{
    private readonly string _path;

    public AccountStoreData Data { get; private set; } = new();

    public AccountStore(string? path = null)
    {
        _path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BraveTra", "accounts.json");
    }

    /// <summary>
    /// Reads the store; none yet gives an empty one.
    /// </summary>
    public void Load()
    {
        Data = File.Exists(_path)
            ? JsonSerializer.Deserialize<AccountStoreData>(File.ReadAllText(_path)) ?? new()
            : new();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
    }

    public void Select(string? id)
    {
        Data.SelectedId = id;
        Save();
    }

    public SavedAccount Add(string alias, string name, string? password)
    {
        var account = new SavedAccount { Alias = alias, Name = name };
        if (password is not null)
        {
            SetPassword(account, password);
        }

        Data.Accounts.Add(account);
        Save();
        return account;
    }

    /// <summary>
    /// keepPassword leaves the stored password as it is; otherwise a given password replaces it
    /// and null removes it.
    /// </summary>
    public void Update(SavedAccount account, string alias, string name, string? password, bool keepPassword)
    {
        account.Alias = alias;
        account.Name = name;
        if (!keepPassword)
        {
            if (password is null)
            {
                account.ProtectedPassword = null;
            }
            else
            {
                SetPassword(account, password);
            }
        }

        Save();
    }

    public void Remove(SavedAccount account)
    {
        Data.Accounts.Remove(account);
        if (Data.SelectedId == account.Id)
        {
            Data.SelectedId = null;
        }

        Save();
    }

    /// <summary>
    /// The password, or null when none is stored or it can't be read back.
    /// </summary>
    public string? GetPassword(SavedAccount account)
    {
        if (!account.HasPassword)
        {
            return null;
        }

        try
        {
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(account.ProtectedPassword!), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or PlatformNotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// Not saved here: the caller saves.
    /// </summary>
    public void SetPassword(SavedAccount account, string password)
    {
        var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
        account.ProtectedPassword = Convert.ToBase64String(bytes);
    }
}
