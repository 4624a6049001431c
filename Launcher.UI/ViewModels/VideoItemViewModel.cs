/*
 * Holds one video's address and thumbnails for display, tracks whether it is selected, and exposes
 * a play action that passes the address to the caller's callback.
 */
using System;

namespace Launcher.UI.ViewModels
{
    /// <summary>Clickable video with a YouTube thumbnail and a play action.</summary>
    public sealed class VideoItemViewModel : Core.ViewModelBase
    {
        private bool _isSelected;

        public string Url { get; }
        public string ThumbnailUrl { get; }
        /// <summary>High-quality thumbnail (hqdefault instead of mqdefault).</summary>
        public string LargeThumbnailUrl { get; }
        public bool HasThumbnail { get; }
        public Action Play { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public VideoItemViewModel(string url, string thumbnailUrl, Action<string> onPlay)
        {
            Url = url;
            ThumbnailUrl = thumbnailUrl;
            // Only the /mqdefault.jpg segment is swapped, so a URL without it is kept unchanged,
            // and a null thumbnail gives null.
            LargeThumbnailUrl = thumbnailUrl?.Replace("/mqdefault.jpg", "/hqdefault.jpg");
            HasThumbnail = !string.IsNullOrWhiteSpace(thumbnailUrl);
            // Captures the url parameter, so Play sends the constructor's address.
            Play = () => onPlay(url);
        }
    }
}
