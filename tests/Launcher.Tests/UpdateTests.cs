/*
 * End-to-end tests of UpdateService and RepairService, each running against its own Site. They
 * publish a manifest, pre-install some files, run an update, repair or integrity check, and then
 * inspect the installed files, the saved version and the recorded requests. The tests cover which
 * files an update fetches, queuing while the game runs, staging launcher files, repair, quick
 * versus full checks, resumed downloads, refusing a file whose SHA-256 does not match, and
 * refusing paths that escape.
 */
namespace Launcher.Tests;

public class UpdateTests
{
    /// <summary>
    /// The fields are path, content, language and InstallOnly. The settings file is InstallOnly,
    /// and the two voice files are tagged by language.
    /// </summary>
    private static readonly (string, string, string, bool)[] Files =
    [
        ("Game.dll", "dll v2", "", false),
        ("data/patch.txt", "patch v2", "", false),
        ("data/same.txt", "unchanged", "", false),
        ("BH_settings.cfg", "server defaults", "", true),
        ("voices/eng.txt", "english voices", "eng", false),
        ("voices/esp.txt", "spanish voices", "esp", false)
    ];

    [Fact]
    public async Task Update_fetches_changed_and_missing_files_then_the_new_language()
    {
        await using var site = await Site.StartAsync();
        site.Publish("2.0", Files);
        site.Install("Game.dll", "dll v1");
        site.Install("data/same.txt", "unchanged");
        site.Install("BH_settings.cfg", "player's own keys");
        // The old timestamp on same.txt proves that an unchanged file is not rewritten.
        var untouched = new DateTime(2020, 1, 1);
        File.SetLastWriteTimeUtc(site.Installed("data/same.txt"), untouched);
        site.Config.UserSettings.GameLanguage = "eng";

        await site.Update.UpdateAsync();

        Assert.Equal("dll v2", File.ReadAllText(site.Installed("Game.dll")));
        Assert.Equal("patch v2", File.ReadAllText(site.Installed("data/patch.txt")));
        Assert.Equal(untouched, File.GetLastWriteTimeUtc(site.Installed("data/same.txt")));
        // An InstallOnly file that already exists keeps the player's content even though it
        // differs from the server's.
        Assert.Equal("player's own keys", File.ReadAllText(site.Installed("BH_settings.cfg")));
        Assert.True(File.Exists(site.Installed("voices/eng.txt")));
        // Only the chosen language's voices are installed.
        Assert.False(File.Exists(site.Installed("voices/esp.txt")));
        Assert.Equal("2.0", site.Config.UserSettings.InstalledVersion);

        site.Config.UserSettings.GameLanguage = "esp";
        // The version is unchanged, yet switching language and updating again fetches the other
        // voice file.
        await site.Update.UpdateAsync();
        Assert.Equal("spanish voices", File.ReadAllText(site.Installed("voices/esp.txt")));
    }

    [Fact]
    public async Task Update_while_the_game_runs_is_queued_and_applied_when_it_ends()
    {
        await using var site = await Site.StartAsync();
        site.Publish("3.0", ("Game.dll", "dll v3", "", false));
        site.Install("Game.dll", "dll v1");
        var game = site.StartGame();
        // Gives the script time to start before the running-game check.
        await Task.Delay(300);
        Assert.True(site.Launch.IsGameProcessRunning());

        await site.Update.UpdateAsync();

        Assert.True(site.Update.HasPendingQueuedUpdate);
        Assert.Equal("dll v1", File.ReadAllText(site.Installed("Game.dll")));
        // With the game running, the update is only queued: the old file and the old version both
        // remain.
        Assert.NotEqual("3.0", site.Config.UserSettings.InstalledVersion);

        await site.Update.ApplyPendingQueuedUpdateAsync();

        // The script sleeps for 60 seconds, so an exit within five means the apply step ended the
        // game.
        Assert.True(game.WaitForExit(5000));
        Assert.False(site.Update.HasPendingQueuedUpdate);
        Assert.Equal("dll v3", File.ReadAllText(site.Installed("Game.dll")));
        Assert.Equal("3.0", site.Config.UserSettings.InstalledVersion);
    }

    [Fact]
    public async Task Changed_launcher_files_are_staged_for_a_restart_not_written()
    {
        await using var site = await Site.StartAsync();
        site.Publish("4.0", ("Launcher/Launcher.dll", "new launcher", "", false), ("Launcher/settings.json", "{}", "", false));
        site.Install("Launcher/Launcher.dll", "old launcher");
        // A temp folder with a non-ASCII name checks that paths survive in the restart script. On
        // Unix, .NET takes the temp path from TMPDIR.
        var (temp, oldTemp) = (Directory.CreateTempSubdirectory("año").FullName, Environment.GetEnvironmentVariable("TMPDIR"));
        Environment.SetEnvironmentVariable("TMPDIR", temp);
        try
        {
            await site.Update.UpdateAsync();

            Assert.True(site.Update.IsLauncherRestartRequired);
            Assert.Equal("old launcher", File.ReadAllText(site.Installed("Launcher/Launcher.dll")));
            // A launcher file that was not installed is not written either; it is only staged.
            Assert.False(File.Exists(site.Installed("Launcher/settings.json")));

            // cmd.exe isn't here, so the restart script is only written; its paths must stay whole.
            Record.Exception(site.Update.ApplyPendingLauncherUpdateAndRestart);
            var script = File.ReadAllText(Directory.GetFiles(temp, "*.cmd").Single());
            var stage = Directory.GetDirectories(temp).Single();
            // The script must switch the console to the UTF-8 code page and quote the stage path,
            // so the non-ASCII name stays whole.
            Assert.Contains("chcp 65001", script);
            Assert.Contains($"set \"STAGE={stage}\"", script);
        }
        finally
        {
            // Restores TMPDIR, because the variable is process-wide.
            Environment.SetEnvironmentVariable("TMPDIR", oldTemp);
            Directory.Delete(temp, true);
        }
    }

    [Fact]
    public async Task Repair_restores_a_changed_and_a_deleted_file()
    {
        await using var site = await Site.StartAsync();
        site.Publish("5.0", ("Game.dll", "good dll", "", false), ("data/map.txt", "good map", "", false));
        // data/map.txt is not installed at all, so repair must fetch it as missing.
        site.Install("Game.dll", "tampered");

        await site.Repair.RepairAsync();

        Assert.Equal("good dll", File.ReadAllText(site.Installed("Game.dll")));
        Assert.Equal("good map", File.ReadAllText(site.Installed("data/map.txt")));
        Assert.Equal("5.0", site.Config.UserSettings.InstalledVersion);
    }

    [Fact]
    public async Task Integrity_quick_checks_binaries_and_full_checks_the_rest()
    {
        await using var site = await Site.StartAsync();
        site.Publish("6.0", ("Game.dll", "good dll", "", false), ("data/map.txt", "good map", "", false));
        site.Install("Game.dll", "good dll");
        site.Install("data/map.txt", "changed map");

        // The quick check passes even though the map changed, while the full check counts the map
        // as invalid.
        Assert.True((await site.Update.VerifyIntegrityAsync(fullCheck: false)).IsValid);
        Assert.Equal(1, (await site.Update.VerifyIntegrityAsync(fullCheck: true)).InvalidFiles);

        site.Install("Game.dll", "patched dll");
        var quick = await site.Update.VerifyIntegrityAsync(fullCheck: false);
        Assert.False(quick.IsValid);
        Assert.Equal(1, quick.InvalidFiles);
        // Once the DLL changes, the quick check finds one invalid file and the full check finds
        // two.
        Assert.Equal(2, (await site.Update.VerifyIntegrityAsync(fullCheck: true)).InvalidFiles);
    }

    [Fact]
    public async Task A_partial_download_resumes_with_a_range_request()
    {
        await using var site = await Site.StartAsync();
        var content = new string('x', 5000) + new string('y', 5000);
        site.Publish("7.0", ("big.dat", content, "", false));
        // The first half of the content is left as a .partial file, so the download should resume
        // by asking for the range from byte 5000.
        site.Install("big.dat.partial", content[..5000]);

        await site.Update.UpdateAsync();

        Assert.Equal(content, File.ReadAllText(site.Installed("big.dat")));
        Assert.False(File.Exists(site.Installed("big.dat.partial")));
        Assert.Contains(site.Requests, r => r.Url.EndsWith("big.dat") && r.Range?.Ranges.Single().From == 5000);
    }

    [Fact]
    public async Task A_file_that_fails_its_sha256_is_refused_after_a_second_try()
    {
        await using var site = await Site.StartAsync();
        var manifest = site.Publish("8.0", ("Game.dll", "real bytes", "", false));
        // Replaces the SHA-256 with one the published bytes do not produce, while the CRC-32 and
        // size stay correct.
        manifest.Files[0].Sha256 = new string('0', 64);
        site.WriteManifest(manifest);
        site.Install("Game.dll", "old bytes!");

        await Assert.ThrowsAsync<InvalidOperationException>(() => site.Update.UpdateAsync());

        // Two requests means one first attempt plus one retry. Afterwards the old file is kept,
        // the .partial file is removed and the version stays unrecorded.
        Assert.Equal(2, site.Requests.Count(r => r.Url.EndsWith("Game.dll")));
        Assert.Equal("old bytes!", File.ReadAllText(site.Installed("Game.dll")));
        Assert.False(File.Exists(site.Installed("Game.dll.partial")));
        Assert.NotEqual("8.0", site.Config.UserSettings.InstalledVersion);
    }

    [Fact]
    public async Task A_manifest_path_that_leaves_the_installation_is_refused()
    {
        await using var site = await Site.StartAsync();
        var manifest = site.Publish("9.0", ("evil.txt", "payload", "", false));
        // A path that climbs above the installation makes the update throw before anything is
        // written outside it.
        manifest.Files[0].RelativePath = "../escaped.txt";
        site.WriteManifest(manifest);

        await Assert.ThrowsAsync<InvalidOperationException>(() => site.Update.UpdateAsync());
        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(site.InstallDir)!, "escaped.txt")));
    }
}
