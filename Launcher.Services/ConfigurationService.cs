using System.Text.Json;
using Launcher.Models;
using Launcher.Utils;

namespace Launcher.Services;

/// <summary>
/// Reads config.json and settings.json from the launcher's folder and writes settings.json back.
/// A missing file gives the models' defaults.
/// </summary>
public sealed class ConfigurationService : IConfigurationService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _folder;
    /// <summary>
    /// Serializes the fire-and-forget saves from the window's setters.
    /// </summary>
    private readonly SemaphoreSlim _saveLock = new(1, 1);
    private bool _initialized;

    public Config Config { get; private set; } = new();
    public UserSettings UserSettings { get; private set; } = new();

    public ConfigurationService(string? folder = null)
    {
        _folder = folder ?? PathUtilities.GetLauncherDirectory();
    }

    /// <summary>
    /// Loads both files once; a second call keeps what changed since the first.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (_initialized)
        {
            return;
        }

        await ReloadConfigAsync().ConfigureAwait(false);
        UserSettings = await ReadAsync<UserSettings>(GetSettingsFilePath()).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(UserSettings.InstallationFolder))
        {
            UserSettings.InstallationFolder = Config.InstallationFolder;
        }

        _initialized = true;
    }

    public async Task SaveUserSettingsAsync()
    {
        await _saveLock.WaitAsync().ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(_folder);
            var json = JsonSerializer.Serialize(UserSettings, JsonOptions);
            await File.WriteAllTextAsync(GetSettingsFilePath(), json).ConfigureAwait(false);
        }
        finally
        {
            _saveLock.Release();
        }
    }

    public async Task ReloadConfigAsync()
    {
        Config = await ReadAsync<Config>(Path.Combine(_folder, "config.json")).ConfigureAwait(false);
    }

    public string GetSettingsFilePath() => Path.Combine(_folder, "settings.json");

    private static async Task<T> ReadAsync<T>(string path) where T : new()
    {
        if (!File.Exists(path))
        {
            return new T();
        }

        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<T>(stream).ConfigureAwait(false) ?? new T();
    }
}
