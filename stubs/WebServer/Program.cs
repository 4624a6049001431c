// Stand-in for the web server that the launcher reads and that this machine doesn't have: it
// serves a folder's files as they are (patch files, manifest, news, status JSON), answers the
// website's web-account endpoint from accounts.json, and listens on the game server's port for
// the status probes. Not the real server.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;

namespace StandIn;

/// <summary>
/// Usage: WebServer [folder] [port]. Defaults: the sample beside it, port 8080; port 4000 is
/// opened as well for the status probes.
/// </summary>
public static class WebServer
{
    public static async Task Main(string[] args)
    {
        var root = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample");
        var port = args.Length > 1 ? args[1] : "8080";
        var app = Create(root, Path.Combine(AppContext.BaseDirectory, "accounts.json"), $"http://127.0.0.1:{port}", "http://127.0.0.1:4000");
        await app.RunAsync();
    }

    /// <summary>
    /// Builds the server over root, with the web accounts of accountsFile, on the given URLs.
    /// Session tokens live in memory only, so a new server has forgotten them.
    /// </summary>
    public static WebApplication Create(string root, string accountsFile, params string[] urls)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        foreach (var url in urls)
        {
            app.Urls.Add(url);
        }

        var files = new PhysicalFileProvider(Path.GetFullPath(root));
        app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = files });
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = files,
            ServeUnknownFileTypes = true,
            DefaultContentType = "application/octet-stream"
        });

        var accounts = JsonSerializer.Deserialize<List<WebAccount>>(File.ReadAllText(accountsFile), new JsonSerializerOptions(JsonSerializerDefaults.Web)) ?? [];
        var sessions = new ConcurrentDictionary<string, WebAccount>();
        var failures = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        app.MapPost("/api/sesion.php", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string token = form["token"].ToString();
            switch (form["action"].ToString())
            {
                case "login":
                    string user = form["user"].ToString();
                    if (failures.GetValueOrDefault(user) >= 3)
                    {
                        return Results.StatusCode(StatusCodes.Status429TooManyRequests);
                    }

                    var account = accounts.FirstOrDefault(a => string.Equals(a.User, user, StringComparison.OrdinalIgnoreCase) && a.Password == form["password"].ToString());
                    if (account is null)
                    {
                        failures.AddOrUpdate(user, 1, (_, n) => n + 1);
                        return Results.Unauthorized();
                    }

                    failures.TryRemove(user, out _);
                    if (!account.Verified)
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    var newToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                    sessions[newToken] = account;
                    return Results.Json(new { token = newToken, name = account.Name });
                case "code":
                    return sessions.TryGetValue(token, out var owner)
                        ? Results.Json(new { code = string.IsNullOrEmpty(owner.Code) ? null : owner.Code })
                        : Results.Unauthorized();
                case "logout":
                    return sessions.TryRemove(token, out _) ? Results.Json(new { }) : Results.Unauthorized();
                default:
                    return Results.BadRequest();
            }
        });

        return app;
    }
}
