using System.Collections.Generic;

namespace Launcher.Models;

/// <summary>
/// Represents game launch options that can be passed as command-line arguments.
/// </summary>
public class LaunchOptions
{
    /// <summary>
    /// Run the game in windowed mode (-w).
    /// </summary>
    public bool WindowMode { get; set; }

    /// <summary>
    /// Mute the game (-ns).
    /// </summary>
    public bool NoSound { get; set; }

    /// <summary>
    /// Enable 3dfx renderer (-3dfx).
    /// </summary>
    public bool ThreeDfxRenderer { get; set; }

    /// <summary>
    /// Builds the command line arguments string for the game.
    /// </summary>
    /// <returns>Space-separated command line arguments.</returns>
    public string GetLaunchArguments()
    {
        List<string> args = new();
        
        // Flags always come out in this order, e.g. all three set gives "-w -3dfx -ns".
        if (WindowMode) 
            args.Add("-w");

        if (ThreeDfxRenderer) 
            args.Add("-3dfx");

        if (NoSound) 
            args.Add("-ns");

        // With no option set this returns an empty string, not null.
        return string.Join(" ", args);
    }
}
