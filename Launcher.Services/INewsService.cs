/*
 * Contract to load the list of news items asynchronously, with cancellation.
 */
using Launcher.Models;

namespace Launcher.Services;

public interface INewsService
{
    Task<IReadOnlyList<NewsItem>> LoadNewsAsync(CancellationToken cancellationToken = default);
}
