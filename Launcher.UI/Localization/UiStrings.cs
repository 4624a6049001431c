/*
 * Holds every piece of launcher text for one UI language as an immutable object, and exposes one
 * process-wide instance through Current. Each property carries its English wording as an
 * initializer default. Create picks a factory by language, and the Spanish and Portuguese
 * factories override those defaults with object initializers, so any property a factory leaves out
 * falls back to English. Current starts out English when the type is first used, and Initialize
 * swaps in a new table. Code that reads Current afterwards sees the new text, while references
 * taken earlier keep the old object.
 */
namespace Launcher.UI.Localization;

/// <summary>All user-visible launcher text in the chosen UI language.</summary>
public sealed class UiStrings
{
    /// <summary>
    /// The static initializer builds this eagerly, so reading Current before Initialize is ever
    /// called still returns a complete English table rather than null. The setter is private, which
    /// leaves Initialize as the only way to replace it.
    /// </summary>
    public static UiStrings Current { get; private set; } = Create(AppLanguage.English);

    /// <summary>
    /// Each call builds a brand-new instance through Create and nothing is cached, so two calls
    /// with the same language give two equal but distinct objects. An instance a caller stored from
    /// Current beforehand is not updated, so text captured earlier stays in the previous language
    /// until it is read again.
    /// </summary>
    public static void Initialize(AppLanguage language) => Current = Create(language);

    /// <summary>
    /// Only the private constructor sets this, and it never changes afterwards. It records the
    /// language the factory was built for, but not every string is in that language: properties a
    /// factory does not set keep their English default.
    /// </summary>
    public AppLanguage Language { get; }

    /// <summary>
    /// Every property below follows the same pattern. The initializer value is the English text,
    /// and the private init accessor means only object initializers written inside this class can
    /// replace it, so an instance's strings cannot change once it exists. All three factories set
    /// this title to the same value.
    /// </summary>
    public string BrandTitle { get; private init; } = "CYRINIX";
    public string NewsTitle { get; private init; } = "News";
    public string VideosTitle { get; private init; } = "Videos";
    public string ReadMore { get; private init; } = "Read more";
    /// <summary>
    /// The leading glyph is part of the string itself, so each factory repeats it inside its own
    /// translation.
    /// </summary>
    public string CloseVideo { get; private init; } = "✕ Close";
    public string CloseVideoTip { get; private init; } = "Close video";
    public string Playing { get; private init; } = "Playing...";
    public string Play { get; private init; } = "▶ Play";

    public string ServerStatusTitle { get; private init; } = "Server Status";
    public string RegionSouthAmerica { get; private init; } = "South America";
    public string RegionNorthAmerica { get; private init; } = "North America";
    public string RegionEurope { get; private init; } = "Europe";
    /// <summary>
    /// Neither the Spanish nor the Portuguese factory sets this property, so this English default
    /// is shown for the region whatever language is chosen.
    /// </summary>
    public string RegionTest { get; private init; } = "ARG - TEST";

    public string LaunchOptionsTitle { get; private init; } = "Launch Options";
    public string ClassicResolution { get; private init; } = "Classic Resolution";
    /// <summary>
    /// The "(3DFX)" suffix is kept unchanged in both translations, so only the surrounding words
    /// differ per language.
    /// </summary>
    public string HdResolution { get; private init; } = "HD Resolution (3DFX)";
    public string NoSound { get; private init; } = "No Sound";

    public string ServerTitle { get; private init; } = "Server";
    public string ServerMain { get; private init; } = "Main";
    /// <summary>
    /// Portuguese spells the label "TESTE", while Spanish keeps "TEST" as in English. All three
    /// keep the "(beta)" suffix.
    /// </summary>
    public string ServerTest { get; private init; } = "TEST (beta)";
    public string ServerNote { get; private init; } =
        "The TEST server has its own accounts and characters (ask the staff for a beta account).";
    /// <summary>
    /// This message says the choice takes effect at the next PLAY. Each translation names that
    /// button with the same word its factory gives TabPlay ("PLAY", "JUGAR", "JOGAR"), so the
    /// message matches a visible caption.
    /// </summary>
    public string ServerTestChosen { get; private init; } =
        "TEST server selected: it applies the next time you press PLAY.";
    public string ServerMainChosen { get; private init; } = "Main server selected.";

    public string GameLanguageTitle { get; private init; } = "Game language (text and voices)";
    /// <summary>
    /// The download size is literal text, not computed from anything here. Both translations repeat
    /// the same figure, so a change in the real size has to be edited in all three places.
    /// </summary>
    public string GameLanguageNote { get; private init; } =
        "Changing it downloads the voice files of that language (about 240 MB).";
    public string GameLanguageLater { get; private init; } =
        "Language saved: it will be applied in the next update.";

    public string InstallWindowTitle { get; private init; } = "Install Diablo II Revenge";

    public string VoiceTitle { get; private init; } = "Voice chat";
    public string VoiceEnabled { get; private init; } = "Enable voice chat";
    /// <summary>
    /// The three key labels describe separate bindings: push-to-talk, an open-mic on/off toggle and
    /// a party-only on/off toggle. VoiceKeyNone supplies the "(none)" text for the key choices.
    /// </summary>
    public string VoicePttKey { get; private init; } = "Push-to-talk key";
    public string VoiceToggleKey { get; private init; } = "Open-mic on/off key";
    public string VoiceTeamKey { get; private init; } = "Party-only on/off key";
    public string VoiceKeyNone { get; private init; } = "(none)";
    public string VoiceThreshold { get; private init; } = "Open-mic threshold";
    /// <summary>
    /// The default of 600 appears only as plain text and is not read from any value in this class.
    /// It has to be kept in step by hand in all three translations.
    /// </summary>
    public string VoiceThresholdNote { get; private init; } =
        "Lower = more sensitive (picks up quieter sounds). Default 600. The Windows default microphone is used.";
    public string VoiceVolume { get; private init; } = "Voice volume";
    public string VoiceOpenMic { get; private init; } = "Open microphone (transmits when it detects your voice)";
    public string VoiceTeamOnly { get; private init; } = "Talk only to my party";
    public string VoiceShowList { get; private init; } = "Show on screen who is talking";
    /// <summary>
    /// This is a composite format string with two slots: {0} for the push-to-talk key and {1} for
    /// the voice server. Both translations keep the same indices in the same roles, which one
    /// argument list for every language relies on. For example, formatting with "V" and "srv1"
    /// gives "Push-to-talk key: V   ·   Voice server: srv1".
    /// </summary>
    public string VoiceInfoOn { get; private init; } = "Push-to-talk key: {0}   ·   Voice server: {1}";
    public string VoiceInfoOff { get; private init; } = "Voice chat is disabled in this client (BH_settings.cfg).";
    public string VoiceNoGame { get; private init; } = "Install the game to configure voice chat.";
    public string VoiceNextStart { get; private init; } =
        "Voice settings saved: they apply the next time you open the game.";

    /// <summary>
    /// As with GameLanguageNote, the 1.7 GB figure is literal text. The translations write it with
    /// a decimal comma ("1,7 GB"), so an edit must change each form separately.
    /// </summary>
    public string InstallIntro { get; private init; } =
        "Choose where to install the game. The launcher will download the full client (about 1.7 GB) and verify every file.";
    public string InstallFolderLabel { get; private init; } = "Installation folder";
    /// <summary>
    /// This uses the single ellipsis character rather than three dots, and both translations do the
    /// same.
    /// </summary>
    public string InstallBrowse { get; private init; } = "Browse…";
    public string InstallButton { get; private init; } = "Install";
    public string InstallShortcut { get; private init; } = "Create a desktop shortcut";
    public string InstallFolderNotEmpty { get; private init; } = "The folder already contains files. Use it anyway?";
    /// <summary>
    /// The message ends with a colon and has no placeholder, so any detail shown with it has to be
    /// placed after this text.
    /// </summary>
    public string InstallFailed { get; private init; } = "The installation could not be prepared:";

    public string MaintenanceTitle { get; private init; } = "Maintenance";
    public string Update { get; private init; } = "Update";
    /// <summary>
    /// QueueUpdate and UpdateTipQueue describe the deferred path, where files download while the
    /// game runs and apply when it closes. Update and UpdateTipNormal describe the immediate path.
    /// </summary>
    public string QueueUpdate { get; private init; } = "Queue Update";
    public string Repair { get; private init; } = "Repair";
    public string Cancel { get; private init; } = "Cancel";
    /// <summary>
    /// In English, LaunchGame and TabPlay differ ("LAUNCH GAME" and "PLAY"). Both translations give
    /// them the same word ("JUGAR", "JOGAR").
    /// </summary>
    public string LaunchGame { get; private init; } = "LAUNCH GAME";
    public string LaunchTip { get; private init; } = "Available after a successful update check.";
    public string RepairTip { get; private init; } = "Disabled while the game is running.";
    public string UpdateTipNormal { get; private init; } = "Download and apply updates immediately.";
    public string UpdateTipQueue { get; private init; } = "Download now; applies when you close the game.";

    /// <summary>
    /// No placeholder is present. The trailing colon implies the version value is shown after this
    /// prefix as a separate piece of text.
    /// </summary>
    public string VersionPrefix { get; private init; } = "Version:";
    /// <summary>
    /// The three badges cover the combinations of two conditions: game running plus a queued
    /// update, game running alone, and a queued update alone. No badge text exists for the case
    /// with neither. Both translations keep the words "UPDATE" and "Repair" in English inside the
    /// badges.
    /// </summary>
    public string BadgeGameAndQueue { get; private init; } =
        "● GAME RUNNING  ·  UPDATE QUEUED (applies when game closes)";
    public string BadgeGameRunning { get; private init; } = "● GAME RUNNING  ·  Update queues · Repair disabled";
    public string BadgeUpdateQueued { get; private init; } = "● UPDATE QUEUED  ·  Applies when game closes";

    /// <summary>
    /// ExitTitle and SingleInstanceMessage use the same name, and both factories repeat it
    /// unchanged.
    /// </summary>
    public string ExitTitle { get; private init; } = "BraveTra";
    /// <summary>
    /// Each "\n\n" inserts a blank line between paragraphs. Every translation keeps the same
    /// three-paragraph layout: the game is running, the launcher will close it, and the question.
    /// </summary>
    public string ExitMessage { get; private init; } =
        "The game is still running.\n\nClosing the launcher will also close the game (anti-cheat / integrity monitor).\n\nClose launcher and game?";
    public string SingleInstanceMessage { get; private init; } = "BraveTra is already running.";

    /// <summary>
    /// These are the status messages for the check, update, repair and queued-update cycle.
    /// ApplyingQueued and QueuedApplied are the two steps after the game closes with an update
    /// waiting.
    /// </summary>
    public string ReadyToLaunch { get; private init; } = "Ready — you can launch the game.";
    public string GameLaunched { get; private init; } = "Game launched. Update/Repair limited while playing.";
    public string GameClosed { get; private init; } = "Game closed. Update/Repair available again.";
    public string UpdateQueued { get; private init; } =
        "Update queued. Keep playing — files apply when you close the game.";
    public string UpdateComplete { get; private init; } = "Update complete — you can launch the game.";
    public string UpdateAlreadyCurrent { get; private init; } = "Already up to date (nothing to queue).";
    public string RepairComplete { get; private init; } = "Repair complete — you can launch the game.";
    public string ApplyingQueued { get; private init; } = "Game closed — applying queued update...";
    public string QueuedApplied { get; private init; } = "Queued update applied — you can launch again.";
    public string CheckingUpdates { get; private init; } = "Checking for updates...";
    public string LaunchDisabled { get; private init; } = "Launch disabled until update completes successfully.";
    /// <summary>
    /// Tab captions are uppercase in every language. TabVideos stays "VIDEOS" in English and
    /// Spanish and gains an accent only in Portuguese.
    /// </summary>
    public string TabPlay { get; private init; } = "PLAY";
    public string TabVideos { get; private init; } = "VIDEOS";
    public string TabSettings { get; private init; } = "SETTINGS";
    public string LinksTitle { get; private init; } = "LINKS";
    public string PlayersOnline { get; private init; } = "PLAYERS ONLINE";
    public string OpenGames { get; private init; } = "OPEN GAMES";
    public string InstallationTitle { get; private init; } = "INSTALLATION";
    public string FolderLabel { get; private init; } = "FOLDER";
    /// <summary>
    /// This is lower-case, unlike the uppercase headings just above it.
    /// </summary>
    public string NoData { get; private init; } = "no data";

    /// <summary>
    /// MarketNoteShort and MarketWebExpired send the user to this tab by name. Each translation
    /// uses the same word it gives TabAccounts ("ACCOUNTS", "CUENTAS", "CONTAS"), so the hint
    /// points at a label that actually appears.
    /// </summary>
    public string TabAccounts { get; private init; } = "ACCOUNTS";
    public string AccountsHint { get; private init; } =
        "Save your game accounts and pick one to log in automatically when you press PLAY.";
    public string MarketNote { get; private init; } =
        "Connect your web account (below) to use the in-game Market with nothing else to set up.";
    public string MarketNoteShort { get; private init; } =
        "Connect your web account in ACCOUNTS to use the in-game Market.";

    public string MarketWebTitle { get; private init; } = "WEB ACCOUNT (MARKET)";
    /// <summary>
    /// A single {0} slot, which per the wording takes the name of the connected web account.
    /// </summary>
    public string MarketWebConnectedAs { get; private init; } = "Connected as {0}";
    public string MarketWebNotConnected { get; private init; } = "Not connected";
    public string MarketWebConnect { get; private init; } = "Connect web account";
    public string MarketWebDisconnect { get; private init; } = "Disconnect";
    public string MarketWebDialogTitle { get; private init; } = "Connect your web account";
    public string MarketWebUserLabel { get; private init; } = "Email or username";
    public string MarketWebPassLabel { get; private init; } = "Web password";
    /// <summary>
    /// MarketWebHint, MarketWebFirstRunHint and MarketWebGateHint each repeat that the password is
    /// sent only to the website and not kept on this PC. Any change to that wording should be
    /// applied to all three and to both translations.
    /// </summary>
    public string MarketWebHint { get; private init; } =
        "The password is only sent to the website to check your account. It is not saved on this PC.";
    public string MarketWebConnecting { get; private init; } = "Connecting...";
    /// <summary>
    /// There is one message per failure kind: bad credentials, unverified account, too many
    /// attempts, server error and network failure. A new failure kind needs a new property here
    /// with an English default, plus an entry in both factories to be translated.
    /// </summary>
    public string MarketWebErrLogin { get; private init; } = "Incorrect email/username or password.";
    public string MarketWebErrNotVerified { get; private init; } = "Your web account is not verified yet. Check your email.";
    public string MarketWebErrWait { get; private init; } = "Too many attempts. Try again in a few minutes.";
    public string MarketWebErrServer { get; private init; } = "The server could not complete the request. Try again later.";
    public string MarketWebErrNetwork { get; private init; } = "Could not reach the website. Check your connection.";
    public string MarketWebExpired { get; private init; } =
        "Your web session expired. Connect your account again in ACCOUNTS.";
    public string MarketWebLaunching { get; private init; } = "Connecting the Market...";
    public string MarketWebSkip { get; private init; } = "Skip for now";
    public string MarketWebRegister { get; private init; } = "Don't have a web account? Create one";
    public string MarketWebFirstRunHint { get; private init; } =
        "Log in with your web account once and it stays signed in. It lets you create game accounts from the game (tied to your email) and use the Market. The password is only sent to the website; it is not saved on this PC.";
    /// <summary>
    /// The gate strings say a web account is required to play. MarketWebFirstRunHint and
    /// MarketWebSkip instead present sign-in as something that can be put off. Keeping them as
    /// separate properties lets each screen use its own wording and its own exit or skip button
    /// text.
    /// </summary>
    public string MarketWebGateTitle { get; private init; } = "Sign in to play";
    public string MarketWebGateHint { get; private init; } =
        "To play you need a web account. Sign in once and it stays saved on this PC. With it you create your game accounts from the game (tied to your email) and use the Market. The password is only sent to the website; it is not saved on this PC.";
    public string MarketWebExit { get; private init; } = "Exit";

    public string AddAccount { get; private init; } = "Add account";
    public string EditAccount { get; private init; } = "Edit";
    public string DeleteAccount { get; private init; } = "Delete";
    public string ManualLogin { get; private init; } = "Manual login";
    public string PlayAs { get; private init; } = "LOG IN AS";
    public string AccountAlias { get; private init; } = "Alias (optional)";
    public string AccountNameLabel { get; private init; } = "Account name";
    public string PasswordLabel { get; private init; } = "Password";
    /// <summary>
    /// The "(encrypted)" note is only label text. Nothing in this class stores or encrypts a
    /// password.
    /// </summary>
    public string RememberPassword { get; private init; } = "Remember the password on this PC (encrypted)";
    public string SaveButton { get; private init; } = "Save";
    /// <summary>
    /// A single {0} slot, which per the wording takes the account being asked about.
    /// </summary>
    public string PasswordPrompt { get; private init; } = "Password for {0}";
    /// <summary>
    /// The {0} is wrapped in escaped double quotes, and every translation keeps them. For example,
    /// with "Main" the English text starts: Remove "Main" from the launcher?
    /// </summary>
    public string ConfirmDeleteAccount { get; private init; } =
        "Remove \"{0}\" from the launcher? Your game account is not affected.";
    public string AccountInvalid { get; private init; } = "Enter the account name and a password.";
    /// <summary>
    /// The two account badges are lower-case in all three languages, unlike the uppercase headings.
    /// </summary>
    public string PasswordSavedBadge { get; private init; } = "password saved";
    public string AskPasswordBadge { get; private init; } = "asks for password";

    /// <summary>
    /// WindowSizeTitle is an uppercase heading, while Maximize is button-style text.
    /// </summary>
    public string WindowSizeTitle { get; private init; } = "WINDOW SIZE";
    public string Maximize { get; private init; } = "Maximize";

    /// <summary>
    /// The constructor is private, so instances come only from the factories below. Property
    /// initializers first fill in the English text, the constructor then records the language, and
    /// only after that does a factory's object initializer overwrite the properties it lists.
    /// </summary>
    private UiStrings(AppLanguage language) => Language = language;

    /// <summary>
    /// Maps a language to its factory. English, and any value not matched explicitly (including a
    /// number cast to AppLanguage that names no member), takes the default arm and yields an
    /// English table whose Language is English. For example, Create(AppLanguage.Portuguese) runs
    /// CreatePortuguese. The method is public, so a table for another language can be built without
    /// touching Current.
    /// </summary>
    public static UiStrings Create(AppLanguage language) => language switch
    {
        AppLanguage.Spanish => CreateSpanish(),
        AppLanguage.Portuguese => CreatePortuguese(),
        _ => CreateEnglish()
    };

    /// <summary>
    /// This uses no object initializer, so every property keeps its declared default. The English
    /// text therefore lives only in the property declarations above.
    /// </summary>
    private static UiStrings CreateEnglish() => new(AppLanguage.English);

    /// <summary>
    /// Overrides properties with Spanish text through the private init accessors. A property left
    /// out here, such as RegionTest, keeps its English default instead of failing, so a newly added
    /// property shows in English in Spanish mode until it is listed here. The order of assignments
    /// does not matter, because each one targets its own property.
    /// </summary>
    private static UiStrings CreateSpanish() => new(AppLanguage.Spanish)
    {
        BrandTitle = "CYRINIX",
        NewsTitle = "Noticias",
        VideosTitle = "Videos",
        ReadMore = "Leer más",
        CloseVideo = "✕ Cerrar",
        CloseVideoTip = "Cerrar video",
        Playing = "Reproduciendo...",
        Play = "▶ Reproducir",
        ServerStatusTitle = "Estado de servidores",
        RegionSouthAmerica = "Sudamérica",
        RegionNorthAmerica = "Norteamérica",
        RegionEurope = "Europa",
        LaunchOptionsTitle = "Opciones de lanzamiento",
        ClassicResolution = "Resolución clásica",
        HdResolution = "Resolución HD (3DFX)",
        NoSound = "Sin sonido",
        ServerTitle = "Servidor",
        ServerMain = "Principal",
        ServerTest = "TEST (beta)",
        ServerNote = "El servidor TEST tiene cuentas y personajes propios (pide una cuenta de beta al staff).",
        ServerTestChosen = "Servidor TEST elegido: se aplica la próxima vez que pulses JUGAR.",
        ServerMainChosen = "Servidor principal elegido.",
        GameLanguageTitle = "Idioma del juego (textos y voces)",
        GameLanguageNote = "Al cambiarlo se descargan las voces de ese idioma (unos 240 MB).",
        GameLanguageLater = "Idioma guardado: se aplicará en la próxima actualización.",
        InstallWindowTitle = "Instalar Diablo II Revenge",
        VoiceTitle = "Chat de voz",
        VoiceEnabled = "Activar chat de voz",
        VoicePttKey = "Tecla para hablar",
        VoiceToggleKey = "Tecla micrófono abierto (sí/no)",
        VoiceTeamKey = "Tecla solo party (sí/no)",
        VoiceKeyNone = "(ninguna)",
        VoiceThreshold = "Umbral del micrófono abierto",
        VoiceThresholdNote = "Más bajo = más sensible (capta sonidos más suaves). Por defecto 600. Se usa el micrófono predeterminado de Windows.",
        VoiceVolume = "Volumen de voz",
        VoiceOpenMic = "Micrófono abierto (transmite cuando detecta tu voz)",
        VoiceTeamOnly = "Hablar solo con mi grupo (party)",
        VoiceShowList = "Mostrar en pantalla quién está hablando",
        VoiceInfoOn = "Tecla para hablar: {0}   ·   Servidor de voz: {1}",
        VoiceInfoOff = "El chat de voz está desactivado en este cliente (BH_settings.cfg).",
        VoiceNoGame = "Instala el juego para configurar el chat de voz.",
        VoiceNextStart = "Ajustes de voz guardados: se aplican la próxima vez que abras el juego.",
        InstallIntro = "Elige dónde instalar el juego. El launcher descargará el cliente completo (unos 1,7 GB) y verificará cada archivo.",
        InstallFolderLabel = "Carpeta de instalación",
        InstallBrowse = "Examinar…",
        InstallButton = "Instalar",
        InstallShortcut = "Crear acceso directo en el escritorio",
        InstallFolderNotEmpty = "La carpeta ya tiene archivos. ¿Usarla igualmente?",
        InstallFailed = "No se pudo preparar la instalación:",
        MaintenanceTitle = "Mantenimiento",
        Update = "Actualizar",
        QueueUpdate = "Encolar",
        Repair = "Reparar",
        Cancel = "Cancelar",
        LaunchGame = "JUGAR",
        TabPlay = "JUGAR",
        WindowSizeTitle = "TAMAÑO DE LA VENTANA",
        Maximize = "Maximizar",
        TabAccounts = "CUENTAS",
        AccountsHint = "Guarda tus cuentas de juego y elige una para entrar automáticamente al pulsar JUGAR.",
        MarketNote = "Conecta tu cuenta web (abajo) para usar el Mercado del juego sin configurar nada más.",
        MarketNoteShort = "Conecta tu cuenta web en CUENTAS para usar el Mercado del juego.",
        MarketWebTitle = "CUENTA WEB (MERCADO)",
        MarketWebConnectedAs = "Conectada como {0}",
        MarketWebNotConnected = "Sin conectar",
        MarketWebConnect = "Conectar cuenta web",
        MarketWebDisconnect = "Desconectar",
        MarketWebDialogTitle = "Conecta tu cuenta web",
        MarketWebUserLabel = "Correo o usuario",
        MarketWebPassLabel = "Contraseña de la web",
        MarketWebHint = "La contraseña solo se envía a la web para comprobar tu cuenta. No se guarda en este PC.",
        MarketWebConnecting = "Conectando...",
        MarketWebErrLogin = "Correo/usuario o contraseña incorrectos.",
        MarketWebErrNotVerified = "Tu cuenta web aún no está verificada. Revisa tu correo.",
        MarketWebErrWait = "Demasiados intentos. Prueba de nuevo en unos minutos.",
        MarketWebErrServer = "El servidor no pudo completar el pedido. Prueba más tarde.",
        MarketWebErrNetwork = "No se pudo contactar con la web. Revisa tu conexión.",
        MarketWebExpired = "Tu sesión web venció. Vuelve a conectar tu cuenta en CUENTAS.",
        MarketWebLaunching = "Conectando el Mercado...",
        MarketWebSkip = "Saltar por ahora",
        MarketWebRegister = "¿No tienes cuenta web? Crea una",
        MarketWebGateTitle = "Inicia sesión para jugar",
        MarketWebGateHint = "Para jugar necesitas una cuenta web. Inicia sesión una sola vez y queda guardada en este PC. Con ella creas tus cuentas de juego desde el juego (quedan asociadas a tu correo) y usas el Mercado. La contraseña solo se envía a la web; no se guarda en este PC.",
        MarketWebExit = "Salir",
        MarketWebFirstRunHint = "Inicia sesión con tu cuenta web una sola vez y queda guardada. Te permite crear cuentas de juego desde el juego (asociadas a tu correo) y usar el Mercado. La contraseña solo se envía a la web; no se guarda en este PC.",
        AddAccount = "Añadir cuenta",
        EditAccount = "Editar",
        DeleteAccount = "Eliminar",
        ManualLogin = "Entrar manualmente",
        PlayAs = "ENTRAR CON",
        AccountAlias = "Alias (opcional)",
        AccountNameLabel = "Nombre de cuenta",
        PasswordLabel = "Contraseña",
        RememberPassword = "Recordar la contraseña en este PC (cifrada)",
        SaveButton = "Guardar",
        PasswordPrompt = "Contraseña de {0}",
        ConfirmDeleteAccount = "¿Quitar \"{0}\" del launcher? Tu cuenta de juego no se ve afectada.",
        AccountInvalid = "Escribe el nombre de cuenta y una contraseña.",
        PasswordSavedBadge = "contraseña guardada",
        AskPasswordBadge = "pide contraseña",
        TabVideos = "VIDEOS",
        TabSettings = "AJUSTES",
        LinksTitle = "ENLACES",
        PlayersOnline = "JUGADORES EN LÍNEA",
        OpenGames = "PARTIDAS ABIERTAS",
        InstallationTitle = "INSTALACIÓN",
        FolderLabel = "CARPETA",
        NoData = "sin datos",
        LaunchTip = "Disponible tras una verificación/actualización correcta.",
        RepairTip = "Deshabilitado con el juego abierto.",
        UpdateTipNormal = "Descargar y aplicar ahora.",
        UpdateTipQueue = "Descarga ahora; se aplica al cerrar el juego.",
        VersionPrefix = "Versión:",
        BadgeGameAndQueue = "● JUEGO ABIERTO  ·  UPDATE EN COLA (se aplica al cerrar el juego)",
        BadgeGameRunning = "● JUEGO ABIERTO  ·  Update encola · Repair deshabilitado",
        BadgeUpdateQueued = "● UPDATE EN COLA  ·  Se aplica al cerrar el juego",
        ExitTitle = "BraveTra",
        ExitMessage = "El juego sigue abierto.\n\nSi cerrás el launcher se cierra el juego también (anti-cheat / monitor de integridad).\n\n¿Cerrar launcher y juego?",
        SingleInstanceMessage = "BraveTra ya está en ejecución.",
        ReadyToLaunch = "Listo — podés lanzar el juego.",
        GameLaunched = "Juego iniciado. Update/Repair limitados mientras jugás.",
        GameClosed = "Juego cerrado. Update/Repair disponibles de nuevo.",
        UpdateQueued = "Update en cola. Seguí jugando — se aplica al cerrar el juego.",
        UpdateComplete = "Update completo — podés lanzar el juego.",
        UpdateAlreadyCurrent = "Ya está actualizado (nada para encolar).",
        RepairComplete = "Reparación completa — podés lanzar el juego.",
        ApplyingQueued = "Juego cerrado — aplicando update en cola...",
        QueuedApplied = "Update en cola aplicado — podés lanzar de nuevo.",
        CheckingUpdates = "Buscando actualizaciones...",
        LaunchDisabled = "Lanzamiento deshabilitado hasta completar el update."
    };

    /// <summary>
    /// Works the same way as CreateSpanish, for Portuguese. It overrides the same set of
    /// properties, and leaves RegionTest at the English default just as the Spanish factory does.
    /// </summary>
    private static UiStrings CreatePortuguese() => new(AppLanguage.Portuguese)
    {
        BrandTitle = "CYRINIX",
        NewsTitle = "Notícias",
        VideosTitle = "Vídeos",
        ReadMore = "Ler mais",
        CloseVideo = "✕ Fechar",
        CloseVideoTip = "Fechar vídeo",
        Playing = "Reproduzindo...",
        Play = "▶ Reproduzir",
        ServerStatusTitle = "Status dos servidores",
        RegionSouthAmerica = "América do Sul",
        RegionNorthAmerica = "América do Norte",
        RegionEurope = "Europa",
        LaunchOptionsTitle = "Opções de lançamento",
        ClassicResolution = "Resolução clássica",
        HdResolution = "Resolução HD (3DFX)",
        NoSound = "Sem som",
        ServerTitle = "Servidor",
        ServerMain = "Principal",
        ServerTest = "TESTE (beta)",
        ServerNote = "O servidor TESTE tem contas e personagens próprios (peça uma conta beta à equipe).",
        ServerTestChosen = "Servidor TESTE escolhido: vale a partir do próximo JOGAR.",
        ServerMainChosen = "Servidor principal escolhido.",
        GameLanguageTitle = "Idioma do jogo (textos e vozes)",
        GameLanguageNote = "Ao mudar, as vozes desse idioma são baixadas (cerca de 240 MB).",
        GameLanguageLater = "Idioma salvo: será aplicado na próxima atualização.",
        InstallWindowTitle = "Instalar Diablo II Revenge",
        VoiceTitle = "Chat de voz",
        VoiceEnabled = "Ativar chat de voz",
        VoicePttKey = "Tecla para falar",
        VoiceToggleKey = "Tecla microfone aberto (sim/não)",
        VoiceTeamKey = "Tecla só party (sim/não)",
        VoiceKeyNone = "(nenhuma)",
        VoiceThreshold = "Limiar do microfone aberto",
        VoiceThresholdNote = "Mais baixo = mais sensível (capta sons mais baixos). Padrão 600. Usa o microfone padrão do Windows.",
        VoiceVolume = "Volume da voz",
        VoiceOpenMic = "Microfone aberto (transmite quando detecta sua voz)",
        VoiceTeamOnly = "Falar só com meu grupo (party)",
        VoiceShowList = "Mostrar na tela quem está falando",
        VoiceInfoOn = "Tecla para falar: {0}   ·   Servidor de voz: {1}",
        VoiceInfoOff = "O chat de voz está desativado neste cliente (BH_settings.cfg).",
        VoiceNoGame = "Instale o jogo para configurar o chat de voz.",
        VoiceNextStart = "Ajustes de voz salvos: valem na próxima vez que abrir o jogo.",
        InstallIntro = "Escolha onde instalar o jogo. O launcher vai baixar o cliente completo (cerca de 1,7 GB) e verificar cada arquivo.",
        InstallFolderLabel = "Pasta de instalação",
        InstallBrowse = "Procurar…",
        InstallButton = "Instalar",
        InstallShortcut = "Criar atalho na área de trabalho",
        InstallFolderNotEmpty = "A pasta já tem arquivos. Usar mesmo assim?",
        InstallFailed = "Não foi possível preparar a instalação:",
        MaintenanceTitle = "Manutenção",
        Update = "Atualizar",
        QueueUpdate = "Enfileirar",
        Repair = "Reparar",
        Cancel = "Cancelar",
        LaunchGame = "JOGAR",
        TabPlay = "JOGAR",
        WindowSizeTitle = "TAMANHO DA JANELA",
        Maximize = "Maximizar",
        TabAccounts = "CONTAS",
        AccountsHint = "Salve suas contas de jogo e escolha uma para entrar automaticamente ao clicar em JOGAR.",
        MarketNote = "Conecte sua conta web (abaixo) para usar o Mercado do jogo sem configurar mais nada.",
        MarketNoteShort = "Conecte sua conta web em CONTAS para usar o Mercado do jogo.",
        MarketWebTitle = "CONTA WEB (MERCADO)",
        MarketWebConnectedAs = "Conectada como {0}",
        MarketWebNotConnected = "Não conectada",
        MarketWebConnect = "Conectar conta web",
        MarketWebDisconnect = "Desconectar",
        MarketWebDialogTitle = "Conecte sua conta web",
        MarketWebUserLabel = "E-mail ou usuário",
        MarketWebPassLabel = "Senha do site",
        MarketWebHint = "A senha só é enviada ao site para verificar sua conta. Não fica salva neste PC.",
        MarketWebConnecting = "Conectando...",
        MarketWebErrLogin = "E-mail/usuário ou senha incorretos.",
        MarketWebErrNotVerified = "Sua conta web ainda não foi verificada. Confira seu e-mail.",
        MarketWebErrWait = "Muitas tentativas. Tente novamente em alguns minutos.",
        MarketWebErrServer = "O servidor não conseguiu concluir o pedido. Tente mais tarde.",
        MarketWebErrNetwork = "Não foi possível acessar o site. Verifique sua conexão.",
        MarketWebExpired = "Sua sessão web expirou. Conecte sua conta novamente em CONTAS.",
        MarketWebLaunching = "Conectando o Mercado...",
        MarketWebSkip = "Pular por enquanto",
        MarketWebRegister = "Não tem conta web? Crie uma",
        MarketWebGateTitle = "Entre para jogar",
        MarketWebGateHint = "Para jogar você precisa de uma conta web. Entre uma única vez e ela fica salva neste PC. Com ela você cria suas contas de jogo dentro do jogo (associadas ao seu e-mail) e usa o Mercado. A senha só é enviada ao site; não fica salva neste PC.",
        MarketWebExit = "Sair",
        MarketWebFirstRunHint = "Entre com sua conta web uma única vez e ela fica salva. Permite criar contas de jogo dentro do jogo (associadas ao seu e-mail) e usar o Mercado. A senha só é enviada ao site; não fica salva neste PC.",
        AddAccount = "Adicionar conta",
        EditAccount = "Editar",
        DeleteAccount = "Excluir",
        ManualLogin = "Entrar manualmente",
        PlayAs = "ENTRAR COM",
        AccountAlias = "Apelido (opcional)",
        AccountNameLabel = "Nome da conta",
        PasswordLabel = "Senha",
        RememberPassword = "Lembrar a senha neste PC (criptografada)",
        SaveButton = "Salvar",
        PasswordPrompt = "Senha de {0}",
        ConfirmDeleteAccount = "Remover \"{0}\" do launcher? Sua conta de jogo não é afetada.",
        AccountInvalid = "Informe o nome da conta e uma senha.",
        PasswordSavedBadge = "senha salva",
        AskPasswordBadge = "pede senha",
        TabVideos = "VÍDEOS",
        TabSettings = "AJUSTES",
        LinksTitle = "LINKS",
        PlayersOnline = "JOGADORES ONLINE",
        OpenGames = "PARTIDAS ABERTAS",
        InstallationTitle = "INSTALAÇÃO",
        FolderLabel = "PASTA",
        NoData = "sem dados",
        LaunchTip = "Disponível após verificação/atualização bem-sucedida.",
        RepairTip = "Desativado com o jogo aberto.",
        UpdateTipNormal = "Baixar e aplicar agora.",
        UpdateTipQueue = "Baixa agora; aplica ao fechar o jogo.",
        VersionPrefix = "Versão:",
        BadgeGameAndQueue = "● JOGO ABERTO  ·  UPDATE NA FILA (aplica ao fechar o jogo)",
        BadgeGameRunning = "● JOGO ABERTO  ·  Update enfileira · Repair desativado",
        BadgeUpdateQueued = "● UPDATE NA FILA  ·  Aplica ao fechar o jogo",
        ExitTitle = "BraveTra",
        ExitMessage = "O jogo ainda está aberto.\n\nFechar o launcher também fecha o jogo (anti-cheat / monitor de integridade).\n\nFechar launcher e jogo?",
        SingleInstanceMessage = "BraveTra já está em execução.",
        ReadyToLaunch = "Pronto — você pode iniciar o jogo.",
        GameLaunched = "Jogo iniciado. Update/Repair limitados enquanto joga.",
        GameClosed = "Jogo fechado. Update/Repair disponíveis novamente.",
        UpdateQueued = "Update na fila. Continue jogando — aplica ao fechar o jogo.",
        UpdateComplete = "Update completo — você pode iniciar o jogo.",
        UpdateAlreadyCurrent = "Já está atualizado (nada para enfileirar).",
        RepairComplete = "Reparo completo — você pode iniciar o jogo.",
        ApplyingQueued = "Jogo fechado — aplicando update na fila...",
        QueuedApplied = "Update na fila aplicado — pode iniciar de novo.",
        CheckingUpdates = "Procurando atualizações...",
        LaunchDisabled = "Início desativado até concluir o update."
    };
}
