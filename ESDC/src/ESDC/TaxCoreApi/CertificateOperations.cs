/*
 * Installs a certificate and its chain into the current user's certificate stores, reads values
 * back out of installed certificates, and keeps one database record of the certificate's subject
 * fields. AddCertificate sorts each chain element into the root, intermediate CA or personal
 * store. AddCertificateToDatabaseAsync parses the subject and finds the certificate in the
 * personal store by CN to read its API URL extension, so AddCertificate must run first.
 * GetCertificateInfoModelAsync and GetCertificateUid read that single row back, and the info
 * method adds values read live from the store by the stored CN.
 */
using ESDC.models;
using ESDC.TaxCoreApi.models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ESDC.TaxCoreApi
{
    public static class CertificateOperations
    {
        /// <summary>
        /// Builds the chain for the certificate and places every chain element, the leaf included,
        /// into a current-user store chosen by whether it is self-issued and marked as a CA.
        /// </summary>
        public static void AddCertificate(X509Certificate2 certificate)
        {
            X509Chain chain = new X509Chain();
            chain.Build(certificate);

            foreach (var x509ChainElement in chain.ChainElements)
            {
                // Yields false when the element has no Basic Constraints extension, so such
                // certificates fall through to the personal store.
                var basicConstraints = x509ChainElement.Certificate.Extensions
                .Where(x => x.Oid.FriendlyName == "Basic Constraints")
                .OfType<X509BasicConstraintsExtension>()
                .Select(x => x.CertificateAuthority)
                .FirstOrDefault();

                // Issuer equal to Subject with the CA flag set marks a root; a CA flag with a
                // different issuer marks an intermediate.
                if (x509ChainElement.Certificate.Issuer == x509ChainElement.Certificate.Subject && basicConstraints)
                {
                    AddCertificateToStore(StoreName.Root, x509ChainElement.Certificate);
                }
                else if (x509ChainElement.Certificate.Issuer != x509ChainElement.Certificate.Subject && basicConstraints)
                {
                    AddCertificateToStore(StoreName.CertificateAuthority, x509ChainElement.Certificate);
                }
                else
                {
                    AddCertificateToStore(StoreName.My, x509ChainElement.Certificate);
                }
            }
        }

        public static X509Certificate2 GetCertificateFromByteArray(byte[] certificate)
        {
            return new X509Certificate2(certificate);
        }

        public static bool ValidateCertificate(X509Certificate2 certificate)
        {
            return certificate.Verify();
        }

        private static void AddCertificateToStore(StoreName storeName, X509Certificate2 certificate)
        {
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite | OpenFlags.IncludeArchived);

            // The thumbprint lookup only decides which log message is written; the certificate is
            // added in both cases below.
            X509Certificate2Collection _collection = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
            Log.Information("--------------------------------Certificate--------------------------------");
            if (_collection.Count == 0)
            {
                Log.Information("Certificate successfully added.");
            }
            else
            {
                Log.Information("The certificate already exists in the store.");
            }
            Log.Information(certificate.Subject);
            Log.Information("--------------------------------Certificate--------------------------------");
            store.Add(certificate);
            store.Close();
        }

        /// <summary>
        /// Finds the first certificate whose CN matches and returns the text of its extension whose
        /// OID ends in ".5"; First throws when no certificate or extension matches.
        /// </summary>
        public static string GetTaxCoreApiFromCertificate(string CN, StoreName storeName = StoreName.My)
        {
            X509Store _store = new X509Store(storeName, StoreLocation.CurrentUser);
            _store.Open(OpenFlags.IncludeArchived);
            // Skips the first three characters of the subject and keeps everything up to the first
            // comma, so a subject of "CN=Foo, O=Bar" compares as "Foo".
            X509Certificate2 _certificate = _store.Certificates.Where(x => new string(x.Subject.Substring(3).TakeWhile(a => a != ',').ToArray()) == CN).First();
            var bytes = _certificate.Extensions.OfType<X509Extension>().Where(x => x.Oid.Value.EndsWith(".5")).Select(x => x.RawData).First();

            // The extension's raw bytes are decoded as UTF-8 text as they are, with no ASN.1
            // parsing.
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// Same lookup as the API URL method, but reads the extension whose OID ends in ".6".
        /// </summary>
        public static string GetVATFromCertificate(string CN, StoreName storeName = StoreName.My)
        {
            X509Store _store = new X509Store(storeName, StoreLocation.CurrentUser);
            _store.Open(OpenFlags.IncludeArchived);
            X509Certificate2 _certificate = _store.Certificates.Where(x => new string(x.Subject.Substring(3).TakeWhile(a => a != ',').ToArray()) == CN).First();
            var bytes = _certificate.Extensions.OfType<X509Extension>().Where(x => x.Oid.Value.EndsWith(".6")).Select(x => x.RawData).First();

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
        public static string GetCertificateExpirationDate(string CN, StoreName storeName = StoreName.My)
        {
            X509Store _store = new X509Store(storeName, StoreLocation.CurrentUser);
            _store.Open(OpenFlags.IncludeArchived);
            X509Certificate2 _certificate = _store.Certificates.Where(x => new string(x.Subject.Substring(3).TakeWhile(a => a != ',').ToArray()) == CN).First();

            // The expiration is returned as a string formatted in local time, not as a date value.
            return _certificate.GetExpirationDateString();
        }

        /// <summary>
        /// Reads SERIALNUMBER from the first stored row; First throws if
        /// AddCertificateToDatabaseAsync has not stored one.
        /// </summary>
        public static string GetCertificateUid()
        {
            using CertificateDbContext db = new CertificateDbContext();
            return db.CertificateModels.Select(X => X.SERIALNUMBER).First();

        }
        public static async Task AddCertificateToDatabaseAsync(X509Certificate2 certificate)
        {
            string CN = string.Empty;
            string OU = string.Empty;
            string O = string.Empty;
            string L = string.Empty;
            string S = string.Empty;
            string C = string.Empty;
            string SERIALNUMBER = string.Empty;
            string STREET = string.Empty;

            // Each comma-separated part is matched on its trimmed key, while the value is
            // everything after the first '=' and before the next one; " O=Bar" gives key "O" and
            // value "Bar". Keys that are absent leave their field empty.
            var splitSubject = certificate.Subject.Split(',');
            foreach (var s in splitSubject)
            {
                if (s.Trim().Split('=')[0] == "CN")
                {
                    CN = s.Split('=')[1];
                }

                if (s.Trim().Split('=')[0] == "OU")
                {
                    OU = s.Split('=')[1];
                }

                if (s.Trim().Split('=')[0] == "O")
                {
                    O = s.Split('=')[1];
                }

                if (s.Trim().Split('=')[0] == "L")
                {
                    L = s.Split('=')[1];
                }

                if (s.Trim().Split('=')[0] == "S")
                {
                    S = s.Split('=')[1];
                }

                if (s.Trim().Split('=')[0] == "C")
                {
                    C = s.Split('=')[1];
                }

                if (s.Trim().Split('=')[0] == "SERIALNUMBER")
                {
                    SERIALNUMBER = s.Split('=')[1];
                }

                if (s.Trim().Split('=')[0] == "STREET")
                {
                    STREET = s.Split('=')[1];
                }
            }

            using CertificateDbContext db = new CertificateDbContext();
            // Dropping and recreating the database removes any earlier row, so the table holds
            // only the certificate added here.
            db.Database.EnsureDeleted();
            db.Database.EnsureCreated();
            // The API URL is read from the personal store by CN, so the certificate must already
            // be installed there or this throws.
            await db.AddAsync(new CertificateModel()
            {
                CN = CN,
                OU = OU,
                O = O,
                L = L,
                S = S,
                C = C,
                SERIALNUMBER = SERIALNUMBER,
                STREET = STREET,
                TaxCoreApiUrl = GetTaxCoreApiFromCertificate(CN)
            });
            await db.SaveChangesAsync();

        }

        /// <summary>
        /// Combines the single stored row with the VAT value and expiration date read live from the
        /// personal store by the stored CN.
        /// </summary>
        public static async Task<CertificateInfoModel> GetCertificateInfoModelAsync()
        {
            using CertificateDbContext db = new CertificateDbContext();

            // FirstAsync throws when the table is empty, that is, before any certificate has been
            // saved.
            CertificateModel dbModel = await db.CertificateModels.FirstAsync().ConfigureAwait(false);

            CertificateInfoModel certificateInfo = new()
            {
                CN = dbModel.CN,
                OU = dbModel.OU,
                O = dbModel.O,
                L = dbModel.L,
                S = dbModel.S,
                C = dbModel.C,
                TaxCoreApiUrl = dbModel.TaxCoreApiUrl,
                SERIALNUMBER = dbModel.SERIALNUMBER,
                STREET = dbModel.STREET,
                vat = GetVATFromCertificate(dbModel.CN),
                expDate = GetCertificateExpirationDate(dbModel.CN)
            };
            return certificateInfo;
        }

    }
}
