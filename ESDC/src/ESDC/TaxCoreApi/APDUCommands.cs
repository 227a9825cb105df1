/*
 * Drives a smart-card secure element over PC/SC. Each public method opens its own IsoReader on the
 * first reader found, sends one APDU, and disposes the reader when done. Every command uses class
 * 0x88 except the ISO select in SelectApplet. Only SelectApplet writes the shared
 * VersionCardManager.Instance.VersionCard in this file, so it needs to run before the methods that
 * read that value. Those methods use it to choose P1/P2, the PIN encoding, and whether a CRC32C
 * trailer is appended. Results come back as raw response bytes, decoded amounts, booleans taken
 * from status word 0x9000, or null when a read fails.
 */
using Force.Crc32;
using PCSC;
using PCSC.Iso7816;
using ESDC.models;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

namespace ESDC.TaxCoreApi
{
    public class APDUCommands
    {
        /// <summary>
        /// Opens a system-scope PC/SC context and wraps the first listed reader in an IsoReader
        /// using protocol T1. On every failure path the context is disposed before the exception
        /// leaves. On success the caller owns the returned reader and must dispose it.
        /// </summary>
        public static IsoReader InitializeReader()
        {
            var contextFactory = ContextFactory.Instance;
            ISCardContext context = contextFactory.Establish(SCardScope.System);
            // Dohvati imena svih dostupnih čitača pametnih kartica
            string[] readerNames = context.GetReaders();
            if (readerNames == null || readerNames.Length == 0)
            {
                context.Dispose();
                throw new Exception("-Nije pronađen nijedan čitač pametnih kartica.");
            }

            // Pretpostavka je korištenje prvog dostupnog čitača
            string readerName = readerNames[0];

            // Inicijalizacija IsoReader sa navedenim čitačem i protokolom; njegov Dispose oslobađa i kontekst
            SCardProtocol protocol = SCardProtocol.T1;
            try
            {
                IsoReader isoReader = new IsoReader(context, readerName, SCardShareMode.Shared, protocol, true);
                return isoReader;
            }
            catch (Exception)
            {
                context.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads the card's sale total and limit from one response, which must carry at least 14
        /// data bytes or Array.Copy throws.
        /// </summary>
        public static SaleLimit GetStatusAmount()
        {
            using IsoReader reader = InitializeReader();
            CommandApdu command = new CommandApdu(IsoCase.Case2Short, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x14,
                P1 = 0x04,
                P2 = 0x00
            };

            Response response = reader.Transmit(command);

            byte[] data = response.GetData();

            // Each 7-byte half is read as a big-endian unsigned number through its hex text. For
            // example, 00 00 00 00 00 01 F4 becomes "000000000001F4" and then 500. Seven bytes
            // fill only 56 bits, so Convert.ToInt64 never sees the sign bit.
            byte[] firstPart = new byte[7];
            Array.Copy(data, 0, firstPart, 0, firstPart.Length);
            string hexSale = BitConverter.ToString(firstPart).Replace("-", "");
            double Sale = Convert.ToInt64(hexSale, 16);


            byte[] secondPart = new byte[7];
            Array.Copy(data, 7, secondPart, 0, secondPart.Length);
            string hexLimit = BitConverter.ToString(secondPart).Replace("-", "");
            double Limit = Convert.ToInt64(hexLimit, 16);

            Log.Information($"+Sale: {Sale} /Limit: {Limit}");

            SaleLimit saleLimit = new SaleLimit();
            saleLimit.sale = Sale;
            saleLimit.limit = Limit;
            return saleLimit;
        }
        /// <summary>
        /// Fetches the audit data block. It returns null when neither of two attempts yields data.
        /// </summary>
        public async static Task<byte[]> StartAudit()
        {
            byte[] res = null;
            using IsoReader reader = InitializeReader();
            int version = VersionCardManager.Instance.VersionCard;
            // From version 325 the command uses P1=0x01, P2=0x02; lower or unset versions,
            // including 0, use P1=0x04, P2=0x00.
            CommandApdu command = version >= 325 ? new CommandApdu(IsoCase.Case2Extended, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x21,
                P1 = 0x01,
                P2 = 0x02
            } : new CommandApdu(IsoCase.Case2Extended, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x21,
                P1 = 0x04,
                P2 = 0x00
            };

            Response response = reader.Transmit(command);

            // Ukoliko je response NULL ili response ne sadrži data dohvata se response
            if (response == null || !response.HasData)
            {
                // A single retry with the same command on the same reader; there is no applet
                // reselect in between.
                response = reader.Transmit(command);
            }

            if (response != null && response.HasData)
            {
                byte[] data = response.GetData();
                res = data;
            };
            return res;
        }

        /// <summary>
        /// Sends the bytes back to the card to close the audit, and reports success only for status
        /// 9000.
        /// </summary>
        public static bool EndAudit(byte[] taxCoreBytes)
        {
            using IsoReader reader = InitializeReader();
            int version = VersionCardManager.Instance.VersionCard;
            CommandApdu command;
            if (version >= 325)
            {
                // CRC-32C of the payload, laid out in host byte order, is appended as a 4-byte
                // trailer. A uint already yields 4 bytes, so the resize keeps the length at 4 and
                // the buffer ends up exactly 4 bytes longer than the payload.
                uint crc = Crc32CAlgorithm.Compute(taxCoreBytes);
                byte[] crcBytes = BitConverter.GetBytes(crc);
                Array.Resize(ref crcBytes, 4);
                byte[] dataWithCrc = new byte[taxCoreBytes.Length + crcBytes.Length];
                Buffer.BlockCopy(taxCoreBytes, 0, dataWithCrc, 0, taxCoreBytes.Length);
                Buffer.BlockCopy(crcBytes, 0, dataWithCrc, taxCoreBytes.Length, crcBytes.Length);
                command = new CommandApdu(IsoCase.Case3Extended, SCardProtocol.T1)
                {
                    CLA = 0x88,
                    INS = 0x20,
                    P1 = 0x01,
                    P2 = 0x02,
                    Data = dataWithCrc
                };
            }
            else
            {
                command = new CommandApdu(IsoCase.Case3Extended, SCardProtocol.T1)
                {
                    CLA = 0x88,
                    INS = 0x20,
                    P1 = 0x04,
                    P2 = 0x00,
                    Data = taxCoreBytes
                };
            }
            Response response = reader.Transmit(command);

            if (response.SW1 == 0x90 && response.SW2 == 0x00)
            {

                // The console color is set around the log call and reset afterwards, so later
                // console output keeps its default color.
                Console.ForegroundColor = ConsoleColor.DarkCyan;
                Log.Information("+End of audit has passed.");
                Console.ResetColor();

                return true;
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Log.Information("-Response from apdu command for end of audit: " + response.StatusWord.ToString());
                Log.Information("-End of audit failed");
                Console.ResetColor();

                return false;
            }
        }

        /// <summary>
        /// Returns the response data only on status 9000 with a non-empty body, otherwise null.
        /// </summary>
        public static byte[] ExportAuditData()
        {
            using IsoReader reader = InitializeReader();

            CommandApdu command = new CommandApdu(IsoCase.Case3Extended, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x12,
                P1 = 0x04,
                P2 = 0x00
            };

            Response response = reader.Transmit(command);
            if (response.StatusWord != 0x9000 || !response.HasData)
            {
                return null;
            }
            return response.GetData();
        }

        /// <summary>
        /// Same success rule as ExportAuditData: data on 9000 with a body, null otherwise.
        /// </summary>
        public static byte[] ExportTaxCorePublicKey()
        {
            using IsoReader reader = InitializeReader();
            CommandApdu command = new CommandApdu(IsoCase.Case2Extended, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x07,
                P1 = 0x04,
                P2 = 0x00
            };

            Response response = reader.Transmit(command);
            if (response.StatusWord != 0x9000 || !response.HasData)
            {
                return null;
            }
            return response.GetData();
        }
        public static bool VerifyPin(string enteredPin)
        {
            using IsoReader reader = InitializeReader();
            int version = VersionCardManager.Instance.VersionCard;
            // Below version 322 each character is parsed as one decimal digit, so "1234" becomes
            // {1,2,3,4} and any non-digit throws FormatException. From 322 the ASCII codes are
            // sent, so "1234" becomes {0x31,0x32,0x33,0x34}.
            byte[] pinBytes = version < 322 ? enteredPin.Select(c => byte.Parse(c.ToString())).ToArray() : System.Text.Encoding.ASCII.GetBytes(enteredPin);
            CommandApdu command = new CommandApdu(IsoCase.Case3Short, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x11,
                P1 = 0x04,
                P2 = 0x00,
                Data = pinBytes
            };

            Response response = reader.Transmit(command);

            Serilog.Log.Information("+Reqest: " + BitConverter.ToString(new byte[] { command.CLA, command.INS, command.P1, command.P2 }).Replace("-",""));

            // The status word is compared as uppercase hex text, so 0x9000 prints as "9000".
            if (response.StatusWord.ToString("X").Equals("9000"))
            {
                Serilog.Log.Information("+Select applet 9000=" + response.StatusWord.ToString("X") + ": True");
                return true;
            }
            else if (response.StatusWord.ToString("X").Equals("6310"))
            {
                Serilog.Log.Information("-Maximum number of wrong pin entries");
                return false;
            }
            else
            {
                Serilog.Log.Information("-Select applet 9000=" + response.StatusWord.ToString("X") + ": False");
                return false;
            }
        }
        /// <summary>
        /// Selects the applet by its application identifier, sending a Case 4 command that carries
        /// data and expects a response.
        /// </summary>
        public static bool SelectApplet()
        {
            using IsoReader reader = InitializeReader();

            CommandApdu command = new CommandApdu(IsoCase.Case4Short, SCardProtocol.T1)
            {
                CLA = 0x00,
                INS = 0xa4,
                P1 = 0x04,
                P2 = 0x00,
                Data = new byte[] { 0xa0, 0x00, 0x00, 0x07, 0x48, 0x46, 0x4a, 0x49, 0x2d, 0x54, 0x61, 0x78, 0x43, 0x6f, 0x72, 0x65 }
            };
            Response response = reader.Transmit(command);

            if (response.StatusWord.ToString("X").Equals("9000"))
            {
                Log.Information("+Select applet 9000=" + response.StatusWord.ToString("X") + ": True");
                // The version is filled in only while it is still 0, so later selects keep the
                // first value. The version text has its dots removed before parsing: "3.2.5"
                // becomes 325, which the version checks elsewhere compare against.
                if (VersionCardManager.Instance.VersionCard == 0)
                    VersionCardManager.Instance.VersionCard = int.Parse(StatusService.GetSecureElementVersion().Replace(".", ""));
                return true;
            }
            else
            {
                Log.Information("-Select applet: 9000=" + response.StatusWord.ToString("X") + "False");
                return false;
            }
        }

        public static byte[] GetSecureElementVersion()
        {
            // The reader is disposed by hand rather than with using, because it may be replaced by
            // a fresh one for the retry below.
            IsoReader reader = InitializeReader();
            CommandApdu command = new CommandApdu(IsoCase.Case2Short, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x09,
                P1 = 0x04,
                P2 = 0x00
            };

            Response response = reader.Transmit(command);
            byte[] data = response.GetData();

            if (response == null)
            {
                // The retry path reselects the applet on a separate reader, then opens a new
                // reader and sends the same command once more.
                reader.Dispose();
                SelectApplet();
                reader = InitializeReader();
                response = reader.Transmit(command);
                data = response.GetData();
            }
            reader.Dispose();

            return data;
        }


        /// <summary>
        /// Reads the certificate from the card, reselecting the applet and retrying once if the
        /// first read returns no data.
        /// </summary>
        public static X509Certificate2 ExportCertificate()
        {
            IsoReader reader = InitializeReader();
            CommandApdu command = new CommandApdu(IsoCase.Case2Extended, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x04,
                P1 = 0x04,
                P2 = 0x00,
                Le = 0x00
            };

            Response response = reader.Transmit(command);
            byte[] data = response.GetData();

            if (data == null)
            {
                reader.Dispose();
                SelectApplet();
                reader = InitializeReader();
                response = reader.Transmit(command);
                data = response.GetData();
            }
            reader.Dispose();

            // The same bytes are parsed twice, once for each CertificateOperations call, so each
            // call receives its own certificate object.
            CertificateOperations.AddCertificate(CertificateOperations.GetCertificateFromByteArray(data));
            CertificateOperations.AddCertificateToDatabaseAsync(CertificateOperations.GetCertificateFromByteArray(data));

            // The returned certificate is loaded from the raw bytes with the stored PIN as the
            // password.
            X509Certificate2 certificate = new X509Certificate2(data, PinManager.Instance.StoredPin);
            Serilog.Log.Information("+Certificate done");
            return certificate;

        }

        /// <summary>
        /// Returns the raw response body for the PIN-tries query without checking the status word.
        /// </summary>
        public static byte[] GetPinTriesLeft()
        {
            using IsoReader reader = InitializeReader();
            var command = new CommandApdu(IsoCase.Case2Short, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x16,
                P1 = 0x04,
                P2 = 0x00
            };

            var response = reader.Transmit(command);
            var res = response.GetData();

            Log.Information("+Pin tries resp is: {Value}", res);

            return res;
        }
        /// <summary>
        /// Sends the caller's prepared payload and returns whatever data comes back, whatever the
        /// status. The status is only logged in hex.
        /// </summary>
        public static byte[] SignInvoice(byte[] commandData)
        {
            using IsoReader reader = InitializeReader();
            CommandApdu command = new CommandApdu(IsoCase.Case3Short, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x13,
                P1 = 0x04,
                P2 = 0x00,
                Data = commandData,
                Le = 0x00
            };

            Response response = reader.Transmit(command);
            Log.Information(response.StatusWord.ToString("X"));

            return response.GetData();
        }

        /// <summary>
        /// Returns the raw response data with no status check.
        /// </summary>
        public static byte[] GetLastSignedInvoice()
        {
            using IsoReader reader = InitializeReader();

            CommandApdu command = new CommandApdu(IsoCase.Case2Extended, SCardProtocol.T1)
            {
                CLA = 0x88,
                INS = 0x15,
                P1 = 0x04,
                P2 = 0x00,
                Le = 0x00
            };

            Response response = reader.Transmit(command);
            return response.GetData();
        }

        /// <summary>
        /// Passes a directive payload to the card. It builds the command the same way as EndAudit,
        /// with the same version split and CRC32C trailer.
        /// </summary>
        public static bool ForwardSecureElementDirective(byte[] commandData)
        {
            using IsoReader reader = InitializeReader();
            int version = VersionCardManager.Instance.VersionCard;
            CommandApdu command;
            if (version >= 325)
            {
                uint crc = Crc32CAlgorithm.Compute(commandData);
                byte[] crcBytes = BitConverter.GetBytes(crc);
                Array.Resize(ref crcBytes, 4);
                byte[] dataWithCrc = new byte[commandData.Length + crcBytes.Length];
                Buffer.BlockCopy(commandData, 0, dataWithCrc, 0, commandData.Length);
                Buffer.BlockCopy(crcBytes, 0, dataWithCrc, commandData.Length, crcBytes.Length);
                command = new CommandApdu(IsoCase.Case3Extended, SCardProtocol.T1)
                {
                    CLA = 0x88,
                    INS = 0x40,
                    P1 = 0x01,
                    P2 = 0x02,
                    Data = dataWithCrc,
                };
            }
            else
            {
                command = new CommandApdu(IsoCase.Case3Extended, SCardProtocol.T1)
                {
                    CLA = 0x88,
                    INS = 0x40,
                    P1 = 0x04,
                    P2 = 0x00,
                    Data = commandData,
                };
            }
            Response response = reader.Transmit(command);
            Log.Information(response.StatusWord.ToString("X"));

            // Only status 9000 counts as accepted; any other status has already been logged on the
            // previous line.
            if (response.StatusWord.ToString("X").Equals("9000"))
            {
                Log.Information("+True");
                return true;
            }
            else
            {
                Log.Information("-False");
                return false;
            }
        }
    }
}
