/*
 * Holds an invoice result as settable camelCase properties with no logic: counters and invoice
 * number, tax items, verification, journal and signature strings, totals, and seller details such
 * as business name, tin, address and mrc.
 */
using ESDC.models;

namespace TELVANOR.models
{
    public class InvoiceResult
    {
        public string requestedBy { get; set; }
        public DateTime sdcDateTime { get; set; }
        public string invoiceCounter { get; set; }
        public string invoiceCounterExtension { get; set; }
        public string invoiceNumber { get; set; }
        /// <summary>
        /// Not initialised, so it stays null until a list is assigned; code iterating it must allow
        /// for that.
        /// </summary>
        public List<LabelTotalTax> taxItems { get; set; }
        public string verificationUrl { get; set; }
        public string verificationQRCode { get; set; }
        public string journal { get; set; }
        public string messages { get; set; }
        public string signedBy { get; set; }
        public string encryptedInternalData { get; set; }
        public string signature { get; set; }
        /// <summary>
        /// A plain int that defaults to 0, while the three nullable fields below stay null when
        /// unset, so a missing value is distinguishable from zero.
        /// </summary>
        public int totalCounter { get; set; }
        public int? transactionTypeCounter { get; set; }
        public decimal? totalAmount { get; set; }
        public int? taxGroupRevision { get; set; }
        public string businessName { get; set; }
        public string tin { get; set; }
        public string locationName { get; set; }
        public string address { get; set; }
        public string district { get; set; }
        public string mrc { get; set; }

    }
}
