/*
 * An audit request payload with a sum and a limit. Both constructors exist, so it can be built
 * directly or filled in through its properties.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace ESDC.TaxCoreApi.models
{
    public class ProofOfAuditRequest
    {
        public string AuditRequestPayload { get; set; }
        public double Sum { get; set; }
        public double Limit { get; set; }
        public ProofOfAuditRequest(string auditRequestPayload, double sum, double limit)
        {
            AuditRequestPayload = auditRequestPayload;
            Sum = sum;
            Limit = limit;
        }

        public ProofOfAuditRequest() { }
    }
}
