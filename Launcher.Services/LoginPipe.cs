using System.IO.Pipes;
using System.Security.Principal;
using System.Text;

namespace Launcher.Services;

// Transfers the auto-login through a named pipe ACL'd to the current user (never written to
// disk). The game-side bridge consumes it while the game logs in through Battle.net.
public static class LoginPipe
{
    public const string EnvironmentVariable = "D2R_LOGIN_PIPE";
    private const int MaxAccountChars = 63;
    private const int MaxPasswordChars = 127;

    // Code of the selected Market character, handed over together with the auto-login
    // (lowercase ASCII hex or digits with dots, up to 90 chars).
    private const int MaxMarketCodeChars = 90;

    /// <summary>
    /// Delivers the auto-login for the game session. Returns the pipe path to pass along.
    /// Payload: uint16 account UTF-16 length, uint16 password UTF-16 length, account, password,
    /// and when present (optional) uint16 length + market code. The server only
    /// waits 90 seconds for a connection.
    /// </summary>
    /// <param name="account">Battle.net account.</param>
    public static string Start(string? account, string? password)
        => Start(account, password, null);

    /// <param name="account">Battle.net account; null/empty when only <paramref name="marketCode"/> is delivered.</param>
    /// <param name="password">Battle.net password; null/empty when only <paramref name="marketCode"/> is delivered.</param>
    /// <param name="marketCode">Code of the selected Market character, if any.</param>
    public static string Start(string? account, string? password, string? marketCode)
    {
        // Giving either value means both are required. Limits: 63 account chars and 127 password
        // chars, both within the uint16 length fields.
        var hasAccount = !string.IsNullOrEmpty(account) || !string.IsNullOrEmpty(password);
        if (hasAccount)
        {
            if (string.IsNullOrEmpty(account) || account.Length > MaxAccountChars ||
                string.IsNullOrEmpty(password) || password.Length > MaxPasswordChars)
            {
                throw new ArgumentException("Cuenta o contraseña con largo no válido.");
            }
        }

        if (!string.IsNullOrEmpty(marketCode))
        {
            // Lowercase ASCII hex or digits with dots.
            if (marketCode.Length > MaxMarketCodeChars || !IsMarketCode(marketCode))
            {
                throw new ArgumentException("Código del Mercado no válido.");
            }
        }

        if (!hasAccount && string.IsNullOrEmpty(marketCode))
        {
            throw new ArgumentException("No hay nada que entregar al juego.");
        }

        // A random name per call keeps launches from colliding on the same pipe.
        var pipeName = "d2r_login_" + Guid.NewGuid().ToString("N");
        var security = new PipeSecurity();
        var currentUser = WindowsIdentity.GetCurrent().User!;
        security.AddAccessRule(new PipeAccessRule(currentUser, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));

        // One outbound instance with an ACL for the current user only.
        var server = NamedPipeServerStreamAcl.Create(
            pipeName,
            PipeDirection.Out,
            1,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous,
            0,
            0,
            security);

        var payload = BuildPayload(account ?? string.Empty, password ?? string.Empty, marketCode);
        // Runs in the background so Start returns the path at once. The game must connect within
        // 90 seconds.
        _ = Task.Run(async () =>
        {
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(90));
                await server.WaitForConnectionAsync(cts.Token).ConfigureAwait(false);
                await server.WriteAsync(payload, 0, payload.Length, cts.Token).ConfigureAwait(false);
                await server.FlushAsync(cts.Token).ConfigureAwait(false);
                // Waits until the reader has taken the bytes before the pipe is disposed.
                server.WaitForPipeDrain();
            }
            catch
            {
                // Best effort: if the bridge never connects the auto-login is simply not delivered.
            }
            finally
            {
                // The payload is zeroed whether or not it was delivered.
                Array.Clear(payload, 0, payload.Length);
                server.Dispose();
            }
        });

        return @"\\.\pipe\" + pipeName;
    }

    private static bool IsMarketCode(string code)
        => code.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || c == '.');

    private static byte[] BuildPayload(string account, string password, string? marketCode)
    {
        var accountBytes = Encoding.Unicode.GetBytes(account);
        var passwordBytes = Encoding.Unicode.GetBytes(password);
        var marketBytes = string.IsNullOrEmpty(marketCode)
            ? Array.Empty<byte>()
            : Encoding.ASCII.GetBytes(marketCode);

        // Required block (4 + account + password) + optional block (2-byte length + code).
        var baseLength = 4 + accountBytes.Length + passwordBytes.Length;
        var total = baseLength + (marketBytes.Length > 0 ? 2 + marketBytes.Length : 0);
        var payload = new byte[total];
        payload[0] = (byte)(account.Length & 0xFF);
        payload[1] = (byte)(account.Length >> 8);
        payload[2] = (byte)(password.Length & 0xFF);
        payload[3] = (byte)(password.Length >> 8);
        Buffer.BlockCopy(accountBytes, 0, payload, 4, accountBytes.Length);
        Buffer.BlockCopy(passwordBytes, 0, payload, 4 + accountBytes.Length, passwordBytes.Length);

        // Backward-compatible optional block: absent when there is no code to deliver.
        if (marketBytes.Length > 0)
        {
            payload[baseLength] = (byte)(marketBytes.Length & 0xFF);
            payload[baseLength + 1] = (byte)(marketBytes.Length >> 8);
            Buffer.BlockCopy(marketBytes, 0, payload, baseLength + 2, marketBytes.Length);
        }

        // The intermediate buffers are zeroed once copied, so only the payload keeps the data.
        Array.Clear(accountBytes, 0, accountBytes.Length);
        Array.Clear(passwordBytes, 0, passwordBytes.Length);
        Array.Clear(marketBytes, 0, marketBytes.Length);
        return payload;
    }
}
