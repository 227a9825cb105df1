/*
 * Handles commands that replace the stored tax rules, the time-server URL and the verification
 * URL, each kept in its own database. Each method drops and recreates its database before writing,
 * so a successful call leaves only the new command's data. SetTax walks the payload as groups,
 * categories and rates, saving parents first so their keys can be copied into children. The two
 * small DbContext classes each point at a separate SQLite file under the folder from
 * StoreInvoices.returnDBFolder(). Every method catches exceptions, logs them and returns a
 * CommandResult with success false.
 */
using ESDC.TaxCoreApi.models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Serilog;
using System.ComponentModel.DataAnnotations.Schema;

namespace ESDC.TaxCoreApi
{
    public class SetTaxCommand
    {
        public static async Task<CommandResult> SetTax(Command command)
        {


            CommandResult commandResult = new CommandResult();

            try
            {
                using var dbContext = new MyDbContext();
                try
                {
                    // EnsureDeleted drops the whole tax database, so rules from earlier commands
                    // are gone even if this command later fails.
                    dbContext.Database.EnsureDeleted();
                    dbContext.Database.EnsureCreated();


                    // Deserialization runs inside the inner try, so malformed JSON, or a JSON null
                    // payload that makes the loop below throw, ends in the inner catch.
                    var rootObject = new RootObject
                    {
                        commandId = command.CommandId,
                        type = command.Type,
                        payload = JsonConvert.DeserializeObject<List<MyObject>>(command.Payload)
                    };
                    commandResult.commandId = command.CommandId;

                    foreach (var obj in rootObject.payload)
                    {
                        // Only validFrom and groupId are copied from the group; its nested
                        // categories are added separately below.
                        var myObject = new MyObject
                        {
                            validFrom = obj.validFrom,
                            groupId = obj.groupId
                        };
                        
                        dbContext.MyObjects.Add(myObject);
                        // Saving now, before myObject.id is read below, lets any key the database
                        // assigns reach the category and rate rows.
                        dbContext.SaveChanges();
                        
                        foreach (var category in obj.taxCategories)
                        {
                            var taxCategoryDb = new TaxCategory
                            {
                                name = category.name,
                                categoryType = category.categoryType,
                                orderId = category.orderId,
                                validFrom = myObject.validFrom,
                                myObjectId = myObject.id
                            };

                            dbContext.TaxCategories.Add(taxCategoryDb);
                            // Saved one by one for the same reason: taxCategoryDb.id must be set
                            // before the rates refer to it.
                            dbContext.SaveChanges();
                            
                            foreach (var rate in category.taxRates)
                            {
                                // Each rate copies the category's name, categoryType and orderId
                                // and the group's validFrom and groupId, so all rates of one
                                // category share its orderId.
                                var taxRate = new TaxRate
                                {
                                    rate = rate.rate,
                                    label = rate.label,
                                    orderId = taxCategoryDb.orderId,
                                    myObjectId = myObject.id,
                                    validFrom = myObject.validFrom,
                                    groupId = myObject.groupId,
                                    taxCategoryId = taxCategoryDb.id,
                                    categoryType = taxCategoryDb.categoryType,
                                    name = taxCategoryDb.name
                                };
                                // Rates are not saved here; the next category or group save writes
                                // them. For two categories of three rates each, the second
                                // category's save writes the first three.
                                dbContext.TaxRates.Add(taxRate);
                            }
                            
                        }
                    }
                    // Writes the rates of the last category processed, plus anything still
                    // pending.
                    dbContext.SaveChanges();
                    Log.Information("+Tax data successfully added to the database.");
                    commandResult.success = true;
                    commandResult.dateAndTime = DateTime.UtcNow;
                    Log.Information(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                catch (Exception ex)
                {
                    Log.Information("-Data not entered into database: " + ex.ToString());

                    commandResult.commandId = command.CommandId;
                    commandResult.success = false;
                    commandResult.dateAndTime = DateTime.UtcNow;
                    return commandResult;
                }
                // Reached only on success; the inner catch returns its own result.
                return commandResult;
            }
            catch (Exception exception)
            {
                // Catches failures outside the inner try, such as constructing or disposing the
                // context.
                Log.Information("-Data not entered into database: " + exception.ToString());

                commandResult.commandId = command.CommandId;
                commandResult.success = false;
                commandResult.dateAndTime = DateTime.UtcNow;
                return commandResult;
            }
        }
        /// <summary>
        /// Replaces the stored time-server URL with the raw Payload string: the NtpServer database
        /// is dropped, recreated and given one NTPServerUrl row, with no parsing or format check.
        /// </summary>
        public static async Task<CommandResult> SetTimeServerURL(Command command)
        {


            CommandResult commandResult = new CommandResult();


            try
            {
                using var dbcontext = new SetTimeURLDbContext();
                {
                    commandResult.commandId = command.CommandId;
                    dbcontext.Database.EnsureDeleted();
                    dbcontext.Database.EnsureCreated();

                    await dbcontext.NTPServerUrls.AddAsync(new NTPServerUrl { NtpServerUrl = command.Payload });
                    await dbcontext.SaveChangesAsync();
                    
                    Log.Information("+Tax data successfully added to the database.");
                    commandResult.success = true;
                    commandResult.dateAndTime = DateTime.UtcNow;
                    Log.Information(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                return commandResult;


            }
            catch (Exception ex)
            {
                Log.Information("-Data not entered into database: " + ex.ToString());
                // commandId is set again because constructing the context may throw before it was
                // assigned inside the try.
                commandResult.commandId = command.CommandId;
                commandResult.success = false;
                commandResult.dateAndTime = DateTime.UtcNow;
                return commandResult;
            }

        }
        /// <summary>
        /// Same drop-and-recreate sequence as SetTimeServerURL, storing Payload unchanged as the
        /// single VerificationURL row in the VerificationUrl database.
        /// </summary>
        public static async Task<CommandResult> SetVerificationUrl(Command command)
        {


            CommandResult commandResult = new CommandResult();


            try
            {
                using var dbcontext = new SetVerificationURLDbContext();
                {
                    commandResult.commandId = command.CommandId;
                    dbcontext.Database.EnsureDeleted();
                    dbcontext.Database.EnsureCreated();

                    await dbcontext.VerificationURLs.AddAsync(new VerificationURL { VerificationUrl = command.Payload });
                    await dbcontext.SaveChangesAsync();

                    Log.Information("+Tax data successfully added to the database.");
                    commandResult.success = true;
                    commandResult.dateAndTime = DateTime.UtcNow;
                    Log.Information(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                return commandResult;


            }
            catch (Exception ex)
            {
                Log.Information("-Data not entered into database: " + ex.ToString());
                commandResult.commandId = command.CommandId;
                commandResult.success = false;
                commandResult.dateAndTime = DateTime.UtcNow;
                return commandResult;
            }

        }

    }
    public class SetTimeURLDbContext : DbContext
    {

        public DbSet<NTPServerUrl> NTPServerUrls { get; set; }
        /// <summary>
        /// The folder from StoreInvoices.returnDBFolder() is joined to the file name with no
        /// separator added, so it must end with one.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
                => optionsBuilder.UseSqlite($"Data Source=" + StoreInvoices.returnDBFolder() + "NtpServer.db;");
        /// <summary>
        /// Returns true when the set for TEntity has no rows, using an Any() query rather than
        /// loading or counting them.
        /// </summary>
        public bool IsTableEmpty<TEntity>() where TEntity : class
        {
            return !Set<TEntity>().Any();
        }
    }
    public class SetVerificationURLDbContext : DbContext
    {

        public DbSet<VerificationURL> VerificationURLs { get; set; }
        /// <summary>
        /// Same layout as SetTimeURLDbContext, pointing at VerificationUrl.db in the same folder.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
                => optionsBuilder.UseSqlite($"Data Source=" + StoreInvoices.returnDBFolder() + "VerificationUrl.db;");
        public bool IsTableEmpty<TEntity>() where TEntity : class
        {
            return !Set<TEntity>().Any();
        }

    }

}
