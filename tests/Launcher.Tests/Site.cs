/*
 * Builds a disposable environment for one test. It creates temporary folders for the web root, the
 * launcher and the installation, and starts a StandIn.WebServer on loopback. It writes a
 * config.json that points the launcher at that server and places an executable script in the
 * installation folder. The launcher's services share one HttpClient, whose Recorder handler logs
 * every request. Tests use Publish to put files and a manifest on the server, Install to pre-place
 * files, and Requests to inspect what was fetched. DisposeAsync kills started games, stops the
 * server and deletes the folders. The assembly attribute turns off test parallelization, which
 * keeps tests that set process-wide variables such as TMPDIR from overlapping.
 */
using System.Diagnostics;
using System.IO.Hashing;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Launcher.Models;
using Launcher.Services;
using Microsoft.AspNetCore.Builder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests;

/// <summary>
/// One test's world: the stand-in web server on a free loopback port over a temp folder, a
/// launcher folder with its config.json pointing there, an installation folder, and the services
/// composed as the launcher composes them.
/// </summary>
public sealed class Site : IAsyncDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("site").FullName;
    public string LauncherDir { get; } = Directory.CreateTempSubdirectory("launcher").FullName;
    public string InstallDir { get; } = Directory.CreateTempSubdirectory("install").FullName;
    /// <summary>
    /// "lg" plus eight hex digits of a new Guid, so every Site has a different executable name.
    /// </summary>
    public string GameExe { get; } = "lg" + Guid.NewGuid().ToString("N")[..8];
    public string BaseUrl { get; private set; } = "";
    /// <summary>
    /// Filled by Recorder under a lock, since downloads can send requests concurrently.
    /// </summary>
    public List<(string Url, RangeHeaderValue? Range)> Requests { get; } = [];
    public WebApplication? App { get; private set; }
    public ConfigurationService Config { get; private set; } = null!;
    public LaunchService Launch { get; private set; } = null!;
    public UpdateService Update { get; private set; } = null!;
    public RepairService Repair { get; private set; } = null!;
    public NewsService News { get; private set; } = null!;
    private readonly List<Process> _games = [];

    /// <summary>
    /// A caller may pass its own object to serialize as config.json. Otherwise the anonymous
    /// default below points every URL at this server.
    /// </summary>
    public static async Task<Site> StartAsync(object? config = null)
    {
        var site = new Site();
        // The server starts first because BaseUrl is known only after it binds its port.
        await site.StartServerAsync();
        File.WriteAllText(Path.Combine(site.LauncherDir, "config.json"), JsonSerializer.Serialize(config ?? new
        {
            ServerUrl = site.BaseUrl + "/client/",
            ManifestUrl = site.BaseUrl + "/client/manifest_v2.json",
            NewsUrl = site.BaseUrl + "/client/news.json",
            GameExecutable = site.GameExe,
            DefaultLaunchParameters = "-direct -txt",
            InstallationFolder = site.InstallDir
        }));
        // The stand-in game's script is what makes this folder the installation.
        File.WriteAllText(Path.Combine(site.InstallDir, site.GameExe), "#!/bin/sh\nsleep 60\n");
        // Marks the script executable for the owner and readable and executable for others, so
        // Process.Start can run it.
        File.SetUnixFileMode(Path.Combine(site.InstallDir, site.GameExe), (UnixFileMode)0b111_101_101);

        var logging = new LoggingService();
        // Configuration is initialized before the services that read it are built.
        site.Config = new ConfigurationService(site.LauncherDir);
        await site.Config.InitializeAsync();
        var crc = new Crc32Service();
        // One client serves downloads, the manifest and news, so Requests sees all of them.
        var http = new HttpClient(new Recorder(site.Requests));
        var download = new DownloadService(http, site.Config, crc, logging);
        var manifest = new ManifestService(http, site.Config);
        site.Launch = new LaunchService(site.Config, logging);
        // UpdateService receives the same LaunchService, which is how the queued-update test sees
        // the running game.
        site.Update = new UpdateService(manifest, crc, download, site.Config, logging, site.Launch);
        site.Repair = new RepairService(site.Config, manifest, crc, download, logging);
        site.News = new NewsService(http, site.Config, logging);
        return site;
    }

    /// <summary>
    /// Starts (or starts again, with no sessions) the server on a free port over Root.
    /// </summary>
    public async Task StartServerAsync(string? accounts = null)
    {
        // The accounts file is rewritten on every start, with an empty array when no list is
        // given.
        var file = Path.Combine(Root, "accounts.json");
        File.WriteAllText(file, accounts ?? "[]");
        if (App is not null)
        {
            await App.DisposeAsync();
        }

        // The first start asks for port 0 so the OS picks a free port. Restarts reuse BaseUrl, so
        // config.json and existing sessions keep their URLs.
        App = StandIn.WebServer.Create(Root, file, BaseUrl.Length > 0 ? BaseUrl : "http://127.0.0.1:0");
        await App.StartAsync();
        // The bound address, with its real port, is only available after StartAsync.
        BaseUrl = App.Urls.First();
    }

    /// <summary>
    /// Publishes files on the server and a manifest that lists them with their real checksums.
    /// </summary>
    public Manifest Publish(string version, params (string Path, string Content, string Language, bool InstallOnly)[] files)
    {
        var entries = files.Select(f =>
        {
            // Size, CRC-32 and SHA-256 are all taken from the same UTF-8 bytes. FileSize therefore
            // counts bytes, not characters.
            var bytes = Encoding.UTF8.GetBytes(f.Content);
            var path = System.IO.Path.Combine(Root, "client", "files", f.Path);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, bytes);
            return new ManifestFile
            {
                RemotePath = "files/" + f.Path,
                RelativePath = f.Path,
                FileSize = bytes.Length,
                Crc32 = Crc32.HashToUInt32(bytes).ToString("X8"),
                Sha256 = Convert.ToHexString(SHA256.HashData(bytes)),
                InstallOnly = f.InstallOnly,
                Language = f.Language
            };
        }).ToList();
        var manifest = new Manifest { Version = version, Files = entries };
        WriteManifest(manifest);
        return manifest;
    }

    /// <summary>
    /// Overwrites manifest_v2.json, which is the file the default ManifestUrl names. Tests can edit
    /// a returned manifest and write it back.
    /// </summary>
    public void WriteManifest(Manifest manifest) =>
        File.WriteAllText(System.IO.Path.Combine(Root, "client", "manifest_v2.json"), JsonSerializer.Serialize(manifest));

    public string Installed(string path) => System.IO.Path.Combine(InstallDir, path);

    public void Install(string path, string content)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Installed(path))!);
        File.WriteAllText(Installed(path), content);
    }

    /// <summary>
    /// Starts the stand-in game, as a player would, outside the launcher.
    /// </summary>
    public Process StartGame()
    {
        var game = Process.Start(Installed(GameExe))!;
        _games.Add(game);
        return game;
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var game in _games)
        {
            // A process that has already exited throws InvalidOperationException, which is
            // ignored.
            try { game.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
        }

        if (App is not null)
        {
            await App.DisposeAsync();
        }

        foreach (var dir in new[] { Root, LauncherDir, InstallDir })
        {
            // An IOException, such as one caused by a file still in use, is ignored so cleanup
            // never fails a test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Records each request's URL and Range header.
    /// </summary>
    private sealed class Recorder(List<(string, RangeHeaderValue?)> log) : DelegatingHandler(new SocketsHttpHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            lock (log)
            {
                log.Add((request.RequestUri!.ToString(), request.Headers.Range));
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
