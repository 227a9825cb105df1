// Stand-in for the ISO 7816 part of pcsc-sharp (package "PCSC.Iso7816", not served here): only the members that
// ESDC calls. IsoReader connects to a reader over libpcsclite.so.1 and transmits CommandApdus built for their IsoCase.
using System.Text;

namespace PCSC.Iso7816
{
    public enum IsoCase { Case1, Case2Short, Case3Short, Case4Short, Case2Extended, Case3Extended, Case4Extended }

    public class CommandApdu
    {
        private readonly IsoCase isoCase;

        public CommandApdu(IsoCase isoCase, SCardProtocol protocol)
        {
            this.isoCase = isoCase;
        }

        public byte CLA { get; set; }
        public byte INS { get; set; }
        public byte P1 { get; set; }
        public byte P2 { get; set; }
        public byte[] Data { get; set; } = Array.Empty<byte>();
        public int Le { get; set; }

        // header, then Lc and data for cases 3 and 4, then Le for cases 2 and 4 (0 = the most the case allows)
        public byte[] ToArray()
        {
            var apdu = new List<byte> { CLA, INS, P1, P2 };
            bool extended = isoCase >= IsoCase.Case2Extended;
            bool hasData = isoCase is IsoCase.Case3Short or IsoCase.Case4Short or IsoCase.Case3Extended or IsoCase.Case4Extended;
            bool hasLe = isoCase is IsoCase.Case2Short or IsoCase.Case4Short or IsoCase.Case2Extended or IsoCase.Case4Extended;
            if (extended)
                apdu.Add(0x00);
            if (hasData)
            {
                if (extended)
                    apdu.Add((byte)(Data.Length >> 8));
                apdu.Add((byte)Data.Length);
                apdu.AddRange(Data);
            }
            if (hasLe)
            {
                if (extended)
                    apdu.Add((byte)(Le >> 8));
                apdu.Add((byte)Le);
            }
            return apdu.ToArray();
        }
    }

    public class Response
    {
        private readonly byte[] data;

        public Response(byte[] raw)
        {
            data = raw[..^2];
            SW1 = raw[^2];
            SW2 = raw[^1];
        }

        public byte SW1 { get; }
        public byte SW2 { get; }
        public int StatusWord => (SW1 << 8) | SW2;
        public bool HasData => data.Length > 0;

        public byte[]? GetData() => HasData ? data : null;
    }

    public class IsoReader : IDisposable
    {
        private const int MaxExtendedBuffer = 65548;
        private readonly ISCardContext context;
        private readonly bool releaseContextOnDispose;
        private nint card;
        private nuint activeProtocol;

        public IsoReader(ISCardContext context, string readerName, SCardShareMode mode, SCardProtocol protocol, bool releaseContextOnDispose = true)
        {
            this.context = context;
            this.releaseContextOnDispose = releaseContextOnDispose;
            var reader = Encoding.UTF8.GetBytes(readerName + "\0");
            Native.Check(Native.SCardConnect(context.Handle, reader, (nuint)mode, (nuint)protocol, out card, out activeProtocol), "SCardConnect");
        }

        /// <summary>
        /// Sends the APDU once and returns the reader's raw answer as it is. pcsc-sharp's IsoReader
        /// instead follows a 61xx status with GET RESPONSE and resends on 6Cxx, so here those
        /// status words reach the caller unchanged.
        /// </summary>
        public Response Transmit(CommandApdu command)
        {
            var send = command.ToArray();
            var pci = new Native.IoRequest { Protocol = activeProtocol, PciLength = (nuint)(2 * IntPtr.Size) };
            var receive = new byte[MaxExtendedBuffer];
            nuint length = (nuint)receive.Length;
            Native.Check(Native.SCardTransmit(card, ref pci, send, (nuint)send.Length, 0, receive, ref length), "SCardTransmit");
            return new Response(receive[..(int)length]);
        }

        // disconnects, leaving the card as it is (SCARD_LEAVE_CARD), and releases the context when asked to
        public void Dispose()
        {
            if (card != 0)
                Native.SCardDisconnect(card, 0);
            card = 0;
            if (releaseContextOnDispose)
                context.Dispose();
        }
    }
}
