/*
 * Applies the saved window size from MainViewModel once the window source exists. On closing, it
 * asks the view model whether exit may proceed before storing the size. Both steps do nothing
 * unless DataContext is a MainViewModel.
 */
using System.ComponentModel;
using System.Windows;
using Launcher.UI.ViewModels;

namespace Launcher.UI;

/// <summary>
/// The launcher's window over MainViewModel. It restores and stores its size.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        if (DataContext is MainViewModel viewModel)
        {
            var (width, height, maximized) = viewModel.GetWindowSettings();
            // A zero or negative stored size leaves the XAML size in place.
            if (width > 0 && height > 0)
            {
                Width = width;
                Height = height;
            }

            if (maximized)
            {
                WindowState = WindowState.Maximized;
            }
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (DataContext is MainViewModel viewModel)
        {
            if (!viewModel.ConfirmAndPrepareExit())
            {
                // Returning early skips saving the size and skips base.OnClosing.
                e.Cancel = true;
                return;
            }

            // While the window is maximized or minimized, its actual size reflects that state.
            // RestoreBounds gives the normal size to reopen with.
            var size = WindowState == WindowState.Normal ? new Size(ActualWidth, ActualHeight) : RestoreBounds.Size;
            viewModel.SaveWindowSettings(size.Width, size.Height, WindowState == WindowState.Maximized);
        }

        base.OnClosing(e);
    }
}
