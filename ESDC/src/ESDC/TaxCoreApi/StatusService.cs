using Serilog;
using System;
using System.Text.Json;
using ESDC.models;
using ESDC.TaxCoreApi.models;
using System.Linq;
using System.Numerics;
using System.Reflection;

namespace ESDC.TaxCoreApi
{
    /// <summary>
    /// Builds the status reply from the stored configuration, the certificate row, the last invoice
    /// and the card's state. It also keeps the PIN state.
    /// </summary>
    public static class StatusService
    {
        /// <summary>
        /// Starts true, so a PIN is asked for until the card accepts one.
        /// </summary>
        public static bool IsPinRequired { get; private set; } = true;

        public static async Task<StatusModel> GetStatusAsync()
        {
            using var dbContext = new DbConfiguration();
            {
                List<string>? table = null;
                try
                {
                    // A missing table or database gives null languages instead of failing the
                    // status.
                    table = dbContext.Languages.Select(x => x.language).ToList();
                }
                catch (Exception e) { table = null; }

                using var certificateDbContext = new CertificateDbContext();
                // uid and firstUrl are null when no certificate has been stored.
                string? uid = certificateDbContext.CertificateModels
                    .Select(x => x.SERIALNUMBER)  // Project the column you're interested in
                      .FirstOrDefault();
                if (uid == null)
                {
                    Console.WriteLine("No data found in CertificateModels.");
                }
                string firstUrl = certificateDbContext.CertificateModels.Select(x => x.TaxCoreApiUrl).FirstOrDefault();

                List<string> gsc = new List<string>();
                var invoice = StoreInvoices.ReadFromDB("");
                // This text stays when no signed invoice is found.
                string lastInvoice = "Nema potpisanih računa na ovom uređaju";
                if (invoice != null)
                    lastInvoice = invoice?.invoiceNumber;
                Log.Information("+Last invoice: " + invoice?.invoiceNumber);
                // Each ReturnAuditStatusCode call talks to the card and may verify the stored PIN,
                // changing IsPinRequired. It is called twice here.
                if (ReturnAuditStatusCode() != null)
                {
                    gsc.Add(ReturnAuditStatusCode());
                }
                // Read after the card calls above, so it reflects the latest PIN check.
                if (IsPinRequired)
                {
                    gsc.Add("1500");
                }
                else
                {
                    gsc.Add("0100");
                }
                // Blocks for up to the probe's 3-second timeout.
                if (Helper.IsInternetAvailable())
                {
                    gsc.Add("0210");
                }
                else
                {
                    gsc.Add("0220");
                }
               // AuditRequired makes another card round trip with its own PIN check. It runs
               // before isPinRequired is read below.
               var status  =  new StatusModel
                {
                    auditRequired = AuditRequired(),
                    deviceSerialNumber = "5Y-1111-"+ Licencing.getDeviceSerial(),
                    lastInvoiceNumber = lastInvoice,
                    make = "7G-0001",
                    model = "DALREVO LPFR",
                    mssc = new List<string>(),
                    gsc = gsc,
                    hardwareVersion = "1.1.1.30",
                    protocolVersion = "1.0.0.0",
                    sdcDateTime = DateTime.Now.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ssK"),
                    secureElementVersion = GetSecureElementVersion(),
                    softwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    supportedLanguages = table,
                    uid = uid,
                    isPinRequired = IsPinRequired,
                    taxCoreApi = firstUrl
                };

                // Tax rates are sent only once the card has accepted the PIN.
                if (!IsPinRequired)
                {
                    status.allTaxRates = GetTaxCategories(null);
                    if (status.allTaxRates?.Count > 0)   // none before TaxCore sends the tax rates
                    {
                        var groupId = CalculateTax.GetLatestGroupId();
                        // Null when no group matches the latest group id.
                        status.currentTaxRates = status.allTaxRates.FirstOrDefault(x => x.GroupId == groupId.ToString());
                    }
                }
                return status;
            }
        }
        public static void PinVerified()
        {
            IsPinRequired = false;
        }

        // the card refused the PIN: it is forgotten, so that no further call spends the card's tries on it
        public static void WrongPinEntered()
        {
            IsPinRequired = true;
            PinManager.Instance.StoredPin = null;
            StateManager.SetState(State.ProcessState.PinRequest);
        }

        /// <summary>
        /// Groups every MyObjects row with its categories and their rates. A groupId keeps only
        /// that group. Returns null on any database error and an empty list when there are no rows.
        /// </summary>
        public static List<CurrentTaxRatesModel> GetTaxCategories(int? groupId = null)
        {

            List<CurrentTaxRatesModel> allTaxRates = null;

          

            try
            {
                using var dbContext = new MyDbContext();
                // All three tables are loaded once and joined in memory.
                var allMyObjects = dbContext.MyObjects.ToList();
                var taxCategoriesDb = dbContext.TaxCategories.ToList();
                var taxRatesDb = dbContext.TaxRates.ToList();
                allTaxRates = new List<CurrentTaxRatesModel>();

                allMyObjects.ForEach(x => {
                    var taxCategories = new List<TaxCategoriesModel>();
                    var taxRatesForCategory = new List<TaxRatesModel>();
                    var taxCat = taxCategoriesDb.Where(y => y.myObjectId == x.id).Select(y => new { y.id, y.orderId, y.name, y.categoryType, taxRates = taxRatesDb.Where(z => z.taxCategoryId == y.id).Select(z => new TaxRatesModel { Label = z.label, Rate = z.rate}) });

                    foreach (var tax in taxCat)
                    {
                        taxCategories.Add(new TaxCategoriesModel{ CategoryType = tax.categoryType, Name = tax.name, OrderId = tax.orderId, TaxRates =tax.taxRates.ToList()}); 
                    }
                    
                    allTaxRates.Add(new CurrentTaxRatesModel { GroupId = x.groupId.ToString(), ValidFrom = x.validFrom, TaxCategories = taxCategories});
                });
                if (groupId != null)
                {
                    allTaxRates = allTaxRates.Where(x => x.GroupId == groupId.ToString()).ToList();
                }


            }
            catch (Exception exception)
            {
                Log.Information("-Tax categories: " + exception.Message);
                allTaxRates = null;
            }
            return allTaxRates;
        }
        /// <summary>
        /// Reads the version as three big-endian 32-bit numbers: bytes 0–3, 4–7 and the last four.
        /// For example, 00 00 00 01 00 00 00 02 00 00 00 03 gives "1.2.3".
        /// </summary>
        public static string GetSecureElementVersion()
        {
            var version = APDUCommands.GetSecureElementVersion();
            uint major = Convert.ToUInt32((BitConverter.ToString(version.Take(4).ToArray()).Replace("-", string.Empty)), 16);
            uint minor = Convert.ToUInt32((BitConverter.ToString(version.Take(8).TakeLast(4).ToArray()).Replace("-", string.Empty)), 16);
            uint patch = Convert.ToUInt32((BitConverter.ToString(version.TakeLast(4).ToArray()).Replace("-", string.Empty)), 16);
            return major.ToString() + "." + minor.ToString() + "." + patch.ToString();
        }
        private static string ReturnAuditStatusCode()
        {
            // Always uses the first reader and throws when none is attached.
            using var context = PCSC.ContextFactory.Instance.Establish(PCSC.SCardScope.System);
            {
                string readerName = context.GetReaders()[0];
                using (var isoReader = new PCSC.Iso7816.IsoReader(
                    context,
                    readerName,
                    PCSC.SCardShareMode.Shared,
                    PCSC.SCardProtocol.T1,
                    releaseContextOnDispose: false))
                {
                    // A stored PIN is verified. A rejected or missing PIN is cleared and the state
                    // switches to PinRequest.
                    if (APDUCommands.SelectApplet()) {
                        if (PinManager.Instance.StoredPin != null)
                        {
                            if (APDUCommands.VerifyPin(PinManager.Instance.StoredPin))
                            {
                                PinVerified();
                            }
                            else
                            {
                                WrongPinEntered();
                            }
                        }
                        else
                        {
                            WrongPinEntered();
                        }
                    }

                    // Read even when the applet could not be selected.
                    var value = APDUCommands.GetStatusAmount();
                    // Threshold is 75 % of the limit: a limit of 1000 with sales of 750 returns
                    // "1400".
                    if (value.sale >= value.limit * 0.75)
                    {
                        return "1400";
                    }

                }
            }
            return null;
        }
        /// <summary>
        /// Same card steps as ReturnAuditStatusCode. True once sales reach 75 % of the limit.
        /// </summary>
        private static bool AuditRequired()
        {
            using var context = PCSC.ContextFactory.Instance.Establish(PCSC.SCardScope.System);
            {
                string readerName = context.GetReaders()[0];
                using (var isoReader = new PCSC.Iso7816.IsoReader(
                    context,
                    readerName,
                    PCSC.SCardShareMode.Shared,
                    PCSC.SCardProtocol.T1,
                    releaseContextOnDispose: false))
                {
                    if (APDUCommands.SelectApplet()) {
                        if (PinManager.Instance.StoredPin != null)
                        {
                            if (APDUCommands.VerifyPin(PinManager.Instance.StoredPin))
                            {
                                PinVerified();
                            }
                            else
                            {
                                WrongPinEntered();
                            }
                        }
                        else
                        {
                            WrongPinEntered();
                        }
                    }
                    var value = APDUCommands.GetStatusAmount();
                    if (value.sale >= value.limit * 0.75)
                    {
                        return true;
                    }

                }
            }
            return false;
        }
    }
}
