/*
 * Starts the game executable from the installation folder after adjusting machine state, and
 * tracks or stops the resulting process. LaunchGameAsync resolves and saves the folder if needed
 * and builds the argument string from configured defaults followed by user options. It then calls
 * the install-path, compatibility-flag, gateway and hosts helpers before starting the process. A
 * login pipe path reaches the game through an environment variable that exists only around
 * Process.Start. The started process id is kept under a lock; IsGameProcessRunning and
 * TerminateRunningGameProcesses check it first and then fall back to matching process names.
 */
using Launcher.Models;
using Launcher.Utils;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System;

namespace Launcher.Services;

public sealed class LaunchService : ILaunchService
{
    /// <summary>
    /// Flags added to the executable's compatibility layer value when not already present.
    /// </summary>
    private static readonly string[] CompatFlags = { "DisableNXShowUI", "RUNASADMIN" };

    private readonly IConfigurationService _configurationService;
    private readonly ILoggingService _loggingService;
    /// <summary>
    /// Guards _trackedProcessId, which the running check and termination can read and clear from
    /// other threads; null means no launched process is tracked.
    /// </summary>
    private readonly object _sync = new();
    private int? _trackedProcessId;

    public LaunchService(IConfigurationService configurationService, ILoggingService loggingService)
    {
        _configurationService = configurationService;
        _loggingService = loggingService;
    }

    public string? DetectInstallationFolder()
    {
        return PathUtilities.DetectInstallationFolder(
            _configurationService.UserSettings.InstallationFolder,
            _configurationService.Config.GameExecutable);
    }

    /// <summary>
    /// Builds the same string LaunchGameAsync passes, but without -skiptobnet: defaults "-a" and
    /// options "-b" give the executable name followed by "-a -b"; with neither, the result is just
    /// the executable name.
    /// </summary>
    public string? BuildLaunchCommandPreview()
    {
        var config = _configurationService.Config;
        var launchArguments = GetLaunchOptions().GetLaunchArguments();

        if (!string.IsNullOrWhiteSpace(config.DefaultLaunchParameters))
        {
            launchArguments = string.IsNullOrWhiteSpace(launchArguments)
                ? config.DefaultLaunchParameters
                : $"{config.DefaultLaunchParameters} {launchArguments}";
        }

        return string.IsNullOrWhiteSpace(launchArguments)
            ? config.GameExecutable
            : $"{config.GameExecutable} {launchArguments}";
    }

    // skipToBattleNet=true: when loginPipePath is set, the game also receives -skiptobnet and
    // D2R_LOGIN_PIPE so it logs in through Battle.net with the login handed over by the launcher.
    public async Task<Process?> LaunchGameAsync(string? loginPipePath = null, bool skipToBattleNet = true)
    {
        var config = _configurationService.Config;
        var installationFolder = _configurationService.UserSettings.InstallationFolder;

        // A detected folder is written back to user settings so later launches skip detection; if
        // detection fails, the launch aborts before any registry or hosts change.
        if (string.IsNullOrWhiteSpace(installationFolder))
        {
            installationFolder = DetectInstallationFolder();

            if (string.IsNullOrWhiteSpace(installationFolder))
            {
                throw new InvalidOperationException("Game installation folder could not be found.");
            }

            _configurationService.UserSettings.InstallationFolder = installationFolder;
            await _configurationService.SaveUserSettingsAsync().ConfigureAwait(false);
        }

        var gameExecutablePath = Path.Combine(installationFolder, config.GameExecutable);
        // Checked before any system change, so a wrong folder leaves the registry and hosts file
        // untouched.
        if (!File.Exists(gameExecutablePath))
        {
            throw new FileNotFoundException($"Game executable not found: {gameExecutablePath}");
        }

        // Configured defaults come first and user options after; either may be empty.
        var launchArguments = GetLaunchOptions().GetLaunchArguments();
        if (!string.IsNullOrWhiteSpace(config.DefaultLaunchParameters))
        {
            launchArguments = string.IsNullOrWhiteSpace(launchArguments)
                ? config.DefaultLaunchParameters
                : $"{config.DefaultLaunchParameters} {launchArguments}";
        }

        // Only meaningful when a Battle.net login was handed over (pipe present).
        if (skipToBattleNet && !string.IsNullOrEmpty(loginPipePath) &&
            !launchArguments.Contains("-skiptobnet", StringComparison.OrdinalIgnoreCase))
        {
            // Trim drops the leading space when there are no other arguments; the Contains check
            // keeps the flag from appearing twice.
            launchArguments = (launchArguments + " -skiptobnet").Trim();
        }

        // Registry and hosts settings are applied before starting the game.
        EnsureInstallPath(installationFolder);
        // These helpers catch failures of their registry and file writes and log warnings, so a
        // failed write does not stop the launch.
        EnsureCompatLayer(gameExecutablePath);
        EnsureGateway(config, _configurationService.UserSettings.UseTestServer);
        EnsureHostsRedirect(config, _configurationService.UserSettings.UseTestServer);

        // With UseShellExecute the start info carries no environment of its own, so values for the
        // game are set on this process and inherited by the child.
        var psi = new ProcessStartInfo
        {
            FileName = gameExecutablePath,
            Arguments = launchArguments,
            WorkingDirectory = installationFolder,
            UseShellExecute = true
        };

        Process? process;
        try
        {
            // Hand the login pipe to the game through the environment it inherits.
            // The pipe keeps the password out of the command line.
            if (!string.IsNullOrEmpty(loginPipePath))
            {
                Environment.SetEnvironmentVariable(LoginPipe.EnvironmentVariable, loginPipePath);
            }

            // Signal the game that it was started by the launcher.
            Environment.SetEnvironmentVariable("D2R_LAUNCHER", "1");

            // May return null when no new process is started; in that case nothing is tracked.
            process = Process.Start(psi);
        }
        finally
        {
            // Cleared in finally so that a failed start, or a later launch without a pipe, never
            // leaves these variables in the launcher's environment.
            Environment.SetEnvironmentVariable("D2R_LAUNCHER", null);
            if (!string.IsNullOrEmpty(loginPipePath))
            {
                Environment.SetEnvironmentVariable(LoginPipe.EnvironmentVariable, null);
            }
        }

        if (process is not null)
        {
            lock (_sync)
            {
                // Replaces any earlier tracked id; only the latest launch is tracked.
                _trackedProcessId = process.Id;
            }
        }

        await _loggingService
            .LogInfoAsync("Launch", $"Started {config.GameExecutable} {launchArguments}".Trim())
            .ConfigureAwait(false);

        return process;
    }

    /// <summary>
    /// Stores the folder with exactly one trailing backslash, so "C:\Games/" becomes "C:\Games\",
    /// and writes only when the stored value differs ignoring case.
    /// </summary>
    private void EnsureInstallPath(string installationFolder)
    {
        try
        {
            var expected = installationFolder.TrimEnd('\\', '/') + "\\";
            using var key = Registry.CurrentUser.CreateSubKey("Software\\Blizzard Entertainment\\Diablo II");
            if (key is null)
            {
                return;
            }

            var current = key.GetValue("InstallPath") as string;
            if (!string.Equals(current, expected, StringComparison.OrdinalIgnoreCase))
            {
                key.SetValue("InstallPath", expected);
                // Logging is started and not awaited because this method is synchronous.
                _ = _loggingService.LogInfoAsync("Launch", $"InstallPath: '{current ?? "(vacio)"}' -> '{expected}'");
            }
        }
        catch (Exception ex)
        {
            _ = _loggingService.LogWarningAsync("Launch", $"InstallPath no se pudo ajustar: {ex.Message}");
        }
    }

    /// <summary>
    /// Merges CompatFlags into the space-separated layer value keyed by the executable's full path,
    /// keeping existing tokens and putting a single "~" in front: "~ X" becomes "~ X
    /// DisableNXShowUI RUNASADMIN". Nothing is written when every flag is already present.
    /// </summary>
    private void EnsureCompatLayer(string gameExe)
    {
        var fullPath = Path.GetFullPath(gameExe);
        // The machine-wide hive is tried first and the loop breaks once it is handled, so the
        // per-user hive is used only when the first key is null or its write throws.
        foreach (var root in new[] { Registry.LocalMachine, Registry.CurrentUser })
        {
            try
            {
                using var key = root.CreateSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers");
                if (key is null)
                {
                    continue;
                }

                var current = key.GetValue(fullPath) as string ?? string.Empty;
                var flags = new List<string>(
                    current.Split(' ', StringSplitOptions.RemoveEmptyEntries));

                // Removing "~" here lets the rebuilt value carry it once, at the front.
                flags.RemoveAll(t => t == "~");

                var changed = false;
                foreach (var flag in CompatFlags)
                {
                    if (!flags.Exists(t => string.Equals(t, flag, StringComparison.OrdinalIgnoreCase)))
                    {
                        flags.Add(flag);
                        changed = true;
                    }
                }

                if (changed)
                {
                    var newValue = "~ " + string.Join(" ", flags);
                    key.SetValue(fullPath, newValue);
                    _ = _loggingService.LogInfoAsync("Launch", $"Compatibilidad {root.Name}: '{current}' -> '{newValue}'");
                }

                break; // LM manda; CU solo se usa si LM no se pudo ajustar
            }
            catch (Exception ex)
            {
                _ = _loggingService.LogWarningAsync("Launch", $"Compatibilidad en {root.Name} no se pudo ajustar: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Writes the gateway override list: fixed entries, the selected slot, the main host and its
    /// name, then the test host and its name when one is valid. Nothing is done without a valid
    /// main host, and nothing is written when the stored list already matches.
    /// </summary>
    private void EnsureGateway(Config config, bool useTest)
    {
        try
        {
            var main = CleanHost(config.MainGateway);
            if (main.Length == 0)
            {
                return; // sin servidor configurado: no toca nada
            }

            var test = CleanHost(config.TestGateway);
            // Selecting test requires a valid test host; otherwise the main slot stays selected.
            var switchTest = useTest && test.Length > 0;

            // Forma que deja el toggle nativo de Battle.net
            var value = new List<string>
            {
                "1002",
                switchTest ? "02" : "01",
                main,
                "1",
                string.IsNullOrWhiteSpace(config.MainGatewayName) ? "Example Realm" : config.MainGatewayName.Trim()
            };

            if (test.Length > 0)
            {
                value.Add(test);
                value.Add("1");
                value.Add(string.IsNullOrWhiteSpace(config.TestGatewayName) ? "Example Realm TEST" : config.TestGatewayName.Trim());
            }

            using var key = Registry.CurrentUser.CreateSubKey("Software\\Battle.net\\Configuration");
            if (key is null)
            {
                return;
            }

            // SequenceEqual compares order and exact text, so any difference causes a rewrite.
            var current = key.GetValue("Override Battle.net gateways") as string[];
            if (current is not null && current.SequenceEqual(value))
            {
                return; // ya estaba ajustado: no escribe
            }

            key.SetValue("Override Battle.net gateways", value.ToArray(), RegistryValueKind.MultiString);
            _ = _loggingService.LogInfoAsync("Launch", $"Gateway: {(switchTest ? test : main)}");
        }
        catch (Exception ex)
        {
            _ = _loggingService.LogWarningAsync("Launch", $"Gateway no se pudo ajustar: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns the trimmed host, or empty for null, blank, over 253 characters, or any character
    /// other than an ASCII letter, digit, dot or hyphen; callers treat empty as not configured. "
    /// a-b.example " gives "a-b.example"; "a_b" gives empty.
    /// </summary>
    private static string CleanHost(string? host)
    {
        var value = (host ?? string.Empty).Trim();
        if (value.Length == 0 || value.Length > 253)
        {
            return string.Empty;
        }

        foreach (var c in value)
        {
            if (!(char.IsAsciiLetterOrDigit(c) || c == '.' || c == '-'))
            {
                return string.Empty; // un host solo admite letras, digitos, punto y guion
            }
        }

        return value;
    }

    // Con el servidor TEST elegido, un desvio en el archivo hosts hace que el host principal
    // resuelva a la IP del servidor TEST; en otro caso solo se borra el desvio. El resto de
    // líneas no se modifica.
    private const string HostsMarca = "# CyriNix launcher: servidor TEST";

    /// <summary>
    /// Called after a hosts write so the new mapping is used without waiting for cached answers to
    /// expire; failures are ignored.
    /// </summary>
    [DllImport("dnsapi.dll", SetLastError = false)]
    private static extern bool DnsFlushResolverCache();

    /// <summary>
    /// Removes every hosts line that maps the main host and, when the test server is chosen, adds
    /// one line mapping it to the test server's IPv4 address. The address is the test host itself
    /// if it parses as IPv4, otherwise the first non-loopback IPv4 from DNS; with none found, the
    /// file is left as is.
    /// </summary>
    private void EnsureHostsRedirect(Config config, bool useTest)
    {
        try
        {
            var main = CleanHost(config.MainGateway);
            if (main.Length == 0)
            {
                return; // sin servidor configurado: no toca nada
            }

            var test = CleanHost(config.TestGateway);
            string? ip = null;
            if (useTest && test.Length > 0)
            {
                // El desvio se arma contra una IP fija resuelta aqui
                if (System.Net.IPAddress.TryParse(test, out var direct) &&
                    direct.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ip = direct.ToString();
                }
                else
                {
                    foreach (var candidate in System.Net.Dns.GetHostAddresses(test))
                    {
                        if (candidate.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                            !System.Net.IPAddress.IsLoopback(candidate))
                        {
                            ip = candidate.ToString();
                            break;
                        }
                    }
                }

                if (ip is null)
                {
                    _ = _loggingService.LogWarningAsync("Launch", $"Servidor TEST: no se pudo obtener la IP de {test}; hosts sin cambios");
                    return;
                }
            }

            var hostsPath = Path.Combine(Environment.SystemDirectory, "drivers", "etc", "hosts");
            // A missing file counts as empty, so with no redirect to add nothing is written.
            var original = File.Exists(hostsPath) ? File.ReadAllLines(hostsPath) : Array.Empty<string>();
            var lines = new List<string>();
            foreach (var line in original)
            {
                // Se retiran las redirecciones previas a este host y se conserva todo el resto.
                if (!RedirectsHost(line, main))
                {
                    lines.Add(line);
                }
            }

            // Líneas vacías que dejó el retiro, antes del desvio
            while (lines.Count > 0 && lines[^1].Trim().Length == 0)
            {
                lines.RemoveAt(lines.Count - 1);
            }

            if (ip is not null)
            {
                lines.Add($"{ip} {main} {HostsMarca}");
            }

            // Comparing with the original skips the write, the attribute change and the cache
            // flush when the content is already right.
            if (original.SequenceEqual(lines))
            {
                return; // ya estaba ajustado: no escribe
            }

            // El archivo suele ser de solo lectura: se ajusta y se restaura el atributo
            var attributes = File.Exists(hostsPath) ? File.GetAttributes(hostsPath) : FileAttributes.Normal;
            // The read-only attribute is cleared only for the write and then restored to the saved
            // attributes.
            if ((attributes & FileAttributes.ReadOnly) != 0)
            {
                File.SetAttributes(hostsPath, attributes & ~FileAttributes.ReadOnly);
            }

            // Written as UTF-8 without a byte order mark.
            File.WriteAllLines(hostsPath, lines, new System.Text.UTF8Encoding(false));

            if ((attributes & FileAttributes.ReadOnly) != 0)
            {
                File.SetAttributes(hostsPath, attributes);
            }

            try { DnsFlushResolverCache(); } catch { }
            _ = _loggingService.LogInfoAsync("Launch", ip is null
                ? $"hosts: quitado el desvio de {main} (servidor principal)"
                : $"hosts: {main} -> {ip} (servidor TEST)");
        }
        catch (Exception ex)
        {
            _ = _loggingService.LogWarningAsync("Launch", $"hosts no se pudo ajustar: {ex.Message}");
        }
    }

    private static bool RedirectsHost(string line, string host)
    {
        var code = line;
        var hash = code.IndexOf('#');
        if (hash >= 0)
        {
            code = code[..hash];
        }

        var tokens = code.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        for (var i = 1; i < tokens.Length; i++)
        {
            if (string.Equals(tokens[i], host, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the tracked id first, then the configured executable name, then the fixed candidate
    /// names.
    /// </summary>
    public bool IsGameProcessRunning()
    {
        int? processId;
        lock (_sync)
        {
            processId = _trackedProcessId;
        }

        if (processId.HasValue)
        {
            try
            {
                // GetProcessById throws when the id no longer exists; that and any other failure
                // fall through as not running.
                using var process = Process.GetProcessById(processId.Value);
                if (!process.HasExited)
                {
                    return true;
                }
            }
            catch
            {
            }

            lock (_sync)
            {
                // Cleared only if it is still the same id, so a newer launch recorded in the
                // meantime is kept.
                if (_trackedProcessId == processId.Value)
                {
                    _trackedProcessId = null;
                }
            }
        }

        var configuredNameWithoutExe = Path.GetFileNameWithoutExtension(_configurationService.Config.GameExecutable);
        if (!string.IsNullOrWhiteSpace(configuredNameWithoutExe) && Process.GetProcessesByName(configuredNameWithoutExe).Length > 0)
        {
            return true;
        }

        var candidateNames = new[]
        {
            "Game",
            "D2",
            "Diablo II",
            "DiabloII"
        };

        foreach (var candidateName in candidateNames)
        {
            // The configured name was already checked above.
            if (string.Equals(candidateName, configuredNameWithoutExe, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (Process.GetProcessesByName(candidateName).Length > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the tracked id, kills its process tree, then kills processes matching the configured
    /// name and the candidate names. A process killed by id may still be listed by name and counted
    /// again, so the logged count is approximate.
    /// </summary>
    public void TerminateRunningGameProcesses()
    {
        var killed = 0;

        int? processId;
        lock (_sync)
        {
            processId = _trackedProcessId;
            _trackedProcessId = null;
        }

        if (processId.HasValue)
        {
            try
            {
                using var process = Process.GetProcessById(processId.Value);
                if (!process.HasExited)
                {
                    process.Kill(entireProcessTree: true);
                    killed++;
                }
            }
            catch
            {
                // Already exited or inaccessible.
            }
        }

        // Match the configured executable name first; fall back to the other known names in
        // case the configured entry or remote config is stale.
        var configuredName = Path.GetFileNameWithoutExtension(_configurationService.Config.GameExecutable);
        if (!string.IsNullOrWhiteSpace(configuredName))
        {
            killed += KillByName(configuredName);
        }

        foreach (var candidate in new[] { "Game", "D2", "Diablo II", "DiabloII", "Game.exe" })
        {
            var candidateNoExe = Path.GetFileNameWithoutExtension(candidate);
            // Names are compared without extension, and the configured name is skipped because it
            // was handled above.
            if (!string.Equals(candidateNoExe, configuredName, StringComparison.OrdinalIgnoreCase))
            {
                killed += KillByName(candidateNoExe);
            }
        }

        _ = _loggingService.LogInfoAsync("Launch", $"Terminate game processes requested (killed≈{killed}).");
    }

    /// <summary>
    /// Kills every listed process with that name that has not exited, disposing each one; a failure
    /// on one process is ignored and that process is not counted.
    /// </summary>
    private static int KillByName(string processName)
    {
        var count = 0;
        foreach (var process in Process.GetProcessesByName(processName))
        {
            try
            {
                using (process)
                {
                    if (!process.HasExited)
                    {
                        process.Kill(entireProcessTree: true);
                        count++;
                    }
                }
            }
            catch
            {
            }
        }
        return count;
    }

    /// <summary>
    /// Copies the current user settings into LaunchOptions, which formats them into arguments.
    /// </summary>
    private LaunchOptions GetLaunchOptions()
    {
        return new LaunchOptions
        {
            WindowMode = _configurationService.UserSettings.WindowMode,
            ThreeDfxRenderer = _configurationService.UserSettings.ThreeDfxRenderer,
            NoSound = _configurationService.UserSettings.NoSound
        };
    }
}
