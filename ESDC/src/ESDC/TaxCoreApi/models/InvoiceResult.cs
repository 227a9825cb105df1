/*
 * LastSignedInvoice maps to the LastSignedInvoices table with Uid as key. StoreInvoices keeps one
 * row per requester there, with the invoice JSON in InvoiceData, the request id in ReqId and the
 * signing time in DateWhenSigned. LastSignedInvoiceRoot wraps a list of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace ESDC.TaxCoreApi.models
{
    [Table("LastSignedInvoices")]
    public class LastSignedInvoice
    {
        [Key]
        public string Uid { get; set; }
        public string ReqId { get; set; }
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// Nullable; StoreInvoices sets it to the local time of each save and sorts on it to find
        /// the latest row.
        /// </summary>
        public DateTime? DateWhenSigned { get; set; }
        public string InvoiceData { get; set; }

        public LastSignedInvoice(string uid, string invoiceData, string reqId, string invoiceNumber, DateTime dateWhenSigned)
        {
            Uid = uid;
            InvoiceData = invoiceData;
            ReqId = reqId;
            InvoiceNumber = invoiceNumber;
            DateWhenSigned = dateWhenSigned;
        }

        public LastSignedInvoice() { }
    }

    public class LastSignedInvoiceRoot
    {
        public List<LastSignedInvoice> resultInvoiceArray { get; set; }
    }
}
