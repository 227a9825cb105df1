/*
 * An EF Core context for CertificateModels in Certificate.db, placed in StoreInvoices' database
 * folder.
 */
using Microsoft.EntityFrameworkCore;

namespace ESDC.TaxCoreApi.models
{
    public class CertificateDbContext : DbContext
    {
        public DbSet<CertificateModel> CertificateModels { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}Certificate.db;");
    }
}
