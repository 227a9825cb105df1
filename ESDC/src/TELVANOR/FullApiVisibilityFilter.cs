/*
 * Hides selected endpoints from the generated Swagger/OpenAPI document unless configuration turns
 * the full API on. As a Swashbuckle document filter, Apply runs on the finished document. It maps
 * each document path back to its API description, checks that endpoint's metadata for
 * FullApiOnlyAttribute, and keeps only paths that also appear in a fixed list. Matching paths are
 * gathered first and deleted in a second pass. Only the document changes, not routing, so hidden
 * endpoints can still be called.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Generic;
using System.Linq;

namespace TELVANOR
{
    public class FullApiVisibilityFilter : IDocumentFilter
    {
        /// <summary>
        /// Injected configuration; only the EnableAPIFull:Enable key is read from it.
        /// </summary>
        private readonly IConfiguration _configuration;
        public FullApiVisibilityFilter(IConfiguration configuration)
        {
            _configuration = configuration;
        }


        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            // GetValue<bool> yields false when the key is missing, so hiding is the default and
            // only an explicit true leaves the document unchanged.
            var enableApi = _configuration.GetValue<bool>("EnableAPIFull:Enable");
            if (enableApi) return; 

            // Paths to delete are collected here because removing entries from swaggerDoc.Paths
            // inside the foreach over it would invalidate the enumeration and throw.
            List<string> paths = new List<string>();
            foreach (var path in swaggerDoc.Paths)
            {
                // RelativePath has no leading slash, so api/ImportCommandsFile/Print becomes
                // /api/ImportCommandsFile/Print before it is compared with the document key,
                // exactly and case-sensitively. When several descriptions share a path, for
                // example under different HTTP verbs, only the first one found is inspected.
                var apiDesc = context.ApiDescriptions
                    .FirstOrDefault(d => "/" + d.RelativePath == path.Key);

                // A path with no matching description is left in the document.
                if (apiDesc != null)
                {
                    // The attribute alone is not enough: the path must also be listed in the
                    // switch below.
                    var hasFullOnly = apiDesc.ActionDescriptor.EndpointMetadata
                        .Any(m => m is FullApiOnlyAttribute);

                    if (hasFullOnly)
                    {
                        // Every listed case does the same thing. A FullApiOnly endpoint whose path
                        // is missing from this list, or differs in letter case, falls to default
                        // and stays visible.
                        switch (path.Key)
                        {
                            case "/api/ImportCommandsFile/SignedInvoicesStorageSQLiteToMySQL":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/ReadDailyFromLog":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/ReadInvoicesFromLog":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/PeriodicFromSQLiteToMySQL":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/CheckMySQL":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/SetAutoPrintInvoice":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/StatusAutoPrintInvoice":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/CardUsage":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/PendingPackages":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/getCertificateData":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/daily":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/ReportDailyOrPeriodicFIX":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/periodic":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/SetPrinterConfiguration":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/GetPrinterConfiguration":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/ArchiveFromUSB":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/getAllInvoices":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/getLicenseInfo":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/getFullInformation":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/ResetCartReaderDriver":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/PrinterDeleteAllJobs":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/SendAuditPackagesToApiAsync":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/Print":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/getPCInfo":
                                paths.Add(path.Key);
                                break;
                            case "/api/ImportCommandsFile/AutoRun":
                                paths.Add(path.Key);
                                break;    
                            default:
                                break;
                        }
                      
                    }
                }
            }

            // The deletions happen here, after enumeration of the document's paths has finished.
            // Removing a path key drops all operations under it.
            foreach (var path in paths)
            {
                swaggerDoc.Paths.Remove(path);
            }
        }


    }
}
