/*
 * Tax total for one label within a category, used in the lists of JournalDataRes and
 * TotalTaxGroupId.
 */
namespace ESDC.models;

public class LabelTotalTax
{
    public double amount { get; set; }
    public string categoryName { get; set; }
    public int categoryType { get; set; }
    public string label { get; set; }
    public int orderId { get; set; }
    public double rate { get; set; }
}
