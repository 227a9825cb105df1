/*
 * Reads the stored TaxCore configuration into a ConfigurationDTO. It takes the first Configuration
 * row, the first Endpoints row and every stored language in one DbConfiguration context.
 */
using ESDC.TaxCoreApi.models;
using Microsoft.EntityFrameworkCore;

namespace ESDC.TaxCoreApi
{
    public static class ConfigurationService
    {
        // the TaxCore configuration (command 7) as DbConfiguration keeps it
        public static async Task<ConfigurationDTO> GetEnvironmentParametersAsync()
        {
            using var db = new DbConfiguration();
            // FirstAsync throws when either table is empty, so a configuration must already be
            // stored.
            var configuration = await db.Configuration.FirstAsync();
            var endpoints = await db.Endpoints.FirstAsync();
            return new ConfigurationDTO
            {
                organizationName = configuration.organizationName,
                serverTimeZone = configuration.serverTimeZone,
                street = configuration.street,
                city = configuration.city,
                country = configuration.country,
                environmentName = configuration.environmentName,
                logo = configuration.logo,
                ntpServer = configuration.ntpServer,
                endpoints = new EndpointsDTO
                {
                    taxpayerAdminPortal = endpoints.taxpayerAdminPortal,
                    taxCoreApi = endpoints.taxCoreApi,
                    vsdc = endpoints.vsdc,
                    root = endpoints.root
                },
                supportedLanguages = await db.Languages.Select(l => l.language).ToListAsync()
            };
        }
    }
}
