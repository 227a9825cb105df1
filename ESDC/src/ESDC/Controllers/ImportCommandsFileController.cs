/*
 * Exposes an invoice-signing service's HTTP API, where most actions log a banner, hand the work to
 * a private or static helper and wrap its result in a 200 response. The heaviest path is
 * reportDailyOrPeriodicAsync. It loads signed invoice packages from a SQLite store and can stamp
 * the newest one as a day closure. It then splits invoices into sales and refunds, sums amounts
 * and taxes per tax label and per payment type, and renders a fixed-width 40-column journal. Audit
 * and command handling go through USB drives: doLocalAudit starts a card audit and writes an .arp
 * request next to exported invoices, while importCommandsFileF runs the commands in a uid-named
 * .commands file and writes a .results file. Other actions read machine and printer state, manage
 * a scheduler logon task, keep printer settings in their own database and resolve a license date
 * online or from an encrypted registry value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ESDC.models;
using ESDC.TaxCoreApi;
using ESDC.TaxCoreApi.models;
using LibreHardwareMonitor.Hardware;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using CYRERO;
using TELVANOR;
using TELVANOR.models;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ESDC.Controllers
{
    using Payment = CYRERO.Payment;

    /// <summary>
    /// Every action sits under api/ImportCommandsFile, because the [controller] token takes the
    /// class name without its Controller suffix. Actions marked IgnoreApi can still be called; they
    /// are only left out of API explorer descriptions such as generated documentation.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [Consumes("application/json")]
    public class ImportCommandsFileController : Controller
    {

        /// <summary>
        /// Returns the sale and limit pair from APDUCommands.GetStatusAmount unchanged, after
        /// logging the same pair, so the log and the response always show identical figures. There
        /// is no try/catch, so a failing card call reaches the ASP.NET Core error pipeline instead
        /// of producing a message body.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("CardUsage")]
        public IActionResult GetCardUsage() //info application
        {
            Serilog.Log.Information("-----------------------------Card usage-----------------------------");

            SaleLimit sl = APDUCommands.GetStatusAmount();
            Serilog.Log.Information("+Sale: " + sl.sale.ToString() + " /Limit: " + sl.limit.ToString());

            Serilog.Log.Information("-----------------------------Card usage-----------------------------");
            return Ok(sl);
        }

        /// <summary>
        /// Returns the bare integer from Audit.PendingPackages. Unlike the audit and import actions
        /// there is no try/catch here, so a failure surfaces as an unhandled exception rather than
        /// as a 500 with a text body.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("PendingPackages")]
        public IActionResult PendingPackages() //info application
        {
            Serilog.Log.Information("-----------------------------Pending packages-----------------------------");

            int packages = Audit.PendingPackages();

            Serilog.Log.Information("-----------------------------Pending packages-----------------------------");
            return Ok(packages);
        }

        /// <summary>
        /// Runs doLocalAudit and returns its message string with 200 even when that string reports
        /// a problem, such as no USB drive or a caught export error. Only exceptions that escape
        /// doLocalAudit, for example from the card calls or the first invoice export, become a 500
        /// whose body carries the exception message.
        /// </summary>
        [HttpPost]
        [Route("LocalAudit")]
        public async Task<IActionResult> DoLocalAudit()
        {
            try
            {
                Serilog.Log.Information("-----------------------------" + "Local audit" + "-----------------------------");

                Serilog.Log.Information("+Local audit");
                var auditResult = await doLocalAudit();

                Serilog.Log.Information("-----------------------------" + "Local audit" + "-----------------------------");
                return Ok(auditResult);

            }
            catch (Exception ex)
            {
                Serilog.Log.Information(ex.Message);
                Serilog.Log.Information("-----------------------------" + "Local audit exception" + "-----------------------------");

                return StatusCode(500, "Internal server error: " + ex.Message);
            }
        }


        /// <summary>
        /// Answers 200 with true or false from importCommandsFileF. False means no drive list was
        /// available or no drive held a commands file for this certificate uid. Exceptions, such as
        /// malformed JSON or invalid Base64 in a command, give a 500 with the message, and unlike
        /// the audit action the message itself is not logged here.
        /// </summary>
        [HttpPost]
        [Route("importCommands")]
        public async Task<IActionResult> ImportCommands()
        {
            try
            {
                Serilog.Log.Information("-----------------------------" + "Import commands" + "-----------------------------");

                Serilog.Log.Information("+Import commands");
                var resultImportCommands = await importCommandsFileF();

                Serilog.Log.Information("-----------------------------" + "Import commands" + "-----------------------------");
                return Ok(resultImportCommands);
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("-----------------------------" + "Import commands exception" + "-----------------------------");

                return StatusCode(500, "Internal server error: " + ex.Message);
            }
        }


        /// <summary>
        /// Bound to POST and hidden from API docs, though it only reads: it awaits the certificate
        /// summary from CertificateOperations through getCertData and returns it as is.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Route("getCertificateData")]
        public async Task<IActionResult> getCertificateData()
        {
            Serilog.Log.Information("-----------------------------" + "Get certificate data" + "-----------------------------");

            CertificateInfoModel certInfo = await getCertData();

            Serilog.Log.Information("-----------------------------" + "Get certificate data" + "-----------------------------");
            return Ok(certInfo);
        }


        /// <summary>
        /// CloseDay from the query string decides whether the report also stamps the newest package
        /// as the day closure. The call blocks on .Result instead of awaiting, so the request
        /// thread is held while the database, tax categories and environment URL are read. An
        /// exception inside the report arrives wrapped in an AggregateException.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Route("daily")]
        public IActionResult getReportDailyOrPeriodic([FromQuery] bool CloseDay)
        {
            Serilog.Log.Information("-----------------------------" + "Get report daily or periodic" + "-----------------------------");
            var result = reportDailyOrPeriodicAsync(CloseDay).Result;
            Serilog.Log.Information("-----------------------------" + "Get report daily or periodic" + "-----------------------------");
            return Ok(result);
        }


        /// <summary>
        /// Passes CloseDay as false together with both dates. The journal therefore gets the
        /// periodic heading and the period line but neither the daily nor the interim heading, and
        /// no package is stamped as a closure. See reportDailyOrPeriodicAsync for how the upper
        /// bound of the range is chosen.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Route("periodic")]
        public IActionResult getReportPeriodic([FromQuery] DateTime from, [FromQuery] DateTime to)
        {
            Serilog.Log.Information("-----------------------------" + "Periodic" + "-----------------------------");
            var result = reportDailyOrPeriodicAsync(false, from, to).Result;
            Serilog.Log.Information("-----------------------------" + "Periodic" + "-----------------------------");
            return Ok(result);
        }

        /// <summary>
        /// Saves the posted settings through SetPrinterF, which inserts a first row or overwrites
        /// six fields of the existing one. Database errors are logged and rethrown there, so the
        /// client gets an unhandled exception instead of 200.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Route("SetPrinterConfiguration")]
        public IActionResult SetPrinterConfiguration(TELVANOR.models.PrinterSettings printerSettings) //info application
        {
            Serilog.Log.Information("-----------------------------" + "Set printer configuration" + "-----------------------------");
            SetPrinterF(printerSettings);
            Serilog.Log.Information("-----------------------------" + "Set printer configuration" + "-----------------------------");
            return Ok();
        }

        /// <summary>
        /// Returns the first stored printer settings row, or null when the settings file is
        /// missing, the table is empty or reading fails; all three cases look the same to the
        /// caller.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("GetPrinterConfiguration")]
        public IActionResult GetPrinterConfiguration() //info application
        {
            return Ok(GetPrinterConfigurationF());
        }

        /// <summary>
        /// Serves a fixed tab-separated table with one entry per line: code, severity, then
        /// description. Severity follows the leading digit within the table itself: 0xxx INFO, 1xxx
        /// WARNING, 2xxx ERROR. Nothing is read from the device, so adding a code means editing
        /// this string.
        /// </summary>
        [HttpGet("status-codes")]
        public IActionResult GetStatusCodes()
        {
            return Ok("0100\tINFO\t\tPin OK\r\n0210\tINFO\t\tInternet Available\r\n0220\tINFO\t\tInternet Unavailable\r\n1300\tWARNING\t\tSmart Card is not inserted in the E-SDC smart card reader\r\n1400\tWARNING\t\tTotal Sale and Refund amount reached 75% of the SE limit. It is time to perform the audit\r\n1500\tWARNING\t\tPIN code is required\r\n2100\tERROR\t\tInvalid PIN code\r\n2210\tERROR\t\tSecure Element is locked. No additional invoices can be signed before the audit is completed\r\n2220\tERROR\t\tE-SDC cannot connect to the Secure Element applet\r\n2310\tERROR\t\tTax Labels sent by the POS are not defined\r\n2400\tERROR\t\tE-SDC is not fully configured for invoice signing\r\n2800\tERROR\t\tMandatory field is missing\r\n2801\tERROR\t\tThe length of the field value is longer than expected\r\n2802\tERROR\t\tThe length of the field value is shorter than expected\r\n2803\tERROR\t\tThe length of the field value is shorter or longer than expected\r\n2804\tERROR\t\tField value is out of expected range\r\n2805\tERROR\t\tField contains an invalid value\r\n2806\tERROR\t\tThe data format is invalid");
        }

        /// <summary>
        /// Returns audit packages whose Created time lies between from and the last second of the
        /// to day; see GetAllInvoicesF for the 23:59:59 extension and the empty list returned when
        /// the store cannot be opened.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("getAllInvoices")]
        public IActionResult GetAllInvoices([FromQuery] DateTime from, [FromQuery] DateTime to)
        {
            return Ok(GetAllInvoicesF(from, to));
        }
        /// <summary>
        /// Blocks on getLicenseInfoF and returns its date. The fallback values ten or twenty years
        /// before now mean that a caller comparing with the current time always sees a date that
        /// has already passed.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("getLicenseInfo")]
        public IActionResult GetLicenseInfo()
        {
            return Ok(getLicenseInfoF().Result);
        }

        /// <summary>
        /// Gathers five independent readings into one anonymous object: service status, license
        /// date, card sale and limit, the last stored invoice result and the pending package count.
        /// Every call blocks synchronously despite the async signature. A null last invoice is
        /// replaced by an empty InvoiceResult, so auditResult is always an object in the JSON. The
        /// JSON property names come from the anonymous type's member names.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("getFullInformation")]
        public async Task<IActionResult> GetFullInformation()
        {
            var status = StatusService.GetStatusAsync().Result;
            var licenseInfo = getLicenseInfoF().Result;
            var sl = APDUCommands.GetStatusAmount();
            var lastInvoice = StoreInvoices.ReadFromDB("");
            var auditInform = lastInvoice == null ? new InvoiceResult() : lastInvoice;
            int pendingPackages = Audit.PendingPackages();
            var result = new { statusModel = status,
                licenseInfoTime = licenseInfo,
                statusAmount = sl,
                auditResult = auditInform,
                pendingPackages = pendingPackages
            };
            return Ok(result);
        }


        /// <summary>
        /// Returns whatever TELVANOR.ResetCardRider.Reset returns; the method is declared async but
        /// awaits nothing, so it runs synchronously on the request thread.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("ResetCartReaderDriver")]
        public async Task<IActionResult> ResetCartReaderDriver()
        {
            return Ok(TELVANOR.ResetCardRider.Reset());
        }

        /// <summary>
        /// Deletes every job listed by the WMI Win32_PrintJob class and returns the deleted
        /// document names. If the query or any delete throws, the action answers 404 with the error
        /// text, and jobs deleted before the failure stay deleted. On success it also runs
        /// GetPCInfoFAsync before returning, which blocks for about four seconds of CPU sampling
        /// and posts a fresh machine report.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("PrinterDeleteAllJobs")]
        public async Task<IActionResult> PrinterDeleteAllJobs()
        {
            List<string> jobs = new List<string>();
            try
            {
                // Each job is recorded and then deleted inside the same iteration, so the returned
                // list matches exactly the jobs removed before the loop finished or stopped.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
                {
                    foreach (ManagementObject job in searcher.Get())
                    {
                        Console.WriteLine($"Brisanje dokumenta: {job["Document"]}");
                        jobs.Add($"Brisanje dokumenta: {job["Document"]}");
                        job.Delete();
                    }
                }

                Console.WriteLine("Svi print poslovi su obrisani.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Greška: " + ex.Message);
                return NotFound("Error: " + ex.Message);
            }

            // The PCInfoVM result is discarded; the call is made for its side effect of sending
            // the updated printer and queue state to the license server. An exception there, such
            // as a failed HTTP post, escapes this action even though the jobs are already gone.
            await GetPCInfoFAsync();
            return Ok(jobs);
        }

        /// <summary>
        /// Builds and posts the machine report through GetPCInfoFAsync and returns the same object;
        /// expect about four seconds of delay from the CPU sampling sleeps.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet("getPCInfo")]
        public async Task<IActionResult> GetPCInfo()
        {
            PCInfoVM pcInfo = await GetPCInfoFAsync();

            return Ok(pcInfo);
        }

        /// <summary>
        /// Assembles a PCInfoVM from a performance counter, LibreHardwareMonitor sensors,
        /// DriveInfo, WMI queries and the service status. It then posts the model as JSON to the
        /// license server and returns it whether or not the post succeeded. Thread.Sleep is called
        /// four times for one second each, so the calling thread is blocked for roughly four
        /// seconds before the other readings start.
        /// </summary>
        private async Task<PCInfoVM> GetPCInfoFAsync()
        {

            PCInfoVM pCInfo = new PCInfoVM();
            pCInfo.ListHDDInfoVM = new List<ListHDDInfoVM>();
            // The _Total instance of % Processor Time averages all logical processors. A rate
            // counter needs two samples some time apart to report anything, which is why the
            // one-second sleep follows before the next read.
            var cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            cpuCounter.NextValue(); // First call initializes the counter

            // Sačekajte sekund pre nego što pročitate vrednost
            Thread.Sleep(1000);

            // Three more samples are taken one second apart and only the highest is kept, so maks
            // is a peak over about three seconds. For example, readings of 12.5, 40.0 and 18.3
            // store the text 40.00 % in CPUUsage.
            int brojac = 3;
            double maks = 0;
            // Nakon trosekundnog merenja, dobijamo tačan rezultat
            while (brojac != 0)
            {
                float trenutnaUpotreba = cpuCounter.NextValue();
                if (maks <= trenutnaUpotreba)
                {
                    maks = trenutnaUpotreba;
                }
                brojac--;
                Thread.Sleep(1000);
            }
            Console.WriteLine("--------------------------------PC INFO--------------------------------");
            Console.WriteLine($"Prosečno zauzeće procesora: {maks:F2} %");
            pCInfo.CPUUsage = $"{maks:F2} %";
            //----------------------------------------------------

            // Broj logičkih procesora
            int logicalCores = Environment.ProcessorCount;
            // Environment.ProcessorCount reports the logical processors available to this process,
            // so a four-core CPU with two hardware threads per core reports 8.
            Console.WriteLine($"Broj logičkih procesora: {logicalCores}");
            pCInfo.CPUCores = logicalCores.ToString();
            //----------------------------------
            // Kreiranje objekta za pristup senzorima temperature
            Computer computer = new Computer { IsCpuEnabled = true };
            // A Computer opened with only IsCpuEnabled loads just the CPU hardware, which is
            // enough because the loop below reads nothing else. The Close call after the loop
            // releases the sensor access again.
            computer.Open();

            // Var to hold the total temperature and count of valid readings
            float totalTemperature = 0;
            int count = 0;

            // Loop through all available sensors
            foreach (var hardware in computer.Hardware)
            {
                if (hardware.HardwareType == HardwareType.Cpu)
                {
                    // Update must run before Sensors is read, otherwise Value carries no fresh
                    // reading. Sensors whose Value is still null are skipped and do not add to
                    // count, so they cannot pull the average down.
                    hardware.Update(); // Update hardware information

                    foreach (var sensor in hardware.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Temperature)
                        {
                            if (sensor.Value.HasValue)
                            {
                                totalTemperature += sensor.Value.Value;
                                count++;
                            }
                        }
                    }
                }
            }

            computer.Close();

            // Check if we found valid temperature sensors
            if (count > 0)
            {
                // Calculate average temperature
                float averageTemperature = totalTemperature / count;
                // The average spans whatever CPU temperature sensors the library exposes with a
                // value. For example, readings of 50, 54 and 58 give 54.00 °C.
                Console.WriteLine($"Prosečna temperatura procesora: {averageTemperature:F2} °C");
                pCInfo.CPUTemperature = $"{averageTemperature:F2} °C";

            }
            else
            {
                Console.WriteLine("Nijedan senzor za temperaturu nije pronađen.");
                // The placeholder keeps CPUTemperature a non-empty string when no CPU temperature
                // sensor had a value, so the serialized report always carries the field.
                pCInfo.CPUTemperature = $"x °C";
            }
            //--------------------------------------------
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                // DriveInfo members such as TotalSize and DriveFormat throw on drives that are not
                // ready, like an empty card reader slot. Such drives are skipped and never appear
                // in the list.
                if (drive.IsReady)
                {
                    Console.WriteLine("Disk: " + drive.Name);
                    Console.WriteLine($"Tip: {drive.DriveType}");
                    Console.WriteLine("Format: " + drive.DriveFormat);
                    // Sizes are whole gibibytes from long integer division. For example,
                    // 500,107,862,016 bytes divided by 1,073,741,824 gives 465, discarding the
                    // fraction.
                    Console.WriteLine($"Ukupan prostor: {drive.TotalSize / (1024 * 1024 * 1024)} GB");
                    Console.WriteLine($"Slobodan prostor: {drive.AvailableFreeSpace / (1024 * 1024 * 1024)} GB");
                    Console.WriteLine("-----------------------------");
                    // The model's Format property is filled from DriveType, such as Fixed or
                    // Removable. The console line above prints the file system name from
                    // DriveFormat instead.
                    pCInfo.ListHDDInfoVM.Add(new ListHDDInfoVM()
                    {
                        Disk = drive.Name,
                        Format = drive.DriveType.ToString(),
                        TotalSpace = $"{drive.TotalSize / (1024 * 1024 * 1024)} GB",
                        FreeSpace = $"{drive.AvailableFreeSpace / (1024 * 1024 * 1024)} GB"

                    });
                }
            }

            //----------------------------------
            // Kveri za dobijanje informacija o memoriji
            ObjectQuery objectQuery = new ObjectQuery("SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem");
            // Win32_OperatingSystem yields the running system's instance. If more than one
            // instance came back, each one would overwrite the three RAM fields, and the last
            // would remain.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(objectQuery);

            foreach (ManagementObject obj in searcher.Get())
            {
                // WMI reports both sizes in kilobytes, and used memory is derived as total minus
                // free. For example, 16,652,600 KB total and 8,388,608 KB free give 8,263,992 KB
                // used.
                ulong totalMemoryInKB = Convert.ToUInt64(obj["TotalVisibleMemorySize"]);
                ulong freeMemoryInKB = Convert.ToUInt64(obj["FreePhysicalMemory"]);
                ulong usedMemoryInKB = totalMemoryInKB - freeMemoryInKB;

                // Konvertovanje iz KB u GB
                double totalMemoryInGB = totalMemoryInKB / 1024.0 / 1024.0;
                // Dividing by 1024 twice turns kilobytes into gibibytes, so 16,652,600 KB becomes
                // 15.88 GB after F2 formatting.
                double freeMemoryInGB = freeMemoryInKB / 1024.0 / 1024.0;
                double usedMemoryInGB = usedMemoryInKB / 1024.0 / 1024.0;

                Console.WriteLine($"Ukupna RAM memorija: {totalMemoryInGB:F2} GB");
                Console.WriteLine($"Slobodna RAM memorija: {freeMemoryInGB:F2} GB");
                Console.WriteLine($"Zauzeta RAM memorija: {usedMemoryInGB:F2} GB");

                pCInfo.RamInstaled = $"{totalMemoryInGB:F2} GB";
                pCInfo.RamFree = $"{freeMemoryInGB:F2} GB";
                pCInfo.RamUsed = $"{usedMemoryInGB:F2} GB";
            }
            //----------------------------------
            long tickCount = Environment.TickCount64; // Vreme od pokretanja sistema u milisekundama

            // TickCount64 counts milliseconds since boot without the roughly 49.7-day wrap of the
            // 32-bit TickCount. For example, 90,061,000 ms splits into 1 day, 1 hour, 1 minute and
            // 1 second.
            TimeSpan uptime = TimeSpan.FromMilliseconds(tickCount);
            Console.WriteLine($"Sistem je upaljen: {uptime.Days} dana, {uptime.Hours} sati, {uptime.Minutes} minuta, {uptime.Seconds} sekundi.");

            pCInfo.PCRun = $"Sistem on: {uptime.Days} days, {uptime.Hours} hours, {uptime.Minutes} minutes, {uptime.Seconds} seconds.";

            //---------------

            List<PrinterInfoVM> printerInfoVM = new List<PrinterInfoVM>();

            using (ManagementObjectSearcher printerSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            {
                foreach (ManagementObject printer in printerSearcher.Get())
                {
                    // A printer counts as disconnected when it is marked WorkOffline or its
                    // PrinterStatus is 7, the code GetPrinterStatusString names Offline;
                    // IsConnected stores the negation. The Default property is cast directly to
                    // bool, and the status code is converted once for the model and again for the
                    // console line.
                    bool isOffline = Convert.ToBoolean(printer["WorkOffline"]) || Convert.ToInt32(printer["PrinterStatus"]) == 7;
                    printerInfoVM.Add(new PrinterInfoVM()
                    {
                        Name = printer["Name"]?.ToString(),
                        Status = GetPrinterStatusString(Convert.ToInt32(printer["PrinterStatus"])),
                        IsDefault = (bool)printer["Default"],
                        IsConnected = !isOffline
                    });

                    Console.WriteLine("Printer: " + printer["Name"]?.ToString() + " Status: " + GetPrinterStatusString(Convert.ToInt32(printer["PrinterStatus"]))
                        + " Is default:" + ((bool)printer["Default"]).ToString() + " Is connected: " + (!isOffline).ToString());
                }
            }

            pCInfo.PrinterInfoVM = new List<PrinterInfoVM>();
            pCInfo.PrinterInfoVM.AddRange(printerInfoVM);


            //Provera dokumenata pokusao da stampa
            int totalPendingJobs = 0;
            // Every queued job is copied with its document, name and status text. The Name value
            // comes from the print job object, not from the printer list above, and
            // totalPendingJobs only feeds the console line.
            pCInfo.DocumentPrinterStatusVM = new List<DocumentPrinterStatusVM>();
            using (ManagementObjectSearcher jobSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
            {
                foreach (ManagementObject job in jobSearcher.Get())
                {
                    totalPendingJobs++;
                    Console.WriteLine($"Dokument: {job["Document"]}, Printer: {job["Name"]}, Status: {job["Status"]}");

                    pCInfo.DocumentPrinterStatusVM.Add(new DocumentPrinterStatusVM()
                    {
                        Document = job["Document"].ToString(),
                        Printer = job["Name"].ToString(),
                        Status = job["Status"].ToString()

                    });
                }
            }

            Console.WriteLine($"Ukupan broj dokumenata u redu za štampanje: {totalPendingJobs}");
            // The current service status supplies uid, stored as JID in the report.
            // ConfigureAwait(false) lets the rest of the method, including the HTTP post, continue
            // without returning to the original context.
            var status = await StatusService.GetStatusAsync().
                    ConfigureAwait(false);
            pCInfo.JID = status.uid;

            Console.WriteLine("--------------------------------PC INFO--------------------------------");



            // DateTime.Now is local time; Newtonsoft writes a Local DateTime together with its UTC
            // offset, so the server receives wall-clock time plus the zone offset.
            pCInfo.Created = DateTime.Now;



            using HttpClientHandler httpClientHandler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors) =>
                {
                    // The callback returns true only when the platform found no certificate
                    // problem, which matches default validation. A name mismatch, an untrusted
                    // chain or a missing certificate makes PostAsync throw, and the exception
                    // leaves this method.
                    return errors == System.Net.Security.SslPolicyErrors.None; // prihvata samo ispravan sertifikat
                }
            };
            using HttpClient httpClient = new HttpClient(httpClientHandler);

            // The whole model, including drives, printers and queued documents, is sent as one
            // JSON body. The address is TELVANOR.LicenseURL.IP followed by /api/PCInfo, so that
            // value has to include the scheme and host.
            string json = JsonConvert.SerializeObject(pCInfo);

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            using HttpResponseMessage response = await httpClient.PostAsync(TELVANOR.LicenseURL.IP + "/api/PCInfo", content);

            // A non-success status code is not treated as an error: nothing is logged, nothing is
            // thrown, and the model is still returned to the caller.
            if (response.IsSuccessStatusCode)
            {
                Serilog.Log.Information("+PC info: " + json);
            }

            return pCInfo;
        }


        /// <summary>
        /// Maps status codes 1 to 18 to readable text for both the model and the console. Any other
        /// value, including the 0 that Convert.ToInt32 yields for a null property, falls to the
        /// default text.
        /// </summary>
        private static string GetPrinterStatusString(int statusCode)
        {
            switch (statusCode)
            {
                case 1:
                    return "Other";
                case 2:
                    return "Unknown";
                case 3:
                    return "Idle";
                case 4:
                    return "Printing";
                case 5:
                    return "Warming Up";
                case 6:
                    return "Stopped Printing";
                case 7:
                    return "Offline";
                case 8:
                    return "Paused";
                case 9:
                    return "Error";
                case 10:
                    return "Busy";
                case 11:
                    return "Not Available";
                case 12:
                    return "Waiting";
                case 13:
                    return "Processing";
                case 14:
                    return "Initialization";
                case 15:
                    return "Power Save";
                case 16:
                    return "Pending Deletion";
                case 17:
                    return "I/O Active";
                case 18:
                    return "Manual Feed";

                default:
                    return "Unknown Status";
            }
        }




        /// <summary>
        /// Manages the logon task that starts the program. With OnlyCheck it only reports whether
        /// the task exists. Otherwise it toggles: an existing task is deleted, and a missing one is
        /// created from autoRun.URL. A true result means the delete or create succeeded, so the
        /// caller must know which state it started from. Any exception, including a path outside
        /// the base directory, is logged briefly and yields false.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Route("AutoRun")]
        public IActionResult AutoRun(TELVANOR.AutoRun autoRun)
        {
            Serilog.Log.Information("----------------------------" + "Auto run" + "-----------------------------");
            if (autoRun.OnlyCheck)
            {
                bool checkResult = TaskServiceCheck();
                Serilog.Log.Information("Check auto run: " + checkResult);
                Serilog.Log.Information("-----------------------------" + "Auto run" + "-----------------------------");
                return Ok(checkResult);
            }
            try
            {
                bool checkResult = TaskServiceCheck();

                Serilog.Log.Information("Check Auto run: " + checkResult);


                // A task that already exists makes this call act as a switch-off: the branch below
                // deletes it, and it does not replace or update it.
                if (TaskServiceCheck() == true)
                {
                    // The task name literal must be identical in this branch, in the create branch
                    // and in TaskServiceCheck, since the three lookups are linked only by this
                    // text.
                    string taskName = "DALREVO LPFR AutoStart";
                    using (TaskService ts = new TaskService())
                    {
                        Microsoft.Win32.TaskScheduler.Task task = ts.GetTask(taskName);
                        // GetTask returns null when the name is not registered. The method then
                        // answers false without creating anything, so this call never turns the
                        // task on.
                        if (task != null)
                        {
                            // Brisanje zadatka
                            ts.RootFolder.DeleteTask(taskName, true);
                            Serilog.Log.Information("Check Auto run delete: YES");
                            Serilog.Log.Information("-----------------------------" + "Auto run" + "-----------------------------");
                            return Ok(true);

                        }
                        else
                        {
                            Serilog.Log.Information("Check Auto run delete: NO");
                            Serilog.Log.Information("-----------------------------" + "Auto run" + "-----------------------------");
                            return Ok(false);
                        }
                    }
                }
                else
                {
                    string taskName = "DALREVO LPFR AutoStart";
                    // GetFullPath resolves URL against the application base directory, so a
                    // relative name like App.exe becomes a path inside that folder. An absolute
                    // path elsewhere, or one that climbs out with .., fails the prefix check. That
                    // check throws UnauthorizedAccessException, which the catch below turns into a
                    // false result.
                    string exePath = Path.GetFullPath(autoRun.URL, AppContext.BaseDirectory);
                    if (!exePath.StartsWith(AppContext.BaseDirectory, StringComparison.OrdinalIgnoreCase))
                        throw new UnauthorizedAccessException(exePath);   // pri logovanju se pokreće samo program iz ovog foldera

                    using (TaskService ts = new TaskService())
                    {
                        // Passing false for exceptIfNotExists removes any leftover definition
                        // without throwing when none exists, so the registration that follows
                        // starts from a clean state.
                        ts.RootFolder.DeleteTask(taskName, false);
                        // Kreiranje definicije zadatka
                        TaskDefinition td = ts.NewTask();
                        td.RegistrationInfo.Description = "Pokretanje DALREVO LPFR pri startovanju sistema";

                        // Postavljanje trigera za pokretanje pri logovanju
                        td.Principal.RunLevel = TaskRunLevel.Highest; // Pokretanje sa administratorskim pravima
                        // Without a UserId the LogonTrigger fires when any user logs on, and the
                        // delay postpones the start by ten seconds after that logon.
                        td.Triggers.Add(new LogonTrigger { Delay = TimeSpan.FromSeconds(10) });

                        // Postavljanje akcije za pokretanje aplikacije
                        td.Actions.Add(new ExecAction(exePath, null, Path.GetDirectoryName(exePath)));

                        // Registracija zadatka sa imenom "DALREVO LPFR AutoStart"
                        ts.RootFolder.RegisterTaskDefinition(taskName, td);
                    }
                    Serilog.Log.Information("Auto run added: YES");
                    Serilog.Log.Information("-----------------------------" + "Auto run" + "-----------------------------");

                    return Ok(true);
                }


            }
            catch (Exception)
            {
                // The exception is swallowed without its message. The log therefore shows only
                // that adding failed, even when the delete path was the one that threw.
                Serilog.Log.Information("Auto run added: NO");
            }

            Serilog.Log.Information("-----------------------------" + "Auto run" + "-----------------------------");
            return Ok(false);
        }

        /// <summary>
        /// Reports whether a task with the fixed name is registered. The default TaskService
        /// connects to the local machine's scheduler and is disposed right after this single
        /// lookup.
        /// </summary>
        private bool TaskServiceCheck()
        {
            string taskName = "DALREVO LPFR AutoStart";

            using (TaskService ts = new TaskService())
            {
                Microsoft.Win32.TaskScheduler.Task task = ts.GetTask(taskName);
                if (task != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Resolves a validity date from one of two sources. With internet access it uses the
        /// license API, keyed by the status uid. Without it, it reads a date stored AES-encrypted
        /// in the registry. Missing data returns a date ten or twenty years before now instead of
        /// throwing, while a registry value that fails to decode, decrypt or parse does throw.
        /// </summary>
        public async Task<DateTime> getLicenseInfoF()
        {

            if (Helper.IsInternetAvailable())
            {

                // Blocking on .Result inside this async method holds the thread until the status
                // arrives. The uid it carries is the only key sent to ReciveCardValidateDate.
                StatusModel statusModel = StatusService.GetStatusAsync().Result;
                LisenceAPI lic = new LisenceAPI();
                var cardValidDate = await lic.ReciveCardValidateDate(statusModel.uid);
                // A null date from the API becomes ten years ago, which keeps the return type
                // non-nullable while still producing a date in the past.
                if (cardValidDate == null)
                {
                    return DateTime.Now.AddYears(-10);
                }
                else
                {
                    return cardValidDate.Value;
                }
            }
            else
            {
                StatusModel statusModel = StatusService.GetStatusAsync().Result;
                string subKey = @"SOFTWARE\DALREVO LPFR";
                string nameValue = "DMVC";
                // OpenSubKey opens the HKLM key read-only and returns null when it is absent. On
                // 64-bit Windows a 32-bit process is redirected to the WOW6432Node view, so which
                // stored value is read depends on the process bitness.
                Microsoft.Win32.RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subKey);

                if (regKey != null)
                {
                    // The text logged here is the stored Base64 ciphertext as read from the
                    // registry, before any decryption.
                    string? value = regKey.GetValue(nameValue)?.ToString();
                    string? num = "0123456789abcdef";
                    Serilog.Log.Information(value);
                    if (value != null)
                    {
                        // The key string's UTF-8 bytes become the AES key inside DecryptText. It
                        // therefore has to be exactly the string used when the registry value was
                        // written, and its byte length fixes the AES key size.
                        string key = num;
                        string decryptedBytes = DecryptText(value, key);

                        // DateTime.Parse uses the current culture, so the decrypted text must be
                        // in a format that culture accepts; otherwise a FormatException leaves
                        // this method.
                        return DateTime.Parse(decryptedBytes);
                    }
                    else
                    {
                        // A key that exists without the DMVC value is handled like a missing key
                        // and yields twenty years ago, which differs from the ten-year value of
                        // the online path.
                        return DateTime.Now.AddYears(-20);
                    }
                }

                else
                {
                    return DateTime.Now.AddYears(-20);
                }
            }
        }
        /// <summary>
        /// Decodes the Base64 input and decrypts it with an Aes instance in its default CBC mode
        /// with PKCS7 padding, then reads the plaintext through a StreamReader as UTF-8 text. The
        /// key bytes must be 16, 24 or 32 long, or setting Key throws. Invalid Base64 throws
        /// FormatException, and a mismatched key usually surfaces as a CryptographicException
        /// during padding removal.
        /// </summary>
        static string DecryptText(string encryptedText, string key)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = new byte[16]; // Koristi istu IV kao pri enkripciji

                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(encryptedText)))
                using (CryptoStream cs = new CryptoStream(ms, aesAlg.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// The file check comes before PrinterSettingsDbContext is created, so a call on a machine
        /// without printerSettings.db returns null and does not create an empty database.
        /// </summary>
        private TELVANOR.models.PrinterSettings? GetPrinterConfigurationF()
        {
            try
            {
                if (System.IO.File.Exists(StoreInvoices.returnDBFolder() + "printerSettings.db"))
                {
                    using (var db = new PrinterSettingsDbContext())
                    {
                        if (db == null)
                        {
                            return null;
                        }
                        // Only the first row is read. SetPrinterF adds a row only when none is
                        // found and otherwise updates that row, so FirstOrDefault returns the
                        // settings it last saved.
                        var myPrintConfig = db.PrinterSettings.FirstOrDefault();

                        return myPrintConfig;
                    }
                }
                else
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                // Any error, including a locked or corrupt database file, is logged and turned
                // into null, so callers cannot tell a failure from having no settings.
                Serilog.Log.Information("An error occurred in the background task: " + e.Message);
                return null;
            }

        }
        /// <summary>
        /// Upserts a single printer settings row. When the database file exists, it updates the
        /// first row or inserts one if the table is empty. When the file is missing, it creates the
        /// schema first with EnsureCreated and then inserts. Errors are logged and rethrown, so
        /// SetPrinterConfiguration fails the request.
        /// </summary>
        private void SetPrinterF(TELVANOR.models.PrinterSettings printerSettings)
        {
            try
            {
                if (System.IO.File.Exists(StoreInvoices.returnDBFolder() + "printerSettings.db"))
                {
                    using (var db = new PrinterSettingsDbContext())
                    {
                        var myPrintConfig = db.PrinterSettings.FirstOrDefault();
                        if (myPrintConfig == null)
                        {
                            db.PrinterSettings.Add(printerSettings);
                            db.SaveChanges();
                            db.Dispose();
                        }
                        else
                        {
                            // Only these six fields are copied onto the tracked entity, and other
                            // properties of the posted object are ignored on update. Change
                            // tracking writes just the columns whose values differ when
                            // SaveChanges runs.
                            myPrintConfig.TopMargin = printerSettings.TopMargin;
                            myPrintConfig.LeftMargin = printerSettings.LeftMargin;
                            myPrintConfig.Font = printerSettings.Font;
                            myPrintConfig.PrinterName = printerSettings.PrinterName;
                            myPrintConfig.PageSettings = printerSettings.PageSettings;
                            myPrintConfig.SizeFont = printerSettings.SizeFont;
                            db.SaveChanges();
                            db.Dispose();


                        }

                    }
                }
                else
                {
                    var db = new PrinterSettingsDbContext();
                    // EnsureCreated builds the database and its tables from the model when they do
                    // not exist, which is what lets this branch insert right away; it applies no
                    // migrations.
                    db.Database.EnsureCreated();
                    using (db)
                    {
                        db.PrinterSettings.Add(printerSettings);
                        db.SaveChanges();
                        db.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Information("-An error occurred in the background task: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns packages from SignedInvoicesStorage.db whose Created lies in the inclusive range
        /// from the from time to the last second of the to day. If the database cannot be reached,
        /// the empty list created up front is returned, so the caller cannot tell a missing store
        /// from a period without invoices.
        /// </summary>
        public List<AuditDbPackages> GetAllInvoicesF(DateTime from, DateTime to)
        {
            List<AuditDbPackages> Invoices = new List<AuditDbPackages>();
            var optionsBuilderAudit = new DbContextOptionsBuilder<AuditPackageContext>()
               .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoicesStorage.db");
            using (AuditPackageContext aContext = new AuditPackageContext(optionsBuilderAudit.Options))
            {
                // Adding 23:59:59 makes a date-only to cover its whole day, so a to at 00:00:00
                // becomes 23:59:59 of the same day. A to that already carries a time of day is
                // pushed further, into the next day.
                DateTime toDateConvert = to.AddHours(23).AddMinutes(59).AddSeconds(59);
                if (aContext.Database.CanConnect())
                {
                    // The Where clause runs as SQL over Created, and ToList executes it while the
                    // context is still open inside the using block.
                    Invoices = aContext.AuditDbPackages.Where(x => x.Created >= from && x.Created <= toDateConvert).ToList();

                }
            }
            return Invoices;
        }

        /// <summary>
        /// Builds a report whose Journal is a 40-column text printout. Without dates it covers the
        /// packages after the last closure; with dates it filters by Created. CloseDay true stamps
        /// the newest package as a closure after the selection, so this report includes that
        /// package and the next daily report starts after it. Rates come from the first tax
        /// category group, sums are kept per label for sales and refunds and per payment type 0 to
        /// 6, and the environment URL selects the printed label rows.
        /// </summary>
        public async static Task<CYRERO.Report> reportDailyOrPeriodicAsync(bool? CloseDay = null, DateTime? from = null, DateTime? to = null)
        {
            var optionsBuilderAudit = new DbContextOptionsBuilder<AuditPackageContext>()
                .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoicesStorage.db");
            using AuditPackageContext aContext = new AuditPackageContext(optionsBuilderAudit.Options);
            List<AuditDbPackages> currentInvoices = new List<AuditDbPackages>();
            // When the database cannot be opened, no invoices are selected and no closure is
            // stamped, yet the journal is still built with zero totals.
            if (aContext.Database.CanConnect())
            {
                if (!from.HasValue && !to.HasValue)
                {
                    // The newest package with a CloseDay marks the last closure, and rows with a
                    // higher id were stored after it and form the current day. The asynchronous
                    // query is blocked on with .Result, and the same completed result is read in
                    // both the check and the filter.
                    var lastClosedDay = aContext.AuditDbPackages.Where(obj => obj.CloseDay != null).OrderByDescending(x => x.id).FirstOrDefaultAsync();
                    if (lastClosedDay.Result != null)
                    {
                        currentInvoices = aContext.AuditDbPackages.Where(obj => obj.id > lastClosedDay.Result.id).ToList();
                    }
                    else
                    {
                        // With no closure ever recorded, the report covers every package in the
                        // store.
                        currentInvoices = aContext.AuditDbPackages.ToList();
                    }
                }
                else
                {
                    //intervals may be used for periodic report
                    var lastClosedDay = aContext.AuditDbPackages.Where(obj => obj.CloseDay != null).OrderByDescending(x => x.id).FirstOrDefault();
                    // With a date range and an existing closure, the upper bound depends on to. A
                    // to later than the last closure's Created is clamped to that Created time, so
                    // packages stored after the last closure are left out of a periodic report.
                    // Otherwise to is extended to 23:59:59 of its day.
                    if (lastClosedDay != null)
                    {
                        if (to > lastClosedDay.Created)
                        {
                            currentInvoices = aContext.AuditDbPackages.Where(x => x.Created >= from && x.Created <= lastClosedDay.Created).ToList();
                        }
                        else
                        {
                            // Because to is a nullable DateTime, it is turned into text and parsed
                            // back in the current culture to get a plain DateTime. The default
                            // text form carries whole seconds, so any fraction of a second is
                            // dropped before 23:59:59 is added.
                            DateTime toDateConvert2 = DateTime.Parse(to.ToString()).AddHours(23).AddMinutes(59).AddSeconds(59);
                            currentInvoices = aContext.AuditDbPackages.Where(x => x.Created >= from && x.Created <= toDateConvert2).ToList();
                        }
                    }
                    else
                    {
                        DateTime toDateConvert2 = DateTime.Parse(to.ToString()).AddHours(23).AddMinutes(59).AddSeconds(59);
                        currentInvoices = aContext.AuditDbPackages.Where(x => x.Created >= from && x.Created <= toDateConvert2).ToList();
                    }
                }
                //set closeday
                if (CloseDay == true)
                {
                    // The newest package by id receives the closure stamp, and SaveChanges commits
                    // it at once, before the journal is built. The closure count further down
                    // therefore already includes this stamp. With an empty store, nothing is
                    // stamped.
                    AuditDbPackages? lastPackage = aContext.AuditDbPackages.OrderByDescending(x => x.id).FirstOrDefault();
                    if (lastPackage != null)
                    {
                        lastPackage.CloseDay = DateTime.Now;
                        aContext.SaveChanges();
                    }

                }
            }
            // Sales go into promet and refunds into refundInvoices. For every tax label the method
            // keeps four sums: a sale amount, a refund amount, a sale tax held as double and a
            // refund tax held as decimal. It also keeps a label and rate that stay at the letter
            // and 0,00 unless the tax categories override them.
            List<Invoice> promet = new List<Invoice>();
            List<Invoice> refundInvoices = new List<Invoice>();
            List<CYRERO.TaxItem> listaSaLabelaIIznosima = new List<CYRERO.TaxItem>();
            double SaleTaxF = 0;
            decimal RefundAmountF = 0;
            decimal RefundTaxF = 0;
            decimal SaleAmountF = 0;
            // The 0,00 default is printed for any label that the current tax categories do not
            // list. Rates read below are formatted with ToString("F2") in the current culture, so
            // their decimal separator follows that culture.
            string rateF = "0,00";
            string labelF = "F";
            double SaleTaxN = 0;
            decimal RefundAmountN = 0;
            decimal RefundTaxN = 0;
            decimal SaleAmountN = 0;
            string rateN = "0,00";
            string labelN = "N";
            double SaleTaxP = 0;
            decimal RefundAmountP = 0;
            decimal RefundTaxP = 0;
            decimal SaleAmountP = 0;
            string rateP = "0,00";
            string labelP = "P";
            double SaleTaxE = 0;
            decimal RefundAmountE = 0;
            decimal RefundTaxE = 0;
            decimal SaleAmountE = 0;
            string rateE = "0,00";
            string labelE = "E";
            double SaleTaxT = 0;
            decimal RefundAmountT = 0;
            decimal RefundTaxT = 0;
            decimal SaleAmountT = 0;
            string rateT = "0,00";
            string labelT = "T";
            double SaleTaxA = 0;
            decimal RefundAmountA = 0;
            decimal RefundTaxA = 0;
            decimal SaleAmountA = 0;
            string rateA = "0,00";
            string labelA = "A";
            double SaleTaxB = 0;
            decimal RefundAmountB = 0;
            decimal RefundTaxB = 0;
            decimal SaleAmountB = 0;
            string rateB = "0,00";
            string labelB = "B";
            double SaleTaxZh = 0;
            decimal RefundAmountZh = 0;
            decimal RefundTaxZh = 0;
            decimal SaleAmountZh = 0;
            string rateZh = "0,00";
            string labelZh = "Ж";
            double SaleTaxC = 0;
            decimal RefundAmountC = 0;
            decimal RefundTaxC = 0;
            decimal SaleAmountC = 0;
            string rateC = "0,00";
            string labelC = "C";
            double SaleTaxG = 0;
            decimal RefundAmountG = 0;
            decimal RefundTaxG = 0;
            decimal SaleAmountG = 0;
            string rateG = "0,00";
            string labelG = "Г";
            double SaleTaxDh = 0;
            decimal RefundAmountDh = 0;
            decimal RefundTaxDh = 0;
            decimal SaleAmountDh = 0;
            string rateDh = "0,00";
            string labelDh = "Ђ";
            //uzimanje prometa
            int countSale = 0;
            int countRefund = 0;
            //give from db current tax rates idLabel and Percentage

            var allCategories = StatusService.GetTaxCategories();
            var firstCategories = allCategories?.FirstOrDefault();
            if (firstCategories != null)
            {
                foreach (var taxCategory in firstCategories.TaxCategories)
                {

                    foreach (var taxRate in taxCategory.TaxRates)
                    {
                        string labelNowDb = taxRate.Label;
                        // Null labels and labels longer or shorter than one character map to the
                        // null character and match no case, so only single-character labels set a
                        // rate. For example, a rate with Label A and Rate 20 sets rateA to 20
                        // formatted with two decimals.
                        switch (labelNowDb?.Length == 1 ? labelNowDb[0] : '\0') // Ensure single character
                        {
                            case 'F':
                                labelF = taxRate.Label;
                                rateF = taxRate.Rate.ToString("F2");
                                break;
                            case 'N':
                                labelN = taxRate.Label;
                                rateN = taxRate.Rate.ToString("F2");
                                break;
                            case 'P':
                                labelP = taxRate.Label;
                                rateP = taxRate.Rate.ToString("F2");
                                break;
                            case 'E':
                            // The second case is the Cyrillic letter Е, so both a Latin and a
                            // Cyrillic E fill the same E slot, and labelE keeps whichever spelling
                            // arrived.
                            case 'Е':
                                labelE = taxRate.Label;
                                rateE = taxRate.Rate.ToString("F2");
                                break;
                            case 'T':
                                labelT = taxRate.Label;
                                rateT = taxRate.Rate.ToString("F2");
                                break;
                            case 'A':
                                labelA = taxRate.Label;
                                rateA = taxRate.Rate.ToString("F2");
                                break;
                            case 'B':
                                labelB = taxRate.Label;
                                rateB = taxRate.Rate.ToString("F2");
                                break;
                            case 'Ж':
                                labelZh = taxRate.Label;
                                rateZh = taxRate.Rate.ToString("F2");
                                break;
                            case 'C':
                                labelC = taxRate.Label;
                                rateC = taxRate.Rate.ToString("F2");
                                break;
                            case 'Г':
                                labelG = taxRate.Label;
                                rateG = taxRate.Rate.ToString("F2");
                                break;
                            case 'Ђ':
                                labelDh = taxRate.Label;
                                rateDh = taxRate.Rate.ToString("F2");
                                break;
                        }
                    }

                }
            }
            //-----------------------
            //Split invoices to refund invoices and sale invoices
            foreach (var item in currentInvoices)
            {
                // readableInvoice holds the serialized Invoice with its Request and Result. The
                // transaction and invoice types are turned into text and parsed into the enums
                // used here. Only invoices of type Normal are kept; any other InvoiceTypeEnum
                // value falls through both checks and counts toward nothing.
                var des = JsonConvert.DeserializeObject<Invoice>(item.readableInvoice);
                string transakcioniTipSirova = des.Request.transactionType.ToString();
                string tipFakturaSirova = des.Request.invoiceType.ToString();
                TransactionTypeEnum transakcioniTip = (TransactionTypeEnum)Enum.Parse(typeof(TransactionTypeEnum), transakcioniTipSirova);
                InvoiceTypeEnum tipFaktura = (InvoiceTypeEnum)Enum.Parse(typeof(InvoiceTypeEnum), tipFakturaSirova);
                if (transakcioniTip == TransactionTypeEnum.Sale && tipFaktura == InvoiceTypeEnum.Normal)
                {
                    countSale++;
                    promet.Add(des);
                }
                if (transakcioniTip == TransactionTypeEnum.Refund && tipFaktura == InvoiceTypeEnum.Normal)
                {
                    countRefund++;
                    refundInvoices.Add(des);
                }
            }
            //-----------------------
            foreach (var item in promet)
            {
                foreach (var item1 in item.Request.items)
                {
                    // Only the first label of each item is examined, and Contains is used, so a
                    // label text holding several letters adds the item's totalAmount to every
                    // matching letter. A single-letter label adds to exactly one total; for
                    // example, two items labeled A with totals 100 and 20 give SaleAmountA 120.
                    var labelTemp = item1.labels[0];
                    if (labelTemp.Contains("F"))
                    {
                        SaleAmountF += item1.totalAmount;

                    }
                    if (labelTemp.Contains("N"))
                    {
                        SaleAmountN += item1.totalAmount;
                    }
                    if (labelTemp.Contains("P"))
                    {
                        SaleAmountP += item1.totalAmount;
                    }
                    if (labelTemp.Contains("E"))
                    {
                        SaleAmountE += item1.totalAmount;
                    }
                    if (labelTemp.Contains("Е"))//Cirilica
                    {
                        SaleAmountE += item1.totalAmount;
                    }
                    if (labelTemp.Contains("T"))
                    {
                        SaleAmountT += item1.totalAmount;
                    }
                    if (labelTemp.Contains("A"))
                    {
                        SaleAmountA += item1.totalAmount;
                    }
                    if (labelTemp.Contains("B"))
                    {
                        SaleAmountB += item1.totalAmount;
                    }
                    if (labelTemp.Contains("Ж"))
                    {
                        SaleAmountZh += item1.totalAmount;
                    }
                    if (labelTemp.Contains("C"))
                    {
                        SaleAmountC += item1.totalAmount;
                    }
                    if (labelTemp.Contains("Г"))
                    {
                        SaleAmountG += item1.totalAmount;
                    }
                    if (labelTemp.Contains("Ђ"))
                    {
                        SaleAmountDh += item1.totalAmount;
                    }
                }
                // Tax amounts are taken from the signed Result, not recomputed from the items.
                // Only single-character labels are summed, matching the rate lookup above,
                // including both spellings of E.
                foreach (var item1 in item.Result.taxItems)
                {
                    var labelTemp1 = item1.label;
                    switch (labelTemp1?.Length == 1 ? labelTemp1[0] : '\0') // Ensure single character
                    {
                        case 'F':
                            SaleTaxF += item1.amount;
                            break;
                        case 'N':
                            SaleTaxN += item1.amount;
                            break;
                        case 'P':
                            SaleTaxP += item1.amount;
                            break;
                        case 'E':
                        case 'Е':
                            SaleTaxE += item1.amount;
                            break;
                        case 'T':
                            SaleTaxT += item1.amount;
                            break;
                        case 'A':
                            SaleTaxA += item1.amount;
                            break;
                        case 'B':
                            SaleTaxB += item1.amount;
                            break;
                        case 'Ж':
                            SaleTaxZh += item1.amount;
                            break;
                        case 'C':
                            SaleTaxC += item1.amount;
                            break;
                        case 'Г':
                            SaleTaxG += item1.amount;
                            break;
                        case 'Ђ':
                            SaleTaxDh += item1.amount;
                            break;
                    }
                }
            }
            foreach (var item in refundInvoices)
            {
                foreach (var item1 in item.Request.items)
                {
                    // Refund item totals are subtracted, so positive totals leave the RefundAmount
                    // sums at zero or below. Matching uses a switch on one character instead of
                    // Contains, so a multi-letter label adds nothing here.
                    var labelTemp = item1.labels[0];
                    switch (labelTemp?.Length == 1 ? labelTemp[0] : '\0') // Handle labels with a single character
                    {
                        case 'F':
                            RefundAmountF -= item1.totalAmount;
                            break;
                        case 'N':
                            RefundAmountN -= item1.totalAmount;
                            break;
                        case 'P':
                            RefundAmountP -= item1.totalAmount;
                            break;
                        case 'E':
                        case 'Е': // Cirilica
                            RefundAmountE -= item1.totalAmount;
                            break;
                        case 'T':
                            RefundAmountT -= item1.totalAmount;
                            break;
                        case 'A':
                            RefundAmountA -= item1.totalAmount;
                            break;
                        case 'B':
                            RefundAmountB -= item1.totalAmount;
                            break;
                        case 'Ж':
                            RefundAmountZh -= item1.totalAmount;
                            break;
                        case 'C':
                            RefundAmountC -= item1.totalAmount;
                            break;
                        case 'Г':
                            RefundAmountG -= item1.totalAmount;
                            break;
                        case 'Ђ':
                            RefundAmountDh -= item1.totalAmount;
                            break;
                    }

                }
                // Refund taxes are added as positive decimals, and the journal subtracts them from
                // the sale tax. For example, a sale tax of 200 and a refund tax of 20 print a net
                // tax of 180.
                foreach (var item1 in item.Result.taxItems)
                {
                    var labelTemp1 = item1.label;
                    switch (labelTemp1?.Length == 1 ? labelTemp1[0] : '\0') // Ensure single character
                    {
                        case 'F':
                            RefundTaxF += (decimal)item1.amount;
                            break;
                        case 'N':
                            RefundTaxN += (decimal)item1.amount;
                            break;
                        case 'P':
                            RefundTaxP += (decimal)item1.amount;
                            break;
                        case 'E':
                        case 'Е':
                            RefundTaxE += (decimal)item1.amount;
                            break;
                        case 'T':
                            RefundTaxT += (decimal)item1.amount;
                            break;
                        case 'A':
                            RefundTaxA += (decimal)item1.amount;
                            break;
                        case 'B':
                            RefundTaxB += (decimal)item1.amount;
                            break;
                        case 'Ж':
                            RefundTaxZh += (decimal)item1.amount;
                            break;
                        case 'C':
                            RefundTaxC += (decimal)item1.amount;
                            break;
                        case 'Г':
                            RefundTaxG += (decimal)item1.amount;
                            break;
                        case 'Ђ':
                            RefundTaxDh += (decimal)item1.amount;
                            break;
                    }
                }
            }
            // paymentsReturn collects sale totals per payment type 0 to 6. After the block and the
            // loop below, it holds exactly one entry for each of the seven types, and the later
            // SingleOrDefault lookups rely on that.
            CYRERO.Report reportFinal = new CYRERO.Report();
            List<Payment> paymentsReturn = new List<Payment>();
            // With no sales, zero-valued entries for all seven types are added so that the journal
            // lookups find a row for each type instead of null.
            if (promet.Count == 0)
            {
                double countOtherSale = 0;
                double countCashSale = 0;
                double countCardSale = 0;
                double countCheckSale = 0;
                double countWireTraSale = 0;
                Payment paymentCash = new Payment();
                paymentCash.PaymentType = 1;
                paymentCash.Amount = countCashSale;
                if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 1) != null)
                {
                    paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount + countCashSale;
                }
                else
                {
                    paymentsReturn.Add(paymentCash);
                }
                Payment paymentOtherPayment = new Payment();
                paymentOtherPayment.PaymentType = 0;
                paymentOtherPayment.Amount = countOtherSale;
                if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 0) != null)
                {
                    paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount + countOtherSale;
                }
                paymentsReturn.Add(paymentOtherPayment);
                Payment paymentCard = new Payment();
                paymentCard.PaymentType = 2;
                paymentCard.Amount = countCardSale;
                if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 2) != null)
                {
                    paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount + countCardSale;
                }
                else
                {
                    paymentsReturn.Add(paymentCard);
                }
                Payment paymentCheck = new Payment();
                paymentCheck.PaymentType = 3;
                paymentCheck.Amount = countCheckSale;
                if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 3) != null)
                {
                    paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount + countCheckSale;
                }
                else
                {
                    paymentsReturn.Add(paymentCheck);
                }
                Payment paymentWireTransfer = new Payment();
                paymentWireTransfer.PaymentType = 4;
                paymentWireTransfer.Amount = countWireTraSale;
                if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 4) != null)
                {
                    paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount + countWireTraSale;
                }
                else
                {
                    paymentsReturn.Add(paymentWireTransfer);
                }
                Payment paymentVoucher = new Payment();
                paymentVoucher.PaymentType = 5;
                paymentVoucher.Amount = 0;
                if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 5) != null)
                {
                    paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount + 0;
                }
                else
                {
                    paymentsReturn.Add(paymentVoucher);
                }
                Payment paymentMobile = new Payment();
                paymentMobile.PaymentType = 6;
                paymentMobile.Amount = 0;
                if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 6) != null)
                {
                    paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount + 0;
                }
                else
                {
                    paymentsReturn.Add(paymentMobile);
                }
            }
            foreach (var item in promet)
            {
                // For an invoice with several payments, each payment is first summed into its
                // type, and the cash share is then derived separately below.
                if (item.Request.payment.Count > 1)
                {
                    decimal itemsTotal = item.Request.items.Sum(x => x.totalAmount);
                    double otherAmount = 0;
                    double cashAmount = 0;
                    double cardAmount = 0;
                    double checkAmount = 0;
                    double wireTransferAmount = 0;
                    double voucherAmount = 0;
                    double mobileMoneyAmount = 0;
                    foreach (var payment in item.Request.payment)
                    {
                        switch (payment.paymentType)
                        {
                            case PaymentTypeEnum.Other:
                                otherAmount += payment.amount;
                                break;
                            case PaymentTypeEnum.Cash:
                                cashAmount += payment.amount;
                                break;
                            case PaymentTypeEnum.Card:
                                cardAmount += payment.amount;
                                break;
                            case PaymentTypeEnum.Check:
                                checkAmount += payment.amount;
                                break;
                            case PaymentTypeEnum.WireTransfer:
                                wireTransferAmount += payment.amount;
                                break;
                            case PaymentTypeEnum.Voucher:
                                voucherAmount += payment.amount;
                                break;
                            case PaymentTypeEnum.MobileMoney:
                                mobileMoneyAmount += payment.amount;
                                break;
                        }
                    }
                    // Cash is recomputed as the items total minus every non-cash payment, which
                    // replaces the cash summed in the loop. For example, items of 1,000 paid with
                    // card 600 and cash 500 give cash 400, so cash paid beyond the total is not
                    // counted.
                    cashAmount = (double)itemsTotal - (otherAmount + cardAmount + checkAmount + wireTransferAmount + voucherAmount + mobileMoneyAmount);
                    Payment paymentCash = new Payment();
                    paymentCash.PaymentType = 1;
                    paymentCash.Amount = cashAmount;
                    // Each per-invoice amount is merged into the single running entry for its
                    // type. The first invoice inserts the entry, and later invoices add to its
                    // Amount through the SingleOrDefault lookup.
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 1) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount + cashAmount;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentCash);
                    }
                    Payment paymentOtherPayment = new Payment();
                    paymentOtherPayment.PaymentType = 0;
                    paymentOtherPayment.Amount = otherAmount;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 0) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount + otherAmount;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentOtherPayment);
                    }
                    Payment paymentCard = new Payment();
                    paymentCard.PaymentType = 2;
                    paymentCard.Amount = cardAmount;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 2) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount + cardAmount;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentCard);
                    }
                    Payment paymentCheck = new Payment();
                    paymentCheck.PaymentType = 3;
                    paymentCheck.Amount = checkAmount;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 3) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount + checkAmount;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentCheck);
                    }
                    Payment paymentWireTransfer = new Payment();
                    paymentWireTransfer.PaymentType = 4;
                    paymentWireTransfer.Amount = wireTransferAmount;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 4) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount + wireTransferAmount;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentWireTransfer);
                    }
                    Payment paymentVoucher = new Payment();
                    paymentVoucher.PaymentType = 5;
                    paymentVoucher.Amount = voucherAmount;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 5) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount + voucherAmount;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentVoucher);
                    }
                    Payment paymentMobile = new Payment();
                    paymentMobile.PaymentType = 6;
                    paymentMobile.Amount = mobileMoneyAmount;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 6) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount + mobileMoneyAmount;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentMobile);
                    }
                }
                else
                {
                    double countOtherSale = 0;
                    double countCashSale = 0;
                    double countCardSale = 0;
                    double countCheckSale = 0;
                    double countWireTraSale = 0;
                    double countVoucherSale = 0;
                    double countMobileSale = 0;
                    // A single payment is attributed entirely to its own type with its own amount,
                    // without any comparison to the items total, and the other six types get zero
                    // for this invoice. An invoice with an empty payment list would fail on
                    // payment[0].
                    switch (item.Request.payment[0].paymentType)
                    {
                        case PaymentTypeEnum.Other:
                            countOtherSale = item.Request.payment[0].amount;
                            break;
                        case PaymentTypeEnum.Cash:
                            countCashSale = item.Request.payment[0].amount;
                            break;
                        case PaymentTypeEnum.Card:
                            countCardSale = item.Request.payment[0].amount;
                            break;
                        case PaymentTypeEnum.Check:
                            countCheckSale = item.Request.payment[0].amount;
                            break;
                        case PaymentTypeEnum.WireTransfer:
                            countWireTraSale = item.Request.payment[0].amount;
                            break;
                        case PaymentTypeEnum.Voucher:
                            countVoucherSale = item.Request.payment[0].amount;
                            break;
                        case PaymentTypeEnum.MobileMoney:
                            countMobileSale = item.Request.payment[0].amount;
                            break;
                    }
                    Payment paymentCash = new Payment();
                    paymentCash.PaymentType = 1;
                    paymentCash.Amount = countCashSale;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 1) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount + countCashSale;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentCash);
                    }
                    Payment paymentOtherPayment = new Payment();
                    paymentOtherPayment.PaymentType = 0;
                    paymentOtherPayment.Amount = countOtherSale;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 0) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount + countOtherSale;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentOtherPayment);
                    }
                    Payment paymentCard = new Payment();
                    paymentCard.PaymentType = 2;
                    paymentCard.Amount = countCardSale;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 2) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount + countCardSale;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentCard);
                    }
                    Payment paymentCheck = new Payment();
                    paymentCheck.PaymentType = 3;
                    paymentCheck.Amount = countCheckSale;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 3) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount + countCheckSale;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentCheck);
                    }
                    Payment paymentWireTransfer = new Payment();
                    paymentWireTransfer.PaymentType = 4;
                    paymentWireTransfer.Amount = countWireTraSale;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 4) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount + countWireTraSale;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentWireTransfer);
                    }
                    Payment paymentVoucher = new Payment();
                    paymentVoucher.PaymentType = 5;
                    paymentVoucher.Amount = countVoucherSale;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 5) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount + countVoucherSale;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentVoucher);
                    }
                    Payment paymentMobile = new Payment();
                    paymentMobile.PaymentType = 6;
                    paymentMobile.Amount = countMobileSale;
                    if (paymentsReturn.SingleOrDefault(x => x.PaymentType == 6) != null)
                    {
                        paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount = paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount + countMobileSale;
                    }
                    else
                    {
                        paymentsReturn.Add(paymentMobile);
                    }
                }
            }
            // paymentsRefund is built differently from the sale list: every refund invoice appends
            // seven new entries, and a GroupBy after the loop merges them into one per type.
            List<Payment> paymentsRefund = new List<Payment>();
            // With no refunds, zero-valued entries for all seven types are added so that the later
            // lookups never come up empty.
            if (refundInvoices.Count == 0)
            {
                double countOtherSale = 0;
                double countCashSale = 0;
                double countCardSale = 0;
                double countCheckSale = 0;
                double countWireTraSale = 0;
                Payment paymentCash = new Payment();
                paymentCash.PaymentType = 1;
                paymentCash.Amount = countCashSale;
                if (paymentsRefund.SingleOrDefault(x => x.PaymentType == 1) != null)
                {
                    paymentsRefund.SingleOrDefault(x => x.PaymentType == 1).Amount = paymentsRefund.SingleOrDefault(x => x.PaymentType == 1).Amount + countCashSale;
                }
                else
                {
                    paymentsRefund.Add(paymentCash);
                }
                Payment paymentOtherPayment = new Payment();
                paymentOtherPayment.PaymentType = 0;
                paymentOtherPayment.Amount = countOtherSale;
                if (paymentsRefund.SingleOrDefault(x => x.PaymentType == 0) != null)
                {
                    paymentsRefund.SingleOrDefault(x => x.PaymentType == 0).Amount = paymentsRefund.SingleOrDefault(x => x.PaymentType == 0).Amount + countOtherSale;
                }
                else
                {
                    paymentsRefund.Add(paymentOtherPayment);
                }
                Payment paymentCard = new Payment();
                paymentCard.PaymentType = 2;
                paymentCard.Amount = countCardSale;
                if (paymentsRefund.SingleOrDefault(x => x.PaymentType == 2) != null)
                {
                    paymentsRefund.SingleOrDefault(x => x.PaymentType == 2).Amount = paymentsRefund.SingleOrDefault(x => x.PaymentType == 2).Amount + countCardSale;
                }
                else
                {
                    paymentsRefund.Add(paymentCard);
                }
                Payment paymentCheck = new Payment();
                paymentCheck.PaymentType = 3;
                paymentCheck.Amount = countCheckSale;
                if (paymentsRefund.SingleOrDefault(x => x.PaymentType == 3) != null)
                {
                    paymentsRefund.SingleOrDefault(x => x.PaymentType == 3).Amount = paymentsRefund.SingleOrDefault(x => x.PaymentType == 3).Amount + countCheckSale;
                }
                else
                {
                    paymentsRefund.Add(paymentCheck);
                }
                Payment paymentWireTransfer = new Payment();
                paymentWireTransfer.PaymentType = 4;
                paymentWireTransfer.Amount = countWireTraSale;
                if (paymentsRefund.SingleOrDefault(x => x.PaymentType == 4) != null)
                {
                    paymentsRefund.SingleOrDefault(x => x.PaymentType == 4).Amount = paymentsRefund.SingleOrDefault(x => x.PaymentType == 4).Amount + countWireTraSale;
                }
                else
                {
                    paymentsRefund.Add(paymentWireTransfer);
                }
                Payment paymentVoucher = new Payment();
                paymentVoucher.PaymentType = 5;
                paymentVoucher.Amount = 0;
                if (paymentsRefund.SingleOrDefault(x => x.PaymentType == 5) != null)
                {
                    paymentsRefund.SingleOrDefault(x => x.PaymentType == 5).Amount = paymentsRefund.SingleOrDefault(x => x.PaymentType == 5).Amount + 0;
                }
                else
                {
                    paymentsRefund.Add(paymentVoucher);
                }
                Payment paymentMobile = new Payment();
                paymentMobile.PaymentType = 6;
                paymentMobile.Amount = 0;
                if (paymentsRefund.SingleOrDefault(x => x.PaymentType == 6) != null)
                {
                    paymentsRefund.SingleOrDefault(x => x.PaymentType == 6).Amount = paymentsRefund.SingleOrDefault(x => x.PaymentType == 6).Amount + 0;
                }
                else
                {
                    paymentsRefund.Add(paymentMobile);
                }
            }
            foreach (var item in refundInvoices)
            {
                if (item.Request.payment.Count > 1)
                {
                    decimal itemsTotal = item.Request.items.Sum(x => x.totalAmount);
                    double otherAmount = 0;
                    double cashAmount = 0;
                    double cardAmount = 0;
                    double checkAmount = 0;
                    double wireTransferAmount = 0;
                    double voucherAmount = 0;
                    double mobileMoneyAmount = 0;
                    // The payments of a refund with several payments are negated per type and not
                    // reconciled against the items total. For example, card 300 and cash 200
                    // become card -300 and cash -200.
                    foreach (var payment in item.Request.payment)
                    {
                        switch (payment.paymentType)
                        {
                            case PaymentTypeEnum.Other:
                                otherAmount -= payment.amount;
                                break;
                            case PaymentTypeEnum.Cash:
                                cashAmount -= payment.amount;
                                break;
                            case PaymentTypeEnum.Card:
                                cardAmount -= payment.amount;
                                break;
                            case PaymentTypeEnum.Check:
                                checkAmount -= payment.amount;
                                break;
                            case PaymentTypeEnum.WireTransfer:
                                wireTransferAmount -= payment.amount;
                                break;
                            case PaymentTypeEnum.Voucher:
                                voucherAmount -= payment.amount;
                                break;
                            case PaymentTypeEnum.MobileMoney:
                                mobileMoneyAmount -= payment.amount;
                                break;
                        }
                    }
                    // All seven types are appended for each refund invoice, zeros included; they
                    // are merged only by the GroupBy after the loop.
                    Payment paymentCash = new Payment();
                    paymentCash.PaymentType = 1;
                    paymentCash.Amount = cashAmount;
                    paymentsRefund.Add(paymentCash);
                    Payment paymentOtherPayment = new Payment();
                    paymentOtherPayment.PaymentType = 0;
                    paymentOtherPayment.Amount = otherAmount;
                    paymentsRefund.Add(paymentOtherPayment);
                    Payment paymentCard = new Payment();
                    paymentCard.PaymentType = 2;
                    paymentCard.Amount = cardAmount;
                    paymentsRefund.Add(paymentCard);
                    Payment paymentCheck = new Payment();
                    paymentCheck.PaymentType = 3;
                    paymentCheck.Amount = checkAmount;
                    paymentsRefund.Add(paymentCheck);
                    Payment paymentWireTransfer = new Payment();
                    paymentWireTransfer.PaymentType = 4;
                    paymentWireTransfer.Amount = wireTransferAmount;
                    paymentsRefund.Add(paymentWireTransfer);
                    Payment paymentVoucher = new Payment();
                    paymentVoucher.PaymentType = 5;
                    paymentVoucher.Amount = voucherAmount;
                    paymentsRefund.Add(paymentVoucher);
                    Payment paymentMobile = new Payment();
                    paymentMobile.PaymentType = 6;
                    paymentMobile.Amount = mobileMoneyAmount;
                    paymentsRefund.Add(paymentMobile);
                }
                else
                {
                    double countOtherSale = 0;
                    double countCashSale = 0;
                    double countCardSale = 0;
                    double countCheckSale = 0;
                    double countWireTraSale = 0;
                    double countVoucherSale = 0;
                    double countMobileSale = 0;
                    // A single refund payment is negated, so a cash refund of 150 contributes -150
                    // to the cash entry once the entries are grouped.
                    switch (item.Request.payment[0].paymentType)
                    {
                        case PaymentTypeEnum.Other:
                            countOtherSale = (item.Request.payment[0].amount * -1);
                            break;
                        case PaymentTypeEnum.Cash:
                            countCashSale = (item.Request.payment[0].amount * -1);
                            break;
                        case PaymentTypeEnum.Card:
                            countCardSale = (item.Request.payment[0].amount * -1);
                            break;
                        case PaymentTypeEnum.Check:
                            countCheckSale = (item.Request.payment[0].amount * -1);
                            break;
                        case PaymentTypeEnum.WireTransfer:
                            countWireTraSale = (item.Request.payment[0].amount * -1);
                            break;
                        case PaymentTypeEnum.Voucher:
                            countVoucherSale = (item.Request.payment[0].amount * -1);
                            break;
                        case PaymentTypeEnum.MobileMoney:
                            countMobileSale = (item.Request.payment[0].amount * -1);
                            break;
                    }
                    Payment paymentCash = new Payment();
                    paymentCash.PaymentType = 1;
                    paymentCash.Amount = countCashSale;
                    paymentsRefund.Add(paymentCash);
                    Payment paymentOtherPayment = new Payment();
                    paymentOtherPayment.PaymentType = 0;
                    paymentOtherPayment.Amount = countOtherSale;
                    paymentsRefund.Add(paymentOtherPayment);
                    Payment paymentCard = new Payment();
                    paymentCard.PaymentType = 2;
                    paymentCard.Amount = countCardSale;
                    paymentsRefund.Add(paymentCard);
                    Payment paymentCheck = new Payment();
                    paymentCheck.PaymentType = 3;
                    paymentCheck.Amount = countCheckSale;
                    paymentsRefund.Add(paymentCheck);
                    Payment paymentWireTransfer = new Payment();
                    paymentWireTransfer.PaymentType = 4;
                    paymentWireTransfer.Amount = countWireTraSale;
                    paymentsRefund.Add(paymentWireTransfer);
                    Payment paymentVoucher = new Payment();
                    paymentVoucher.PaymentType = 5;
                    paymentVoucher.Amount = countVoucherSale;
                    paymentsRefund.Add(paymentVoucher);
                    Payment paymentMobile = new Payment();
                    paymentMobile.PaymentType = 6;
                    paymentMobile.Amount = countMobileSale;
                    paymentsRefund.Add(paymentMobile);
                }
            }
            // Grouping by PaymentType sums the per-invoice entries, so two card refunds of -300
            // and -50 become one card entry of -350. Without this step, the SingleOrDefault
            // lookups below would throw on duplicate types.
            paymentsRefund = paymentsRefund.GroupBy(x => x.PaymentType).Select(g => new Payment { PaymentType = g.Key, Amount = g.Sum(x => x.Amount) }).ToList();
            using CertificateDbContext context = new CertificateDbContext();
            // The first stored certificate row supplies the header. Its first line is the value
            // CertificateOperations.GetVATFromCertificate returns for the CN, followed by the O,
            // S, STREET and L fields, each centered on 40 columns. The property reads need such a
            // row to exist.
            var certificate = context.CertificateModels.FirstOrDefault();
            reportFinal.Journal = "========================================\r\n" + createJournalRow(CertificateOperations.GetVATFromCertificate(certificate.CN, StoreName.My)) + "\r\n" +
                createJournalRow(certificate.O) + "\r\n" + createJournalRow(certificate.S) + "\r\n" +
                createJournalRow(certificate.STREET) + "\r\n" + createJournalRow(certificate.L) + "\r\n\r\n" +
                "----------------------------------------\r\n\r\n";
            // CloseDay is nullable, so it is turned into text and parsed. True or false parses and
            // selects the daily or the interim heading, while null fails TryParse and suppresses
            // both headings and the closure count.
            bool parsedBool = bool.TryParse(CloseDay.ToString(), out bool closeDayResultParsed);
            if (parsedBool == true)
            {
                if (closeDayResultParsed == true)
                {
                    // The daily heading appears only when at least one date is missing, so the
                    // periodic endpoint, which passes both dates, never prints it.
                    if (!from.HasValue || !to.HasValue)
                    {
                        reportFinal.Journal = reportFinal.Journal + "      Д Н Е В Н И  И З В Е Ш Т А Ј      \r\n\r\n";
                    }

                }
                if (closeDayResultParsed == false)
                {
                    if (!from.HasValue || !to.HasValue)
                    {
                        reportFinal.Journal = reportFinal.Journal + "        П Р Е С Е К   С Т А Њ А         \r\n\r\n";
                    }
                }
            }
            // Either date being present adds the periodic heading and a period line, with both
            // dates formatted as dd.MM.yyyy.
            if (from.HasValue || to.HasValue)
            {
                DateOnly fromPod = DateOnly.FromDateTime(DateTime.Parse(from.ToString()));
                DateOnly toPod = DateOnly.FromDateTime(DateTime.Parse(to.ToString()));
                reportFinal.Journal += "  П Е Р И О Д И Ч Н И  И З В Е Ш Т А Ј  \r\n\r\n";
                reportFinal.Journal = reportFinal.Journal + "   ПЕРИОД: " + fromPod.ToString("dd.MM.yyyy") + " - " + toPod.ToString("dd.MM.yyyy") + "    \r\n\r\n";
            }
            reportFinal.Journal += "----------------------------------------\r\n";
            if (parsedBool == true)
            {
                if (closeDayResultParsed == true)
                {
                    if (!from.HasValue || !to.HasValue)
                    {
                        // The closure number is the count of packages that carry a CloseDay. It
                        // already includes the stamp saved earlier in this call, so the first
                        // closure ever prints 1.
                        if (aContext.Database.CanConnect() && aContext.AuditDbPackages.Any())
                        {
                            int numberOfClosureReports = aContext.AuditDbPackages
                                .Where(x => x.CloseDay != null)
                                .Count();   // this closure is saved already
                            // The label is 14 characters long, so the number is right-aligned in
                            // the remaining 26 columns and ends at column 40.
                            reportFinal.Journal = reportFinal.Journal + "Број извештаја" + createJournalRow2(numberOfClosureReports.ToString(), 40 - "Број извештаја".Length) + "\r\n";
                        }
                    }
                }
            }
            aContext.Dispose();
            // The certificate SERIALNUMBER and the current local time head the totals. The invoice
            // count is sales plus refunds, right-aligned in 21 columns after the 19-character
            // label, so the row spans 40 columns.
            reportFinal.Journal = reportFinal.Journal + "ЈИД                             " + certificate.SERIALNUMBER + "\r\nПФР време           " + DateTime.Now.ToString("dd.MM.yyyy. HH:mm:ss") +
            "\r\n----------------------------------------\r\n             УКУПАН ПРОМЕТ              \r\n----------------------------------------\r\nБрој издатих рачуна" + createJournalRow2((countSale + countRefund).ToString(), 21) + "\r\n=============== Уплаћено ===============\r\n";
            // Each lookup relies on the lists holding exactly one entry per type. Sale amounts are
            // positive and refund amounts negative, so adding a pair gives the net takings for
            // that type.
            double TotalAmountOS = paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount;
            double TotalAmountCS = paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount;
            double TotalAmountKS = paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount;
            double TotalAmountES = paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount;
            double TotalAmountP2 = paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount;
            double TotalAmountVB = paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount;
            double TotalAmountMO = paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount;
            double TotalAmountOR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 0).Amount;
            double TotalAmountCR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 1).Amount;
            double TotalAmountKR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 2).Amount;
            double TotalAmountER = paymentsRefund.SingleOrDefault(x => x.PaymentType == 3).Amount;
            double TotalAmountP2R = paymentsRefund.SingleOrDefault(x => x.PaymentType == 4).Amount;
            double TotalAmountVBR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 5).Amount;
            double TotalAmountMOR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 6).Amount;
            // Each payment row prints sale plus refund for its type; for example, cash sales of
            // 1,400 and cash refunds of -150 print 1250.00. Subtracting the label length from 40
            // makes every amount end at column 40.
            reportFinal.Journal = reportFinal.Journal + "Друго безготовинско плаћање" + createJournalRow2((TotalAmountOS + TotalAmountOR).ToString("F2"), 40 - "Друго безготовинско плаћање".Length) + "\r\n";
            reportFinal.Journal = reportFinal.Journal + "Готовина" + createJournalRow2((TotalAmountCS + TotalAmountCR).ToString("F2"), 40 - "Готовина".Length) + "\r\n";
            reportFinal.Journal = reportFinal.Journal + "Платна картица" + createJournalRow2((TotalAmountKS + TotalAmountKR).ToString("F2"), 40 - "Платна картица".Length) + "\r\n";
            reportFinal.Journal = reportFinal.Journal + "Чек" + createJournalRow2((TotalAmountES + TotalAmountER).ToString("F2"), 40 - "Чек".Length) + "\r\n";
            reportFinal.Journal = reportFinal.Journal + "Пренос на рачун" + createJournalRow2((TotalAmountP2 + TotalAmountP2R).ToString("F2"), 40 - "Пренос на рачун".Length) + "\r\n";
            reportFinal.Journal = reportFinal.Journal + "Ваучер" + createJournalRow2((TotalAmountVB + TotalAmountVBR).ToString("F2"), 40 - "Ваучер".Length) + "\r\n";
            reportFinal.Journal = reportFinal.Journal + "Инстант плаћање" + createJournalRow2((TotalAmountMO + TotalAmountMOR).ToString("F2"), 40 - "Инстант плаћање".Length) + "\r\n";
            // The overall paid total adds all seven sale amounts and all seven refund amounts, so
            // refunds reduce it. The tax table header that follows names the rate, total and tax
            // columns.
            reportFinal.Journal = reportFinal.Journal + "----------------------------------------\r\n" + "Укупно уплаћено" + createJournalRow2((TotalAmountOS + TotalAmountCS + TotalAmountKS + TotalAmountES + TotalAmountP2 + TotalAmountVB + TotalAmountMO + (TotalAmountOR + TotalAmountCR + TotalAmountKR + TotalAmountER + TotalAmountP2R + TotalAmountVBR + TotalAmountMOR)).ToString("F2"), 40 - "Укупно уплаћено".Length) + "\r\n" +
            "----------------------------------------\r\n============= Стопе пореза =============\r\n" + "Стопа              Укупно          Порез\r\n" + "----------------------------------------\r\n";
            // The environment URL selects the printed label set. Any URL other than the sandbox
            // address prints the Г, A, Ђ and E rows; the sandbox prints F, N, P, E, T, A, B, Ж and
            // C. Labels that are summed but not printed still count toward the tax total below.
            string environmentUrl = await ESDC.TaxCoreApi.models.SandboxUrlOperations.getUrl();
            bool isProductionUrl = environmentUrl != "https://api.sandbox.suf.purs.gov.rs";
            if (isProductionUrl)
            {
                // Every tax row is 40 characters wide: one label character, the rate right-aligned
                // in 6 columns, a percent sign, the net amount in 17 and the net tax in 15. Net
                // amount adds the negative refund total, and net tax subtracts the positive refund
                // tax; for example, sales of 1200 and refunds of -120 print 1080.00.
                reportFinal.Journal = reportFinal.Journal + labelG + createJournalRow2(rateG, 6) + "%" + createJournalRow2((SaleAmountG + RefundAmountG).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxG - RefundTaxG).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelA + createJournalRow2(rateA, 6) + "%" + createJournalRow2((SaleAmountA + RefundAmountA).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxA - RefundTaxA).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelDh + createJournalRow2(rateDh, 6) + "%" + createJournalRow2((SaleAmountDh + RefundAmountDh).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxDh - RefundTaxDh).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelE + createJournalRow2(rateE, 6) + "%" + createJournalRow2((SaleAmountE + RefundAmountE).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxE - RefundTaxE).ToString("F2"), 15) + "\r\n";
            }
            if (!isProductionUrl)
            {
                reportFinal.Journal = reportFinal.Journal + labelF + createJournalRow2(rateF, 6) + "%" + createJournalRow2((SaleAmountF + RefundAmountF).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxF - RefundTaxF).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelN + createJournalRow2(rateN, 6) + "%" + createJournalRow2((SaleAmountN + RefundAmountN).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxN - RefundTaxN).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelP + createJournalRow2(rateP, 6) + "%" + createJournalRow2((SaleAmountP + RefundAmountP).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxP - RefundTaxP).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelE + createJournalRow2(rateE, 6) + "%" + createJournalRow2((SaleAmountE + RefundAmountE).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxE - RefundTaxE).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelT + createJournalRow2(rateT, 6) + "%" + createJournalRow2((SaleAmountT + RefundAmountT).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxT - RefundTaxT).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelA + createJournalRow2(rateA, 6) + "%" + createJournalRow2((SaleAmountA + RefundAmountA).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxA - RefundTaxA).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelB + createJournalRow2(rateB, 6) + "%" + createJournalRow2((SaleAmountB + RefundAmountB).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxB - RefundTaxB).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelZh + createJournalRow2(rateZh, 6) + "%" + createJournalRow2((SaleAmountZh + RefundAmountZh).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxZh - RefundTaxZh).ToString("F2"), 15) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + labelC + createJournalRow2(rateC, 6) + "%" + createJournalRow2((SaleAmountC + RefundAmountC).ToString("F2"), 17) + createJournalRow2(((decimal)SaleTaxC - RefundTaxC).ToString("F2"), 15) + "\r\n";
            }
            // The grand tax adds every label's sale tax and subtracts every refund tax, converted
            // from decimal to double. Because it covers all eleven labels, it can differ from the
            // sum of the printed rows when a label outside the printed set has tax.
            reportFinal.Journal = reportFinal.Journal + "----------------------------------------\r\n" + "Укупан износ пореза" + createJournalRow2((SaleTaxF + SaleTaxN + SaleTaxP + SaleTaxE + SaleTaxT + SaleTaxA + SaleTaxB +
            SaleTaxZh + SaleTaxC + SaleTaxG + SaleTaxDh + (double)(-1 * (RefundTaxF + RefundTaxN + RefundTaxP + RefundTaxE + RefundTaxT + RefundTaxA +
            RefundTaxB + RefundTaxZh + RefundTaxC + RefundTaxG + RefundTaxDh))).ToString("F2"), 21) + "\r\n";
            // The breakdown heading is printed once when either side has a nonzero paid total.
            // With no sales and no refunds, the journal goes straight to its closing rule after
            // the grand tax line.
            if (TotalAmountOS + TotalAmountCS + TotalAmountKS + TotalAmountES + TotalAmountP2 + TotalAmountVB + TotalAmountMO != 0 || TotalAmountOR + TotalAmountCR + TotalAmountKR + TotalAmountER + TotalAmountP2R + TotalAmountVBR + TotalAmountMOR != 0)
            {
                reportFinal.Journal = reportFinal.Journal + "========================================\r\n\r\n      ПРОМЕТ ПО ВРСТИ ТРАНСАКЦИЈЕ       \r\n\r\n========================================\r\n";
            }
            // The sale section repeats the payment rows and the tax table with sale figures only,
            // headed by countSale. It is skipped whenever the seven sale amounts add up to zero.
            if (TotalAmountOS + TotalAmountCS + TotalAmountKS + TotalAmountES + TotalAmountP2 + TotalAmountVB + TotalAmountMO != 0)
            {
                TotalAmountOS = paymentsReturn.SingleOrDefault(x => x.PaymentType == 0).Amount;
                TotalAmountCS = paymentsReturn.SingleOrDefault(x => x.PaymentType == 1).Amount;
                TotalAmountKS = paymentsReturn.SingleOrDefault(x => x.PaymentType == 2).Amount;
                TotalAmountES = paymentsReturn.SingleOrDefault(x => x.PaymentType == 3).Amount;
                TotalAmountP2 = paymentsReturn.SingleOrDefault(x => x.PaymentType == 4).Amount;
                TotalAmountVB = paymentsReturn.SingleOrDefault(x => x.PaymentType == 5).Amount;
                TotalAmountMO = paymentsReturn.SingleOrDefault(x => x.PaymentType == 6).Amount;
                reportFinal.Journal = reportFinal.Journal + "            ПРОМЕТ - ПРОДАЈА            \r\n----------------------------------------\r\nБрој издатих рачуна" + createJournalRow2((countSale).ToString(), 21) + "\r\n=============== Уплаћено ===============\r\n";
                reportFinal.Journal = reportFinal.Journal + "Друго безготовинско плаћање" + createJournalRow2(TotalAmountOS.ToString("F2"), 40 - "Друго безготовинско плаћање".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Готовина" + createJournalRow2(TotalAmountCS.ToString("F2"), 40 - "Готовина".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Платна картица" + createJournalRow2(TotalAmountKS.ToString("F2"), 40 - "Платна картица".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Чек" + createJournalRow2(TotalAmountES.ToString("F2"), 40 - "Чек".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Пренос на рачун" + createJournalRow2(TotalAmountP2.ToString("F2"), 40 - "Пренос на рачун".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Ваучер" + createJournalRow2(TotalAmountVB.ToString("F2"), 40 - "Ваучер".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Инстант плаћање" + createJournalRow2(TotalAmountMO.ToString("F2"), 40 - "Инстант плаћање".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "----------------------------------------\r\n" + "Укупно уплаћено" + createJournalRow2((TotalAmountOS + TotalAmountCS + TotalAmountKS + TotalAmountES + TotalAmountP2 + TotalAmountVB + TotalAmountMO).ToString("F2"), 40 - "Укупно уплаћено".Length) + "\r\n" +
                "----------------------------------------\r\n============= Стопе пореза =============\r\n" + "Стопа              Укупно          Порез\r\n" + "----------------------------------------\r\n";
                if (isProductionUrl)
                {
                    reportFinal.Journal = reportFinal.Journal + labelG + createJournalRow2(rateG, 6) + "%" + createJournalRow2((SaleAmountG).ToString("F2"), 17) + createJournalRow2((SaleTaxG).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelA + createJournalRow2(rateA, 6) + "%" + createJournalRow2((SaleAmountA).ToString("F2"), 17) + createJournalRow2((SaleTaxA).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelDh + createJournalRow2(rateDh, 6) + "%" + createJournalRow2((SaleAmountDh).ToString("F2"), 17) + createJournalRow2((SaleTaxDh).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelE + createJournalRow2(rateE, 6) + "%" + createJournalRow2((SaleAmountE).ToString("F2"), 17) + createJournalRow2((SaleTaxE).ToString("F2"), 15) + "\r\n";
                }
                if (!isProductionUrl)
                {
                    reportFinal.Journal = reportFinal.Journal + labelF + createJournalRow2(rateF, 6) + "%" + createJournalRow2((SaleAmountF).ToString("F2"), 17) + createJournalRow2((SaleTaxF).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelN + createJournalRow2(rateN, 6) + "%" + createJournalRow2((SaleAmountN).ToString("F2"), 17) + createJournalRow2((SaleTaxN).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelP + createJournalRow2(rateP, 6) + "%" + createJournalRow2((SaleAmountP).ToString("F2"), 17) + createJournalRow2((SaleTaxP).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelE + createJournalRow2(rateE, 6) + "%" + createJournalRow2((SaleAmountE).ToString("F2"), 17) + createJournalRow2((SaleTaxE).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelT + createJournalRow2(rateT, 6) + "%" + createJournalRow2((SaleAmountT).ToString("F2"), 17) + createJournalRow2((SaleTaxT).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelA + createJournalRow2(rateA, 6) + "%" + createJournalRow2((SaleAmountA).ToString("F2"), 17) + createJournalRow2((SaleTaxA).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelB + createJournalRow2(rateB, 6) + "%" + createJournalRow2((SaleAmountB).ToString("F2"), 17) + createJournalRow2((SaleTaxB).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelZh + createJournalRow2(rateZh, 6) + "%" + createJournalRow2((SaleAmountZh).ToString("F2"), 17) + createJournalRow2((SaleTaxZh).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelC + createJournalRow2(rateC, 6) + "%" + createJournalRow2((SaleAmountC).ToString("F2"), 17) + createJournalRow2((SaleTaxC).ToString("F2"), 15) + "\r\n";
                }
                // The sale-only tax total is summed as doubles over all eleven labels, whichever
                // rows were printed above.
                reportFinal.Journal = reportFinal.Journal + "----------------------------------------\r\n" + "Укупан износ пореза" + createJournalRow2((SaleTaxF + SaleTaxN + SaleTaxP + SaleTaxE + SaleTaxT + SaleTaxA + SaleTaxB +
                    SaleTaxZh + SaleTaxC + SaleTaxG + SaleTaxDh).ToString("F2"), 21) + "\r\n";
            }
            // The refund section shows refund amounts as the negative values built above and
            // refund tax as positive values, both in the same 40-column layout.
            if (TotalAmountOR + TotalAmountCR + TotalAmountKR + TotalAmountER + TotalAmountP2R + TotalAmountVBR + TotalAmountMOR != 0)
            {
                reportFinal.Journal = reportFinal.Journal + "========================================\r\n" + "           ПРОМЕТ РЕФУНДAИЈА           \r\n" + "----------------------------------------\r\n" + "Број издатих рачуна" +
                    createJournalRow2((countRefund).ToString(), 21) + "\r\n=============== Уплаћено ===============\r\n";
                TotalAmountOR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 0).Amount;
                TotalAmountCR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 1).Amount;
                TotalAmountKR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 2).Amount;
                TotalAmountER = paymentsRefund.SingleOrDefault(x => x.PaymentType == 3).Amount;
                TotalAmountP2R = paymentsRefund.SingleOrDefault(x => x.PaymentType == 4).Amount;
                TotalAmountVBR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 5).Amount;
                TotalAmountMOR = paymentsRefund.SingleOrDefault(x => x.PaymentType == 6).Amount;
                reportFinal.Journal = reportFinal.Journal + "Друго безготовинско плаћање" + createJournalRow2(TotalAmountOR.ToString("F2"), 40 - "Друго безготовинско плаћање".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Готовина" + createJournalRow2(TotalAmountCR.ToString("F2"), 40 - "Готовина".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Платна картица" + createJournalRow2(TotalAmountKR.ToString("F2"), 40 - "Платна картица".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Чек" + createJournalRow2(TotalAmountER.ToString("F2"), 40 - "Чек".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Пренос на рачун" + createJournalRow2(TotalAmountP2R.ToString("F2"), 40 - "Пренос на рачун".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Ваучер" + createJournalRow2(TotalAmountVBR.ToString("F2"), 40 - "Ваучер".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "Инстант плаћање" + createJournalRow2(TotalAmountMOR.ToString("F2"), 40 - "Инстант плаћање".Length) + "\r\n";
                reportFinal.Journal = reportFinal.Journal + "----------------------------------------\r\n" + "Укупно уплаћено" + createJournalRow2((TotalAmountOR + TotalAmountCR + TotalAmountKR + TotalAmountER + TotalAmountP2R + TotalAmountVBR + TotalAmountMOR).ToString("F2"), 40 - "Укупно уплаћено".Length) + "\r\n" +
                "----------------------------------------\r\n============= Стопе пореза =============\r\n" + "Стопа              Укупно          Порез\r\n" + "----------------------------------------\r\n";
                if (isProductionUrl)
                {
                    reportFinal.Journal = reportFinal.Journal + labelG + createJournalRow2(rateG, 6) + "%" + createJournalRow2((RefundAmountG).ToString("F2"), 17) + createJournalRow2((RefundTaxG).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelA + createJournalRow2(rateA, 6) + "%" + createJournalRow2((RefundAmountA).ToString("F2"), 17) + createJournalRow2((RefundTaxA).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelDh + createJournalRow2(rateDh, 6) + "%" + createJournalRow2((RefundAmountDh).ToString("F2"), 17) + createJournalRow2((RefundTaxDh).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelE + createJournalRow2(rateE, 6) + "%" + createJournalRow2((RefundAmountE).ToString("F2"), 17) + createJournalRow2((RefundTaxE).ToString("F2"), 15) + "\r\n";
                }
                if (!isProductionUrl)
                {
                    reportFinal.Journal = reportFinal.Journal + labelF + createJournalRow2(rateF, 6) + "%" + createJournalRow2((RefundAmountF).ToString("F2"), 17) + createJournalRow2((RefundTaxF).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelN + createJournalRow2(rateN, 6) + "%" + createJournalRow2((RefundAmountN).ToString("F2"), 17) + createJournalRow2((RefundTaxN).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelP + createJournalRow2(rateP, 6) + "%" + createJournalRow2((RefundAmountP).ToString("F2"), 17) + createJournalRow2((RefundTaxP).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelE + createJournalRow2(rateE, 6) + "%" + createJournalRow2((RefundAmountE).ToString("F2"), 17) + createJournalRow2((RefundTaxE).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelT + createJournalRow2(rateT, 6) + "%" + createJournalRow2((RefundAmountT).ToString("F2"), 17) + createJournalRow2((RefundTaxT).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelA + createJournalRow2(rateA, 6) + "%" + createJournalRow2((RefundAmountA).ToString("F2"), 17) + createJournalRow2((RefundTaxA).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelB + createJournalRow2(rateB, 6) + "%" + createJournalRow2((RefundAmountB).ToString("F2"), 17) + createJournalRow2((RefundTaxB).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelZh + createJournalRow2(rateZh, 6) + "%" + createJournalRow2((RefundAmountZh).ToString("F2"), 17) + createJournalRow2((RefundTaxZh).ToString("F2"), 15) + "\r\n";
                    reportFinal.Journal = reportFinal.Journal + labelC + createJournalRow2(rateC, 6) + "%" + createJournalRow2((RefundAmountC).ToString("F2"), 17) + createJournalRow2((RefundTaxC).ToString("F2"), 15) + "\r\n";
                }
                // The refund tax total is a positive decimal summed over all eleven labels.
                reportFinal.Journal = reportFinal.Journal + "----------------------------------------\r\n" + "Укупан износ пореза" + createJournalRow2((RefundTaxF + RefundTaxN + RefundTaxP + RefundTaxE + RefundTaxT + RefundTaxA + RefundTaxB +
                    RefundTaxZh + RefundTaxC + RefundTaxG + RefundTaxDh).ToString("F2"), 21) + "\r\n";
            }
            reportFinal.Journal = reportFinal.Journal + "========================================\r\n";
            return reportFinal;
        }

        /// <summary>
        /// Centers txt on a 40-column line by prefixing half the free space, rounded down, and adds
        /// nothing on the right; a 10-character name gets 15 spaces. Text longer than 40 is cut to
        /// its first 39 characters with no padding.
        /// </summary>
        private static string createJournalRow(string txt)
        {
            if (txt.Length <= 40)
            {
                return new string(' ', (40 - txt.Length) / 2) + txt;
            }
            return txt.Substring(0, 39);
        }
        /// <summary>
        /// Right-aligns txt in a field of length columns by prefixing length minus its own length
        /// in spaces; for example, 180.00 in a field of 15 gets 9 spaces. If txt is longer than
        /// length but at most 40, the space count is negative and the string constructor throws
        /// ArgumentOutOfRangeException. Beyond 40 characters, txt is cut to length minus one.
        /// </summary>
        private static string createJournalRow2(string txt, int length)
        {
            if (txt.Length <= 40)
            {
                return new string(' ', length - txt.Length) + txt;
            }
            return txt.Substring(0, length - 1);
        }
        /// <summary>
        /// Awaits the certificate summary from CertificateOperations without resuming on the
        /// request context and returns it unchanged.
        /// </summary>
        public async Task<CertificateInfoModel> getCertData()
        {

            CertificateInfoModel certificateInfoModel = await CertificateOperations.GetCertificateInfoModelAsync().ConfigureAwait(false);

            return certificateInfoModel;
        }
        /// <summary>
        /// Reads sale and limit from the card, then starts the card audit and Base64-encodes its
        /// payload before looking for a USB drive, so the audit has already started even when no
        /// drive is found. Invoices are exported to the first drive. When unsent invoices remain,
        /// they are exported again and the .arp request is written into a folder named after the
        /// certificate uid. Errors in that second step are caught and returned as text; all others
        /// propagate to DoLocalAudit.
        /// </summary>
        public async static Task<string> doLocalAudit()
        {
            var sl = APDUCommands.GetStatusAmount();
            double sale = sl.sale;
            Serilog.Log.Information("+Sale: " + sale.ToString());
            double limit = sl.limit;
            Serilog.Log.Information("+Limit: " + limit.ToString());
            // StartAudit returns bytes from the card, and their Base64 form is what CreateARPFile
            // writes as auditRequestPayload.
            string auditRequestPayload = Convert.ToBase64String(await APDUCommands.StartAudit());
            string sn = CertificateOperations.GetCertificateUid();
            var partitions = Helper.GetAllUsbFlashDrives();
            // Only null counts as having no drive. From here on the first entry is used, so with
            // several drives the export and the returned path go to whichever drive
            // Helper.GetAllUsbFlashDrives lists first.
            if (partitions == null)
            {
                return "There is not a single USB!";
            }
            else
            {
                // This first export runs every time a drive list exists and sits outside the try
                // block, so a failure here reaches DoLocalAudit as a 500 instead of the error text
                // returned below.
                StoreInvoices.createInvoiceFromDB(sn, partitions[0]);
            }
            // The second export and the .arp file happen only when StoreInvoices reports unsent
            // invoices. Otherwise the method returns the location text after the first export
            // alone.
            if (StoreInvoices.CheckForUnsentInvoices())
            {
                try
                {
                    // The folder partition plus sn has to exist before CreateARPFile opens its
                    // StreamWriter, because StreamWriter creates no directories. CreateDirectory
                    // does nothing when the folder already exists.
                    System.IO.Directory.CreateDirectory(partitions[0] + "\\" + sn);
                    StoreInvoices.createInvoiceFromDB(sn, partitions[0]);
                    CreateARPFile(sn, partitions[0], auditRequestPayload, sale, limit);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Information("-doLocalAudit catch", ex);
                    Serilog.Log.Information("-Prepare for unforseen consequences");
                    return "An error occurred.: " + ex.Message;
                }
            }
            return "Lokacija snimanja: " + partitions[0] + sn + ".";
        }

        /// <summary>
        /// Processes every USB drive. A drive holding a file named after the certificate uid plus
        /// .commands has its JSON command list executed in order, and the collected results are
        /// written back to that drive as the uid plus .results. The method returns true when at
        /// least one drive had a commands file, and false otherwise, including when no drive list
        /// is available. Command outcomes are recorded as results, while a malformed file throws
        /// out of the method.
        /// </summary>
        public async static Task<bool> importCommandsFileF()
        {
            bool success = false;
            // Setting Console.OutputEncoding changes the console encoding for the whole process,
            // so all later console output is affected, not just this method's.
            Console.OutputEncoding = Encoding.UTF8;

            // The certificate uid names both the commands file and the results file, and each
            // command's Uid must equal it for the command to run.
            string sn = CertificateOperations.GetCertificateUid();
            var partitions = Helper.GetAllUsbFlashDrives();
            if (partitions == null)
            {
                return false; // There is not a single USB
            }
            else
            {
                //Rad sa fajlom
                CommandResultRoot results = new CommandResultRoot();
                // The results list is created once, before the drive loop, so a later drive's
                // .results file also contains the results of drives processed earlier.
                results.resultsArray = new List<CommandResult>();
                Serilog.Log.Information("+Before partition part");
                Serilog.Log.Information(string.Join("\n", partitions));
                // Every drive is checked, not only the first as in doLocalAudit, and each drive
                // with a commands file gets its own .results file.
                foreach (var partition in partitions)
                {
                    Serilog.Log.Information(partition);
                    bool hasImportCommands = CheckForRootFiles(partition, sn, ".commands");

                    Serilog.Log.Information("+ImportCommandsFile: {Value}", hasImportCommands);

                    if (hasImportCommands == true)
                    {
                        // ReadFile rebuilds the same path. The raw JSON is logged in full before
                        // parsing, so every command and its payload appears in the log.
                        string strImportCommand = ReadFile(partition, sn, ".commands");
                        Serilog.Log.Information(strImportCommand);

                        // An empty JSON array produces no commands and an empty results array in
                        // the .results file.
                        var objCom = JsonConvert.DeserializeObject<List<Command>>(strImportCommand);

                        foreach (Command item in objCom)

                        {
                            // Commands for another uid, or of a type without a branch, are skipped
                            // and leave no entry in the results. Type 0 goes to
                            // SetTaxCommand.SetTax, 1 to SetTimeServerURL, 2 to
                            // SetVerificationUrl, 5 to APDUCommands.EndAudit and 7 to
                            // SetConfigurationCommand.SetConfiguration; type 8 is only logged.
                            if (item.Type == 0 && item.Uid == sn)
                            {
                                Serilog.Log.Information("+TaxRatesCommand");
                                CommandResult res = await SetTaxCommand.SetTax(item);
                                // The returned result is copied field by field into a new
                                // CommandResult, so only commandId, success and dateAndTime reach
                                // the results file.
                                results.resultsArray.Add(new CommandResult()
                                {
                                    commandId = res.commandId,
                                    success = res.success,
                                    dateAndTime = res.dateAndTime
                                });
                                continue;
                            }

                            else if (item.Type == 1 && item.Uid == sn)
                            {
                                Serilog.Log.Information("+SetTimeServerURL");
                                CommandResult res = await SetTaxCommand.SetTimeServerURL(item);
                                results.resultsArray.Add(new CommandResult()
                                {
                                    commandId = res.commandId,
                                    success = res.success,
                                    dateAndTime = res.dateAndTime
                                });
                                continue;
                            }

                            else if (item.Type == 2 && item.Uid == sn)
                            {
                                Serilog.Log.Information("+SetVerificationURL");
                                CommandResult res = await SetTaxCommand.SetVerificationUrl(item);
                                results.resultsArray.Add(new CommandResult()
                                {
                                    commandId = res.commandId,
                                    success = res.success,
                                    dateAndTime = res.dateAndTime
                                });
                                continue;
                            }
                            else if (item.Type == 5 && item.Uid == sn)
                            {
                                Serilog.Log.Information("+ForwardProofOfAudit");
                                // The payload is Base64 text, decoded into the bytes handed to
                                // EndAudit. Invalid Base64 throws FormatException, which ends the
                                // whole import with a 500 and writes no .results file for this
                                // drive.
                                var proofOfAudit = Convert.FromBase64String(item.Payload);
                                if (APDUCommands.EndAudit(proofOfAudit))
                                {
                                    // EndAudit returns only a boolean, so this branch builds the
                                    // result itself from the command's own CommandId and the
                                    // current UTC time.
                                    results.resultsArray.Add(new CommandResult()
                                    {
                                        commandId = item.CommandId,
                                        success = true,
                                        dateAndTime = DateTimeOffset.UtcNow
                                    });
                                    // After a successful EndAudit, packages with status -1 are
                                    // removed from SignedInvoices.db. The reports above read
                                    // SignedInvoicesStorage.db, a different file name.
                                    var optionsBuilderAudit = new DbContextOptionsBuilder<AuditPackageContext>()
                                     .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoices.db;");
                                    using (AuditPackageContext aContext = new AuditPackageContext(optionsBuilderAudit.Options))
                                    {
                                        // CanConnect guards against a missing or unreadable file,
                                        // and Any skips the delete query and SaveChanges when the
                                        // table is empty.
                                        if (aContext.Database.CanConnect() && aContext.AuditDbPackages.Any())
                                        {
                                            List<AuditDbPackages> Invoices = aContext.AuditDbPackages.Where(obj => obj.status == -1).ToList();
                                            aContext.AuditDbPackages.RemoveRange(Invoices);
                                            aContext.SaveChanges();
                                        }
                                    }
                                    continue;
                                }
                                else
                                {
                                    // A rejected proof is reported with success false, and the
                                    // stored packages stay untouched.
                                    results.resultsArray.Add(new CommandResult()
                                    {
                                        commandId = item.CommandId,
                                        success = false,
                                        dateAndTime = DateTimeOffset.UtcNow
                                    });
                                    continue;
                                }
                            }
                            else if (item.Type == 7 && item.Uid == sn)
                            {
                                Serilog.Log.Information("+SetTaxCoreConfiguration");
                                CommandResult res = await SetConfigurationCommand.SetConfiguration(item);
                                results.resultsArray.Add(new CommandResult()
                                {
                                    commandId = res.commandId,
                                    success = res.success,
                                    dateAndTime = res.dateAndTime
                                });
                                continue;
                            }
                            else if (item.Type == 8 && item.Uid == sn)
                            {
                                // Type 8 is acknowledged only in the log; no result entry is
                                // created, so it does not appear in the .results file.
                                Serilog.Log.Information("+ForwardSecureElementDirective?");
                                continue;
                            }

                        }
                        // Results are serialized as a JSON array, and WriteAllText replaces any
                        // earlier .results file on the drive completely.
                        string myRslt = JsonConvert.SerializeObject(results.resultsArray.ToArray());
                        Serilog.Log.Information(partition + sn + ".results", myRslt);
                        System.IO.File.WriteAllText(partition + sn + ".results", myRslt);
                        // success becomes true once any drive's file has been processed and stays
                        // true for later drives, so a false return means no commands file was
                        // found on any drive.
                        success = true;

                    }
                }

                return success;
            }


        }
        /// <summary>
        /// Checks for a file directly in the drive root, named sn plus fileType and built by plain
        /// concatenation, so partition must end with a separator. For example, E:\ with sn ABC and
        /// .commands gives E:\ABC.commands.
        /// </summary>
        public static bool CheckForRootFiles(string partition, string sn, string fileType)
        {
            var root = partition + sn + fileType;
            Trace.WriteLine(root);
            if (System.IO.File.Exists(root))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the full text of the file at the same path scheme as CheckForRootFiles, or the
        /// marker text NoData when the file is absent. importCommandsFileF checks existence first,
        /// so it does not reach the marker.
        /// </summary>
        public static string ReadFile(string partition, string sn, string extension)
        {
            var root = partition + sn + extension;
            if (System.IO.File.Exists(root))
            {
                string strRawInvoice = System.IO.File.ReadAllText(root);
                Trace.WriteLine(strRawInvoice);
                return strRawInvoice;

            }
            return "NoData";
        }
        /// <summary>
        /// Writes the audit request as a small JSON object built line by line, into a file named
        /// sn.arp inside the folder partition plus sn. The Base64 payload can be quoted as is,
        /// because the Base64 alphabet contains no quote or backslash. The folder must already
        /// exist, which doLocalAudit ensures by creating it just before this call.
        /// </summary>
        private static void CreateARPFile(string sn, string partition, string auditRequestPayload, double sale, double limit)
        {
            string folder = partition + sn;
            string savefile = folder + "\\" + sn + ".arp";
            using System.IO.StreamWriter file = new System.IO.StreamWriter(savefile);
            file.WriteLine("{");
            file.WriteLine("  \"auditRequestPayload\": " + "\"" + auditRequestPayload + "\"" + ",");
            file.WriteLine("  \"sum\": " + sale.ToString() + ",");
            file.WriteLine("  \"limit\": " + limit.ToString());
            file.WriteLine("}");
            file.Close();
        }
    }
}
