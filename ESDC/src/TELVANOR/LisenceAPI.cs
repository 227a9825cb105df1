/*
 * Reports a certificate's details to a remote ESDC endpoint and asks the same endpoint for a date
 * tied to a JID. SentCard turns an X509Certificate2 into a Card and POSTs it as JSON. It reads
 * validity, serial, thumbprint and version directly from the certificate and picks the issuer and
 * subject fields out of their distinguished-name strings. ReciveCardValidateDate sends a GET by
 * JID and returns the parsed date. Both create their own HttpClient per call and never let a
 * failure reach the caller: SentCard writes it to the console, and the other method returns null.
 */
using System.Security.Cryptography.X509Certificates;
using CYRERO;

namespace TELVANOR
{
    public class LisenceAPI
    {
        /// <summary>
        /// Copied from LicenseURL.IP when the instance is created; both calls append their path to
        /// it directly, so a trailing slash here would give a doubled one.
        /// </summary>
        string IP = LicenseURL.IP;
        public LisenceAPI()
        {
        }
        public async Task SentCard(X509Certificate2 x509Certificate2)
        {
            try
            {
                using var handler = new HttpClientHandler();
                using var client = new HttpClient(handler);

                // Id 0 and IsActivated false are fixed starting values; the name fields stay unset
                // unless the matching parts are found below.
                Card card = new Card()
                {
                    Id = 0,
                    NotBefor = x509Certificate2.NotBefore,
                    NotAfter = x509Certificate2.NotAfter,
                    SerialNumber = x509Certificate2.SerialNumber,
                    Thumbprint = x509Certificate2.Thumbprint,
                    Version = x509Certificate2.Version.ToString(),
                    IsActivated = false
                };

                // -------------------------
                // 1) ISSUER INFORMACIJE
                // -------------------------
                string issuer = x509Certificate2.Issuer;
                // Splitting on comma-plus-space gives parts such as "CN=Example CA"; parts with no
                // listed prefix are ignored, and a repeated prefix keeps its last value.
                var issuerParts = issuer.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var part in issuerParts)
                {
                    if (part.StartsWith("CN="))
                        card.IssuerCN = part.Substring(3);
                    else if (part.StartsWith("O="))
                        card.IssuerO = part.Substring(2);
                    else if (part.StartsWith("C="))
                        card.IssuerC = part.Substring(2);
                }

                // -------------------------
                // 2) SUBJECT INFORMACIJE
                // -------------------------
                string subject = x509Certificate2.Subject;
                var subjectParts = subject.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var part in subjectParts)
                {
                    // Each prefix ends in '=', so none is a prefix of another and the order of
                    // checks does not matter; each Substring length equals its prefix length, e.g.
                    // "SERIALNUMBER=" is 13 characters, so "SERIALNUMBER=123" gives JID "123".
                    if (part.StartsWith("CN="))
                        card.CN = part.Substring(3);
                    else if (part.StartsWith("OU="))
                        card.OU = part.Substring(3);
                    else if (part.StartsWith("O="))
                        card.O = part.Substring(2);
                    else if (part.StartsWith("STREET="))
                        card.STREET = part.Substring(7);
                    else if (part.StartsWith("L="))
                        card.L = part.Substring(2);
                    else if (part.StartsWith("S="))
                        card.S = part.Substring(2);
                    else if (part.StartsWith("C="))
                        card.C = part.Substring(2);
                    else if (part.StartsWith("SERIALNUMBER="))
                        card.JID = part.Substring(13);
                }

                // -------------------------
                // 3) Serijalizacija i slanje
                // -------------------------
                string jsonPayload = Newtonsoft.Json.JsonConvert.SerializeObject(card);
                var content = new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json");

                var response = await client.PostAsync(this.IP + "/api/ESDC", content);

                if (!response.IsSuccessStatusCode)
                {
                    string errorMessage = await response.Content.ReadAsStringAsync();
                    // A non-success status becomes an exception holding the status and response
                    // body, so the catch below reports it the same way as network or serialization
                    // errors.
                    throw new Exception($"HTTP Error {response.StatusCode}: {errorMessage}");
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here and goes only to the console; a caller awaiting SentCard
                // sees it complete normally.
                Console.WriteLine("Greška: " + ex.Message);
            }
        }
        public async Task<DateTime?> ReciveCardValidateDate(string jid)
        {
            try
            {
                using var handler = new HttpClientHandler();
                using var client = new HttpClient(handler);
                    // The JID is appended to the path as given.
                    var response = await client.GetAsync(this.IP + "/api/ESDC/" + jid);

                if (response.IsSuccessStatusCode)
                {
                    string getDateString = await response.Content.ReadAsStringAsync();
                    // The body is read as JSON for a nullable DateTime, so a JSON null body also
                    // yields null.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<DateTime?>(getDateString);
                }
            }
            catch (Exception)
            {
            }
            // Null covers a non-success status, any exception such as a network error or
            // unparseable JSON, and a JSON null body.
            return null;
        }
    }
}
