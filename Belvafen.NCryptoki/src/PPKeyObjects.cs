/*
 * Defines KEA key wrappers that reuse the DSA getters unchanged, plus an internal Log record that
 * holds a message with the local date and time of its creation.
 */
using System;

namespace Belvafen.NCryptoki
{
public class KEAPrivateKey:DSAPrivateKey
    {
    internal KEAPrivateKey(int hSession, int hobj, INCryptokiMngd cryptokimngd)
        : base( hSession, hobj, cryptokimngd)
        {
        }
    }
public class KEAPublicKey:DSAPublicKey
    {
    internal KEAPublicKey(int hSession, int hobj, INCryptokiMngd cryptokimngd)
        : base( hSession, hobj, cryptokimngd)
        {
        }
    }

// --------- logging classes
 internal class Log
    {
        public string Message { get; set; }
        public string LogTime { get; set; }
        public string LogDate { get; set; }

        public Log(string message)
        {
            Message = message;
            LogDate = DateTime.Now.ToString("yyyy-MM-dd");
            // hh with tt gives a 12-hour clock, so 15:04 appears as 03:04 with PM. DateTime.Now is
            // read again here, separately from the date above.
            LogTime = DateTime.Now.ToString("hh:mm:ss.fff tt");
        }
    }
}
