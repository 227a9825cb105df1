/*
 * Line item of an invoice request: product code, tax labels, name, and decimal quantity, unit
 * price and total.
 */
using System.Collections.Generic;

namespace ESDC.models;

public class Item {

    public string gtin { get; set; }
    public List<string> labels { get; set; }
    public string name { get; set; }

    public decimal quantity { set; get; }
    public decimal totalAmount { get; set; }
    public decimal unitPrice { get; set; }
}
