/*
 * Contract for the loaded Config and UserSettings, with async initialize, save and reload, plus
 * the settings file path.
 */
using Launcher.Models;

namespace Launcher.Services;

public interface IConfigurationService
{
    Config Config { get; }
    UserSettings UserSettings { get; }

    Task InitializeAsync();
    Task SaveUserSettingsAsync();
    Task ReloadConfigAsync();
    string GetSettingsFilePath();
}
