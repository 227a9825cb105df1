/*
 * Declares the endpoint URLs both as a stored entity (Endpoints, keyed by id) and as a keyless DTO
 * with the same fields. It also declares Error, a property name paired with its messages, and
 * ErrorDbContext, which keeps ModelErrorsEntity rows in ErrorDb.db in the database folder.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace ESDC.TaxCoreApi.models
{
    public class Endpoints
    {
        [Key]
        public int id { get; set; }
        public string taxpayerAdminPortal { get; set; }
        public string taxCoreApi { get; set; }
        public string vsdc { get; set; }
        public string root { get; set; }
    }

    public class EndpointsDTO
    {
        public string taxpayerAdminPortal { get; set; }
        public string taxCoreApi { get; set; }
        public string vsdc { get; set; }
        public string root { get; set; }
    }

    public class Error
    {
        public string property { get; set; }
        public List<string> errors { get; set; }
    }

    public class ErrorDbContext : DbContext
    {
        public DbSet<ModelErrorsEntity> ModelErrorsEntities { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}ErrorDb.db;");
        }

        /// <summary>
        /// True when the entity's table has no rows.
        /// </summary>
        public bool IsTableEmpty<TEntity>() where TEntity : class
        {
            return !this.Set<TEntity>().Any();
        }
    }
}
