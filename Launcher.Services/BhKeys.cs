namespace Launcher.Services;

/// <summary>
/// Key names that the in-game voice helper reads from BH_settings.cfg, with their Windows
/// virtual-key codes and readable labels. "None" comes first.
/// </summary>
public static class BhKeys
{
    public static IReadOnlyList<(int Code, string Name, string Label)> All { get; } = Build();

    /// <summary>
    /// The key's label, or the name itself when it isn't in the list.
    /// </summary>
    public static string LabelOf(string name)
    {
        foreach (var (_, keyName, label) in All)
        {
            if (string.Equals(keyName, name, StringComparison.OrdinalIgnoreCase))
            {
                return label;
            }
        }

        return name;
    }

    private static List<(int, string, string)> Build()
    {
        var keys = new List<(int, string, string)> { (0, "None", "None") };
        for (var c = 'A'; c <= 'Z'; c++)
        {
            keys.Add((c, "VK_" + c, c.ToString()));
        }

        for (var c = '0'; c <= '9'; c++)
        {
            keys.Add((c, "VK_" + c, c.ToString()));
        }

        for (var f = 1; f <= 12; f++)
        {
            keys.Add((0x6F + f, "VK_F" + f, "F" + f));
        }

        keys.Add((0x20, "VK_SPACE", "Space"));
        keys.Add((0x09, "VK_TAB", "Tab"));
        keys.Add((0x10, "VK_SHIFT", "Shift"));
        keys.Add((0x11, "VK_CONTROL", "Ctrl"));
        keys.Add((0x12, "VK_MENU", "Alt"));
        keys.Add((0x14, "VK_CAPITAL", "Caps Lock"));
        keys.Add((0x05, "VK_XBUTTON1", "Mouse 4"));
        keys.Add((0x06, "VK_XBUTTON2", "Mouse 5"));
        return keys;
    }
}
