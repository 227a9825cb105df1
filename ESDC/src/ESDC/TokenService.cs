/*
 * Fetches an access token from the tax service, using the card certificate as the TLS client
 * credential, and keeps it in a local database. It takes the subject CN of the certificate from
 * CertificateManager, finds the matching valid certificate in the current user's personal store,
 * and gives the stored PIN to its CNG private key. If the connection check passes, it sends a GET
 * to the token path under the certificate's base URL, then wipes the database and saves the
 * returned token with its expiry. Every failure path logs and returns null instead of throwing.
 */
using ESDC.models;
using ESDC.TaxCoreApi.models;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ESDC
{
    public class TokenService
    {
        public static async Task<string> GetAuthToken()
        {
            using (var db = new AccessTokenDbContext())
            {
                try
                {
                    X509Store appStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    appStore.Open(OpenFlags.OpenExistingOnly);
                    X509Certificate2 cer = CertificateManager.Instance.GetCertificate();
                    string subjectCN = string.Empty;
                    try
                    {
                        // The subject is split on commas and each part on '='. For "CN=Card 1,
                        // O=Org" the part "CN=Card 1" gives subjectCN "Card 1"; if several CN
                        // parts exist, the last one wins.
                        foreach (var item in cer.Subject.Split(','))
                        {
                            if (item.Trim().Split('=')[0] == "CN")
                                subjectCN = item.Split('=')[1];
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Information("-Exception: Get auth token error: " + e.Message);
                    }
                    var certificates = appStore.Certificates;
                    // validOnly true drops certificates that do not validate, and the first match
                    // is used. When nothing matches, indexing throws and the outer catch returns
                    // null.
                    var filtered = certificates.Find(X509FindType.FindBySubjectName, subjectCN, true);
                    X509Certificate2 certificate = filtered[0];


                    // Recuperiamo la chiave privata associata al certificato
                    using (RSA key = certificate.GetRSAPrivateKey())
                    {
                        // Carichiamo la chiave RSACng
                        if (key is RSACng rsaCng)
                        {

                            byte[] bytes;
                            // An empty PIN makes this index -1 and throws into the outer catch. A
                            // PIN that already ends in a zero character is encoded as it is, so
                            // its terminator is kept.
                            if (PinManager.Instance.StoredPin[PinManager.Instance.StoredPin.Length - 1] == 0)
                            {
                                //array e null terminated
                                bytes = Encoding.Unicode.GetBytes(PinManager.Instance.StoredPin);
                            }
                            else
                            {
                                //array non null terminated
                                bytes = new byte[Encoding.Unicode.GetByteCount(PinManager.Instance.StoredPin) + 2];
                                // The buffer has two spare bytes that stay zero and form the
                                // UTF-16 terminator: the PIN "1234" fills 8 bytes of a 10-byte
                                // array.
                                Encoding.Unicode.GetBytes(PinManager.Instance.StoredPin, 0, PinManager.Instance.StoredPin.Length, bytes, 0);
                            }

                            // The PIN is set on the key before the request, so the card key can be
                            // used during the TLS client handshake. A key that is not RSACng gets
                            // no PIN.
                            CngProperty passProperty = new CngProperty("SmartCardPin", bytes, CngPropertyOptions.None);
                            rsaCng.Key.SetProperty(passProperty);
                        }
                    }
                    if (TaxCoreApi.Helper.IsInternetAvailable())
                    {
                        var urlCertificate = SandboxUrlOperations.getCertificateUrl(certificate);
                        string uri = urlCertificate + "/api/v3/sdc/token";

                        Log.Information(uri);
                        var handler = new HttpClientHandler
                        {
                            SslProtocols = SslProtocols.Tls12,
                            ClientCertificateOptions = ClientCertificateOption.Manual,
                            ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                            {
                                // The server certificate is accepted only when there are no policy
                                // errors, and TLS 1.2 is the only protocol allowed.
                                return sslPolicyErrors == SslPolicyErrors.None;
                            }
                        };

                        using (var client = new HttpClient(handler))
                        {
                            client.BaseAddress = new Uri(uri);
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            // With Manual mode the handler sends only the certificates added here,
                            // so this must happen before GetAsync.
                            handler.ClientCertificates.Add(certificate);
                            Log.Information("+Certificate from the token request, this one went in the request " + certificate);


                            HttpResponseMessage res = await client.GetAsync(uri);
                            if (res.IsSuccessStatusCode == true)
                            {
                                // The whole database is dropped and recreated before the body is
                                // parsed. Afterwards it holds at most the one token saved below,
                                // and it is left empty if the fields are missing.
                                await db.Database.EnsureDeletedAsync();
                                await db.Database.EnsureCreatedAsync();

                                // A body whose values are objects or arrays fails to deserialize,
                                // and the general catch returns null.
                                var Tokenresult = JsonConvert.DeserializeObject<Dictionary<string, string>>(await res.Content.ReadAsStringAsync());

                                if (Tokenresult.ContainsKey("token") && Tokenresult.ContainsKey("expiresAt"))
                                {
                                    string tokenValue = Tokenresult["token"];
                                    // RoundtripKind keeps the zone written in the text: a value
                                    // ending in "Z" parses with Kind Utc, and a value with an
                                    // offset is converted to local time.
                                    DateTime expiresAt = DateTime.Parse(Tokenresult["expiresAt"], null, System.Globalization.DateTimeStyles.RoundtripKind);

                                    var newToken = new Token
                                    {
                                        AccessToken = tokenValue,
                                        AccessTokenExpiresAt = expiresAt
                                    };
                                    db.AccessToken.Add(newToken);
                                    await db.SaveChangesAsync();

                                    Log.Information("+New token received.");
                                    return tokenValue;
                                }
                                else
                                {
                                    Log.Information("-Token or expiresAt was not found in the response.");
                                    return null;
                                }
                            }
                            else
                            {
                                Log.Information("-Token request error: " + res.StatusCode.ToString());
                                Log.Information("-Error details: " + await res.Content.ReadAsStringAsync());
                                return null;
                            }
                        }
                    }

                    else
                    {
                        Log.Information("-Internet is not available, you cannot get a token.");
                        return null;
                    }
                }
                catch (HttpRequestException httpEx)
                {
                    Log.Information("-HttpRequestException: " + httpEx.Message);
                    if (httpEx.InnerException != null)
                    {
                        Log.Information("-Inner Exception: " + httpEx.InnerException.Message);
                    }
                    return null;
                }
                catch (Exception exc)
                {
                    Log.Information("-Exception: " + exc);
                    return null;
                }
            }
        }
    }
}
