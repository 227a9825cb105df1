/*
 * Background loop that waits until the shared state is PinRequest or Unlocked, then selects the
 * card applet, exports its certificate, stores it in the certificate singleton and passes it to
 * two further calls. State is polled every two seconds; an attempt that fails or whose applet
 * selection returns false is followed by a five-second pause and a retry, and the first success
 * ends the service.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ESDC.TaxCoreApi;
using ESDC.TaxCoreApi.models;
using Microsoft.Data.Sqlite;
using System.Threading.Channels;
using System;
using System.Net.Sockets;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.Security.Principal;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using System.Reflection.Metadata.Ecma335;
using Microsoft.Extensions.Hosting;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using static System.Net.Mime.MediaTypeNames;
using System.Linq.Expressions;
using Serilog;
using System.Security.AccessControl;

namespace ESDC
{
    public class ExtractCertificateService : BackgroundService
    {
        private readonly ILogger<ExtractCertificateService> _logger;

        public ExtractCertificateService(ILogger<ExtractCertificateService> logger)
        {
            _logger = logger;
        }
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)     //SAMO EXPORT CERT
            {
                // Cancelling the token makes Task.Delay throw, so ExecuteAsync ends here instead
                // of polling forever.
                while(StateManager.GetCurrentState() != State.ProcessState.PinRequest && StateManager.GetCurrentState() != State.ProcessState.Unlocked)
                {
                    _logger.LogInformation("Nepozeljno stanje: " + StateManager.GetCurrentState().ToString());
                    await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);
                }
                _logger.LogInformation("Pocetak izvrsavanja u stanju: " + StateManager.GetCurrentState().ToString());
                try
                {
                    // A false result raises no exception; control falls through to the five-second
                    // delay and the outer loop retries.
                    if (APDUCommands.SelectApplet())
                    {
                        X509Certificate2 cert = APDUCommands.ExportCertificate();
                        // The certificate is stored before the later calls, so it stays set even
                        // if one of them throws; the catch then logs and the whole export is
                        // retried.
                        CertificateManager.Instance.SetCertificate(cert);
                        await new TELVANOR.LisenceAPI().SentCard(cert);
                        TaxCoreApi.models.SandboxUrlOperations.getCertificateUrl(cert);

                        _logger.LogInformation("Sertifikat uspesno ekstraktovan i snimljen.");

                        // Leaving the outer loop means the export succeeds at most once per host
                        // run, followed by the closing log line.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, not its type or stack trace.
                    _logger.LogInformation("Greska pri ekstrakciji sertifikata: " + ex.Message);
                }

                _logger.LogInformation("Zavrseno izvrsavanje u stanju: " + StateManager.GetCurrentState().ToString());

                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }
            _logger.LogInformation("Servis zavrsava rad.");
        }
    }
}
