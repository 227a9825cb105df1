/*
 * Defines the stored audit record, the subset written to JSON files, and the EF Core context over
 * them. AuditDbPackages holds the encrypted parts (Key, IV, Payload), a send status and nullable
 * timestamps. AuditPackage carries just the parts exported by StoreInvoices.createInvoiceFromDB.
 * AuditPackageContext takes its options from the caller; StoreInvoices points it at
 * SignedInvoices.db.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace ESDC.TaxCoreApi.models
{
    public class AuditDbPackages
    {
        /// <summary>
        /// Primary key by EF Core convention. GetLastAuditPackage treats the highest id as the
        /// newest package.
        /// </summary>
        public int id { get; set; }
        public int status{ get; set; } // -1 nije poslat, 0 poslat u endpoint, 1 poslat u endpoint i vraceno sa servera OK

        /// <summary>
        /// These three values are copied unchanged into AuditPackage for export.
        /// </summary>
        public string Key { get; set; }
        public string IV { get; set; }
        public string Payload { get; set; }
        public string readableInvoice { get; set; }
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// These nullable timestamps default to null until the matching step sets them.
        /// </summary>
        public DateTime? Created { get; set; } = null;
        public DateTime? CloseDay { get; set; } = null;
        public DateTime? SentToAPI { get; set; } = null;
    }

    public class AuditPackage
    {
        public string Key { get; set; }
        public string IV { get; set; }
        public string Payload { get; set; }

        [Key]
        public string? InvoiceNumber { get; set; }

        /// <summary>
        /// Constructor used by createInvoiceFromDB to copy one database row into the exported
        /// shape.
        /// </summary>
        public AuditPackage(string key, string iv, string payload, string invoiceNumber)
        {
            Key = key;
            IV = iv;
            Payload = payload;
            InvoiceNumber = invoiceNumber;
        }

        public AuditPackage() { }
    }

    public class AuditPackageContext : DbContext
    {
        /// <summary>
        /// Has no OnConfiguring, so the provider and connection string must come from the options
        /// passed in.
        /// </summary>
        public AuditPackageContext(DbContextOptions<AuditPackageContext> options) : base(options)
        {
        }

        public DbSet<AuditDbPackages> AuditDbPackages { get; set; }

        /// <summary>
        /// True when the entity's table has no rows.
        /// </summary>
        public bool IsTableEmpty<TEntity>() where TEntity : class
        {
            return !this.Set<TEntity>().Any();
        }

        public bool DatabaseExists()
        {
            return this.Database.CanConnect();
        }

        /// <summary>
        /// Returns the InvoiceNumber of the row with the highest id. When the database cannot be
        /// opened or the table is empty, it returns a fixed message string instead, which has the
        /// same type as a number.
        /// </summary>
        public string GetLastAuditPackage()
        {
            if (DatabaseExists() && !IsTableEmpty<AuditDbPackages>())
            {
                var invoiceNr = this.AuditDbPackages
                                .OrderByDescending(a => a.id)
                                .Select(a => a.InvoiceNumber)
                                .FirstOrDefault();
                return invoiceNr;
            }
            else
            {
                return "Trenutno nema podataka za poslednju potpisanu licencu ili baza ne postoji.";
            }
        }
    }
}
