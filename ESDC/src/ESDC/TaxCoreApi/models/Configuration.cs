/*
 * Holds certificate subject data and the configuration model in three shapes. CertificateModel
 * keeps the subject fields and the API URL, keyed by SERIALNUMBER. Configuration and
 * ConfigurationDTO mirror a configuration payload with nested endpoints and a language list; the
 * DTO has no key, and its endpoints use EndpointsDTO. TaxCoreConfiguration is the flat stored form
 * without endpoints or languages. DbConfiguration keeps it in TaxInfo.db beside separate Endpoints
 * and Languages tables, so the three are saved as separate rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace ESDC.TaxCoreApi.models
{
    public class CertificateModel
    {
        public string CN { get; set; }
        public string OU { get; set; }
        public string O { get; set; }
        public string L { get; set; }
        public string S { get; set; }
        public string C { get; set; }

        /// <summary>
        /// SERIALNUMBER is the primary key, so only one certificate record can exist per serial
        /// number.
        /// </summary>
        [Key]
        public string SERIALNUMBER { get; set; }
        public string STREET { get; set; }
        public string TaxCoreApiUrl { get; set; }
    }

    public class Configuration
    {
        [Key]
        public int id { get; set; }
        public string organizationName { get; set; }
        public string serverTimeZone { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        /// <summary>
        /// Holds the Endpoints entity, which has its own key; the DTO uses EndpointsDTO instead.
        /// </summary>
        public Endpoints endpoints { get; set; }
        public string environmentName { get; set; }
        public string logo { get; set; }
        public string ntpServer { get; set; }
        public List<string> supportedLanguages { get; set; }
    }

    public class TaxCoreConfiguration
    {
        [Key]
        public int id { get; set; }
        public string organizationName { get; set; }
        public string serverTimeZone { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string environmentName { get; set; }
        public string logo { get; set; }
        public string ntpServer { get; set; }
    }

    public class ConfigurationDTO
    {
        public string organizationName { get; set; }
        public string serverTimeZone { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public EndpointsDTO endpoints { get; set; }
        public string environmentName { get; set; }
        public string logo { get; set; }
        public string ntpServer { get; set; }
        public List<string> supportedLanguages { get; set; }
    }

    public class DbConfiguration : DbContext
    {
        /// <summary>
        /// Each DbSet becomes its own table. Nothing here links a configuration row to its endpoint
        /// or language rows.
        /// </summary>
        public DbSet<TaxCoreConfiguration> Configuration { get; set; }
        public DbSet<Endpoints> Endpoints { get; set; }
        public DbSet<Languages> Languages { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder builder)
        {
            // The database file is TaxInfo.db in the folder from StoreInvoices.returnDBFolder, so
            // createDBFolder must already have made that folder.
            builder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}TaxInfo.db;");
        }
    }
}
