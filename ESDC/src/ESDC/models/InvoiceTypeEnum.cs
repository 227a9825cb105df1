/*
 * Declares invoice types twice: ESDC.models.InvoiceType, whose Description attributes match each
 * member name, and a global InvoiceTypeEnum with the same five members in the same order.
 */
using System.ComponentModel;

namespace ESDC.models
{
    //Invoice type (normal, proforma, copy, training, advance)
    public enum InvoiceType
    {
        [Description("Normal")]
        Normal,
        [Description("ProForma")]
        ProForma,
        [Description("Copy")]
        Copy,
        [Description("Training")]
        Training,
        [Description("Advance")]
        Advance
    }
}

public enum InvoiceTypeEnum
{
    Normal,
    ProForma,
    Copy,
    Training,
    Advance
}
