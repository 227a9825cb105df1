/*
 * Runs TaxCore's commands for this card and reports how each one ended. Commands whose Uid differs
 * from the certificate UID are skipped. The rest run in list order, each by its Type, and each
 * handled type adds a CommandResult. Only after all commands have run are the results sent, one
 * PUT each. A successful proof of audit also deletes the unsent packages from SignedInvoices.db.
 */
using System.Text;
using ESDC.TaxCoreApi.models;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace ESDC.TaxCoreApi
{
    public static class Commands
    {
        // runs TaxCore's commands by type as importCommandsFileF does with a .commands file,
        // then reports each result to TaxCore (PUT /api/v3/sdc/commands/{id}, body true/false)
        public static async Task setCommands(List<Command> commands)
        {
            // A null list runs nothing and reports nothing.
            if (commands == null)
            {
                return;
            }
            string sn = CertificateOperations.GetCertificateUid();
            var results = new List<CommandResult>();
            foreach (Command item in commands)
            {
                if (item.Uid != sn)
                {
                    continue;
                }
                switch (item.Type)
                {
                    case 0:
                        Log.Information("+TaxRatesCommand");
                        results.Add(await SetTaxCommand.SetTax(item));
                        break;
                    case 1:
                        Log.Information("+SetTimeServerURL");
                        results.Add(await SetTaxCommand.SetTimeServerURL(item));
                        break;
                    case 2:
                        Log.Information("+SetVerificationURL");
                        results.Add(await SetTaxCommand.SetVerificationUrl(item));
                        break;
                    case 5:
                        Log.Information("+ForwardProofOfAudit");
                        // The payload is base64; one that does not decode throws out of
                        // setCommands before any result is reported.
                        bool ended = APDUCommands.EndAudit(Convert.FromBase64String(item.Payload));
                        if (ended)
                        {
                            RemoveUnsentPackages();
                        }
                        results.Add(new CommandResult { commandId = item.CommandId, success = ended, dateAndTime = DateTimeOffset.UtcNow });
                        break;
                    case 7:
                        Log.Information("+SetTaxCoreConfiguration");
                        results.Add(await SetConfigurationCommand.SetConfiguration(item));
                        break;
                    case 8:
                        // Type 8 is only logged and adds no result, so nothing is reported for it;
                        // other unlisted types are skipped silently.
                        Log.Information("+ForwardSecureElementDirective?");
                        break;
                }
            }
            // Results go out in the order the commands ran.
            foreach (var result in results)
            {
                await ReportResult(result);
            }
        }

        // after a proof of audit the card no longer needs the packages that were not sent
        private static void RemoveUnsentPackages()
        {
            var options = new DbContextOptionsBuilder<AuditPackageContext>()
                .UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + "SignedInvoices.db;").Options;
            using var aContext = new AuditPackageContext(options);
            // A missing or empty database is left as it is.
            if (aContext.Database.CanConnect() && aContext.AuditDbPackages.Any())
            {
                // Only packages with status -1 are removed.
                aContext.AuditDbPackages.RemoveRange(aContext.AuditDbPackages.Where(obj => obj.status == -1));
                aContext.SaveChanges();
            }
        }

        private static async Task ReportResult(CommandResult result)
        {
            try
            {
                using var client = new HttpClient();
                // A token is fetched for each report.
                client.DefaultRequestHeaders.Add("TaxCoreAuthenticationToken", await Token.GetToken());
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                string url = await SandboxUrlOperations.getUrl() + "/api/v3/sdc/commands/" + result.commandId;
                var content = new StringContent(result.success ? "true" : "false", Encoding.UTF8, "application/json");
                var response = await client.PutAsync(url, content);
                Log.Information($"+Command {result.commandId} result {result.success} reported: {response.StatusCode}");
            }
            catch (Exception ex)
            {
                // A failed report is logged and not retried, and the next result is still sent.
                Log.Information($"-Command {result.commandId} result not reported: {ex.Message}");
            }
        }
    }
}
