// Stand-in for the game, which can't be had here: it shows what the launcher hands it (its
// arguments, the launcher's marker variable, and the account name and market code from the login
// pipe, never the password), then runs until it is closed so that the launcher sees it running.
using System.IO.Pipes;
using System.Text;

Console.WriteLine("Stand-in game. Arguments: " + string.Join(" ", args));
Console.WriteLine("Started by the launcher: " + (Environment.GetEnvironmentVariable("D2R_LAUNCHER") == "1"));

var pipePath = Environment.GetEnvironmentVariable("D2R_LOGIN_PIPE");
if (!string.IsNullOrEmpty(pipePath))
{
    // Payload (LoginPipe.cs): uint16 account length, uint16 password length (UTF-16 chars),
    // account, password, then optionally uint16 length + ASCII market code.
    using var pipe = new NamedPipeClientStream(".", pipePath.Replace(@"\\.\pipe\", ""), PipeDirection.In);
    pipe.Connect(10000);
    using var buffer = new MemoryStream();
    pipe.CopyTo(buffer);
    var payload = buffer.ToArray();
    int accountLength = BitConverter.ToUInt16(payload, 0), passwordLength = BitConverter.ToUInt16(payload, 2);
    var account = Encoding.Unicode.GetString(payload, 4, accountLength * 2);
    var codeAt = 4 + (accountLength + passwordLength) * 2;
    var code = payload.Length > codeAt + 2 ? Encoding.ASCII.GetString(payload, codeAt + 2, BitConverter.ToUInt16(payload, codeAt)) : "";
    Array.Clear(payload);
    Console.WriteLine($"Login pipe: account '{account}', password received: {passwordLength > 0}, market code '{code}'");
}

Console.WriteLine("Running. Press Ctrl+C or close the window to quit.");
Thread.Sleep(Timeout.Infinite);
