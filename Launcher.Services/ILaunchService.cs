/*
 * Contract to find the game folder, start the game, preview its command line, and check for or end
 * its running processes.
 */
using System.Diagnostics;

namespace Launcher.Services;

public interface ILaunchService
{
    string DetectInstallationFolder();
    Task<Process> LaunchGameAsync(string? loginPipePath = null, bool skipToBattleNet = true);
    string BuildLaunchCommandPreview();
    bool IsGameProcessRunning();
    void TerminateRunningGameProcesses();
}
