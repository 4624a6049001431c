/*
 * Exercises MarketSession against accounts served by StandIn.WebServer, and AccountStore against a
 * JSON file. Each test starts a fresh Site and passes the account list to StartServerAsync. The
 * session tests cover sign-in, fetching the code, restoring a saved session from its folder,
 * logout, error kinds and sessions the server no longer knows. The last test checks that saved
 * accounts survive reloads.
 */
using Launcher.Services;

namespace Launcher.Tests;

public class AccountTests
{
    /// <summary>
    /// One verified account with a code and one unverified account with an empty code, both with
    /// the same password.
    /// </summary>
    private const string Accounts = """
        [ { "user": "ana", "password": "pw", "name": "Ana", "verified": true, "code": "0a1b.2c" },
          { "user": "bob", "password": "pw", "name": "Bob", "verified": false, "code": "" } ]
        """;

    [Fact]
    public async Task Web_account_signs_in_gives_the_code_and_signs_out()
    {
        await using var site = await Site.StartAsync();
        await site.StartServerAsync(Accounts);
        var folder = Directory.CreateTempSubdirectory("web").FullName;
        // This session builds its URL with MarketSession.BuildUrl, while the restored one below
        // uses the explicit endpoint. Because the restored session connects, the test expects both
        // forms to reach the same API.
        var session = new MarketSession(() => MarketSession.BuildUrl("", site.BaseUrl + "/"), folder);

        Assert.Equal(MarketWebError.None, await session.LoginAsync("ana", "pw"));
        Assert.True(session.IsConnected);
        Assert.Equal("Ana", session.DisplayName);
        Assert.Equal("0a1b.2c", (await session.GetCodeAsync(TimeSpan.FromSeconds(6))).Code);

        // A second session over the same folder is connected after Load, so signing in must have
        // saved the session into that folder.
        var restored = new MarketSession(() => site.BaseUrl + "/api/sesion.php", folder);
        restored.Load();
        Assert.True(restored.IsConnected);

        await session.LogoutAsync();
        Assert.False(session.IsConnected);
        // Logging out the first session also ends the restored copy, which shares its server
        // session, so the copy gets SessionExpired.
        Assert.Equal(MarketWebError.SessionExpired, (await restored.GetCodeAsync(TimeSpan.FromSeconds(6))).Error);
    }

    [Fact]
    public async Task Web_login_errors_are_told_apart()
    {
        await using var site = await Site.StartAsync();
        await site.StartServerAsync(Accounts);
        var session = new MarketSession(() => site.BaseUrl + "/api/sesion.php", Directory.CreateTempSubdirectory("web").FullName);

        // The unverified account gets NotVerified even with the right password.
        Assert.Equal(MarketWebError.NotVerified, await session.LoginAsync("bob", "pw"));
        Assert.Equal(MarketWebError.BadLogin, await session.LoginAsync("ana", "wrong"));
        Assert.Equal(MarketWebError.BadLogin, await session.LoginAsync("ana", "wrong"));
        Assert.Equal(MarketWebError.BadLogin, await session.LoginAsync("ana", "wrong"));
        // Three wrong passwords give BadLogin and the fourth gives RateLimited, so the test
        // expects the limit to apply after three failures.
        Assert.Equal(MarketWebError.RateLimited, await session.LoginAsync("ana", "wrong"));
        Assert.False(session.IsConnected);

        // Nothing is expected to listen on loopback port 1, so the connection fails and is
        // reported as Network.
        var nowhere = new MarketSession(() => "http://127.0.0.1:1/api/sesion.php", Directory.CreateTempSubdirectory("web").FullName);
        Assert.Equal(MarketWebError.Network, await nowhere.LoginAsync("ana", "pw"));
    }

    [Fact]
    public async Task A_session_the_website_forgot_is_dropped()
    {
        await using var site = await Site.StartAsync();
        await site.StartServerAsync(Accounts);
        var folder = Directory.CreateTempSubdirectory("web").FullName;
        var session = new MarketSession(() => site.BaseUrl + "/api/sesion.php", folder);
        Assert.Equal(MarketWebError.None, await session.LoginAsync("ana", "pw"));

        // Restarting the server drops its sessions, so the saved session is no longer known there.
        await site.StartServerAsync(Accounts);
        var result = await session.GetCodeAsync(TimeSpan.FromSeconds(6));

        Assert.Equal(MarketWebError.SessionExpired, result.Error);
        Assert.Null(result.Code);
        Assert.False(session.IsConnected);
        var reloaded = new MarketSession(() => site.BaseUrl + "/api/sesion.php", folder);
        reloaded.Load();
        // The expired session is also removed from the folder, so a fresh load is not connected.
        Assert.False(reloaded.IsConnected);
    }

    [Fact]
    public void Saved_accounts_keep_their_selection_and_changes()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("accounts").FullName, "accounts.json");
        var store = new AccountStore(file);
        store.Load();
        Assert.Empty(store.Data.Accounts);
        var main = store.Add("Main", "hero1", null);
        var alt = store.Add("", "hero2", null);
        store.Select(alt.Id);

        var again = new AccountStore(file);
        again.Load();
        Assert.Equal(["Main", "hero2"], again.Data.Accounts.Select(a => a.DisplayName));
        Assert.Equal(alt.Id, again.Data.SelectedId);
        // A null password stores none, so HasPassword is false and GetPassword returns null.
        Assert.False(again.Data.Accounts[0].HasPassword);
        Assert.Null(again.GetPassword(again.Data.Accounts[0]));

        // Update changes the alias and name but keeps the Id. keepPassword: false leaves no
        // password, since none was stored.
        again.Update(again.Data.Accounts[0], "Smurf", "hero3", null, keepPassword: false);
        // Removing the selected account clears SelectedId, as the last assertion shows.
        again.Remove(again.Data.Accounts[1]);
        var last = new AccountStore(file);
        last.Load();
        var remaining = Assert.Single(last.Data.Accounts);
        Assert.Equal(("Smurf", "hero3", main.Id), (remaining.Alias, remaining.Name, remaining.Id));
        Assert.Null(last.Data.SelectedId);
    }
}
