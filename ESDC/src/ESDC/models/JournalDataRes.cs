/*
 * Journal record of a signed invoice: who requested and signed it, the device date and time,
 * invoice counter and number, per-label tax totals and total amount, plus business, tax id and
 * location details. TotalAmount and TaxGroupRevision are nullable, so a missing value stays
 * distinct from zero.
 */
using System;
using System.Collections.Generic;

namespace ESDC.models;


public class JournalDataRes
{
    public string RequestedBy { get; set; }
    public DateTime SdcDateTime { get; set; }
    public string InvoiceCounter { get; set; }
    public string InvoiceCounterExtension { get; set; }
    public string InvoiceNumber { get; set; }
    public List<LabelTotalTax> TaxItems { get; set; }
    public string Messages { get; set; }
    public string SignedBy { get; set; }
    public decimal? TotalAmount { get; set; }
    public int? TaxGroupRevision { get; set; }
    public string BusinessName { get; set; }
    public string Tin { get; set; }
    public string LocationName { get; set; }
    public string Address { get; set; }
    public string District { get; set; }
    public string  supportedLanguage { get; set; }
    public int paymentType { get; set; }
}
