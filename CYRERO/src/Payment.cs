/*
 * Holds a payment's type code and amount as settable properties.
 */
namespace CYRERO
{
    public class Payment
    {
        public int PaymentType { get; set; }
        public double Amount { get; set; }
    }
}
