/*
 * Stores and reads back signed invoice results, and exports audit packages, using SQLite files in
 * a "database" folder beside the executable. SaveLastSignedToDb turns an invoice object into JSON
 * and keeps one row per requestedBy value through LastSignedInvoiceContext. ReadFromDB and
 * ReturnFileName read that table back, picking either the row with the latest signing time or the
 * row whose ReqId matches an upper-cased id. createInvoiceFromDB and CheckForUnsentInvoices open
 * SignedInvoices.db in the same folder and work on packages whose status is -1. The first three
 * log exceptions raised inside their try blocks and return null or nothing, while the two
 * audit-package methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESDC.TaxCoreApi.models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using TELVANOR.models;

namespace ESDC.TaxCoreApi
{
    public class StoreInvoices
    {
        /// <summary>
        /// Json.NET settings that leave properties with null values out of the JSON when passed to
        /// a serialize call.
        /// </summary>
        private static readonly JsonSerializerSettings _options = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Path of the current user's Documents folder.
        /// </summary>
        private static string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// Application base directory plus "database\\". The trailing backslash lets callers append
        /// a bare file name, e.g. returnDBFolder() + "SignedInvoices.db".
        /// </summary>
        private static string appBaseDir = AppDomain.CurrentDomain.BaseDirectory + "database\\";

        //napravi novi folder sa apsolutnom putanjom pored izvrsnog fajla
        public static void createDBFolder()
        {
            // CreateDirectory has no effect when the folder already exists, so this may be called
            // on every start.
            System.IO.Directory.CreateDirectory(appBaseDir);
        }

        /// <summary>
        /// The DbContexts in the models build their SQLite "Data Source" from this path, so all
        /// database files share this folder.
        /// </summary>
        public static string returnDBFolder()
        {
            return appBaseDir;
        }
        //sacuvaj do sa nazivom zadnjeg fiskalnog racuna u bazu
        public static void SaveLastSignedToDb(object data, string id)
        {
            // Works as an upsert keyed by the invoice's requestedBy: it inserts a new row or
            // overwrites the stored JSON, number and time of the existing one. Any exception is
            // logged and swallowed, so the caller never learns that the save failed.
            try
            {
                using var context = new LastSignedInvoiceContext();
                context.Database.EnsureCreated();
                // A null id is stored as "TEMP". Any other id is upper-cased, e.g. "ab12" becomes
                // "AB12", which matches the upper-cased lookup in ReadFromDB.
                var req_id = "TEMP";
                if (id != null)
                    req_id = id.ToUpper();

                Log.Information(req_id);

                context.Database.EnsureCreated();

                string jsonString = JsonConvert.SerializeObject(data, Formatting.Indented);



                // The object is serialized and re-parsed so that requestedBy and invoiceNumber can
                // be read whatever its runtime type. The indented JSON text is what gets stored in
                // InvoiceData.
                JObject jsonObj = JObject.Parse(jsonString);

                InvoiceResult invoiceResult = jsonObj.ToObject<InvoiceResult>();

                // Find looks up the primary key Uid, so each requester has a single row that later
                // invoices overwrite.
                ESDC.TaxCoreApi.models.LastSignedInvoice lastSignedInvoiceDB = context.LastSignedInvoices.Find(invoiceResult.requestedBy);
                // A row found with a null Uid is handled like a missing one, and a new entity is
                // added.
                if (lastSignedInvoiceDB == null || lastSignedInvoiceDB.Uid == null)
                {
                    ESDC.TaxCoreApi.models.LastSignedInvoice lastSignedInvoice = new ESDC.TaxCoreApi.models.LastSignedInvoice
                    {
                        Uid = invoiceResult.requestedBy,
                        InvoiceData = jsonString,
                        ReqId = req_id,
                        InvoiceNumber = invoiceResult.invoiceNumber,
                        DateWhenSigned = System.DateTime.Now
                    };
                    context.LastSignedInvoices.Add(lastSignedInvoice);
                }
                else
                {
                    // ReqId changes only when an id was passed, so a later save with a null id
                    // does not replace a real request id with "TEMP".
                    if (id != null)
                        lastSignedInvoiceDB.ReqId = req_id;
                    lastSignedInvoiceDB.InvoiceData = jsonString;
                    lastSignedInvoiceDB.InvoiceNumber = invoiceResult.invoiceNumber;
                    lastSignedInvoiceDB.DateWhenSigned = System.DateTime.Now;
                }

                context.SaveChanges();
                context.Database.CloseConnection();
            }
            catch (Exception e)
            {
                Log.Information("-Store Invoices catch: {Value}", e);
                Log.Information("-:( CRAShOVO JE ");
            }

        }

        /// <summary>
        /// Returns the stored invoice or null. A null or empty id selects the row with the latest
        /// DateWhenSigned; any other id is upper-cased and matched against ReqId. Failures inside
        /// the try blocks are logged and also yield null.
        /// </summary>
        public static InvoiceResult ReadFromDB(string id)
        {

            InvoiceResult invoiceResult = new InvoiceResult();

            using var context = new LastSignedInvoiceContext();

            context.Database.EnsureCreated();

            var idNow = id;

            // Only the empty string takes the "last" log message. A null id logs through the else
            // branch but still takes the latest-row path below.
            if (id == "")
            {
                Log.Information("+Invoice last. I'm trying to find");
            }
            else
            {
                Log.Information("+Invoice id: " + idNow + " I'm trying to find");
            }
            if (idNow == "" || idNow == null)
            {
                try
                {
                    // On an empty table Last() throws InvalidOperationException, which ends in the
                    // catch and returns null. SQLite sorts NULL dates first in ascending order, so
                    // the chosen row has the latest non-null signing time.
                    ESDC.TaxCoreApi.models.LastSignedInvoice lastSignedInvoice = context.LastSignedInvoices.OrderBy(x => x.DateWhenSigned).Last();

                    if (lastSignedInvoice == null)
                    {
                        context.Database.CloseConnection();
                        Log.Information("+Invoice last. I didn't find it.");
                        return null;
                    }

                    // Reverses the serialization done in SaveLastSignedToDb, turning the stored
                    // JSON back into an InvoiceResult.
                    JObject jsonObj = JObject.Parse(lastSignedInvoice.InvoiceData);
                    invoiceResult = jsonObj.ToObject<InvoiceResult>();
                    context.Database.CloseConnection();

                    Log.Information("+Invoice last found");
                    return invoiceResult;
                }
                catch (Exception e)
                {
                    Log.Information("-StoreInvoices catch: {Value}", e);
                    context.Database.CloseConnection();
                    return null;
                }

            }

            else
            {
                try
                {
                    // Upper-cased to match the stored ReqId. Because the key is Uid, several rows
                    // can share a ReqId such as "TEMP", and FirstOrDefault then returns any one of
                    // them, since no order is given.
                    idNow = id.ToUpper();
                    ESDC.TaxCoreApi.models.LastSignedInvoice lastSignedInvoice = context.LastSignedInvoices.FirstOrDefault(x => x.ReqId.Equals(idNow));
                    if (lastSignedInvoice == null)
                    {
                        context.Database.CloseConnection();
                        Log.Information("+Invoice id: " + idNow + " I didn't find it.");
                        return null;
                    }
                    JObject jsonObj = JObject.Parse(lastSignedInvoice.InvoiceData);
                    invoiceResult = jsonObj.ToObject<InvoiceResult>();
                    context.Database.CloseConnection();
                    Log.Information("+Invoice id: " + idNow + " found");
                    return invoiceResult;
                }
                catch (Exception e)
                {
                    Log.Information("-StoreInvoices ReadFromDB catch: {Value}", e);
                    context.Database.CloseConnection();
                    return null;
                }
            }

        }





        /// <summary>
        /// Gives the ReqId of the row with the latest DateWhenSigned. It returns null when the
        /// table is empty, because Last() throws, or when any other error occurs.
        /// </summary>
        public static string ReturnFileName()
        {
            using var context = new LastSignedInvoiceContext();
            try
            {
                context.Database.EnsureCreated();
                ESDC.TaxCoreApi.models.LastSignedInvoice lastSignedInvoice = context.LastSignedInvoices.OrderBy(x => x.DateWhenSigned).Last();
                if (lastSignedInvoice == null)
                {
                    context.Database.CloseConnection();
                    return null;
                }
                context.Database.CloseConnection();
                return lastSignedInvoice.ReqId;
            }
            catch (Exception e)
            {
                Log.Information("-Store Invoices Return file name catch: {Value}", e);
                context.Database.CloseConnection();
                return null;
            }
        }

        // If Db exist and is not empty, create audit invoices and then delete rows in the table
        public static void createInvoiceFromDB(string sn, string partition)
        {

            // The output folder is partition\sn\, and it is created before any file is written.
            System.IO.Directory.CreateDirectory(partition + "\\" + sn + "\\");

            // Creating auditpackage
            var optionsBuilder = new DbContextOptionsBuilder<AuditPackageContext>();
            // Same database file as CheckForUnsentInvoices, so both see the same set of status -1
            // packages.
            var options = optionsBuilder.UseSqlite("Data Source=" + returnDBFolder() + "SignedInvoices.db;").Options;
            using var context = new AuditPackageContext(options);

            // If the database cannot be opened or holds no packages, no files are written.
            if (context.Database.CanConnect())
            {
                if (context.AuditDbPackages.Any())
                {

                    // Status -1 marks packages not yet sent, as the comment on
                    // AuditDbPackages.status explains.
                    List<AuditDbPackages> unsentPackages = context.AuditDbPackages.Where(obj => obj.status == -1).ToList();


                    if (unsentPackages != null && unsentPackages.Count() > 0)
                    {
                        foreach (var invoice in unsentPackages)
                        {
                            // Only Key, IV, Payload and InvoiceNumber reach the file. Status,
                            // readableInvoice and the timestamps stay in the database.
                            AuditPackage auditPackage = new AuditPackage(
                                         invoice.Key,
                                         invoice.IV,
                                         invoice.Payload,
                                         invoice.InvoiceNumber
                                         );

                            // Writes one file per package, named after its invoice number, e.g.
                            // partition\sn\12.json. WriteAllText replaces a file of the same name.
                            // The rows are left unchanged.
                            System.IO.File.WriteAllText(partition + "\\" + sn + "\\" + invoice.InvoiceNumber + ".json", JsonConvert.SerializeObject(auditPackage, Formatting.Indented));
                        }
                    }
                }
            }
            context.Database.CloseConnection();
        }

        /// <summary>
        /// True only when the database can be opened and has at least one package with status -1.
        /// It returns false when the file is unreachable, the table is empty, or every package has
        /// another status.
        /// </summary>
        public static bool CheckForUnsentInvoices()
        {
            var optionsBuilder = new DbContextOptionsBuilder<AuditPackageContext>();
            var options = optionsBuilder.UseSqlite("Data Source=" + returnDBFolder() + "SignedInvoices.db;").Options;
            using var context = new AuditPackageContext(options);

            if (context.Database.CanConnect())
            {
                if (context.AuditDbPackages.Any())
                {

                    List<AuditDbPackages> unsentPackages = context.AuditDbPackages.Where(obj => obj.status == -1).ToList();


                    if (unsentPackages != null && unsentPackages.Count() > 0)
                    {
                        context.Database.CloseConnection();
                        return true;
                    }
                    context.Database.CloseConnection();
                    return false;
                }
            }
            return false;
        }

        public static bool CheckIfFileExist(string path)
        {
            return File.Exists(path);
        }
    }
}
