/*
 * Global Sale and Refund enum matching ESDC.models.TransactionType, including its Description
 * text.
 */
using System.ComponentModel;

public enum TransactionTypeEnum
{
    [Description("Sale")]
    Sale,
    [Description("Refund")]
    Refund
}
