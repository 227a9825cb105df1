/*
 * Tax amount for one tax label, with its category type, name, order position and rate held as
 * double.
 */
namespace ESDC.models;

public class ItemTaxAmountPerLabel
{
    public double amount { get; set; }
    
    public int categoryType { get; set; }
    
    public string label { get; set; }
    
    public string name { get; set; }
    
    public int orderId { get; set; }
    
    public double rate { get; set; }
}
