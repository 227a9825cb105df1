/*
 * Probes the MySQL database and waits for it to come up. TestAsync opens and closes one connection
 * through a fresh AuditPackageMySQLContext and returns the result as a bool. WaitForDatabaseAsync
 * repeats that with a delay and throws if the retry limit runs out.
 */
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using Serilog;
using System;
using System.Threading.Tasks;

namespace TELVANOR
{
    public static class mysqlTest
    {
        /// <summary>
        /// Any failure is caught and returned as false rather than thrown, including failure of
        /// AutoDetect, which connects to read the server version.
        /// </summary>
        public static async Task<bool> TestAsync()
        {
            try
            {

                var connectionString = ConnectionStore.MySqlConnection;
                var optionsBuilder = new DbContextOptionsBuilder<AuditPackageMySQLContext>()
               .UseMySql(connectionString, ServerVersion.AutoDetect(connectionString)).Options;

                using (var context = new AuditPackageMySQLContext(optionsBuilder))
                {
                    await context.Database.OpenConnectionAsync();
                    await context.Database.CloseConnectionAsync();
                }

                Log.Information("MySQL Status: Online");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                Log.Information("MySQL Status: Offline");
                return false;
            }
        }
        /// <summary>
        /// maxRetries 0 means no limit, so the loop only ends on success. With retryDelaySeconds 2
        /// and maxRetries 3, three failed attempts add about six seconds of delay before the
        /// exception.
        /// </summary>
        public static async Task WaitForDatabaseAsync(int retryDelaySeconds = 1, int maxRetries = 0)
        {
            int retry = 0;

            while (maxRetries == 0 || retry < maxRetries)
            {
                try
                {


                    if (await mysqlTest.TestAsync())
                    {
                        Log.Information("+MySQL database is Online.");
                        return; 
                    }
                    else
                    {
                        Log.Error("+MySQL database is Offline.");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("+MySQL database is Offline.: " + (ex.Message));
                }


                retry++;

                await Task.Delay(TimeSpan.FromSeconds(retryDelaySeconds));
            }

            throw new Exception("MySQL database is not available – the application will not start.");
        }

    }
}
