/*
 * An NTP server address, which is also its primary key.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel.DataAnnotations;

namespace ESDC.TaxCoreApi.models
{
    public class NTPServerUrl
    {
        [Key]
        public string NtpServerUrl { get; set; }
    }
}
