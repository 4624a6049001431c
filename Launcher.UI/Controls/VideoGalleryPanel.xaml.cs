/*
 * Exposes a bindable collection of video item view models and a caption for the play buttons to
 * the XAML. When a button is clicked, it starts playback of whichever item that button carries in
 * its Tag.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Launcher.UI.ViewModels;

namespace Launcher.UI.Controls;

public partial class VideoGalleryPanel : UserControl
{
    public static readonly DependencyProperty VideoItemsProperty = DependencyProperty.Register(
        nameof(VideoItems),
        typeof(ObservableCollection<VideoItemViewModel>),
        typeof(VideoGalleryPanel));

    public ObservableCollection<VideoItemViewModel> VideoItems
    {
        get => (ObservableCollection<VideoItemViewModel>)GetValue(VideoItemsProperty);
        set => SetValue(VideoItemsProperty, value);
    }

    /// <summary>
    /// Defaults to "▶ Play" when no caption is set or bound, so the buttons still show text.
    /// </summary>
    public static readonly DependencyProperty PlayLabelProperty = DependencyProperty.Register(
        nameof(PlayLabel),
        typeof(string),
        typeof(VideoGalleryPanel),
        new PropertyMetadata("▶ Play"));

    public string PlayLabel
    {
        get => (string)GetValue(PlayLabelProperty);
        set => SetValue(PlayLabelProperty, value);
    }

    public VideoGalleryPanel()
    {
        InitializeComponent();
    }

    private void OnPlayVideoClick(object sender, RoutedEventArgs e)
    {
        // Only a Button whose Tag holds a VideoItemViewModel triggers Play; any other sender or
        // Tag is ignored without error.
        if (sender is Button { Tag: VideoItemViewModel item })
            item.Play();
    }
}
