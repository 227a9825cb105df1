using ESDC.models;
using TELVANOR.models;

namespace ESDC
{
    // a signed invoice as the audit package keeps it: the POS request and the E-SDC's answer
    public class Invoice
    {
        /// <summary>
        /// SignAsync fills both properties together before saving the audit package.
        /// </summary>
        public Request Request { get; set; }
        public InvoiceResult Result { get; set; }
    }
}
