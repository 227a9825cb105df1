/*
 * Encrypts each signed invoice into an audit package, stores it in two SQLite files, and uploads
 * the pending packages to the tax server. SaveAudit serializes the invoice to JSON, encrypts it
 * with a fresh AES-256 key and IV, wraps the key and IV with the server's RSA public key, and
 * writes one row with status -1 into both SignedInvoices.db and SignedInvoicesStorage.db while
 * holding UpisSemaphore. SendAuditPackagesToApiAsync holds SendSemaphore, posts up to five rows
 * still at -1 to the audit endpoint, writes the returned status into the matching row of both
 * files, and passes the returned commands on. PendingPackages counts the rows still at -1 in the
 * main file, and the row id is what ties the two files together.
 */
using ESDC.TaxCoreApi.models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Net.Http.Headers;
using Serilog;
using Newtonsoft.Json.Converters;
using Serilog.Core;
using System.Text.Encodings.Web;
using ZXing;
using System.Drawing.Imaging;
using ZXing.Common;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;


namespace ESDC.TaxCoreApi
{
    /// <summary>
    /// Has only static members and no fields, so all shared state lives in PublicKeyManager,
    /// DatabaseAccessManager, InvoiceManager and the two database files.
    /// </summary>
    public class Audit
    {
        // a failed save is tried again, at most retries more times
        public static async Task<string> SaveAudit(Invoice invoice, int retries = 2)
        {
            // Everything below, including both database writes, is covered by the catch, so a
            // failure at any step restarts the whole save from serialization.
            try
            {
                var jsonOptions = new JsonSerializerOptions
                {
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                };

                var jsonString = JsonSerializer.Serialize(invoice, jsonOptions);


                // The key is looked up in order: the in-memory cache, then the card through an
                // APDU export, then the tcpk.txt file.
                byte[] publicKeyBytes = PublicKeyManager.Instance.GetPublicKey();
                if (publicKeyBytes == null)
                {
                    publicKeyBytes = APDUCommands.ExportTaxCorePublicKey();
                    // Caching the exported key lets later invoices skip the card round trip.
                    PublicKeyManager.Instance.SetPublicKey(publicKeyBytes);
                }
                // If publicKeyBytes is still null, read it from file
                if (publicKeyBytes == null)
                {
                    // Fallback to reading from file
                    string secondaryFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tcpk.txt");

                    string value = "01Yq5agC1NuvDLGo2xGpQFFcM20/oMhVl0N5AanjvEfKChfaiObmBR02cUuLkrHiMnVvCT2/AJ6yC+w1J8fsl3ioEQztMEuB2kCpuqocxiOOSwpW22O/138uKt92szNFKUg69hsQNvHRTD3qclOMo/kirym7LCmc2sqBANM7gNTdbmZhPmwUylFgwjqrMAQyGdMDrNVrMxz3ccomStBwalZuO2JiTtY4c2lg34CxYEDU3JHJGSNVpEttjOZSYuGyZLT+FJaCrHtlvYAv91sCzqd/dcJqMkkhgFfxzwg1oTZdRSc3185Km/C4fDTM9ixHGKn28UMyaAfXPrWz1XLvFQEAAQ==";


                    // When the file exists its text must be base64 of at least 259 bytes, the
                    // layout the RSA helpers read. Otherwise the value above is written out, so
                    // later runs read it from the file.
                    if (File.Exists(secondaryFilePath))
                        publicKeyBytes = Convert.FromBase64String(File.ReadAllText(secondaryFilePath));
                    else
                    { 
                        File.WriteAllText(secondaryFilePath, value);
                        publicKeyBytes = Convert.FromBase64String(value);
                    }
                }

                // A new 32-byte key is made for every invoice, which gives AES-256. Only its
                // RSA-wrapped form leaves this method.
                byte[] symmetricKey = GenerateRandomKey(32);
                // With the 256-byte modulus the RSA result is always 256 bytes, which is 344
                // base64 characters.
                byte[] encryptedSymmetricKey = EncryptSymmetricKeyUsingRSA(symmetricKey, publicKeyBytes);
                string key = Convert.ToBase64String(encryptedSymmetricKey);

                // 16 bytes is the AES block size, which CBC mode requires for the IV. It is
                // wrapped with RSA separately from the key.
                byte[] iv = GenerateRandomIV(16);
                byte[] encryptedIV = EncryptIVUsingRSA(iv, publicKeyBytes);
                string IV = Convert.ToBase64String(encryptedIV);

                byte[] data = Encoding.UTF8.GetBytes(jsonString);
                // The PKCS7 padding adds 1 to 16 bytes. For example, a 100-byte JSON becomes 112
                // bytes, and a 96-byte JSON also becomes 112 because a full padding block is
                // added.
                byte[] encryptedData = EncryptAES(data, symmetricKey, iv);
                string AuditData = Convert.ToBase64String(encryptedData);

                // Print the length of encryptedData
                Log.Information("+Audit data length in bytes " +encryptedData.Length + "");

                var audit = new AuditPackage(key, IV, AuditData, invoice.Result.invoiceNumber);

                // The folder string is joined to the file name with no separator, so
                // returnDBFolder must already end with one.
                var dbOptions = new DbContextOptionsBuilder<AuditPackageContext>()
                          .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoices.db;")
                          .Options;

                var dbOptionsStorage = new DbContextOptionsBuilder<AuditPackageContext>()
                         .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoicesStorage.db;")
                         .Options;


                using (var auditDb = new AuditPackageContext(dbOptions))
                {
                    using (var auditDbStorage = new AuditPackageContext(dbOptionsStorage))     
                    {  

                    // The wait comes before the try so that the finally only releases a semaphore
                    // this call actually acquired. Other writers that use UpisSemaphore are kept
                    // out until the release.
                    await DatabaseAccessManager.UpisSemaphore.WaitAsync();
                        try
                        {

                         

                            // Ensure the database context is ready
                            auditDb.Database.EnsureCreated();
                            // EnsureCreated builds the schema in each file on first use and does
                            // nothing when it already exists.
                            auditDbStorage.Database.EnsureCreated();
                            // Enter the payload into the database
                            var auditPackage = new AuditDbPackages
                            {
                                id = invoice.Result.totalCounter,
                                status = -1,
                                Key = key,
                                IV = IV,
                                Payload = AuditData,
                                InvoiceNumber = invoice.Result.invoiceNumber,
                                readableInvoice = jsonString,
                                Created = invoice.Result.sdcDateTime
                            };

                            // The main file is saved first and the storage file second. The id
                            // comes from totalCounter, so the same invoice has the same key in
                            // both files, which SendAuditPackagesToApiAsync relies on through
                            // Find. Status -1 marks the row as waiting to be sent.
                            auditDb.AuditDbPackages.Add(auditPackage);
                            await auditDb.SaveChangesAsync();

                            auditDbStorage.AuditDbPackages.Add(auditPackage);
                            await auditDbStorage.SaveChangesAsync();


                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Log.Information("+Audit package successfully entered into the database");
                        Console.ResetColor();


                        // The send is started without await, so SaveAudit returns its message
                        // without waiting for the upload. The upload takes its own SendSemaphore
                        // rather than UpisSemaphore.
                        if (Helper.IsInternetAvailable())
                        {
                            SendAuditPackagesToApiAsync();
                        }


                        // Returning from inside the try still runs the finally, so the semaphore
                        // is released on success as well as on failure.
                        return ("+Data successfully entered into the database");
                  



                        }
                        finally
                        {
                            DatabaseAccessManager.UpisSemaphore.Release();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Each failure uses up one retry. With the default of 2, an invoice is attempted
                // at most three times, and after that the error text is returned rather than
                // thrown, so callers must check the returned string.
                Log.Information($"-Error while processing data and encrypting audit: {ex}");
                if (retries > 0)
                    return await SaveAudit(invoice, retries - 1);
                return ($"Error while processing data and encrypting audit: {ex}");
            }

        }

        /// <summary>
        /// Returns true once a batch has been processed, even if the batch was empty or every post
        /// failed. Returns false when the applet, database or internet check fails or when any
        /// exception is caught.
        /// </summary>
        public static async Task<bool> SendAuditPackagesToApiAsync()
        {
            try
            {
                var dbOptions = new DbContextOptionsBuilder<AuditPackageContext>()
                                         .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoices.db;")
                                         .Options;

                var dbOptionsStorage = new DbContextOptionsBuilder<AuditPackageContext>()
                         .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoicesStorage.db;")
                         .Options;

                using (var auditDb = new AuditPackageContext(dbOptions))
                {
                    using (var auditDbStorage = new AuditPackageContext(dbOptionsStorage))
                    {
                        // Acquired outside the inner try so that its finally releases only after a
                        // successful wait. Concurrent callers therefore send one batch at a time.
                        await DatabaseAccessManager.SendSemaphore.WaitAsync();


                        {
                            try
                            {
                                // The checks run in this order: card applet, database connection,
                                // internet, non-empty table. Each failed check logs and returns
                                // false before any row is read.
                                if (APDUCommands.SelectApplet()) // The method will check if the applet is selected, if not, it will return false
                                {
                                    if (auditDb.Database.CanConnect())
                                    {   // Check if the database table exists
                                        if (Helper.IsInternetAvailable())
                                        {

                                            // Any() is true when the table holds rows of any
                                            // status. If none of them is still at -1, the batch
                                            // below is empty, the loop is skipped and the method
                                            // still returns true.
                                            if (auditDb.AuditDbPackages.Any())
                                            {   // Check if the database is not empty
                                                // At most five pending rows are handled per call,
                                                // and the rest wait for later calls. Rows stay
                                                // tracked by auditDb, so setting their status and
                                                // calling SaveChanges updates them in place.
                                                var auditPackages = auditDb.AuditDbPackages.Where(obj => obj.status == -1).Take(5).ToList();
                                                // Each storage row is looked up by the same id, so
                                                // index i in both lists refers to the same invoice.
                                                // This depends on the two files holding matching
                                                // ids.
                                                var auditPackagesStorage = auditPackages.Select(obj => auditDbStorage.AuditDbPackages.Find(obj.id)).ToList();   // the same packages in the storage database

                                                int counterSentInvoice = 0;
                                                int counterFailedSent = 0;
                                                int taxCoreFaild = 0;

                                                for (int i = 0; i < auditPackages.Count; i++)
                                                {
                                                    // The package is rebuilt from the stored, already
                                                    // encrypted key, IV and payload. Nothing is
                                                    // encrypted again when sending.
                                                    var audit = new AuditPackage(auditPackages[i].Key, auditPackages[i].IV, auditPackages[i].Payload, auditPackages[i].InvoiceNumber);

                                                 


                                                    string jsonAuditPackage = JsonSerializer.Serialize(audit);

                                                    // The base URL and the authentication token are
                                                    // fetched again for every package, and a new
                                                    // HttpClient is made each time.
                                                    string api = await SandboxUrlOperations.getUrl();
                                            
                                          
                                                    using HttpClient httpClient = new HttpClient();
                                                    httpClient.DefaultRequestHeaders.Add("TaxCoreAuthenticationToken", await Token.GetToken());
                                                    httpClient.DefaultRequestHeaders.Add("Accept", "application/json");

                                                    // Define the URL of the audit endpoint
                                                    string Sturl = api + "/api/v3/sdc/audit";
                                                    // Create the content for the POST request
                                                    HttpContent content = new StringContent(jsonAuditPackage, Encoding.UTF8, "application/json");


                                                    // Send the POST request with the content to the specified URL
                                                    using HttpResponseMessage response = await httpClient.PostAsync(Sturl, content);

                                                    // On a non-success HTTP code the row keeps status
                                                    // -1, so it is picked up again by a later call.
                                                    if (response.IsSuccessStatusCode)
                                                    {
                                                        Console.ForegroundColor = ConsoleColor.Blue;
                                                        Log.Information("+Data successfully sent to API. Response: " + response);


                                                        string msg = await response.Content.ReadAsStringAsync();

                                                        Log.Information(msg);


                                                        // The reply is read with Newtonsoft, although
                                                        // System.Text.Json built the request body. The
                                                        // status and commands fields are taken from it.
                                                        ResponseAudit answer = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseAudit>(msg);
                                                        List<Command> commands = answer.commands;
                                                        int status = answer.status;
                                                        
                                                        Log.Information("+Status: " + status);

                                                        // Every branch writes the server status into both
                                                        // rows and saves both files. Only case 4 does more.
                                                        // Because the query selects only -1, a row given any
                                                        // other status here, including 5, is never sent
                                                        // again by this method.
                                                        switch (status)
                                                        {
                                                            // code of a case where the package was sent successfully
                                                            case 1:
                                                                auditPackages[i].status = status;
                                                                auditPackagesStorage[i].status = status;
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                            // code of a case where the package was no sent successfully
                                                            case 99:
                                                                auditPackages[i].status = status;
                                                                auditPackagesStorage[i].status = status;
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                            //code of a case where the package is accepted for further processing
                                                            case 3:
                                                                auditPackages[i].status = status;
                                                                auditPackagesStorage[i].status = status;
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                            // code of a case where the package can be deleted from the database
                                                            case 4:
                                                                auditPackages[i].status = status; // 4 means that the package was sent successfully and we can delete it from the database
                                                                auditPackagesStorage[i].status = status; // 4 means that the package was sent successfully and we can delete it from the database
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                // Status 4 alone sets the shared InvoicesSent flag
                                                                // and counts toward the summary below.
                                                                InvoiceManager.Instance.InvoicesSent = true;
                                                                counterSentInvoice++;
                                                                break;
                                                            // code of a case where the package has invalid data - logs, storage, audit packages, incorrect results - counter (ignore while checking the schema)
                                                            case 6:
                                                                auditPackages[i].status = status; // 6 means that the package has invalid data
                                                                auditPackagesStorage[i].status = status; // 6 means that the package has invalid data
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                            // code of a case where the device is set to test mode but it tries to send the package to the production server
                                                            case 7:
                                                                auditPackages[i].status = status; // 7 means that the device is set to test mode but it tries to send the package to the production server
                                                                auditPackagesStorage[i].status = status; // 7 means that the device is set to test mode but it tries to send the package to the production server
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                            // code of a case where the device is set to production mode but it tries to send the package to the test server
                                                            case 8:
                                                                auditPackages[i].status = status; // 8 means that the device is set to production mode but it tries to send the package to the test server
                                                                auditPackagesStorage[i].status = status; // 8 means that the device is set to production mode but it tries to send the package to the test server
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                            case 5:
                                                                auditPackages[i].status = status; // 5 means that it's still in the process of sending the package to the sdc server or it has not yet received a response from the sdc server
                                                                auditPackagesStorage[i].status = status; // 5 means that it's still in the process of sending the package to the sdc server or it has not yet received a response from the sdc server
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                            // any other status is stored as received
                                                            default:
                                                                auditPackages[i].status = status;
                                                                auditPackagesStorage[i].status = status;
                                                                auditDb.SaveChanges();
                                                                auditDbStorage.SaveChanges();
                                                                break;
                                                        }
                                                        // The server's commands are passed on only after the
                                                        // status of this package has been saved.
                                                        await Commands.setCommands(commands);

                                                        Console.ResetColor();

                                                    } else
                                                    {
                                                        Log.Information($"Error sending data to API. Error code: {response.StatusCode}");
                                                        Log.Information(jsonAuditPackage);
                                                    }

                                                }


                                                // The summary block is logged only when at least one
                                                // of the three counters is above zero.
                                                if (counterSentInvoice > 0 || counterFailedSent > 0 || taxCoreFaild > 0)
                                                {
                                                    Log.Information("---------------------------------------------------------------------------------");
                                                    Log.Information("+Invoices successfully sent to the tax server " + counterSentInvoice);
                                                    Log.Information("+Invoices sent to the tax server unsuccessfully " + counterFailedSent);
                                                    Log.Information("+Accounts that are ok, the server did not accept sending them again " + taxCoreFaild);
                                                    Log.Information("---------------------------------------------------------------------------------");

                                                }

                                                return true;
                                            }
                                            else
                                            {
                                                Log.Information("-Database table exists but is empty.");
                                                return false;
                                            }

                                        }
                                        else
                                        {
                                            Log.Information("-Internet is currently not available, cannot perform remote audit.");
                                            return false;
                                        }

                                    }
                                    else
                                    {
                                        Log.Information("-Database table does not exist.");
                                        return false;
                                    }
                                }
                                else
                                {
                                    Log.Information("-Applet is not selected.");
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Information($"-Error processing data: {ex}");
                                return false;
                            }
                            finally
                            {
                                // Runs on every return path and after exceptions, freeing
                                // SendSemaphore for the next batch.
                                DatabaseAccessManager.SendSemaphore.Release();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as building the contexts or waiting
                // on the semaphore.
                Log.Information($"-Error accessing database: {ex}");
                return false;
            }



        }

        /// <summary>
        /// Counts the rows still at -1 in SignedInvoices.db only. Returns 0 when the applet is not
        /// selected, the database cannot be reached, the table is empty, or an exception occurs, so
        /// 0 does not always mean nothing is pending.
        /// </summary>
        public static int PendingPackages()
        {
            var dbOptions = new DbContextOptionsBuilder<AuditPackageContext>()
                                     .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoices.db;")
                                     .Options;

            using (var auditDb = new AuditPackageContext(dbOptions))
            {
                try
                {
                    if (APDUCommands.SelectApplet()) // The method will check if the applet is selected, if not, it will return false
                    {
                        if (auditDb.Database.CanConnect())
                        {// Check if the database table exists
                            if (auditDb.AuditDbPackages.Any())
                            {   // Check if the database contains AuditDbPackages, that the database is not empty
                                // All pending rows are loaded and then counted, with no batch
                                // limit here, unlike the sender.
                                var auditPackages = auditDb.AuditDbPackages.Where(obj => obj.status == -1).ToList();
                                return auditPackages.Count;
                            }
                        }

                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            return 0;


        }

        /// <summary>
        /// Fills keySize bytes from the cryptographic random generator. SaveAudit asks for 32,
        /// which is an AES-256 key.
        /// </summary>
        public static byte[] GenerateRandomKey(int keySize)
        {
            byte[] key = new byte[keySize];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(key);
                return key;
            }
        }

        /// <summary>
        /// Same generator as the key. SaveAudit asks for 16 bytes, one AES block.
        /// </summary>
        public static byte[] GenerateRandomIV(int ivSize)
        {
            byte[] iv = new byte[ivSize];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(iv);
                return iv;
            }
        }


        /// <summary>
        /// Expects taxCorePublicKey to hold a 256-byte modulus followed by a 3-byte exponent, 259
        /// bytes at least. A shorter array makes Array.Copy throw.
        /// </summary>
        public static byte[] EncryptSymmetricKeyUsingRSA(byte[] symmetricKey, byte[] taxCorePublicKey)
        {
            using RSA rsa = RSA.Create();
            RSAParameters rsaKeyInfo = new()
            {
                Modulus = new byte[256],
                Exponent = new byte[3]
            };
            // Bytes 0 to 255 become the modulus and bytes 256 to 258 the exponent. Any bytes after
            // 258 are ignored.
            Array.Copy(taxCorePublicKey, 0, rsaKeyInfo.Modulus, 0, 256);
            Array.Copy(taxCorePublicKey, 256, rsaKeyInfo.Exponent, 0, 3);
            rsa.ImportParameters(rsaKeyInfo);

            // PKCS#1 v1.5 padding with a 256-byte modulus accepts at most 245 bytes of input, well
            // above the 32-byte key. The output is always 256 bytes.
            return rsa.Encrypt(symmetricKey, RSAEncryptionPadding.Pkcs1);
        }

        /// <summary>
        /// Reads the same 259-byte layout as EncryptSymmetricKeyUsingRSA and wraps the 16-byte IV
        /// on its own, giving another 256-byte block.
        /// </summary>
        public static byte[] EncryptIVUsingRSA(byte[] iv, byte[] taxCorePublicKey)
        {
            using RSA rsa = RSA.Create();
            RSAParameters rsaKeyInfo = new()
            {
                Modulus = new byte[256],
                Exponent = new byte[3]
            };
            Array.Copy(taxCorePublicKey, 0, rsaKeyInfo.Modulus, 0, 256);
            Array.Copy(taxCorePublicKey, 256, rsaKeyInfo.Exponent, 0, 3);
            rsa.ImportParameters(rsaKeyInfo);

            return rsa.Encrypt(iv, RSAEncryptionPadding.Pkcs1);
        }

        /// <summary>
        /// Returns only the ciphertext. The key and IV are not prepended, so a reader must get them
        /// separately, which here comes from the RSA-wrapped Key and IV fields.
        /// </summary>
        public static byte[] EncryptAES(byte[] data, byte[] key, byte[] iv)
        {
            using (var aesAlg = Aes.Create())
            {
                // KeySize is set before Key. The assigned key must be 32 bytes to match, which
                // GenerateRandomKey(32) provides.
                aesAlg.KeySize = 256;
                aesAlg.Key = key;
                aesAlg.IV = iv;
                aesAlg.Mode = CipherMode.CBC; // Ensure CBC mode is used
                aesAlg.Padding = PaddingMode.PKCS7; // Ensure PKCS#7 padding is used

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(data, 0, data.Length);
                        // FlushFinalBlock writes the last padded block. Without it the output
                        // would miss the final 1 to 16 bytes.
                        csEncrypt.FlushFinalBlock();
                    }
                    // ToArray is called after the CryptoStream is disposed, which also closes the
                    // MemoryStream. MemoryStream still returns its bytes after it is closed.
                    return msEncrypt.ToArray();
                }
            }
        }
        /// <summary>
        /// Reverses EncryptAES with the same CBC mode and PKCS7 padding. The key size follows from
        /// the length of the key passed in.
        /// </summary>
        public static string DecryptAES(byte[] encryptedData, byte[] key, byte[] iv)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;
                aesAlg.Mode = CipherMode.CBC; // Ensure CBC mode is used
                aesAlg.Padding = PaddingMode.PKCS7; // Ensure PKCS#7 padding is used

                // Create a decryptor   
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.   
                using (MemoryStream msDecrypt = new MemoryStream(encryptedData))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // StreamReader decodes as UTF-8 by default, matching the Encoding.UTF8
                        // that SaveAudit used to turn the JSON into bytes.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream   
                            // and place them in a string.   
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }




    }


}
