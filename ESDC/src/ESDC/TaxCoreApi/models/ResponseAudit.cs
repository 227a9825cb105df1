/*
 * The answer to an audit: a status code and any commands to carry out.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Numerics;
using System.Security.Cryptography;

namespace ESDC.TaxCoreApi.models
{
    public class ResponseAudit
    {
        public int status { get; set; } //0 je OK, ostalo je pogresno
        public List <Command> commands { get; set; }
    }
}
