/*
 * Sale and Refund transaction kinds, each with a Description equal to its name.
 */
using System.ComponentModel;

namespace ESDC.models
{
    public enum TransactionType
    {
        [Description("Sale")]
        Sale,
        [Description("Refund")]
        Refund
    }
}
