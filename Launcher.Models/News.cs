using System.Text.Json.Serialization;

namespace Launcher.Models;

/// <summary>
/// News feed containing announcements.
/// </summary>
public class News
{
    /// <summary>
    /// List of news items.
    /// </summary>
    [JsonPropertyName("NewsItems")]
    public List<NewsItem> NewsItems { get; set; } = [];
}
