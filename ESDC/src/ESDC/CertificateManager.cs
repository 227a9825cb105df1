/*
 * Keeps one X509Certificate2 for the whole process. Instance creates the single manager on first
 * read. GetCertificate returns null until SetCertificate is called, and each SetCertificate
 * replaces the earlier certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace ESDC
{
    public class CertificateManager
    {
        private static CertificateManager instance;
        private X509Certificate2 certificate;

        public static CertificateManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CertificateManager();
                }
                return instance;
            }
        }

        private CertificateManager() { }

        public void SetCertificate(X509Certificate2 cert)
        {
            certificate = cert;
        }

        public X509Certificate2 GetCertificate()
        {
            return certificate;
        }
    }
}
