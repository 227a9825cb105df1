// Stand-in for the PC/SC part of pcsc-sharp (package "PCSC", not served here): only the members that ESDC calls,
// written over the system's PC/SC library libpcsclite.so.1 (Debian libpcsclite1, talking to pcscd).
// In pcsc-lite on Linux DWORD and LONG are the C "unsigned long"/"long": 64 bits on x64, hence nint/nuint below.
using System.Runtime.InteropServices;
using System.Text;

namespace PCSC
{
    public enum SCardScope { User = 0, Terminal = 1, System = 2 }

    public enum SCardShareMode { Exclusive = 1, Shared = 2, Direct = 3 }

    public enum SCardProtocol { Unset = 0, T0 = 1, T1 = 2, Any = 3 }

    public interface ISCardContext : IDisposable
    {
        nint Handle { get; }
        string[] GetReaders();
    }

    public sealed class ContextFactory
    {
        public static ContextFactory Instance { get; } = new ContextFactory();

        private ContextFactory() { }

        public ISCardContext Establish(SCardScope scope) => new SCardContext(scope);
    }

    internal sealed class SCardContext : ISCardContext
    {
        private const int NoReadersAvailable = unchecked((int)0x8010002E);
        private nint handle;

        public SCardContext(SCardScope scope)
        {
            Native.Check(Native.SCardEstablishContext((nuint)scope, 0, 0, out handle), "SCardEstablishContext");
        }

        public nint Handle => handle;

        public string[] GetReaders()
        {
            nuint length = 0;
            int rc = Native.SCardListReaders(handle, null, null, ref length);
            if (rc == NoReadersAvailable)
                return Array.Empty<string>();
            Native.Check(rc, "SCardListReaders");
            var buffer = new byte[(int)length];
            rc = Native.SCardListReaders(handle, null, buffer, ref length);
            if (rc == NoReadersAvailable)
                return Array.Empty<string>();
            Native.Check(rc, "SCardListReaders");
            return Encoding.UTF8.GetString(buffer, 0, (int)length).Split('\0', StringSplitOptions.RemoveEmptyEntries);
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        // like the real library, a context that nobody disposes is released when it is collected
        ~SCardContext() => Release();

        private void Release()
        {
            if (handle != 0)
            {
                Native.SCardReleaseContext(handle);
                handle = 0;
            }
        }
    }

    internal static class Native
    {
        private const string Library = "libpcsclite.so.1";

        [StructLayout(LayoutKind.Sequential)]
        public struct IoRequest
        {
            public nuint Protocol;
            public nuint PciLength;
        }

        /// <summary>
        /// Failures reach callers as InvalidOperationException carrying the PC/SC return code,
        /// whereas pcsc-sharp throws its own PCSCException types, so a catch written for those
        /// types catches nothing here.
        /// </summary>
        public static void Check(int rc, string function)
        {
            if (rc != 0)
                throw new InvalidOperationException($"{function} failed: 0x{rc:X8}");
        }

        [DllImport(Library)]
        public static extern int SCardEstablishContext(nuint scope, nint reserved1, nint reserved2, out nint context);

        [DllImport(Library)]
        public static extern int SCardReleaseContext(nint context);

        [DllImport(Library)]
        public static extern int SCardListReaders(nint context, byte[]? groups, byte[]? readers, ref nuint readersLength);

        [DllImport(Library)]
        public static extern int SCardConnect(nint context, byte[] reader, nuint shareMode, nuint preferredProtocols, out nint card, out nuint activeProtocol);

        [DllImport(Library)]
        public static extern int SCardDisconnect(nint card, nuint disposition);

        [DllImport(Library)]
        public static extern int SCardTransmit(nint card, ref IoRequest sendPci, byte[] send, nuint sendLength, nint recvPci, byte[] recv, ref nuint recvLength);
    }
}
