/*
 * Checks, through a fresh Site each time, three things: how the launch command line is put
 * together, that news loads from the server, and that user settings written by one
 * ConfigurationService are read back by another.
 */
using Launcher.Services;

namespace Launcher.Tests;

public class LaunchAndSettingsTests
{
    [Fact]
    public async Task Launch_command_puts_the_defaults_before_the_player_options()
    {
        await using var site = await Site.StartAsync();
        site.Config.UserSettings.WindowMode = true;
        site.Config.UserSettings.ThreeDfxRenderer = false;
        site.Config.UserSettings.NoSound = true;

        // With window mode and no sound on and the renderer flag off, the expected command is the
        // executable, then the config defaults, then -w and -ns.
        Assert.Equal($"{site.GameExe} -direct -txt -w -ns", site.Launch.BuildLaunchCommandPreview());
    }

    [Fact]
    public async Task News_come_from_the_server_and_a_failing_url_gives_none()
    {
        await using var site = await Site.StartAsync();
        // The default NewsUrl points at client/news.json under Root, so writing that file
        // publishes it.
        Directory.CreateDirectory(Path.Combine(site.Root, "client"));
        File.WriteAllText(Path.Combine(site.Root, "client", "news.json"),
            """{ "NewsItems": [ { "Title": "Patch", "Date": "2026-12-01", "Description": "d", "Link": "" } ] }""");

        Assert.Equal("Patch", Assert.Single(await site.News.LoadNewsAsync()).Title);

        // A URL with no file behind it makes the request fail, and NewsService turns that failure
        // into an empty list.
        site.Config.Config.NewsUrl = site.BaseUrl + "/missing.json";
        Assert.Empty(await site.News.LoadNewsAsync());
    }

    [Fact]
    public async Task Saved_settings_are_read_back_by_a_new_service()
    {
        await using var site = await Site.StartAsync();
        Assert.Equal(site.InstallDir, site.Config.UserSettings.InstallationFolder);
        site.Config.UserSettings.GameLanguage = "esp";
        site.Config.UserSettings.WindowWidth = 1024;
        // Two overlapping saves must leave a readable file, which InitializeAsync then reads
        // again.
        await Task.WhenAll(site.Config.SaveUserSettingsAsync(), site.Config.SaveUserSettingsAsync());
        await site.Config.InitializeAsync();
        Assert.Equal("esp", site.Config.UserSettings.GameLanguage);

        // A new service over the same launcher folder proves the values reached disk. It also
        // reads GameExecutable from config.json.
        var again = new ConfigurationService(site.LauncherDir);
        await again.InitializeAsync();

        Assert.Equal("esp", again.UserSettings.GameLanguage);
        Assert.Equal(1024, again.UserSettings.WindowWidth);
        Assert.Equal(site.GameExe, again.Config.GameExecutable);
    }
}
