namespace Launcher.Utils;

/// <summary>
/// Resolves Config.BackgroundImage to a local file or a remote URL.
/// </summary>
public static class BackgroundImageLoader
{
    /// <summary>
    /// The full path of an existing file, taken as it is when rooted and under the launcher's
    /// folder otherwise; else null.
    /// </summary>
    public static string? ResolveLocalPath(string? source)
    {
        if (string.IsNullOrWhiteSpace(source) || IsRemoteUrl(source))
        {
            return null;
        }

        var path = Path.IsPathRooted(source) ? source : Path.Combine(PathUtilities.GetLauncherDirectory(), source);
        return File.Exists(path) ? Path.GetFullPath(path) : null;
    }

    public static bool IsRemoteUrl(string? source) =>
        Uri.TryCreate(source, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
}
