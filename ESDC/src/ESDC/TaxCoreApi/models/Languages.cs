/*
 * A supported language code, which is also its primary key.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel.DataAnnotations;

namespace ESDC.TaxCoreApi.models
{
    public class Languages
    {
        [Key]
        public string language { get; set; }
    }
}
