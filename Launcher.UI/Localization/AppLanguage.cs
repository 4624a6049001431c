/*
 * Languages the interface can be shown in, with fixed numeric values.
 */
namespace Launcher.UI.Localization;

public enum AppLanguage
{
    English = 0,
    Spanish = 1,
    Portuguese = 2
}
