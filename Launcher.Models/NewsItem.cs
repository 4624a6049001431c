using System.Text.Json.Serialization;

namespace Launcher.Models;

/// <summary>
/// Represents a news item.
/// </summary>
public class NewsItem
{
    /// <summary>
    /// News article title.
    /// </summary>
    [JsonPropertyName("Title")]
    public string Title { get; set; } = "";
    
    /// <summary>
    /// Publication date.
    /// </summary>
    [JsonPropertyName("Date")]
    public string Date { get; set; } = "";
    
    /// <summary>
    /// News article content.
    /// </summary>
    [JsonPropertyName("Description")]
    public string Description { get; set; } = "";
    
    /// <summary>
    /// URL to the full article.
    /// </summary>
    [JsonPropertyName("Link")]
    public string Link { get; set; } = "";
}
