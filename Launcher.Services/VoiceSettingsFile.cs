using System.Text;

namespace Launcher.Services;

/// <summary>
/// Ajustes de voz para el launcher + traducción a "voice_settings.cfg", el fichero
/// que lee la mod de RevengeVoice dentro del juego.
///
/// Formato: una línea "clave=valor" por ajuste, UTF-8 sin BOM; las líneas que
/// empiezan por "#" se ignoran.
///
/// Piezas del formato:
///   volume (0-200, porcentaje), openmic (0/1), teamonly (0/1), showlist (0/1).
/// El resto de ajustes de voz viven en BH_settings.cfg ("Clave: valor").
/// </summary>
public sealed class VoiceSettingsFile
{
    /// <summary>
    /// Both file names are joined to the game folder given to Load and Save. Neither name includes
    /// a directory.
    /// </summary>
    public const string FileName = "voice_settings.cfg";
    public const string BhSettingsName = "BH_settings.cfg";

    /// <summary>
    /// The setters do not clamp. Load and Save clamp Volume to 0–200.
    /// </summary>
    public int  Volume   { get; set; } = 100;
    public bool OpenMic  { get; set; } = false;
    public bool TeamOnly { get; set; } = false;
    public bool ShowList { get; set; } = true;

    /// <summary>Servidor de voz, leído de BH_settings.cfg.</summary>
    public string Server { get; private set; } = "";

    // --- de BH_settings.cfg

    /// <summary>Si existe BH_settings.cfg en la carpeta del juego.</summary>
    public bool BhFileExists { get; private set; }
    /// <summary>"Voice Enabled" de BH_settings.cfg.</summary>
    public bool Enabled { get; set; }
    /// <summary>Nombre BH de la tecla PTT ("VK_V"...).</summary>
    public string PttKey { get; set; } = "VK_V";
    /// <summary>Toggle open mic (tecla BH). None = sin tecla.</summary>
    public string ToggleKey { get; set; } = "None";
    /// <summary>Team only (tecla BH). None = sin tecla.</summary>
    public string TeamKey { get; set; } = "None";
    /// <summary>"Voice Threshold" de BH_settings.cfg (50–8000).</summary>
    public const int DefaultThreshold = 600;
    public int Threshold { get; set; } = DefaultThreshold;

    /// <summary>
    /// Missing files keep the defaults. Any exception returns the values read before it.
    /// </summary>
    public static VoiceSettingsFile Load(string gameFolder)
    {
        var s = new VoiceSettingsFile();
        try
        {
            var path = Path.Combine(gameFolder, FileName);
            if (File.Exists(path))
                foreach (var rawLine in File.ReadAllLines(path))
                {
                    var eq = rawLine.IndexOf('=');
                    // Skips lines with no '=', lines that start with '=', and lines whose first
                    // non-blank character is '#'.
                    if (eq <= 0 || rawLine.TrimStart().StartsWith("#")) continue;
                    var key = rawLine.Substring(0, eq).Trim().ToLowerInvariant();
                    // A value that does not parse gives 0, so volume becomes 0 and the flags
                    // become false. If a key repeats, the last one wins.
                    int.TryParse(rawLine.Substring(eq + 1).Trim(), out var n);
                    switch (key)
                    {
                        // 250 becomes 200 and -5 becomes 0.
                        case "volume":   s.Volume   = Math.Clamp(n, 0, 200); break;
                        case "openmic":  s.OpenMic  = n != 0;  break;
                        case "teamonly": s.TeamOnly = n != 0;  break;
                        case "showlist": s.ShowList = n != 0;  break;
                    }
                }

            var bhPath = Path.Combine(gameFolder, BhSettingsName);
            if (File.Exists(bhPath))
            {
                s.BhFileExists = true;

                foreach (var rawLine in File.ReadAllLines(bhPath))
                {
                    if (!TrySplit(rawLine, out var clave, out var valor)) continue;

                    // Only "true", in any case, enables voice. "1" or "yes" reads as false.
                    if (clave.Equals("Voice Enabled", StringComparison.OrdinalIgnoreCase))
                        s.Enabled = valor.Equals("true", StringComparison.OrdinalIgnoreCase);
                    else if (clave.Equals("Voice Server", StringComparison.OrdinalIgnoreCase))
                        s.Server = valor;
                    else if (clave.Equals("Voice PTT Key", StringComparison.OrdinalIgnoreCase))
                        s.PttKey = valor;
                    else if (clave.Equals("Voice Toggle Key", StringComparison.OrdinalIgnoreCase))
                        s.ToggleKey = valor;
                    else if (clave.Equals("Voice Team Key", StringComparison.OrdinalIgnoreCase))
                        s.TeamKey = valor;
                    else if (clave.Equals("Voice Threshold", StringComparison.OrdinalIgnoreCase) &&
                             int.TryParse(valor, out var thr))
                        s.Threshold = Math.Clamp(thr, 50, 8000);
                }
            }
        }
        catch { /* sin fichero o incompleto: quedan los defaults */ }
        return s;
    }

    // Parseo de líneas "Clave: valor" de BH_settings.cfg; "//" y "#" son comentarios.
    private static bool TrySplit(string raw, out string key, out string val)
    {
        key = val = "";
        var t = raw.Trim();
        if (t.Length == 0 || t.StartsWith("//") || t.StartsWith("#")) return false;
        // The split is on the first ':', so values such as "a:b" keep their later colons.
        var sep = t.IndexOf(':');
        // Rejects lines with no colon or with an empty key.
        if (sep <= 0) return false;
        key = t.Substring(0, sep).Trim();
        val = t.Substring(sep + 1).Trim();
        return true;
    }

    /// <summary>
    /// Rewrites the whole file with only the four keys, using CRLF line endings and UTF-8 without a
    /// BOM.
    /// </summary>
    public void Save(string gameFolder)
    {
        var nuevo = "# RevengeVoice: ajustes del menu de BH. Solo existen en este PC.\r\n"
            + $"volume={Math.Clamp(Volume, 0, 200)}\r\nopenmic={(OpenMic ? 1 : 0)}\r\nteamonly={(TeamOnly ? 1 : 0)}\r\nshowlist={(ShowList ? 1 : 0)}\r\n";
        File.WriteAllText(Path.Combine(gameFolder, FileName), nuevo, new UTF8Encoding(false));
    }

    /// <summary>
    /// Escribe las claves de voz en BH_settings.cfg: sustituye las que ya existen,
    /// añade al final las que faltan y conserva el resto del fichero tal cual.
    /// </summary>
    public void SaveBhSettings(string gameFolder)
    {
        var path = Path.Combine(gameFolder, BhSettingsName);
        // Returns silently when the file is missing.
        if (!File.Exists(path)) return; // el launcher nunca lo crea

        // Latin1 maps every byte to one char and back, so non-ASCII bytes on other lines survive
        // the round trip unchanged.
        var texto = File.ReadAllText(path, Encoding.Latin1);
        // If any CRLF appears, every line is written back with CRLF.
        var salto = texto.Contains("\r\n") ? "\r\n" : "\n";
        var lineas = new List<string>(texto.Replace("\r\n", "\n").Split('\n'));
        // A trailing newline leaves an empty last element. It is removed so appended keys do not
        // follow a blank line, and it is restored at the join.
        bool acabaEnSalto = lineas.Count > 0 && lineas[lineas.Count - 1].Length == 0;
        if (acabaEnSalto) lineas.RemoveAt(lineas.Count - 1);

        var estado = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Voice Enabled"]    = Enabled ? "true" : "false",
            ["Voice PTT Key"]    = KnownKey(PttKey, "VK_V"),
            ["Voice Toggle Key"] = KnownKey(ToggleKey, "None"),
            ["Voice Team Key"]   = KnownKey(TeamKey,   "None"),
            ["Voice Threshold"]  = Math.Clamp(Threshold, 50, 8000).ToString(),
        };

        // Only the first occurrence of each key is rewritten. Later duplicates stay as they are.
        var escritas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < lineas.Count; i++)
        {
            if (TrySplit(lineas[i], out var clave, out _) &&
                estado.TryGetValue(clave, out var valor) &&
                !escritas.Contains(clave))
            {
                // Keeps the key's casing from the file and normalises the spacing to "Key: value".
                lineas[i] = clave + ": " + valor;
                escritas.Add(clave);
            }
        }

        bool cabeceraPuesta = false;
        foreach (var (clave, valor) in estado)
        {
            if (escritas.Contains(clave)) continue;
            // The header is added at most once, and not at all if any line already mentions
            // RevengeVoice.
            if (!cabeceraPuesta && !lineas.Exists(l => l.Contains("RevengeVoice")))
            {
                lineas.Add("");
                lineas.Add("// Voice chat (RevengeVoice)");
            }
            cabeceraPuesta = true;
            lineas.Add(clave + ": " + valor);
        }

        // Escritura atómica: primero a .tmp y luego se reemplaza el original.
        var contenido = string.Join(salto, lineas) + (acabaEnSalto ? salto : "");
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, contenido, Encoding.Latin1);
        // Overwrites the original. If the write fails, the original is untouched.
        File.Move(tmp, path, true);
    }

    /// <summary>
    /// Tecla BH conocida o el valor seguro si el nombre no está en la lista
    /// de teclas del juego.
    /// </summary>
    private static string KnownKey(string name, string fallback)
    {
        // Returns the list's own spelling of the code. Unknown names get the fallback.
        foreach (var (_, code, _) in BhKeys.All)
            if (string.Equals(code, name, StringComparison.OrdinalIgnoreCase)) return code;
        return fallback;
    }

    /// <summary>Nombre legible de la tecla PTT para el menú.</summary>
    public string PttKeyLabel() => BhKeys.LabelOf(PttKey);
}
