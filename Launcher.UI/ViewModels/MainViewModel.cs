/*
 * Backs the launcher's main window. It exposes settings, status text, progress, server lights,
 * news, videos, saved accounts and voice options as bindable properties, and it drives the update,
 * repair and launch flows through the injected services. InitializeAsync must run first: it loads
 * configuration and user settings, fills the lists, starts the server-status timer and ends with
 * the startup update, which is the step that turns IsClientReady on and so enables LaunchCommand.
 * Long work goes through RunOperationAsync, which owns one cancellation source and the IsBusy flag
 * that the command guards read. Three DispatcherTimers poll on the UI thread: the game process
 * every 2 s, server status every 25 s, and file integrity every 60 s while the game runs.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Launcher.Core;
using Launcher.Models;
using Launcher.Services;
using Launcher.UI.Dialogs;
using Launcher.UI.Localization;
using Launcher.Utils;

namespace Launcher.UI.ViewModels;

/// <summary>
/// Property setters run their side effects, such as saving settings, raising dependent properties
/// or refreshing command states, only when SetProperty returns true, so assigning a value the
/// property already holds does nothing more.
/// </summary>
public sealed class MainViewModel : ViewModelBase
{
    /// <summary>Opciones de tecla para los menús de Bnet Helper (valor, etiqueta).</summary>
    public sealed record VoiceKeyOption(string Name, string Label)
    {
        /// <summary>
        /// ToString returns Label so that a control showing the item without a template displays
        /// the localized text instead of the record's generated member listing.
        /// </summary>
        public override string ToString() => Label;
    }

    /// <summary>
    /// Full key list, including the "None" entry, filled once by BuildVoiceKeyOptions and bound to
    /// the toggle and team key pickers.
    /// </summary>
    public ObservableCollection<VoiceKeyOption> VoiceKeyOptions { get; } = [];
    /// <summary>
    /// Holds the same VoiceKeyOption instances without "None", so the push-to-talk picker offers no
    /// empty choice.
    /// </summary>
    public ObservableCollection<VoiceKeyOption> VoicePttKeyOptions { get; } = [];

    private readonly IConfigurationService _configurationService;
    private readonly ILaunchService _launchService;
    private readonly IUpdateService _updateService;
    private readonly IRepairService _repairService;
    private readonly INewsService _newsService;
    private readonly IVideoService _videoService;
    private readonly ILoggingService _loggingService;
    /// <summary>
    /// Created here rather than injected; its data is read from disk on the first LoadAccounts
    /// call.
    /// </summary>
    private readonly AccountStore _accountStore = new();
    /// <summary>
    /// Cancellation source of the operation RunOperationAsync is running, and null when idle.
    /// CancelOperation cancels it, and starting a new operation cancels the previous one before
    /// replacing it.
    /// </summary>
    private CancellationTokenSource? _operationCts;

    private string _installationFolder = string.Empty;
    private bool _windowMode;
    private bool _threeDfxRenderer;
    private bool _noSound;
    /// <summary>
    /// These texts show until InitializeAsync computes the real preview, status and installed
    /// version.
    /// </summary>
    private string _launchCommandPreview = "Game.exe";
    private string _statusMessage = "Ready";
    private string _gameVersion = "Unknown";
    private bool _isBusy;
    private bool _isClientReady;
    private bool _isGameRunning;
    private bool _hasQueuedUpdate;
    private bool _isApplyingQueuedUpdate;
    private double _overallProgress;
    private string _currentFile = string.Empty;
    private string _downloadSpeedText = "0 B/s";
    private string _remainingFilesText = "0 files";
    private string _estimatedTimeText = "--:--";
    private string _expandedVideoUrl = string.Empty;
    private ImageSource? _backgroundImage;
    private bool _hasBackgroundImage;
    /// <summary>
    /// Runs only after a launch: StartIntegrityMonitor starts it, and it stops itself once the game
    /// process is gone or a check finds modified files.
    /// </summary>
    private readonly DispatcherTimer _integrityTimer = new();
    /// <summary>
    /// Started at the end of InitializeAsync, after the first status refresh has completed.
    /// </summary>
    private readonly DispatcherTimer _serverStatusTimer = new();
    /// <summary>
    /// Started in the constructor and stopped only by PrepareForExit, so the game-running state is
    /// polled even before initialization.
    /// </summary>
    private readonly DispatcherTimer _gameRunningTimer = new();
    /// <summary>
    /// Cancels the background task that waits for the current game process; a new source replaces
    /// it on each launch.
    /// </summary>
    private CancellationTokenSource? _gameWatchCts;
    /// <summary>
    /// Re-entrancy guard: a tick that arrives while an earlier async check is still awaiting
    /// returns at once.
    /// </summary>
    private bool _integrityCheckRunning;
    private Brush _chileServerStatusBrush = Brushes.Red;
    private Brush _usaServerStatusBrush = Brushes.Red;
    private Brush _europeServerStatusBrush = Brushes.Red;
    private Brush _testServerStatusBrush = Brushes.Red;
    /// <summary>
    /// This default is replaced by the constructor's value and then by Config.ClientVersion in
    /// InitializeAsync.
    /// </summary>
    private string _clientVersion = "3.3";
    /// <summary>
    /// The em dash is the placeholder shown while the counters are unknown or invalid.
    /// </summary>
    private string _playersText = "—";
    private string _gamesText = "—";
    private bool _onlineDataAvailable;
    /// <summary>
    /// Created lazily by EnsureMarketSession and then kept for the lifetime of the view model.
    /// </summary>
    private MarketSession? _marketSession;
    /// <summary>
    /// True while a logout is in progress; it disables DisconnectMarketCommand so a second logout
    /// cannot start meanwhile.
    /// </summary>
    private bool _marketBusy;
    private AccountItemViewModel? _selectedAccount;
    /// <summary>
    /// Set while LoadAccounts rebuilds the list, so the SelectedAccount assignment made during the
    /// rebuild is not written back to the store.
    /// </summary>
    private bool _loadingAccounts;
    /// <summary>
    /// Holds a lowercase code; the radio buttons set "esp" or "eng". It stays empty until
    /// InitializeAsync reads the setting.
    /// </summary>
    private string _gameLanguage = "";
    /// <summary>
    /// Voice settings read from the installation folder. It is null when no folder is set or the
    /// folder does not exist; every voice property then returns a default and ignores writes.
    /// </summary>
    private VoiceSettingsFile? _voice;
    private VideoItemViewModel? _selectedVideo;
    /// <summary>
    /// Gate for WebsiteUrl, set once InitializeAsync has loaded the configuration.
    /// </summary>
    private bool _websiteReady;

    public ObservableCollection<NewsItemViewModel> NewsItems { get; }
    public ObservableCollection<VideoItemViewModel> VideoItems { get; }
    public UiStrings Strings => UiStrings.Current;
    public string LauncherVersion { get; }

    public string ClientVersion
    {
        get => _clientVersion;
        private set => SetProperty(ref _clientVersion, value);
    }

    public string InstallationFolder
    {
        get => _installationFolder;
        set
        {
            if (SetProperty(ref _installationFolder, value))
            {
                // Write-through: the folder goes into the user settings, a save starts without
                // being awaited (SaveSettingsAsync logs any failure), and the launch preview is
                // rebuilt by the launch service.
                _configurationService.UserSettings.InstallationFolder = value;
                _ = SaveSettingsAsync();
                UpdateLaunchPreview();
            }
        }
    }

    public bool WindowMode
    {
        get => _windowMode;
        set
        {
            if (SetProperty(ref _windowMode, value))
            {
                // Window mode and the 3dfx renderer exclude each other: turning one on sets the
                // other to false through that property's setter, which also saves. Example: if
                // both are stored as true, InitializeAsync assigns WindowMode = true first, which
                // writes ThreeDfxRenderer = false into the settings, so the next line reads false.
                if (value) ThreeDfxRenderer = false;
                _configurationService.UserSettings.WindowMode = value;
                _ = SaveSettingsAsync();
                UpdateLaunchPreview();
            }
        }
    }

    public bool ThreeDfxRenderer
    {
        get => _threeDfxRenderer;
        set
        {
            if (SetProperty(ref _threeDfxRenderer, value))
            {
                // Mirror of the rule in WindowMode. The nested setter only ever receives false, so
                // the two setters cannot call each other in a loop.
                if (value) WindowMode = false;
                _configurationService.UserSettings.ThreeDfxRenderer = value;
                _ = SaveSettingsAsync();
                UpdateLaunchPreview();
            }
        }
    }

    public bool NoSound
    {
        get => _noSound;
        set
        {
            if (SetProperty(ref _noSound, value))
            {
                _configurationService.UserSettings.NoSound = value;
                _ = SaveSettingsAsync();
                UpdateLaunchPreview();
            }
        }
    }

    /// <summary>True when the configuration publishes a test server gateway.</summary>
    public bool HasTestServer => !string.IsNullOrWhiteSpace(_configurationService.Config.TestGateway);

    /// <summary>"Main server" option of the radio pair.</summary>
    public bool ServerMain
    {
        // Reads the effective choice, so while the configuration has no test gateway the main
        // option shows as selected even if UseTestServer is stored as true.
        get => !UseTestServerEffective;
        set
        {
            // Only a true assignment acts. The radio button being unchecked sends false, and its
            // partner's true assignment does the switch.
            if (value)
            {
                SetTestServer(false);
            }
        }
    }

    /// <summary>"Test server" option of the radio pair.</summary>
    public bool ServerTest
    {
        get => UseTestServerEffective;
        set
        {
            if (value)
            {
                SetTestServer(true);
            }
        }
    }

    /// <summary>Test server is only effective while the configuration still publishes a gateway.</summary>
    private bool UseTestServerEffective =>
        HasTestServer && _configurationService.UserSettings.UseTestServer;

    /// <summary>
    /// Always records that the user chose explicitly, which stops InitializeAsync from forcing the
    /// test-server default again. If the stored choice already matches, it only saves, so the
    /// ServerChoiceMade flag reaches disk, and raises no change or status. Otherwise both radio
    /// properties are raised again, since both derive from the same setting.
    /// </summary>
    private void SetTestServer(bool test)
    {
        _configurationService.UserSettings.ServerChoiceMade = true;
        if (_configurationService.UserSettings.UseTestServer == test)
        {
            _ = SaveSettingsAsync();
            return;
        }

        _configurationService.UserSettings.UseTestServer = test;
        OnPropertyChanged(nameof(ServerMain));
        OnPropertyChanged(nameof(ServerTest));
        _ = SaveSettingsAsync();
        StatusMessage = test ? Strings.ServerTestChosen : Strings.ServerMainChosen;
    }
    
    public bool GameLanguageSpanish
    {
        // Exact comparison with a lowercase code; InitializeAsync lowercases the stored value, so
        // a stored "ESP" still checks this option.
        get => _gameLanguage == "esp";
        set { if (value) SetGameLanguage("esp"); }
    }

    public bool GameLanguageEnglish
    {
        get => _gameLanguage == "eng";
        set { if (value) SetGameLanguage("eng"); }
    }

    /// <summary>
    /// Choosing the language already set does nothing. A change is stored and a save starts; then
    /// the update runs at once if UpdateCommand can execute (nothing busy and no queued update
    /// being applied), otherwise the status says the language applies later.
    /// </summary>
    private void SetGameLanguage(string code)
    {
        if (_gameLanguage == code)
        {
            return;
        }

        _gameLanguage = code;
        OnPropertyChanged(nameof(GameLanguageSpanish));
        OnPropertyChanged(nameof(GameLanguageEnglish));
        _configurationService.UserSettings.GameLanguage = code;
        _ = SaveSettingsAsync();

        // Goes through the command rather than calling UpdateAsync directly, so the same guard
        // that disables the button applies here.
        if (UpdateCommand.CanExecute(null))
        {
            UpdateCommand.Execute(null);
        }
        else
        {
            StatusMessage = Strings.GameLanguageLater;
        }
    }

    // ---- Bnet Helper (voz) ----
    public bool VoiceAvailable => _voice is not null;

    public int VoiceVolume
    {
        // Reads 100 when no voice settings are loaded.
        get => _voice?.Volume ?? 100;
        set
        {
            // Clamped before the comparison. Setting 250 stores 200, and a later 230 is clamped to
            // 200 too, so it is seen as unchanged and not saved again.
            var v = Math.Clamp(value, 0, 200);
            if (_voice is null || _voice.Volume == v)
            {
                return;
            }

            _voice.Volume = v;
            OnPropertyChanged(nameof(VoiceVolume));
            OnPropertyChanged(nameof(VoiceVolumeText));
            // Volume, open mic, team-only and list visibility are written by SaveVoiceSettings;
            // enabled, keys and threshold go through SaveVoiceBh.
            SaveVoiceSettings();
        }
    }

    /// <summary>
    /// Derived from VoiceVolume, e.g. 150 gives "150%"; setters raise it together with VoiceVolume.
    /// </summary>
    public string VoiceVolumeText => $"{VoiceVolume}%";

    public bool VoiceOpenMic
    {
        get => _voice?.OpenMic ?? false;
        set
        {
            if (_voice is null || _voice.OpenMic == value)
            {
                return;
            }

            _voice.OpenMic = value;
            OnPropertyChanged(nameof(VoiceOpenMic));
            SaveVoiceSettings();
        }
    }

    public bool VoiceTeamOnly
    {
        get => _voice?.TeamOnly ?? false;
        set
        {
            if (_voice is null || _voice.TeamOnly == value)
            {
                return;
            }

            _voice.TeamOnly = value;
            OnPropertyChanged(nameof(VoiceTeamOnly));
            SaveVoiceSettings();
        }
    }

    public bool VoiceShowList
    {
        // Defaults to true when no voice settings are loaded, unlike the other voice flags, which
        // default to false.
        get => _voice?.ShowList ?? true;
        set
        {
            if (_voice is null || _voice.ShowList == value)
            {
                return;
            }

            _voice.ShowList = value;
            OnPropertyChanged(nameof(VoiceShowList));
            SaveVoiceSettings();
        }
    }

    public string LaunchCommandPreview
    {
        get => _launchCommandPreview;
        private set => SetProperty(ref _launchCommandPreview, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string GameVersion
    {
        get => _gameVersion;
        private set
        {
            if (SetProperty(ref _gameVersion, value))
            {
                // VersionLabel is built from GameVersion, so its change is raised here, e.g.
                // prefix plus "Not installed" before the first install.
                OnPropertyChanged(nameof(VersionLabel));
            }
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                // The command guards read IsBusy, IsClientReady, IsGameRunning and
                // IsApplyingQueuedUpdate, so a change to any of these flags refreshes the command
                // states.
                RaiseCommandStates();
            }
        }
    }

    public bool IsClientReady
    {
        get => _isClientReady;
        private set
        {
            if (SetProperty(ref _isClientReady, value))
            {
                RaiseCommandStates();
            }
        }
    }

    public bool IsGameRunning
    {
        get => _isGameRunning;
        private set
        {
            if (SetProperty(ref _isGameRunning, value))
            {
                // While the game runs, the update button switches to queue-update wording and
                // RepairCommand turns disabled; both badges depend on this flag too.
                OnPropertyChanged(nameof(UpdateButtonLabel));
                OnPropertyChanged(nameof(UpdateButtonToolTip));
                OnPropertyChanged(nameof(ShowGameRunningBadge));
                OnPropertyChanged(nameof(StatusBadgesText));
                RaiseCommandStates();
            }
        }
    }

    public bool HasQueuedUpdate
    {
        get => _hasQueuedUpdate;
        private set
        {
            if (SetProperty(ref _hasQueuedUpdate, value))
            {
                OnPropertyChanged(nameof(ShowGameRunningBadge));
                OnPropertyChanged(nameof(StatusBadgesText));
            }
        }
    }

    public bool IsApplyingQueuedUpdate
    {
        get => _isApplyingQueuedUpdate;
        private set
        {
            if (SetProperty(ref _isApplyingQueuedUpdate, value))
            {
                RaiseCommandStates();
            }
        }
    }

    /// <summary>
    /// The badge shows when either the game runs or an update waits in the queue.
    /// </summary>
    public bool ShowGameRunningBadge => IsGameRunning || HasQueuedUpdate;

    public string StatusBadgesText
    {
        get
        {
            // Example: game running with an update queued gives the combined badge text, running
            // alone gives BadgeGameRunning, and neither gives an empty string.
            if (IsGameRunning && HasQueuedUpdate)
            {
                return Strings.BadgeGameAndQueue;
            }

            if (IsGameRunning)
            {
                return Strings.BadgeGameRunning;
            }

            if (HasQueuedUpdate)
            {
                return Strings.BadgeUpdateQueued;
            }

            return string.Empty;
        }
    }

    public string UpdateButtonLabel => IsGameRunning ? Strings.QueueUpdate : Strings.Update;

    public string UpdateButtonToolTip => IsGameRunning ? Strings.UpdateTipQueue : Strings.UpdateTipNormal;

    public string VersionLabel => $"{Strings.VersionPrefix} {GameVersion}";

    public double OverallProgress
    {
        get => _overallProgress;
        private set => SetProperty(ref _overallProgress, value);
    }

    public string CurrentFile
    {
        get => _currentFile;
        private set => SetProperty(ref _currentFile, value);
    }

    public string DownloadSpeedText
    {
        get => _downloadSpeedText;
        private set => SetProperty(ref _downloadSpeedText, value);
    }

    public string RemainingFilesText
    {
        get => _remainingFilesText;
        private set => SetProperty(ref _remainingFilesText, value);
    }

    public string EstimatedTimeText
    {
        get => _estimatedTimeText;
        private set => SetProperty(ref _estimatedTimeText, value);
    }

    public string ExpandedVideoUrl
    {
        get => _expandedVideoUrl;
        set
        {
            // IsVideoExpanded derives from this URL: an empty or whitespace URL collapses the
            // player.
            if (SetProperty(ref _expandedVideoUrl, value))
            {
                OnPropertyChanged(nameof(IsVideoExpanded));
            }
        }
    }

    public bool IsVideoExpanded => !string.IsNullOrWhiteSpace(_expandedVideoUrl);

    public VideoItemViewModel? SelectedVideo
    {
        get => _selectedVideo;
        set
        {
            if (SetProperty(ref _selectedVideo, value))
            {
                // Marks only the item that is the same instance as the new selection; a null
                // selection clears every flag.
                foreach (var video in VideoItems)
                {
                    video.IsSelected = ReferenceEquals(video, value);
                }
            }
        }
    }

    /// <summary>
    /// Assigned in the constructor; null! only satisfies nullable analysis until then.
    /// </summary>
    public RelayCommand PlaySelectedVideoCommand { get; private set; } = null!;

    public ImageSource? BackgroundImage
    {
        get => _backgroundImage;
        private set => SetProperty(ref _backgroundImage, value);
    }

    public bool HasBackgroundImage
    {
        get => _hasBackgroundImage;
        private set => SetProperty(ref _hasBackgroundImage, value);
    }

    public Brush ChileServerStatusBrush
    {
        get => _chileServerStatusBrush;
        private set => SetProperty(ref _chileServerStatusBrush, value);
    }

    public Brush UsaServerStatusBrush
    {
        get => _usaServerStatusBrush;
        private set => SetProperty(ref _usaServerStatusBrush, value);
    }

    public Brush EuropeServerStatusBrush
    {
        get => _europeServerStatusBrush;
        private set => SetProperty(ref _europeServerStatusBrush, value);
    }

    public Brush TestServerStatusBrush
    {
        get => _testServerStatusBrush;
        private set => SetProperty(ref _testServerStatusBrush, value);
    }

    public string PlayersText
    {
        get => _playersText;
        private set => SetProperty(ref _playersText, value);
    }

    public string GamesText
    {
        get => _gamesText;
        private set => SetProperty(ref _gamesText, value);
    }

    public bool OnlineDataAvailable
    {
        get => _onlineDataAvailable;
        private set => SetProperty(ref _onlineDataAvailable, value);
    }

    public ObservableCollection<AccountItemViewModel> Accounts { get; } = [];

    public AccountItemViewModel? SelectedAccount
    {
        get => _selectedAccount;
        set
        {
            if (SetProperty(ref _selectedAccount, value))
            {
                OnPropertyChanged(nameof(SelectedAccountLabel));
                if (!_loadingAccounts)
                {
                    // Persists the choice unless LoadAccounts is rebuilding the list. A null value
                    // or the manual-login entry passes a null id. Store errors are ignored, so a
                    // failed save never blocks the selection.
                    try { _accountStore.Select(value?.Model?.Id); } catch { }
                }

                // Edit and delete need a saved account, so selecting the manual-login entry
                // disables both.
                EditAccountCommand.RaiseCanExecuteChanged();
                DeleteAccountCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string SelectedAccountLabel => _selectedAccount?.DisplayName ?? Strings.ManualLogin;

    public bool ShowMarketWeb => _configurationService.Config.MarketNote;

    /// <summary>
    /// False until EnsureMarketSession has created a session, and afterwards whatever the session
    /// reports.
    /// </summary>
    public bool MarketConnected => _marketSession is not null && _marketSession.IsConnected;

    public bool ShowMarketNote => _configurationService.Config.MarketNote && !MarketConnected;

    public bool ShowMarketNoteShort => _configurationService.Config.MarketNote && !MarketConnected;

    public string MarketWebStatus =>
        MarketConnected
            ? string.Format(Strings.MarketWebConnectedAs, _marketSession!.DisplayName)
            : Strings.MarketWebNotConnected;

    /// <summary>
    /// Raises every market-derived property and both command states; it is called after the login
    /// dialogs, after a logout and after a session expiry.
    /// </summary>
    private void RefreshMarketState()
    {
        OnPropertyChanged(nameof(ShowMarketWeb));
        OnPropertyChanged(nameof(MarketConnected));
        OnPropertyChanged(nameof(MarketWebStatus));
        OnPropertyChanged(nameof(ShowMarketNote));
        OnPropertyChanged(nameof(ShowMarketNoteShort));
        ConnectMarketCommand?.RaiseCanExecuteChanged();
        DisconnectMarketCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Builds the session on first use and calls Load, which restores any stored session before the
    /// first IsConnected check. The URL is passed as a delegate, so it is computed from the
    /// configuration each time the session invokes it, not once here.
    /// </summary>
    private MarketSession EnsureMarketSession()
    {
        if (_marketSession is null)
        {
            _marketSession = new MarketSession(
                () => MarketSession.BuildUrl(
                    _configurationService.Config.MarketSessionUrl,
                    _configurationService.Config.WebsiteUrl));
            _marketSession.Load();
        }

        return _marketSession;
    }

    public RelayCommand ConnectMarketCommand { get; private set; } = null!;

    public AsyncRelayCommand DisconnectMarketCommand { get; private set; } = null!;

    /// <summary>
    /// Optional login started from the market panel. The dialog receives the session's LoginAsync;
    /// its result is not inspected, and the market state is refreshed whatever the outcome.
    /// </summary>
    private void ConnectMarket()
    {
        var session = EnsureMarketSession();
        new WebLoginDialog(
            Strings,
            (user, password) => session.LoginAsync(user, password),
            WebRegisterUrl(),
            false)
        {
            Owner = DialogOwner()
        }.ShowDialog();

        RefreshMarketState();
    }

    /// <summary>
    /// Trailing slashes are trimmed before the path is appended, so a website URL ending in "/"
    /// does not produce a double slash.
    /// </summary>
    private string WebRegisterUrl() =>
        _configurationService.Config.WebsiteUrl.TrimEnd('/') + "/foro/registro.php";

    /// <summary>Gate before updating or launching: the website session must be
    /// connected. Shows the login dialog until the user signs in. The session
    /// persists between launches, so this only prompts when it is actually
    /// needed.</summary>
    public async Task<bool> EnsureWebLoginAsync()
    {
        // Returns true without prompting in three cases: MarketNote is off, the restored session
        // is already connected, or any step throws, which the catch below handles.
        try
        {
            await _configurationService.InitializeAsync().ConfigureAwait(true);

            if (!_configurationService.Config.MarketNote)
            {
                return true;
            }

            var session = EnsureMarketSession();
            if (session.IsConnected)
            {
                return true;
            }

            return ShowRequiredWebLogin();
        }
        catch
        {
            // Unable to check (offline / manifest issue): do not block the user.
            return true;
        }
    }

    /// <summary>
    /// Returns true only when the dialog closes with a true result and the session is actually
    /// connected, so closing the window after a failed login yields false. The owner is set only
    /// for a visible main window, because WPF rejects an owner window that has never been shown.
    /// </summary>
    private bool ShowRequiredWebLogin()
    {
        var session = EnsureMarketSession();
        var dialog = new WebLoginGateWindow(
            Strings,
            (user, password) => session.LoginAsync(user, password),
            WebRegisterUrl());
        var owner = DialogOwner();
        if (owner is not null && owner.IsVisible)
        {
            dialog.Owner = owner;
        }

        var ok = dialog.ShowDialog() == true && session.IsConnected;
        RefreshMarketState();
        return ok;
    }

    /// <summary>
    /// _marketBusy disables the command while the logout runs. The finally clears it and refreshes
    /// the state even if the logout throws; the exception still propagates to the caller.
    /// </summary>
    private async Task DisconnectMarketAsync()
    {
        _marketBusy = true;
        DisconnectMarketCommand?.RaiseCanExecuteChanged();
        try
        {
            var session = EnsureMarketSession();
            await session.LogoutAsync().ConfigureAwait(true);
        }
        finally
        {
            _marketBusy = false;
            RefreshMarketState();
        }
    }

    /// <summary>
    /// Returns null without contacting the site when the session is not connected. Otherwise it
    /// waits up to 6 s for a code. On an expired session it refreshes the market bindings and
    /// informs the user; in every case it returns the result's Code as is, which may be null.
    /// </summary>
    private async Task<string?> FetchMarketCodeAsync()
    {
        var session = EnsureMarketSession();

        if (!session.IsConnected)
        {
            return null;
        }

        StatusMessage = Strings.MarketWebLaunching;

        var result = await session.GetCodeAsync(TimeSpan.FromSeconds(6)).ConfigureAwait(true);
        if (result.Error == MarketWebError.SessionExpired)
        {
            RefreshMarketState();
            MessageBox.Show(
                Strings.MarketWebExpired,
                Strings.MarketWebTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        return result.Code;
    }

    public RelayCommand AddAccountCommand { get; }
    public RelayCommand EditAccountCommand { get; }
    public RelayCommand DeleteAccountCommand { get; }

    /// <summary>
    /// Every item gets the same localized labels; a null account produces the manual-login entry.
    /// </summary>
    private AccountItemViewModel MakeAccountItem(SavedAccount? account) =>
        new(account, Strings.ManualLogin, Strings.PasswordSavedBadge, Strings.AskPasswordBadge);

    /// <summary>
    /// Rebuilds the list from the store with the manual-login entry always first, then selects the
    /// account whose Id equals selectId, or the manual entry when none matches. Only the very first
    /// call (null id and an empty list) reads the store from disk and restores its stored
    /// selection; later calls reuse the data in memory.
    /// </summary>
    private void LoadAccounts(string? selectId = null)
    {
        _loadingAccounts = true;
        try
        {
            if (selectId is null && Accounts.Count == 0)
            {
                _accountStore.Load();
                selectId = _accountStore.Data.SelectedId;
            }

            Accounts.Clear();
            var manual = MakeAccountItem(null);
            Accounts.Add(manual);
            var selected = manual;

            foreach (var account in _accountStore.Data.Accounts)
            {
                var item = MakeAccountItem(account);
                Accounts.Add(item);
                if (account.Id == selectId)
                {
                    selected = item;
                }
            }

            // The single assignment happens while _loadingAccounts is still true, so it does not
            // call _accountStore.Select.
            SelectedAccount = selected;
        }
        finally
        {
            _loadingAccounts = false;
        }
    }

    /// <summary>
    /// May return null when there is no application or main window; the dialogs then open without
    /// an owner.
    /// </summary>
    private static Window? DialogOwner() => System.Windows.Application.Current?.MainWindow;

    private void AddAccount()
    {
        // The password is passed only when Remember is checked; otherwise null is stored, and
        // PrepareAutoLogin will prompt at launch. The list is rebuilt with the new account
        // selected.
        var dialog = new AccountDialog(Strings, Strings.AddAccount, false) { Owner = DialogOwner() };
        if (dialog.ShowDialog() == true)
        {
            var added = _accountStore.Add(dialog.AliasText, dialog.NameText,
                dialog.Remember ? dialog.PasswordText : null);
            LoadAccounts(added.Id);
        }
    }

    private void EditAccount()
    {
        var account = _selectedAccount?.Model;
        if (account is null)
        {
            return;
        }

        // The dialog is prefilled, and HasPassword tells it a password already exists.
        // KeepExistingPassword counts only with Remember checked, so unchecking Remember passes
        // null and false.
        var dialog = new AccountDialog(Strings, Strings.EditAccount, false, account.Alias, account.Name, account.HasPassword)
        {
            Owner = DialogOwner()
        };
        if (dialog.ShowDialog() == true)
        {
            _accountStore.Update(account, dialog.AliasText, dialog.NameText,
                dialog.Remember ? dialog.PasswordText : null,
                dialog.Remember && dialog.KeepExistingPassword);
            LoadAccounts(account.Id);
        }
    }

    private void DeleteAccount()
    {
        var account = _selectedAccount?.Model;
        if (account is null)
        {
            return;
        }

        var answer = MessageBox.Show(
            string.Format(Strings.ConfirmDeleteAccount, account.DisplayName),
            Strings.ExitTitle,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);
        if (answer == MessageBoxResult.Yes)
        {
            _accountStore.Remove(account);
            // A non-null id skips reading the store again, and the manual entry is selected when
            // no remaining account Id matches.
            LoadAccounts(string.Empty);
        }
    }

    /// <summary>Resolves the auto-login credentials from the selected saved
    /// account, prompting for the password when none was saved. Returns false
    /// when the user cancels the password prompt.</summary>
    private bool PrepareAutoLogin(out string? account, out string? password)
    {
        // Both outputs start as null, so the manual-login entry returns true with no credentials
        // and the game starts without auto-login.
        account = null;
        password = null;

        var selected = _selectedAccount?.Model;
        if (selected is null)
        {
            return true;
        }

        // With no saved password, the dialog opened with its third argument set to true asks for
        // one, and cancelling it aborts the launch. With Remember checked the password is stored
        // and saved, and the list is rebuilt with the same account selected again.
        var saved = _accountStore.GetPassword(selected);
        if (saved is null)
        {
            var dialog = new AccountDialog(
                Strings,
                string.Format(Strings.PasswordPrompt, selected.DisplayName),
                true)
            {
                Owner = DialogOwner()
            };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            saved = dialog.PasswordText;
            if (dialog.Remember)
            {
                _accountStore.SetPassword(selected, saved);
                _accountStore.Save();
                LoadAccounts(selected.Id);
            }
        }

        // The login uses Name, not the alias shown in the list.
        account = selected.Name;
        password = saved;
        return true;
    }

    public AsyncRelayCommand LaunchCommand { get; }
    public AsyncRelayCommand UpdateCommand { get; }
    public AsyncRelayCommand RepairCommand { get; }
    public RelayCommand CancelCommand { get; }
    public AsyncRelayCommand BrowseFolderCommand { get; }
    public RelayCommand OpenDiscordCommand { get; }
    public string WebsiteUrl
    {
        // Empty until the config resolves, so the header hyperlink only lights up
        // once commands are available.
        get => _websiteReady ? _configurationService.Config.WebsiteUrl : string.Empty;
    }

    public RelayCommand OpenWebsiteCommand { get; }
    public RelayCommand OpenDonateCommand { get; }
    public RelayCommand OpenWhatsAppCommand { get; }
    public RelayCommand OpenWikiCommand { get; }
    public RelayCommand OpenForumCommand { get; }
    public RelayCommand CloseExpandedVideoCommand { get; }
    public AsyncRelayCommand InitializeCommand { get; }

    public MainViewModel(
        IConfigurationService configurationService,
        ILaunchService launchService,
        IUpdateService updateService,
        IRepairService repairService,
        INewsService newsService,
        IVideoService videoService,
        ILoggingService loggingService)
    {
        _configurationService = configurationService;
        _launchService = launchService;
        _updateService = updateService;
        _repairService = repairService;
        _newsService = newsService;
        _videoService = videoService;
        _loggingService = loggingService;

        LauncherVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
        ClientVersion = "1.13c";
        NewsItems = [];
        VideoItems = [];
        BuildVoiceKeyOptions();

        // LaunchCommand checks only IsClientReady. UpdateCommand stays enabled while the game
        // runs, because the update is then queued, whereas RepairCommand is disabled.
        LaunchCommand = new AsyncRelayCommand(LaunchAsync, () => IsClientReady);
        UpdateCommand = new AsyncRelayCommand(UpdateAsync, () => !IsBusy && !IsApplyingQueuedUpdate);
        RepairCommand = new AsyncRelayCommand(RepairAsync, () => !IsBusy && !IsGameRunning && !IsApplyingQueuedUpdate);
        CancelCommand = new RelayCommand(CancelOperation, () => IsBusy);
        BrowseFolderCommand = new AsyncRelayCommand(BrowseFolderAsync, () => !IsBusy);
        OpenDiscordCommand = new RelayCommand(() => OpenUrl(_configurationService.Config.DiscordUrl));
        OpenWebsiteCommand = new RelayCommand(() => OpenUrl(_configurationService.Config.WebsiteUrl));
        OpenDonateCommand = new RelayCommand(() => OpenUrl(_configurationService.Config.DonateUrl));
        OpenWhatsAppCommand = new RelayCommand(() => OpenUrl(_configurationService.Config.WhatsAppUrl));
        OpenWikiCommand = new RelayCommand(() => OpenUrl(_configurationService.Config.WikiUrl));
        OpenForumCommand = new RelayCommand(() => OpenUrl(_configurationService.Config.ForumUrl));
        CloseExpandedVideoCommand = new RelayCommand(() => ExpandedVideoUrl = string.Empty);
        PlaySelectedVideoCommand = new RelayCommand(() =>
        {
            if (SelectedVideo is not null)
            {
                ExpandedVideoUrl = SelectedVideo.Url;
            }
        });
        // Lets the view start InitializeAsync through a command binding.
        InitializeCommand = new AsyncRelayCommand(InitializeAsync);

        AddAccountCommand = new RelayCommand(AddAccount);
        ConnectMarketCommand = new RelayCommand(ConnectMarket);
        // This guard reads MarketConnected and _marketBusy; RefreshMarketState and
        // DisconnectMarketAsync raise its CanExecuteChanged.
        DisconnectMarketCommand = new AsyncRelayCommand(DisconnectMarketAsync, () => MarketConnected && !_marketBusy);
        EditAccountCommand = new RelayCommand(EditAccount, () => _selectedAccount?.Model is not null);
        DeleteAccountCommand = new RelayCommand(DeleteAccount, () => _selectedAccount?.Model is not null);

        _integrityTimer.Interval = TimeSpan.FromSeconds(60);
        _integrityTimer.Tick += async (_, _) => await IntegrityTimerTickAsync().ConfigureAwait(true);

        _serverStatusTimer.Interval = TimeSpan.FromSeconds(25);
        _serverStatusTimer.Tick += async (_, _) => await RefreshServerStatusesAsync().ConfigureAwait(true);

        // Keeps the queued-update label in sync when the game is started outside the
        // launcher (it may well be running when the launcher is opened).
        _gameRunningTimer.Interval = TimeSpan.FromSeconds(2);
        _gameRunningTimer.Tick += (_, _) => RefreshGameRunningState();
        // Each tick calls RefreshGameRunningState, which can also start the queued-update handling
        // when it sees the game stop.
        _gameRunningTimer.Start();
    }

    /// <summary>
    /// Order matters. Configuration loads first, since almost every later step reads Config or
    /// UserSettings; then come the settings-backed properties, voice, version, videos, accounts,
    /// news and the first server status. The startup update check runs last, and it alone sets
    /// IsClientReady, so an exception from an earlier awaited step leaves launch disabled and
    /// reaches the caller.
    /// </summary>
    public async Task InitializeAsync()
    {
        await _configurationService.InitializeAsync().ConfigureAwait(true);
        RefreshMarketState();

        var detectedPath = _launchService.DetectInstallationFolder();
        // A detected folder wins over the stored one; the stored setting is used only when
        // detection returns null.
        InstallationFolder = detectedPath ?? _configurationService.UserSettings.InstallationFolder;
        if (!string.IsNullOrWhiteSpace(detectedPath) &&
            !string.Equals(_configurationService.UserSettings.InstallationFolder, detectedPath, StringComparison.OrdinalIgnoreCase))
        {
            _configurationService.UserSettings.InstallationFolder = detectedPath;
            await SaveSettingsAsync().ConfigureAwait(true);
        }

        WindowMode = _configurationService.UserSettings.WindowMode;
        ThreeDfxRenderer = _configurationService.UserSettings.ThreeDfxRenderer;
        NoSound = _configurationService.UserSettings.NoSound;
        // An empty stored language takes ManifestSecurity.DefaultGameLanguage(). The field is set
        // directly instead of through SetGameLanguage, which would save and start an update.
        _gameLanguage = string.IsNullOrWhiteSpace(_configurationService.UserSettings.GameLanguage)
            ? ManifestSecurity.DefaultGameLanguage()
            : _configurationService.UserSettings.GameLanguage.ToLowerInvariant();
        OnPropertyChanged(nameof(GameLanguageSpanish));
        OnPropertyChanged(nameof(GameLanguageEnglish));

        // First run with a test gateway configured: default to the test server.
        // Once the user makes an explicit choice it is remembered.
        if (HasTestServer
            && _configurationService.Config.TestByDefault
            && !_configurationService.UserSettings.ServerChoiceMade
            && !_configurationService.UserSettings.UseTestServer)
        {
            // The stored flag is set directly, not through SetTestServer, so ServerChoiceMade
            // stays false and this default is not recorded as the user's choice.
            _configurationService.UserSettings.UseTestServer = true;
            await SaveSettingsAsync().ConfigureAwait(true);
        }

        // Raised here because HasTestServer and the radio pair derive from the configuration that
        // has just loaded.
        OnPropertyChanged(nameof(HasTestServer));
        OnPropertyChanged(nameof(ServerMain));
        OnPropertyChanged(nameof(ServerTest));
        // Needs the installation folder set above, because the voice files are read from that
        // folder.
        LoadVoiceSettings();
        GameVersion = string.IsNullOrWhiteSpace(_configurationService.UserSettings.InstalledVersion)
            ? "Not installed"
            : _configurationService.UserSettings.InstalledVersion;
        UpdateLaunchPreview();

        // The version shown comes from the loaded configuration and replaces the constructor's
        // value.
        ClientVersion = _configurationService.Config.ClientVersion;
        _websiteReady = true;
        OnPropertyChanged(nameof(WebsiteUrl));

        LoadVideoItems();
        LoadAccounts();
        // Restore the stored website session.
        EnsureMarketSession();
        RefreshMarketState();
        LoadBackgroundImage();
        await LoadNewsAsync().ConfigureAwait(true);
        // The first refresh completes before the 25 s timer starts, so the first tick comes a full
        // interval after it.
        await RefreshServerStatusesAsync().ConfigureAwait(true);
        _serverStatusTimer.Start();
        // Until this check succeeds IsClientReady stays false and LaunchCommand stays disabled.
        await CheckForUpdatesOnStartupAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Fetches the manifest, makes sure an installation folder is known, then runs the full update
    /// inside RunOperationAsync. A launcher self-update ends in restart and shutdown; otherwise
    /// IsClientReady becomes true only when the update action finished without an exception.
    /// Failures outside the operation, such as the manifest fetch, are caught below, logged and
    /// shown with the launch-disabled text.
    /// </summary>
    private async Task CheckForUpdatesOnStartupAsync()
    {
        IsClientReady = false;
        try
        {
            StatusMessage = Strings.CheckingUpdates;
            var manifest = await _updateService.CheckForUpdatesAsync().ConfigureAwait(true);

            // Second attempt at finding the folder: detection again, then the stored folder, but
            // only if it exists on disk.
            if (string.IsNullOrWhiteSpace(InstallationFolder))
            {
                var detected = _launchService.DetectInstallationFolder();
                if (!string.IsNullOrWhiteSpace(detected))
                {
                    InstallationFolder = detected;
                }
                else if (!string.IsNullOrWhiteSpace(_configurationService.UserSettings.InstallationFolder) &&
                         Directory.Exists(_configurationService.UserSettings.InstallationFolder))
                {
                    InstallationFolder = _configurationService.UserSettings.InstallationFolder;
                }
            }

            if (string.IsNullOrWhiteSpace(InstallationFolder))
            {
                // Without a folder the update is skipped and launch stays disabled; the manifest
                // version is still shown to the user.
                StatusMessage = "Server version: " + manifest.Version + " — game folder not detected (expected parent of Launcher).";
                IsClientReady = false;
                return;
            }
            // RunOperationAsync catches cancellation and errors without rethrowing, so this flag
            // is the only sign that the update completed.
            var updateOk = false;
            await RunOperationAsync("Updating", async token =>
            {
                var progress = new Progress<DownloadProgress>(UpdateDownloadStats);
                var verifyProgress = new Progress<(int Index, int Total, string Relative)>(report =>
                    StatusMessage = $"Verifying {report.Index}/{report.Total}: {report.Relative}");
                await _updateService.UpdateAsync(progress, verifyProgress, token).ConfigureAwait(true);
                GameVersion = manifest.Version;
                updateOk = true;
            }).ConfigureAwait(true);

            // Checked whether or not the update succeeded; the restart is started before the
            // application shuts down.
            if (_updateService.IsLauncherRestartRequired)
            {
                IsClientReady = false;
                _updateService.ApplyPendingLauncherUpdateAndRestart();
                StatusMessage = "Launcher updated. Restarting...";
                System.Windows.Application.Current.Shutdown();
                return;
            }

            if (updateOk)
            {
                IsClientReady = true;
                // If IsBusy is true at this point, the status of that operation is left in place.
                if (IsBusy)
                    return;
                StatusMessage = Strings.ReadyToLaunch;
            }
            else
            {
                IsClientReady = false;
                // Only a blank status or one starting with the operation names is replaced.
                // Example: "Updating cancelled." becomes the launch-disabled text, while an
                // exception message set by RunOperationAsync is kept.
                if (string.IsNullOrWhiteSpace(StatusMessage) || StatusMessage.StartsWith("Updating", StringComparison.OrdinalIgnoreCase) || StatusMessage.StartsWith("Queueing", StringComparison.OrdinalIgnoreCase))
                {
                    StatusMessage = Strings.LaunchDisabled;
                }
            }
        }
        catch (Exception ex)
        {
            IsClientReady = false;
            await _loggingService.LogErrorAsync("Update", "Startup update check failed.", ex).ConfigureAwait(true);
            StatusMessage = ex.Message + " — " + Strings.LaunchDisabled;
        }
    }

    /// <summary>
    /// Takes up to 24 non-blank URLs from VideoUrls, in order; the single VideoUrl is used only
    /// when that list yields none. Each item gets a thumbnail URL from the video service and
    /// PlayVideo as its play callback. The first item becomes selected, or null when there are no
    /// items.
    /// </summary>
    private void LoadVideoItems()
    {
        VideoItems.Clear();
        var configured = _configurationService.Config.VideoUrls
            .Where(url => !string.IsNullOrWhiteSpace(url))
            .Take(24)
            .ToList();
        if (configured.Count == 0 && !string.IsNullOrWhiteSpace(_configurationService.Config.VideoUrl))
        {
            configured.Add(_configurationService.Config.VideoUrl);
        }

        foreach (var url in configured)
        {
            var thumb = _videoService.GetYouTubeThumbnailUrl(url);
            VideoItems.Add(new VideoItemViewModel(url, thumb, PlayVideo));
        }

        SelectedVideo = VideoItems.FirstOrDefault();
    }

    /// <summary>
    /// Selects the first item with an equal URL, or null if none matches, and expands the player
    /// with the given URL even when no item matched.
    /// </summary>
    private void PlayVideo(string url)
    {
        SelectedVideo = VideoItems.FirstOrDefault(v => v.Url == url);
        ExpandedVideoUrl = url;
    }

    /// <summary>
    /// Prefers a local file resolved by BackgroundImageLoader, then a URL that IsRemoteUrl accepts;
    /// anything else clears the image. Any failure, such as an unreadable file or an invalid URI,
    /// also clears it and logs a warning without awaiting the log.
    /// </summary>
    private void LoadBackgroundImage()
    {
        try
        {
            var source = _configurationService.Config.BackgroundImage;
            var localPath = BackgroundImageLoader.ResolveLocalPath(source);
            BitmapImage image;
            if (!string.IsNullOrWhiteSpace(localPath))
            {
                image = LoadBitmapFromFile(localPath);
            }
            else if (BackgroundImageLoader.IsRemoteUrl(source))
            {
                image = LoadBitmapFromUri(new Uri(source));
            }
            else
            {
                HasBackgroundImage = false;
                BackgroundImage = null;
                return;
            }

            BackgroundImage = image;
            HasBackgroundImage = true;
        }
        catch (Exception ex)
        {
            HasBackgroundImage = false;
            BackgroundImage = null;
            _ = _loggingService.LogWarningAsync("UI", "Background image could not be loaded: " + ex.Message);
        }
    }

    /// <summary>Loads a local image fully into memory so the file is not kept open (e.g. full client update).</summary>
    private static BitmapImage LoadBitmapFromFile(string path)
    {
        var image = new BitmapImage();
        image.BeginInit();
        // CacheOption must be set between BeginInit and EndInit; with OnLoad the decoding happens
        // in EndInit. Freeze then makes the bitmap read-only and usable from other threads.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.UriSource = new Uri(path, UriKind.Absolute);
        image.EndInit();
        image.Freeze();
        return image;
    }

    private static BitmapImage LoadBitmapFromUri(Uri uri)
    {
        var image = new BitmapImage();
        image.BeginInit();
        // Frozen like the local image so it can be used from any thread, unless it is still
        // downloading, which a frozen image can't do; it then stays on the UI thread.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.UriSource = uri;
        image.EndInit();
        if (image.CanFreeze)
            image.Freeze();
        return image;
    }

    /// <summary>
    /// Runs a fixed sequence, and each step can stop the launch with a status message: a full
    /// integrity check, saved-account credentials, the website gate and code when MarketNote is on,
    /// the login pipe, and the process start. Success marks the game running and starts the
    /// integrity monitor and the exit watcher. Any exception is logged and shown, and the running
    /// state is polled again.
    /// </summary>
    private async Task LaunchAsync()
    {
        if (!IsClientReady)
        {
            StatusMessage = Strings.LaunchDisabled;
            return;
        }

        try
        {
            StatusMessage = "Checking files integrity...";
            // A full check here, while the 60 s timer runs the quicker one with fullCheck false. A
            // mismatch also kills any running game processes and disables launch.
            var integrity = await _updateService.VerifyIntegrityAsync(fullCheck: true).ConfigureAwait(true);
            if (!integrity.IsValid)
            {
                IsClientReady = false;
                _launchService.TerminateRunningGameProcesses();
                StatusMessage = $"Integrity mismatch detected ({integrity.InvalidFiles} file(s)). Run Update or Repair.";
                return;
            }

            // Credentials for auto-login, handed to the game through a per-launch pipe.
            if (!PrepareAutoLogin(out var account, out var password))
            {
                // Cancelling the password prompt is not an error: the status just returns to
                // ready.
                StatusMessage = Strings.ReadyToLaunch;
                return;
            }

            // With "MarketNote" enabled the website account must be connected before
            // playing; its code is handed to the client.
            string? token;
            if (_configurationService.Config.MarketNote)
            {
                // Short-circuit: the login dialog opens only when the session is not connected.
                if (!MarketConnected && !ShowRequiredWebLogin())
                {
                    StatusMessage = Strings.MarketWebGateTitle;
                    return;
                }

                token = await FetchMarketCodeAsync().ConfigureAwait(true);
                if (!MarketConnected)
                {
                    // The session expired mid-launch: ask for login once more and
                    // fetch the code with the new session.
                    if (!ShowRequiredWebLogin())
                    {
                        StatusMessage = Strings.MarketWebGateTitle;
                        return;
                    }

                    token = await FetchMarketCodeAsync().ConfigureAwait(true);
                }
            }
            else
            {
                // Without MarketNote a code is still requested when a session happens to be
                // connected; otherwise FetchMarketCodeAsync returns null without a request.
                token = await FetchMarketCodeAsync().ConfigureAwait(true);
            }

            // The pipe is started only when there is something to hand over; with neither an
            // account nor a code the game launches with a null pipe. LoginPipe.Start throwing
            // ArgumentException is shown as invalid account data, and LaunchGameAsync is also told
            // whether an account was supplied.
            string? pipe = null;
            if (account is not null || token is not null)
            {
                try
                {
                    pipe = LoginPipe.Start(account, password, token);
                }
                catch (ArgumentException)
                {
                    StatusMessage = Strings.AccountInvalid;
                    return;
                }
            }

            StatusMessage = "Launching game...";
            var process = await _launchService.LaunchGameAsync(pipe, account is not null).ConfigureAwait(true);
            // Set before the watcher starts, so that a later refresh sees a running-to-stopped
            // change and calls OnGameClosedAsync.
            IsGameRunning = true;
            StatusMessage = Strings.GameLaunched;
            StartIntegrityMonitor();
            WatchGameProcess(process);
        }
        catch (Exception ex)
        {
            await _loggingService.LogErrorAsync("Launch", "Failed to launch game.", ex).ConfigureAwait(true);
            StatusMessage = ex.Message;
            RefreshGameRunningState();
        }
    }

    /// <summary>
    /// Cancels the previous watcher, then waits on a thread-pool task: directly on the process when
    /// one was returned and is still alive, otherwise by polling IsGameProcessRunning every 1500
    /// ms. Once the wait ends, whether by exit, error or cancellation, it posts
    /// RefreshGameRunningState to the UI dispatcher, because ConfigureAwait(false) leaves the task
    /// off the UI thread.
    /// </summary>
    private void WatchGameProcess(Process? process)
    {
        _gameWatchCts?.Cancel();
        _gameWatchCts = new CancellationTokenSource();
        var token = _gameWatchCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                if (process is not null && !process.HasExited)
                {
                    await process.WaitForExitAsync(token).ConfigureAwait(false);
                }
                else
                {
                    while (!token.IsCancellationRequested && _launchService.IsGameProcessRunning())
                    {
                        await Task.Delay(1500, token).ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch { }

            await System.Windows.Application.Current.Dispatcher.InvokeAsync(RefreshGameRunningState);
        }, token);
    }

    /// <summary>
    /// Called every 2 s by the timer and after the watcher ends. Only a running-to-stopped change
    /// starts OnGameClosedAsync, without awaiting it; the first caller flips IsGameRunning, so this
    /// happens once per exit even though both paths poll. If the service throws, the game is
    /// treated as not running.
    /// </summary>
    private void RefreshGameRunningState()
    {
        try
        {
            var running = _launchService.IsGameProcessRunning();
            var wasRunning = IsGameRunning;
            IsGameRunning = running;
            SyncQueuedFlagFromService();

            if (wasRunning && !running)
            {
                _ = OnGameClosedAsync();
            }
        }
        catch
        {
            IsGameRunning = false;
        }
    }

    /// <summary>
    /// Copies the service's queue flag into HasQueuedUpdate and raises both badge properties again,
    /// even when the flag did not change.
    /// </summary>
    private void SyncQueuedFlagFromService()
    {
        HasQueuedUpdate = _updateService.HasPendingQueuedUpdate;
        OnPropertyChanged(nameof(ShowGameRunningBadge));
        OnPropertyChanged(nameof(StatusBadgesText));
    }

    /// <summary>
    /// A pending queued update is applied now that the game has exited. Otherwise the game-closed
    /// message is shown only while launching is still allowed, so an integrity or error status
    /// stays visible.
    /// </summary>
    private async Task OnGameClosedAsync()
    {
        if (IsApplyingQueuedUpdate)
        {
            return;
        }

        if (_updateService.HasPendingQueuedUpdate)
        {
            await ApplyQueuedUpdateAfterGameExitAsync().ConfigureAwait(true);
            return;
        }

        if (IsClientReady)
        {
            StatusMessage = Strings.GameClosed;
        }

        SyncQueuedFlagFromService();
    }

    /// <summary>
    /// Guarded against running twice and against a queue that is already empty. While applying,
    /// IsApplyingQueuedUpdate disables Update and Repair, and launch is disabled. A launcher update
    /// among the queued files ends in restart and shutdown. After a failure launch stays disabled;
    /// the finally resyncs HasQueuedUpdate from the service in every case.
    /// </summary>
    private async Task ApplyQueuedUpdateAfterGameExitAsync()
    {
        if (IsApplyingQueuedUpdate || !_updateService.HasPendingQueuedUpdate)
        {
            return;
        }

        try
        {
            IsApplyingQueuedUpdate = true;
            IsClientReady = false;
            StatusMessage = Strings.ApplyingQueued;
            await _updateService.ApplyPendingQueuedUpdateAsync().ConfigureAwait(true);

            if (_updateService.IsLauncherRestartRequired)
            {
                StatusMessage = Strings.QueuedApplied;
                _updateService.ApplyPendingLauncherUpdateAndRestart();
                System.Windows.Application.Current.Shutdown();
                return;
            }

            IsClientReady = true;
            HasQueuedUpdate = false;
            StatusMessage = Strings.QueuedApplied;
        }
        catch (Exception ex)
        {
            IsClientReady = false;
            await _loggingService.LogErrorAsync("Update", "Failed to apply queued update.", ex).ConfigureAwait(true);
            StatusMessage = ex.Message;
            SyncQueuedFlagFromService();
        }
        finally
        {
            IsApplyingQueuedUpdate = false;
            SyncQueuedFlagFromService();
        }
    }

    private void StartIntegrityMonitor()
    {
        // Repeated launches leave a timer that is already running as it is.
        if (!_integrityTimer.IsEnabled)
        {
            _integrityTimer.Start();
        }
    }

    private void StopIntegrityMonitor() => _integrityTimer.Stop();

    /// <summary>
    /// If no executable is configured, or no process has its name, the monitor stops itself;
    /// GetProcessesByName takes names without extension, so "Game.exe" is looked up as "Game".
    /// Otherwise the quick check runs, and a mismatch kills the game, disables launch and stops the
    /// monitor.
    /// </summary>
    private async Task IntegrityTimerTickAsync()
    {
        if (_integrityCheckRunning)
        {
            return;
        }

        try
        {
            _integrityCheckRunning = true;
            var exe = Path.GetFileNameWithoutExtension(_configurationService.Config.GameExecutable);
            if (string.IsNullOrWhiteSpace(exe) || Process.GetProcessesByName(exe).Length == 0)
            {
                StopIntegrityMonitor();
                return;
            }

            var integrity = await _updateService.VerifyIntegrityAsync(fullCheck: false).ConfigureAwait(true);
            if (!integrity.IsValid)
            {
                IsClientReady = false;
                _launchService.TerminateRunningGameProcesses();
                StatusMessage = $"Security: DLLs modified after update ({integrity.InvalidFiles}). Run Update or Repair.";
                StopIntegrityMonitor();
            }
        }
        catch (Exception ex)
        {
            // Nothing awaits this timer handler, so a failed check is logged and the next tick
            // checks again.
            _ = _loggingService.LogWarningAsync("Update", "Periodic integrity check failed: " + ex.Message);
        }
        finally
        {
            _integrityCheckRunning = false;
        }
    }

    /// <summary>
    /// Probes the three regional hosts one after another, colours each light green or red, probes
    /// the test gateway only when one is configured, then refreshes the online counters. Each probe
    /// gives up after 1200 ms, so three unreachable hosts add about 3.6 s before the counters are
    /// fetched. Without a gateway the test light keeps its last colour, red at first.
    /// </summary>
    private async Task RefreshServerStatusesAsync()
    {
        var cfg = _configurationService.Config;
        var chileOk = await CheckStatusHostAsync(cfg.StatusSouthAmerica, "203.0.113.10").ConfigureAwait(true);
        var usaOk = await CheckStatusHostAsync(cfg.StatusNorthAmerica, "203.0.113.11").ConfigureAwait(true);
        var europeOk = await CheckStatusHostAsync(cfg.StatusEurope, "203.0.113.12").ConfigureAwait(true);

        ChileServerStatusBrush = chileOk ? Brushes.LimeGreen : Brushes.Red;
        UsaServerStatusBrush = usaOk ? Brushes.LimeGreen : Brushes.Red;
        EuropeServerStatusBrush = europeOk ? Brushes.LimeGreen : Brushes.Red;

        if (HasTestServer)
        {
            var testOk = await CheckEndpointAsync(_configurationService.Config.TestGateway.Trim(), 4000).ConfigureAwait(true);
            TestServerStatusBrush = testOk ? Brushes.LimeGreen : Brushes.Red;
        }

        await RefreshOnlineCountsAsync().ConfigureAwait(true);
    }

    private Task<bool> CheckStatusHostAsync(string host, string fallback)
    {
        // A blank configured host falls back to the fixed host given by the caller; the port is
        // always 4000.
        var h = string.IsNullOrWhiteSpace(host) ? fallback : host.Trim();
        return CheckEndpointAsync(h, 4000);
    }

    // Short timeout so a down status endpoint does not stall the panel.
    private static readonly HttpClient StatusHttp = new() { Timeout = TimeSpan.FromSeconds(5) };

    /// <summary>Reads the online player/game counters from the website status endpoint.</summary>
    private async Task RefreshOnlineCountsAsync()
    {
        // Without StatusUrl, a path under WebsiteUrl is used. A relative or non-http(s) URL skips
        // the refresh and leaves the previous texts.
        var url = _configurationService.Config.StatusUrl;
        if (string.IsNullOrWhiteSpace(url))
        {
            url = _configurationService.Config.WebsiteUrl.TrimEnd('/') + "/api/estado.php";
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var statusUri) ||
            (statusUri.Scheme != Uri.UriSchemeHttps && statusUri.Scheme != Uri.UriSchemeHttp))
        {
            return;
        }

        try
        {
            using var json = System.Text.Json.JsonDocument.Parse(await StatusHttp.GetStringAsync(statusUri).ConfigureAwait(true));
            var root = json.RootElement;
            // A counter counts only if its JSON property is a number that fits Int32 and is not
            // negative. Example: {"jugadores": 12, "partidas": -1} shows 12 players and an em dash
            // for games, with OnlineDataAvailable false because both must be valid. GetInt32 below
            // is reached only after TryGetInt32 succeeded.
            var hasPlayers = root.TryGetProperty("jugadores", out var pj) && pj.ValueKind == System.Text.Json.JsonValueKind.Number && pj.TryGetInt32(out var players) && players >= 0;
            var hasGames = root.TryGetProperty("partidas", out var pg) && pg.ValueKind == System.Text.Json.JsonValueKind.Number && pg.TryGetInt32(out var games) && games >= 0;

            PlayersText = hasPlayers ? pj.GetInt32().ToString() : "—";
            GamesText = hasGames ? pg.GetInt32().ToString() : "—";
            OnlineDataAvailable = hasPlayers && hasGames;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or InvalidOperationException)
        {
            // Never stall the server-status panel over the online counters.
            PlayersText = "—";
            GamesText = "—";
            OnlineDataAvailable = false;
        }
    }

    /// <summary>
    /// Reports reachability through a TCP connect alone; nothing is sent. The connect races a 1200
    /// ms delay, and if the delay finishes first the method returns false and disposing the client
    /// abandons the attempt. Awaiting a finished connect rethrows its failure, which the catch
    /// turns into false.
    /// </summary>
    private static async Task<bool> CheckEndpointAsync(string host, int port)
    {
        try
        {
            using var client = new System.Net.Sockets.TcpClient();
            var connectTask = client.ConnectAsync(host, port);
            var timeoutTask = Task.Delay(TimeSpan.FromMilliseconds(1200));
            var completed = await Task.WhenAny(connectTask, timeoutTask).ConfigureAwait(false);
            if (completed != connectTask)
            {
                return false;
            }

            await connectTask.ConfigureAwait(false);
            return client.Connected;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The running game decides the mode. If it runs, the update is queued and the game and
    /// IsClientReady are left alone; if not, game processes are killed and launch is disabled
    /// during a normal update. After the update the manifest is read again for the version shown,
    /// and the queue flag is synced afterwards.
    /// </summary>
    private async Task UpdateAsync()
    {
        StopIntegrityMonitor();

        var queueMode = _launchService.IsGameProcessRunning();
        if (!queueMode)
        {
            _launchService.TerminateRunningGameProcesses();
            IsClientReady = false;
        }

        var updateOk = false;
        var opName = queueMode ? "Queueing update" : "Updating";
        await RunOperationAsync(opName, async token =>
        {
            var progress = new Progress<DownloadProgress>(UpdateDownloadStats);
            var verifyProgress = new Progress<(int Index, int Total, string Relative)>(report =>
                StatusMessage = $"Verifying {report.Index}/{report.Total}: {report.Relative}");
            await _updateService.UpdateAsync(progress, verifyProgress, token).ConfigureAwait(true);
            var manifest = await _updateService.CheckForUpdatesAsync(token).ConfigureAwait(true);
            GameVersion = manifest.Version;
            updateOk = true;
        }).ConfigureAwait(true);

        SyncQueuedFlagFromService();

        // Branches, in order: game running, update done and files queued gives UpdateQueued;
        // running with nothing queued gives the already-current text; a launcher replacement with
        // nothing queued restarts and shuts down; any other case enables launch only if the update
        // succeeded and then reloads the voice settings.
        if (queueMode && updateOk && _updateService.HasPendingQueuedUpdate)
        {
            StatusMessage = Strings.UpdateQueued;
        }
        else if (queueMode && updateOk && !_updateService.HasPendingQueuedUpdate)
        {
            StatusMessage = Strings.UpdateAlreadyCurrent;
        }
        else if (_updateService.IsLauncherRestartRequired && !_updateService.HasPendingQueuedUpdate)
        {
            IsClientReady = false;
            _updateService.ApplyPendingLauncherUpdateAndRestart();
            // Bnet Helper lives in the game folder and may have been updated too: refresh it.
            LoadVoiceSettings();
            StatusMessage = Strings.UpdateComplete;
            System.Windows.Application.Current.Shutdown();
        }
        else
        {
            IsClientReady = updateOk;
            if (updateOk)
            {
                // Bnet Helper lives in the game folder: refresh it after any update.
                LoadVoiceSettings();
                StatusMessage = Strings.UpdateComplete;
            }
        }
    }

    /// <summary>Last known launcher window size/state.</summary>
    public (double Width, double Height, bool Maximized) GetWindowSettings()
    {
        var us = _configurationService.UserSettings;
        return (us.WindowWidth, us.WindowHeight, us.WindowMaximized);
    }

    /// <summary>Persists the window size/state, write-through like every other setting.</summary>
    public void SaveWindowSettings(double width, double height, bool maximized)
    {
        try
        {
            var us = _configurationService.UserSettings;
            // Rounded to whole units, e.g. 1280.6 stores 1281; the save blocks on the async call,
            // and any failure is ignored.
            us.WindowWidth = Math.Round(width);
            us.WindowHeight = Math.Round(height);
            us.WindowMaximized = maximized;
            _configurationService.SaveUserSettingsAsync().GetAwaiter().GetResult();
        }
        catch
        {
        }
    }

    /// <summary>Confirms leaving while the game runs and tears down pending work.
    /// Returns false when the player chose to keep the launcher open.</summary>
    public bool ConfirmAndPrepareExit()
    {
        // Asks only when the game is known or detected to be running, and "No" keeps the launcher
        // open. After PrepareForExit has stopped the game, a queued update is applied
        // synchronously and a launcher self-update is started if one is needed; failures there are
        // ignored so closing always proceeds. Any other exception still prepares the exit and
        // allows closing.
        try
        {
            if (IsGameRunning || _launchService.IsGameProcessRunning())
            {
                var answer = MessageBox.Show(
                    Strings.ExitMessage,
                    Strings.ExitTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);
                if (answer != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            PrepareForExit();

            // A queued client update must be swapped while the game is down,
            // otherwise it would be applied on the next launch.
            if (_updateService.HasPendingQueuedUpdate)
            {
                try
                {
                    _updateService.ApplyPendingQueuedUpdateAsync().GetAwaiter().GetResult();
                    if (_updateService.IsLauncherRestartRequired)
                    {
                        _updateService.ApplyPendingLauncherUpdateAndRestart();
                    }
                }
                catch
                {
                }
            }

            return true;
        }
        catch
        {
            PrepareForExit();
            return true;
        }
    }

    /// <summary>Halts background work so nothing keeps touching the game folder
    /// after the window closes.</summary>
    public void PrepareForExit()
    {
        // Cancels the exit watcher and stops the integrity and game-running timers before killing
        // game processes. Setting IsGameRunning directly does not call OnGameClosedAsync, so no
        // queued update starts from here. All errors are ignored.
        try
        {
            _gameWatchCts?.Cancel();
            StopIntegrityMonitor();
            _gameRunningTimer.Stop();
            _launchService.TerminateRunningGameProcesses();
            IsGameRunning = false;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unlike an update, a repair always kills the game first. IsClientReady follows the result,
    /// and the English "Repair complete." set inside the action is then replaced by the localized
    /// text.
    /// </summary>
    private async Task RepairAsync()
    {
        StopIntegrityMonitor();
        _launchService.TerminateRunningGameProcesses();
        IsClientReady = false;
        var repairOk = false;
        await RunOperationAsync("Repairing", async token =>
        {
            var progress = new Progress<DownloadProgress>(UpdateDownloadStats);
            var verifyProgress = new Progress<(int Index, int Total, string Relative)>(report =>
                StatusMessage = $"Verifying {report.Index}/{report.Total}: {report.Relative}");
            await _repairService.RepairAsync(progress, verifyProgress, token).ConfigureAwait(true);
            StatusMessage = "Repair complete.";
            repairOk = true;
        }).ConfigureAwait(true);

        IsClientReady = repairOk;
        if (repairOk)
        {
            StatusMessage = Strings.RepairComplete;
        }
    }

    private async Task BrowseFolderAsync()
    {
        // Opens in the 32-bit Program Files folder when no folder is set. A chosen folder goes
        // through the InstallationFolder setter, which saves it and refreshes the preview.
        var selected = ShowFolderPicker(string.IsNullOrWhiteSpace(InstallationFolder)
            ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
            : InstallationFolder);

        if (!string.IsNullOrWhiteSpace(selected))
        {
            InstallationFolder = selected;
            StatusMessage = "Installation folder updated.";
            await _loggingService.LogInfoAsync("Config", "Installation folder set to " + InstallationFolder).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Tries the WPF OpenFolderDialog first; if creating or showing it throws, it falls back to the
    /// Windows Forms FolderBrowserDialog. Both return null on cancel.
    /// </summary>
    private static string? ShowFolderPicker(string initialDirectory)
    {
        try
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = "Select Diablo II Installation Folder",
                InitialDirectory = initialDirectory
            };
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }
        catch
        {
            using var fallback = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select Diablo II Installation Folder",
                SelectedPath = initialDirectory,
                ShowNewFolderButton = true
            };
            return fallback.ShowDialog() == System.Windows.Forms.DialogResult.OK
                ? fallback.SelectedPath
                : null;
        }
    }

    /// <summary>
    /// The list is cleared only after the service returns, so a failed load keeps the previous
    /// items and the exception reaches InitializeAsync. Each item gets OpenUrl to open its link.
    /// </summary>
    private async Task LoadNewsAsync()
    {
        var items = await _newsService.LoadNewsAsync().ConfigureAwait(true);
        NewsItems.Clear();
        foreach (var item in items)
        {
            NewsItems.Add(new NewsItemViewModel(item, OpenUrl));
        }
    }

    /// <summary>
    /// Cancels any previous token source before creating a new one, resets progress to 0 and shows
    /// "name...". Cancellation shows "name cancelled." with a warning log, and other exceptions
    /// show their message and are logged. Neither is rethrown, so callers learn of success only
    /// from a flag their action sets at its end. The finally ends the busy state and disposes the
    /// source.
    /// </summary>
    private async Task RunOperationAsync(string operationName, Func<CancellationToken, Task> action)
    {
        _operationCts?.Cancel();
        _operationCts = new CancellationTokenSource();
        var token = _operationCts.Token;

        try
        {
            IsBusy = true;
            OverallProgress = 0;
            StatusMessage = operationName + "...";
            await action(token).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            StatusMessage = operationName + " cancelled.";
            await _loggingService.LogWarningAsync(operationName, "Operation cancelled by user.").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
            await _loggingService.LogErrorAsync(operationName, operationName + " failed.", ex).ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
            _operationCts?.Dispose();
            _operationCts = null;
        }
    }

    private void CancelOperation()
    {
        // Cancels the token handed to the running action; with no operation running it does
        // nothing.
        _operationCts?.Cancel();
    }

    /// <summary>
    /// Invoked through a Progress&lt;T&gt; created on the UI thread, so these assignments run
    /// there. Example: RemainingFiles 7 gives "7 files remaining"; FormatUtilities formats the
    /// speed and the time. The status shows the current file until the next verify report replaces
    /// it.
    /// </summary>
    private void UpdateDownloadStats(DownloadProgress progress)
    {
        OverallProgress = progress.OverallProgress;
        CurrentFile = progress.CurrentFile;
        DownloadSpeedText = FormatUtilities.FormatSpeed(progress.DownloadSpeed);
        RemainingFilesText = $"{progress.RemainingFiles} files remaining";
        EstimatedTimeText = FormatUtilities.FormatRemainingTime(progress.EstimatedRemainingTime);
        StatusMessage = "Downloading: " + progress.CurrentFile;
    }

    private void UpdateLaunchPreview()
    {
        LaunchCommandPreview = _launchService.BuildLaunchCommandPreview();
    }

    /// <summary>
    /// The setters start this without awaiting it, so errors are logged here rather than rethrown.
    /// ConfigureAwait(false) suits it because nothing after the await touches UI state.
    /// </summary>
    private async Task SaveSettingsAsync()
    {
        try
        {
            await _configurationService.SaveUserSettingsAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await _loggingService.LogErrorAsync("Config", "Failed to save settings.", ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Blank URLs, such as links the configuration leaves empty, are ignored. Shell execution lets
    /// the system open the URL with its default handler; exceptions from Process.Start are not
    /// caught here.
    /// </summary>
    private void OpenUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    /// <summary>
    /// Refreshes the commands whose guards read the busy, ready, running or applying flags; the
    /// account and market commands are refreshed by their own code.
    /// </summary>
    private void RaiseCommandStates()
    {
        LaunchCommand.RaiseCanExecuteChanged();
        UpdateCommand.RaiseCanExecuteChanged();
        RepairCommand.RaiseCanExecuteChanged();
        CancelCommand.RaiseCanExecuteChanged();
        BrowseFolderCommand.RaiseCanExecuteChanged();
    }

    // ---- Bnet Helper (voz) ----

    private void BuildVoiceKeyOptions()
    {
        // Called from the constructor and again from each LoadVoiceSettings; the count check stops
        // the lists from filling twice. Labels are therefore taken once, at the first call.
        if (VoiceKeyOptions.Count > 0)
        {
            return;
        }

        foreach (var (_, name, label) in BhKeys.All)
        {
            // The first part of each BhKeys.All tuple is unused. "None" gets the localized label
            // and is left out of the push-to-talk list.
            var option = new VoiceKeyOption(name, name == "None" ? Strings.VoiceKeyNone : label);
            VoiceKeyOptions.Add(option);
            if (name != "None")
            {
                VoicePttKeyOptions.Add(option);
            }
        }
    }

    public bool VoiceEnabled
    {
        get => _voice?.Enabled ?? false;
        set
        {
            if (_voice is null || _voice.Enabled == value)
            {
                return;
            }

            _voice.Enabled = value;
            OnPropertyChanged(nameof(VoiceEnabled));
            // VoiceInfo depends on Enabled, so it is raised too; the change is written through
            // SaveVoiceBh.
            OnPropertyChanged(nameof(VoiceInfo));
            SaveVoiceBh();
        }
    }

    public string VoicePttKey
    {
        get => _voice?.PttKey ?? "VK_V";
        set
        {
            // A null or empty key name is rejected, so a cleared selection leaves the stored key
            // unchanged.
            if (_voice is null || string.IsNullOrEmpty(value) || _voice.PttKey == value)
            {
                return;
            }

            _voice.PttKey = value;
            OnPropertyChanged(nameof(VoicePttKey));
            OnPropertyChanged(nameof(VoiceInfo));
            SaveVoiceBh();
        }
    }

    public string VoiceToggleKey
    {
        get => _voice?.ToggleKey ?? "None";
        set
        {
            if (_voice is null || string.IsNullOrEmpty(value) || _voice.ToggleKey == value)
            {
                return;
            }

            _voice.ToggleKey = value;
            OnPropertyChanged(nameof(VoiceToggleKey));
            SaveVoiceBh();
        }
    }

    public string VoiceTeamKey
    {
        get => _voice?.TeamKey ?? "None";
        set
        {
            if (_voice is null || string.IsNullOrEmpty(value) || _voice.TeamKey == value)
            {
                return;
            }

            _voice.TeamKey = value;
            OnPropertyChanged(nameof(VoiceTeamKey));
            SaveVoiceBh();
        }
    }

    public int VoiceThreshold
    {
        get => _voice?.Threshold ?? VoiceSettingsFile.DefaultThreshold;
        set
        {
            // Clamped to 50–8000: 20 stores 50 and 9000 stores 8000. Without loaded settings the
            // getter returns VoiceSettingsFile.DefaultThreshold.
            var v = Math.Clamp(value, 50, 8000);
            if (_voice is null || _voice.Threshold == v)
            {
                return;
            }

            _voice.Threshold = v;
            OnPropertyChanged(nameof(VoiceThreshold));
            SaveVoiceBh();
        }
    }

    public bool VoiceBhAvailable => _voice?.BhFileExists ?? false;

    /// <summary>
    /// Writes the enabled flag, keys and threshold only when the helper file exists and a folder is
    /// set; otherwise the change stays in memory. While the game runs, the status says the change
    /// applies at the next start. Errors are shown as the status message.
    /// </summary>
    private void SaveVoiceBh()
    {
        try
        {
            var folder = _configurationService.UserSettings.InstallationFolder;
            if (_voice is null || !_voice.BhFileExists || string.IsNullOrWhiteSpace(folder))
            {
                return;
            }

            _voice.SaveBhSettings(folder);
            if (IsGameRunning)
            {
                StatusMessage = Strings.VoiceNextStart;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>Resumen del estado de voz.</summary>
    public string VoiceInfo
    {
        get
        {
            if (_voice is null)
            {
                return Strings.VoiceNoGame;
            }

            // Shows the off text when voice is disabled or no server is set; otherwise it formats
            // the push-to-talk key label and the server.
            return !_voice.Enabled || string.IsNullOrWhiteSpace(_voice.Server)
                ? Strings.VoiceInfoOff
                : string.Format(Strings.VoiceInfoOn, _voice.PttKeyLabel(), _voice.Server);
        }
    }

    /// <summary>
    /// Reloads from the stored installation folder, or sets null when the folder is blank or
    /// missing, then raises every voice property so the panel shows the new values or the defaults
    /// of a null object.
    /// </summary>
    private void LoadVoiceSettings()
    {
        var folder = _configurationService.UserSettings.InstallationFolder;
        BuildVoiceKeyOptions();
        _voice = !string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder)
            ? VoiceSettingsFile.Load(folder)
            : null;

        OnPropertyChanged(nameof(VoiceAvailable));
        OnPropertyChanged(nameof(VoiceVolume));
        OnPropertyChanged(nameof(VoiceVolumeText));
        OnPropertyChanged(nameof(VoiceOpenMic));
        OnPropertyChanged(nameof(VoiceTeamOnly));
        OnPropertyChanged(nameof(VoiceShowList));
        OnPropertyChanged(nameof(VoiceInfo));
        OnPropertyChanged(nameof(VoiceBhAvailable));
        OnPropertyChanged(nameof(VoiceEnabled));
        OnPropertyChanged(nameof(VoicePttKey));
        OnPropertyChanged(nameof(VoiceToggleKey));
        OnPropertyChanged(nameof(VoiceTeamKey));
        OnPropertyChanged(nameof(VoiceThreshold));
    }

    /// <summary>
    /// Writes volume, open mic, team-only and list visibility through Save. Unlike SaveVoiceBh it
    /// does not require the helper file, only loaded settings and a folder.
    /// </summary>
    private void SaveVoiceSettings()
    {
        try
        {
            var folder = _configurationService.UserSettings.InstallationFolder;
            if (_voice is null || string.IsNullOrWhiteSpace(folder))
            {
                return;
            }

            _voice.Save(folder);
            if (IsGameRunning)
            {
                // The new value is picked up on the next launch.
                StatusMessage = Strings.VoiceNextStart;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }
}
