/*
 * Wraps one news item for display: its fields are copied into read-only properties, and a command
 * hands the item's link to the URL opener that the caller supplies.
 */
using System;
using System.Windows.Input;
using Launcher.Core;
using Launcher.Models;

namespace Launcher.UI.ViewModels
{
    /// <summary>Single news entry with an opener command.</summary>
    public sealed class NewsItemViewModel
    {
        public string Title { get; }
        public string Date { get; }
        public string Description { get; }
        public string Link { get; }
        public bool HasLink { get; }

        public ICommand OpenLinkCommand { get; }

        public NewsItemViewModel(NewsItem item, Action<string> openUrl)
        {
            Title = item.Title;
            Date = item.Date;
            Description = item.Description;
            Link = item.Link;
            HasLink = !string.IsNullOrWhiteSpace(item.Link);
            // The second delegate returns HasLink, so the command is tied to a link that is not
            // null, empty or whitespace.
            OpenLinkCommand = new RelayCommand(() => openUrl(item.Link), () => HasLink);
        }
    }
}
