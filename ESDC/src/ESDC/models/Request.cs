/*
 * Body of the signing POST, bound from JSON in SignInvoiceAsync and passed to
 * InvoiceSigner.SignAsync. The date of issue and referentDocumentDT are nullable DateTime, so a
 * request may leave them out, and payment and items are lists.
 */
using System;
using System.Collections.Generic;

namespace ESDC.models;

public class Request
{
    public DateTime? dateAndTimeOfIssue { get; set; }
    public string cashier { get; set; }
    public string buyerId { get; set; }
    public string buyerCostCenterId { get; set; }
    public InvoiceType invoiceType { get; set; }
    public TransactionType transactionType { get; set; }
    public List<Payment> payment { get; set; }
    public string invoiceNumber { get; set; }
    public string referentDocumentNumber { get; set; }
    public DateTime? referentDocumentDT { get; set; }
    public InlineModel options { get; set; }
    public List<Item> items { get; set; }

}
