namespace Launcher.Utils;

/// <summary>
/// Folder and URL helpers shared by the services and the window.
/// </summary>
public static class PathUtilities
{
    /// <summary>
    /// The preferred folder when it holds the game executable; else the parent of the launcher's
    /// folder, since the launcher ships in the game folder's Launcher/ subfolder; else null.
    /// </summary>
    public static string? DetectInstallationFolder(string? preferredFolder, string gameExecutable)
    {
        if (!string.IsNullOrWhiteSpace(preferredFolder) && File.Exists(Path.Combine(preferredFolder, gameExecutable)))
        {
            return preferredFolder;
        }

        var parent = Directory.GetParent(GetLauncherDirectory().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))?.FullName;
        return parent is not null && File.Exists(Path.Combine(parent, gameExecutable)) ? parent : null;
    }

    /// <summary>
    /// The folder the launcher runs from.
    /// </summary>
    public static string GetLauncherDirectory() => AppContext.BaseDirectory;

    /// <summary>
    /// Joins the server URL and a manifest path with one '/', escaping each path segment.
    /// </summary>
    public static string BuildRemoteUrl(string serverUrl, string remotePath)
    {
        var segments = remotePath.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        return serverUrl.TrimEnd('/') + "/" + string.Join("/", segments.Select(Uri.EscapeDataString));
    }

    /// <summary>
    /// Creates the folder that will hold the file.
    /// </summary>
    public static void EnsureParentDirectory(string filePath)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
