/*
 * EF Core context for printer settings, stored in printerSettings.db inside the folder from
 * StoreInvoices.returnDBFolder, which must end in a separator.
 */
using ESDC.TaxCoreApi;
using Microsoft.EntityFrameworkCore;

namespace TELVANOR.models
{
    public class PrinterSettingsDbContext : DbContext
    {
        public DbSet<PrinterSettings> PrinterSettings { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}printerSettings.db;");
    }
}
