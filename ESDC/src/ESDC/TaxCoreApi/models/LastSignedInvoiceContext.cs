/*
 * An EF Core context for LastSignedInvoices in LastSignedInvoice.db, placed in StoreInvoices'
 * database folder.
 */
using Microsoft.EntityFrameworkCore;

namespace ESDC.TaxCoreApi.models
{
    public class LastSignedInvoiceContext : DbContext
    {
        public DbSet<LastSignedInvoice> LastSignedInvoices { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}LastSignedInvoice.db;");
    }
}
