/*
 * Downloads the configured news feed as JSON and returns its items. A blank URL returns an empty
 * list without sending a request.
 */
using System.Net.Http.Json;
using Launcher.Models;

namespace Launcher.Services;

/// <summary>
/// Loads the news feed. Any failure gives an empty list and a logged warning, so startup goes on.
/// </summary>
public sealed class NewsService : INewsService
{
    private readonly HttpClient _httpClient;
    private readonly IConfigurationService _configurationService;
    private readonly ILoggingService _loggingService;

    public NewsService(HttpClient httpClient, IConfigurationService configurationService, ILoggingService loggingService)
    {
        _httpClient = httpClient;
        _configurationService = configurationService;
        _loggingService = loggingService;
    }

    public async Task<IReadOnlyList<NewsItem>> LoadNewsAsync(CancellationToken cancellationToken = default)
    {
        var url = _configurationService.Config.NewsUrl;
        if (string.IsNullOrWhiteSpace(url))
        {
            return [];
        }

        try
        {
            var news = await _httpClient.GetFromJsonAsync<News>(url, cancellationToken).ConfigureAwait(false);
            // A null body and a null item list both give an empty list.
            return news?.NewsItems ?? [];
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            await _loggingService.LogWarningAsync("News", $"News could not be loaded: {ex.Message}").ConfigureAwait(false);
            return [];
        }
    }
}
