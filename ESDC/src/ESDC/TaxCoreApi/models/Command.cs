/*
 * A command as carried in ResponseAudit.commands, with its properties mapped to camelCase JSON
 * names.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Numerics;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace ESDC.TaxCoreApi.models
{
    public class Command
    {
        [JsonProperty("commandId")]
        public Guid CommandId { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

    }
}
