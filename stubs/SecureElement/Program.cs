// Stand-in for the taxpayer's smart card (the TaxCore secure element applet). It plugs into the virtual reader of
// Debian's pcscd + vsmartcard-vpcd (127.0.0.1:35963) and answers the APDUs that ESDC's APDUCommands sends.
// Its keys, certificate, PIN, counters and amounts live in the state folder named on the command line.
// usage: SecureElement <state folder> <TaxCore URL> [vpcd port]
using System.Net.Sockets;
using SecureElement;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: SecureElement <state folder> <TaxCore URL> [vpcd port]");
    return 2;
}
var card = Card.Open(args[0], args[1]);
int port = args.Length > 2 ? int.Parse(args[2]) : 35963;
Console.WriteLine($"card {card.Uid} (TIN {card.Tin}) for TaxCore {args[1]}; vpcd on 127.0.0.1:{port}");

// the vpcd wire: a 2-byte big-endian length, then an APDU or a 1-byte control (0 off, 1 on, 2 reset, 4 ATR)
while (true)
{
    try
    {
        using var client = new TcpClient();
        await client.ConnectAsync("127.0.0.1", port);
        var stream = client.GetStream();
        Console.WriteLine("inserted into the vpcd reader");
        while (true)
        {
            var length = new byte[2];
            await stream.ReadExactlyAsync(length);
            var message = new byte[(length[0] << 8) | length[1]];
            await stream.ReadExactlyAsync(message);
            byte[]? answer = message.Length == 1 ? card.Control(message[0]) : card.Process(message);
            if (answer != null)
            {
                await stream.WriteAsync(new[] { (byte)(answer.Length >> 8), (byte)answer.Length });
                await stream.WriteAsync(answer);
            }
        }
    }
    catch (Exception ex) when (ex is SocketException or IOException or EndOfStreamException)
    {
        await Task.Delay(1000);
    }
}
