/*
 * One payment of an invoice: its type and the amount paid.
 */
namespace ESDC.models;

public class Payment
{
    public PaymentTypeEnum paymentType { get; set; }
    public double amount { get; set; }
}
