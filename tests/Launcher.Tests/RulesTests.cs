/*
 * Unit checks that need no server. They cover confining manifest paths and escaping URLs, the
 * reason each file fails verification and that results keep manifest order, and the formatting of
 * download speed and remaining time.
 */
using Launcher.Services;
using Launcher.Utils;

namespace Launcher.Tests;

public class RulesTests
{
    [Fact]
    public void Manifest_paths_stay_inside_and_urls_are_escaped()
    {
        var root = Path.GetTempPath();
        // Backslash separators from the manifest are accepted and mapped onto the platform's path
        // form.
        Assert.Equal(Path.Combine(root, "data", "a.txt"), ManifestSecurity.ResolveInside(root, @"data\a.txt"));
        // A rooted path and a path that climbs out through ".." are both refused.
        Assert.Throws<InvalidOperationException>(() => ManifestSecurity.ResolveInside(root, "/etc/passwd"));
        Assert.Throws<InvalidOperationException>(() => ManifestSecurity.ResolveInside(root, "data/../../x"));
        // The base and the path are joined with forward slashes. A space becomes %20 and # becomes
        // %23; an unescaped # would start a URL fragment.
        Assert.Equal("http://h/client/files/a%20b%23.txt", PathUtilities.BuildRemoteUrl("http://h/client/", @"files\a b#.txt"));
    }

    [Fact]
    public async Task Verification_names_why_each_file_failed_in_manifest_order()
    {
        var dir = Directory.CreateTempSubdirectory("verify").FullName;
        File.WriteAllText(Path.Combine(dir, "good.txt"), "123456789");
        File.WriteAllText(Path.Combine(dir, "bad.txt"), "123456780");
        File.WriteAllText(Path.Combine(dir, "short.txt"), "1234");
        File.WriteAllText(Path.Combine(dir, "mine.cfg"), "player's own");
        // Every entry expects the same checksum and a size of 9. So only good.txt matches both,
        // bad.txt has the right size but other bytes, and short.txt fails on size.
        ManifestFileEntry Entry(string path, bool installOnly = false) =>
            new() { RelativePath = path, Crc32 = "cbf43926", Sha256 = "", FileSize = 9, InstallOnly = installOnly };

        // mine.cfg is InstallOnly, so it passes despite a different size and content. gone.cfg is
        // InstallOnly too and still fails as missing.
        var results = await new Crc32Service().VerifyFilesParallelAsync(
            [Entry("good.txt"), Entry("bad.txt"), Entry("short.txt"), Entry("gone.txt"), Entry("mine.cfg", true), Entry("gone.cfg", true)], dir);

        Assert.Equal([null, "checksum", "size", "missing", null, "missing"], results.Select(r => r.Reason));
        Assert.Equal([true, false, false, false, true, false], results.Select(r => r.IsValid));
    }

    [Fact]
    public void Download_figures_are_formatted()
    {
        Assert.Equal("512 B/s", FormatUtilities.FormatSpeed(512));
        // Units step by 1024, so 1536 bytes is 1.5 KB/s. Values above bytes show one decimal
        // place.
        Assert.Equal("1.5 KB/s", FormatUtilities.FormatSpeed(1536));
        Assert.Equal("2.0 MB/s", FormatUtilities.FormatSpeed(2 * 1024 * 1024));
        Assert.Equal("01:05", FormatUtilities.FormatRemainingTime(TimeSpan.FromSeconds(65)));
        // Hours appear only from one hour up: 65 seconds is "01:05" and 3665 seconds is "1:01:05".
        Assert.Equal("1:01:05", FormatUtilities.FormatRemainingTime(TimeSpan.FromSeconds(3665)));
    }
}
