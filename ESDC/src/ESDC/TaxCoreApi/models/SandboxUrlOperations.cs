/*
 * Reads a URL from a client certificate and keeps it in SandBox.db in the database folder.
 * getCertificateUrl takes the first extension whose OID ends in ".5", turns its raw bytes into
 * text and saves that text as the only stored row; getUrl reads the stored value back.
 * getCertificateUrl must have run for getUrl to find anything.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ESDC.TaxCoreApi;
using Microsoft.EntityFrameworkCore;

namespace ESDC.TaxCoreApi.models
{
    public class SandboxUrlOperations
    {

        public static string getCertificateUrl(X509Certificate2 x509Certificate)
        {
            var oidExtension = x509Certificate.Extensions.OfType<X509Extension>()
                .FirstOrDefault(extension => extension.Oid.Value.EndsWith(".5"));

            String markupURL = null;

            if (oidExtension != null)
            {
                Serilog.Log.Information("-----------------------Certificate-----------------------");
                Serilog.Log.Information($"+Extension found: {oidExtension.Oid.Value}");
                string rawDataHex = oidExtension.Format(true);
                Serilog.Log.Information($"+Extension value (hex): {rawDataHex}");
                var rawData = oidExtension.RawData;
                // The RawData bytes are turned into a string directly as UTF-8, with no ASN.1
                // decoding.
                string decodedUrl = System.Text.Encoding.UTF8.GetString(rawData);
                Serilog.Log.Information($"+Decoded URL: {decodedUrl}");
                Serilog.Log.Information("-----------------------Certificate-----------------------");


                var urlContext = new UrlDbContext();
                try {
                    // Deleting and then recreating the database leaves exactly one row with Id 1.
                    // Without the delete, adding Id 1 a second time would conflict with the
                    // existing key.
                    urlContext.Database.EnsureDeleted();
                    urlContext.Database.EnsureCreated();
                    var newEntity = new UrlEntity { Id = 1, Url = decodedUrl };
                    urlContext.Urls.Add(newEntity);
                    urlContext.SaveChanges();
                    markupURL = decodedUrl;
                }

                finally {
                    // The context is disposed even when saving throws. There is no catch, so the
                    // exception still reaches the caller.
                    urlContext?.Dispose();
                }       
            }
            else
            {
                Serilog.Log.Information("-The extension with the requested OID was not found.");
                return null;
            }
            return markupURL;
        }


        public class UrlEntity
        {
            public int Id { get; set; }
            public string Url { get; set; }
        }

        public static async Task<string> getUrl()
        {
            // Stays "" when the table holds no rows.
            var url = "";
            var urlDb = new UrlDbContext();
            try {
                var list = await urlDb.Urls.ToListAsync();
                // Keeps overwriting url, so the Url of the last row in list order is returned;
                // getCertificateUrl leaves just one row.
                foreach (var e in list)
                {
                    url = e.Url;
                }
            }

            finally {
                urlDb?.Dispose();
            }       
            return url;
        }
        /// <summary>
        /// Context for SandBox.db in the folder from StoreInvoices.returnDBFolder.
        /// </summary>
        public class UrlDbContext : DbContext
        {
            public DbSet<UrlEntity> Urls { get; set; }

            protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            {
                optionsBuilder.UseSqlite($"Data Source={StoreInvoices.returnDBFolder()}SandBox.db;");
            }
        }
    }
}
