/*
 * The sync timestamp is itself the key, so each distinct time forms its own row.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel.DataAnnotations;

namespace ESDC.TaxCoreApi.models
{
    public class NtpSyncTime
    {
        [Key]
        public DateTime LastSyncTime { get; set; }
    }
}
