/*
 * Checks that voice settings survive a save and reload while the helper settings file keeps lines
 * the launcher does not manage, that video links are sorted into YouTube, direct video or neither,
 * and that the login handoff refuses bad input. Each test makes its own temporary directory or
 * service, so no state is shared.
 */
using Launcher.Services;

namespace Launcher.Tests;

public class VoiceVideoPipeTests
{
    [Fact]
    public void Voice_settings_round_trip_and_keep_the_helper_file_lines()
    {
        var dir = Directory.CreateTempSubdirectory("voice").FullName;
        // The helper file is written before Load, so BhFileExists is true and its "VK_F5" key
        // reads back as the label "F5".
        File.WriteAllText(Path.Combine(dir, VoiceSettingsFile.BhSettingsName),
            "// helper settings\nAutomap: true\nVoice Enabled: false\nVoice Server: 127.0.0.1\nVoice PTT Key: VK_F5\n");

        var voice = VoiceSettingsFile.Load(dir);
        Assert.True(voice.BhFileExists);
        Assert.Equal("F5", voice.PttKeyLabel());
        voice.Volume = 150;
        voice.OpenMic = true;
        voice.Enabled = true;
        voice.PttKey = "VK_XBUTTON1";
        // An unrecognised key name comes back as "None" after reload, so it is not kept as
        // written.
        voice.ToggleKey = "VK_NOT_A_KEY";
        voice.Save(dir);
        voice.SaveBhSettings(dir);

        var again = VoiceSettingsFile.Load(dir);
        Assert.Equal(150, again.Volume);
        Assert.True(again.OpenMic);
        Assert.True(again.Enabled);
        Assert.Equal("VK_XBUTTON1", again.PttKey);
        Assert.Equal("None", again.ToggleKey);
        Assert.Equal("127.0.0.1", again.Server);
        var lines = File.ReadAllLines(Path.Combine(dir, VoiceSettingsFile.BhSettingsName));
        Assert.Contains("// helper settings", lines);
        Assert.Contains("Automap: true", lines);

        var noHelper = Directory.CreateTempSubdirectory("voice").FullName;
        // Without an existing helper file, SaveBhSettings must not create one.
        VoiceSettingsFile.Load(noHelper).SaveBhSettings(noHelper);
        Assert.False(File.Exists(Path.Combine(noHelper, VoiceSettingsFile.BhSettingsName)));
    }

    [Fact]
    public void Video_links_are_told_apart()
    {
        var videos = new VideoService();
        const string youTube = "https://www.youtube.com/watch?v=abcdefghijk";

        Assert.Equal(VideoSourceKind.YouTube, videos.GetVideoKind("https://youtu.be/abcdefghijk"));
        // A query string after ".mp4" still counts as a direct video.
        Assert.Equal(VideoSourceKind.DirectVideo, videos.GetVideoKind("https://cdn.example/trailer.mp4?t=3"));
        // Both a non-http scheme and null give None.
        Assert.Equal(VideoSourceKind.None, videos.GetVideoKind("ftp://example/clip"));
        Assert.Equal(VideoSourceKind.None, videos.GetVideoKind(null));
        Assert.Equal("abcdefghijk", videos.GetYouTubeVideoId(youTube));
        Assert.Equal("https://img.youtube.com/vi/abcdefghijk/mqdefault.jpg", videos.GetYouTubeThumbnailUrl(youTube));
        Assert.StartsWith("https://www.youtube-nocookie.com/embed/abcdefghijk?", videos.GetYouTubeEmbedUri(youTube)!.AbsoluteUri);
        Assert.Contains("youtube.com/embed/abcdefghijk", videos.BuildYouTubeEmbedHtml(youTube));
        Assert.Null(videos.GetYouTubeThumbnailUrl("https://cdn.example/trailer.mp4"));
    }

    /// <summary>
    /// Each row breaks one rule: a missing password or account, a 64-character account, the market
    /// codes "ABCDEF" and "12g4", or all three null.
    /// </summary>
    [Theory]
    [InlineData("account", null, null)]
    [InlineData(null, "password", null)]
    [InlineData("a-64-character-account-name-that-is-longer-than-the-limit-000000", "password", null)]
    [InlineData(null, null, "ABCDEF")]
    [InlineData(null, null, "12g4")]
    [InlineData(null, null, null)]
    public void The_login_handoff_refuses_what_its_rules_name(string? account, string? password, string? marketCode)
    {
        Assert.Throws<ArgumentException>(() => LoginPipe.Start(account, password, marketCode));
    }
}
