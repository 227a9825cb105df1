/*
 * Returns a TaxCore access token: the first unexpired row cached in AccessToken.db, or else a new
 * one from TokenService. Token is both that cached row, keyed by the token text, and the lookup.
 * AccessTokenDbContext puts the SQLite file in StoreInvoices' database folder.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ESDC.TaxCoreApi;
using Microsoft.EntityFrameworkCore;

namespace ESDC
{
    public class Token
    {
        [Key]
        public string AccessToken { get; set; }
        public DateTimeOffset AccessTokenExpiresAt { get; set; }

        // the stored TaxCore token while it is valid, else a new one from TaxCore
        public static async Task<string> GetToken()
        {
            using (var db = new AccessTokenDbContext())
            {
                db.Database.EnsureCreated();
                // The rows are filtered in memory after AsEnumerable, because EF Core's SQLite
                // provider cannot translate DateTimeOffset comparisons.
                var stored = db.AccessToken.AsEnumerable().FirstOrDefault(t => t.AccessTokenExpiresAt > DateTimeOffset.Now);
                if (stored != null)
                {
                    return stored.AccessToken;
                }
            }
            return await TokenService.GetAuthToken();
        }
    }

    public class AccessTokenDbContext : DbContext
    {
        public DbSet<Token> AccessToken { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}AccessToken.db;");
    }
}
