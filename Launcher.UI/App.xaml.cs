using System.Windows;
using Launcher.Services;
using Launcher.UI.Localization;
using Launcher.UI.ViewModels;

namespace Launcher.UI;

/// <summary>
/// Starts the launcher: picks the UI language, composes the services, passes the web-login gate
/// and shows the main window.
/// </summary>
public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        UiStrings.Initialize(LanguageDetector.Detect());

        var logging = new LoggingService();
        var configuration = new ConfigurationService();
        var crc32 = new Crc32Service();
        var httpClient = new HttpClient();
        var download = new DownloadService(httpClient, configuration, crc32, logging);
        var manifest = new ManifestService(httpClient, configuration);
        var launch = new LaunchService(configuration, logging);
        var update = new UpdateService(manifest, crc32, download, configuration, logging, launch);
        var repair = new RepairService(configuration, manifest, crc32, download, logging);
        var news = new NewsService(httpClient, configuration, logging);
        var viewModel = new MainViewModel(configuration, launch, update, repair, news, new VideoService(), logging);

        // The gate window opens before any main window; ShutdownMode keeps its closing from
        // ending the application.
        if (!await viewModel.EnsureWebLoginAsync())
        {
            Shutdown();
            return;
        }

        var window = new MainWindow { DataContext = viewModel };
        MainWindow = window;
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        window.Loaded += (_, _) => viewModel.InitializeCommand.Execute(null);
        window.Show();
    }
}
