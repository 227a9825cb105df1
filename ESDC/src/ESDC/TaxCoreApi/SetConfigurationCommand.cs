/*
 * Reads a configuration command's JSON payload and replaces the whole configuration store with it.
 * Scalar fields are copied onto a new TaxCoreConfiguration, the endpoints object is stored as
 * deserialized, and each supported language becomes its own Languages row. The database is dropped
 * and recreated first, so nothing from an earlier configuration survives. Failures are logged and
 * returned as a result with success false instead of being thrown.
 */
using ESDC.TaxCoreApi.models;
using Newtonsoft.Json;
using Serilog;

namespace ESDC.TaxCoreApi
{
    public class SetConfigurationCommand
    {
        public static async Task<CommandResult> SetConfiguration(Command command)
        {

            CommandResult commandResult = new CommandResult();

            try
            {
                // A payload of JSON null yields a null configuration, so the next line throws and
                // the outer catch reports the failure.
                Configuration configuration = JsonConvert.DeserializeObject<Configuration>(command.Payload);
                Endpoints endpoints = configuration.endpoints;
                Languages languages = new Languages();
                TaxCoreConfiguration taxCoreConfiguration = new TaxCoreConfiguration();

                commandResult.commandId = command.CommandId;
                Log.Information("+Config ID from the setup function: " + commandResult.commandId);

                taxCoreConfiguration.organizationName = configuration.organizationName;
                taxCoreConfiguration.serverTimeZone = configuration.serverTimeZone;
                taxCoreConfiguration.street = configuration.street;
                taxCoreConfiguration.city = configuration.city;
                taxCoreConfiguration.country = configuration.country;
                taxCoreConfiguration.environmentName = configuration.environmentName;
                taxCoreConfiguration.logo = configuration.logo;
                taxCoreConfiguration.ntpServer = configuration.ntpServer;

                using var dbContext = new DbConfiguration();
                try
                {
                    // Dropping before creating makes each call a full replacement; a failure after
                    // this point leaves only what was saved before it.
                    dbContext.Database.EnsureDeleted();
                    dbContext.Database.EnsureCreated();
                    dbContext.Endpoints.Add(endpoints);
                    dbContext.Configuration.Add(taxCoreConfiguration);

                    // A null supportedLanguages list throws here and lands in the inner catch,
                    // leaving the freshly created store with no rows.
                    foreach (var s in configuration.supportedLanguages)
                    {
                        languages = new Languages();
                        languages.language = s;
                        dbContext.Languages.Add(languages);
                        // The first pass also writes the pending endpoints and configuration rows
                        // along with its language.
                        dbContext.SaveChanges();
                    }

                    // Needed when supportedLanguages is empty, since only this save then writes
                    // the endpoints and configuration.
                    dbContext.SaveChanges();

                    Log.Information("+The data has been successfully saved to the database.");
                    commandResult.success = true;
                    commandResult.dateAndTime = DateTime.UtcNow;
                    Log.Information(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                    return commandResult;
                }
                catch (Exception ex)
                {
                    Log.Information("-Data not entered into database: " + ex.ToString());
                    Log.Information(ex.ToString());
                    commandResult.commandId = command.CommandId;
                    commandResult.success = false;
                    commandResult.dateAndTime = DateTime.UtcNow;
                    return commandResult;
                }
            }
            catch (Exception exception)
            {
                // Also reached when Payload is not valid JSON for Configuration; commandId is set
                // here because the failure may come before it was assigned above.
                Log.Information("-Configuration not read: " + exception.ToString());
                commandResult.commandId = command.CommandId;
                commandResult.success = false;
                commandResult.dateAndTime = DateTime.UtcNow;
                return commandResult;
            }
        }
    }
}
