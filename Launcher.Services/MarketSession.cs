using System.Net;
using System.Text.Json;

namespace Launcher.Services;

/// <summary>
/// The player's website session: signed in once, kept between launches in the per-user folder,
/// and asked at each launch for the code of the selected Market character. The password is only
/// sent, never stored. Requests are form POSTs with JSON answers; 401 is a wrong login or an
/// unknown session, 403 an account not verified, 429 too many attempts.
/// </summary>
public sealed class MarketSession
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    private readonly Func<string> _url;
    private readonly string _sessionFile;
    private string? _token;

    public MarketSession(Func<string> url, string? folder = null)
    {
        _url = url;
        folder ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BraveTra");
        _sessionFile = Path.Combine(folder, "web_session.json");
    }

    public bool IsConnected => _token is not null;

    public string DisplayName { get; private set; } = string.Empty;

    /// <summary>
    /// Config.MarketSessionUrl when set, else the website's /api/sesion.php.
    /// </summary>
    public static string BuildUrl(string marketSessionUrl, string websiteUrl) =>
        string.IsNullOrWhiteSpace(marketSessionUrl) ? websiteUrl.TrimEnd('/') + "/api/sesion.php" : marketSessionUrl;

    /// <summary>
    /// Restores the stored session; no file, no session.
    /// </summary>
    public void Load()
    {
        try
        {
            var stored = File.Exists(_sessionFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_sessionFile)) : null;
            _token = stored?.GetValueOrDefault("token") is { Length: > 0 } token ? token : null;
            DisplayName = stored?.GetValueOrDefault("name") ?? string.Empty;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            _token = null;
        }
    }

    public async Task<MarketWebError> LoginAsync(string user, string password)
    {
        var (error, answer) = await PostAsync(new() { ["action"] = "login", ["user"] = user, ["password"] = password }, CancellationToken.None).ConfigureAwait(false);
        if (error != MarketWebError.None)
        {
            return error == MarketWebError.SessionExpired ? MarketWebError.BadLogin : error;
        }

        var token = answer.TryGetProperty("token", out var t) ? t.GetString() : null;
        if (string.IsNullOrEmpty(token))
        {
            return MarketWebError.ServerError;
        }

        _token = token;
        DisplayName = answer.TryGetProperty("name", out var n) ? n.GetString() ?? user : user;
        Directory.CreateDirectory(Path.GetDirectoryName(_sessionFile)!);
        File.WriteAllText(_sessionFile, JsonSerializer.Serialize(new Dictionary<string, string> { ["token"] = token, ["name"] = DisplayName }));
        return MarketWebError.None;
    }

    /// <summary>
    /// Past the timeout the code is null. A session the website no longer knows is dropped.
    /// </summary>
    public async Task<MarketCodeResult> GetCodeAsync(TimeSpan timeout)
    {
        if (_token is null)
        {
            return new MarketCodeResult(MarketWebError.SessionExpired, null);
        }

        using var cts = new CancellationTokenSource(timeout);
        var (error, answer) = await PostAsync(new() { ["action"] = "code", ["token"] = _token }, cts.Token).ConfigureAwait(false);
        if (error == MarketWebError.SessionExpired)
        {
            Drop();
        }

        var code = error == MarketWebError.None && answer.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.String ? c.GetString() : null;
        return new MarketCodeResult(error, string.IsNullOrEmpty(code) ? null : code);
    }

    /// <summary>
    /// Tells the website, then drops the session whatever the answer.
    /// </summary>
    public async Task LogoutAsync()
    {
        if (_token is not null)
        {
            await PostAsync(new() { ["action"] = "logout", ["token"] = _token }, CancellationToken.None).ConfigureAwait(false);
        }

        Drop();
    }

    private void Drop()
    {
        _token = null;
        DisplayName = string.Empty;
        try { File.Delete(_sessionFile); } catch (IOException) { }
    }

    private async Task<(MarketWebError Error, JsonElement Answer)> PostAsync(Dictionary<string, string> fields, CancellationToken cancellationToken)
    {
        try
        {
            using var response = await Http.PostAsync(_url(), new FormUrlEncodedContent(fields), cancellationToken).ConfigureAwait(false);
            var error = response.StatusCode switch
            {
                HttpStatusCode.OK => MarketWebError.None,
                HttpStatusCode.Unauthorized => MarketWebError.SessionExpired,
                HttpStatusCode.Forbidden => MarketWebError.NotVerified,
                HttpStatusCode.TooManyRequests => MarketWebError.RateLimited,
                _ => MarketWebError.ServerError
            };
            if (error != MarketWebError.None)
            {
                return (error, default);
            }

            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            using var json = JsonDocument.Parse(body);
            return (MarketWebError.None, json.RootElement.Clone());
        }
        catch (JsonException)
        {
            return (MarketWebError.ServerError, default);
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
        {
            return (MarketWebError.Network, default);
        }
    }
}
