namespace ESDC.models;
/// <summary>
/// Pairs a limit with a sale amount, both as double.
/// </summary>
public class SaleLimit
{
    public double limit { get; set; }
    public double sale { get; set; }
}
