/*
 * Holds one row of totals as plain settable properties with no logic of its own. Sale figures come
 * first: an invoice count, a total per payment kind plus PaymentSUM, then a plain amount and a
 * _SUM amount for each of eleven name prefixes, and TaxSum. A refund block repeats that layout
 * with Refund suffixes. A last-invoice timestamp and text Label and Rate pairs for the same eleven
 * prefixes close the row.
 */
using System.ComponentModel.DataAnnotations;

namespace TELVANOR.models
{
    public class AuditDbPackagesArchiveDailyCalculate
    {
        /// <summary>
        /// [Key] marks Id as the entity key for any framework that reads data annotations.
        /// </summary>
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// Typed decimal, whereas the matching refund count InvoicesRefoundCounter is int, so
        /// copying a count into the refund field needs an explicit cast.
        /// </summary>
        public decimal InvoicesCounter { get; set; }
        public decimal PaymentOther { get; set; }
        public decimal PaymentCash { get; set; }
        public decimal PaymentCard { get; set; }
        public decimal PaymentCheck { get; set; }
        public decimal PaymentWireTransfer { get; set; }
        public decimal PaymentVoucherr { get; set; }
        public decimal PaymentMobileMoney { get; set; }
        /// <summary>
        /// Nothing here derives PaymentSUM or TaxSum from the other fields; each is set on its own,
        /// so whoever fills the row has to keep them in step.
        /// </summary>
        public decimal PaymentSUM { get; set; }
        public decimal Г_SUM { get; set; }
        public decimal Г { get; set; }
        public decimal A_SUM { get; set; }
        public decimal A { get; set; }
        public decimal Ђ_SUM { get; set; }
        public decimal Ђ { get; set; }
        public decimal E_SUM { get; set; }
        public decimal E { get; set; }
        public decimal F_SUM { get; set; }
        public decimal F { get; set; }
        public decimal N_SUM { get; set; }
        public decimal N { get; set; }
        public decimal P_SUM { get; set; }
        public decimal P { get; set; }
        public decimal T_SUM { get; set; }
        public decimal T { get; set; }
        public decimal B_SUM { get; set; }
        public decimal B { get; set; }
        public decimal Ж_SUM { get; set; }
        public decimal Ж { get; set; }
        public decimal C_SUM { get; set; }
        public decimal C { get; set; }
        public decimal TaxSum { get; set; }
        public int InvoicesRefoundCounter { get; set; }
        /// <summary>
        /// From here the refund fields mirror the sale fields one-for-one in order and type; only
        /// the counter above differs, being int instead of decimal.
        /// </summary>
        public decimal PaymentOtherRefund { get; set; }
        public decimal PaymentCashRefund { get; set; }
        public decimal PaymentCardRefund { get; set; }
        public decimal PaymentCheckRefund { get; set; }
        public decimal PaymentWireTransferRefund { get; set; }
        public decimal PaymentVoucherrRefund { get; set; }
        public decimal PaymentMobileMoneyRefund { get; set; }
        public decimal PaymentSUMRefund { get; set; }
        public decimal Г_SUMRefund { get; set; }
        public decimal Г_Refund { get; set; }
        public decimal A_SUMRefund { get; set; }
        public decimal A_Refund { get; set; }
        public decimal Ђ_SUMRefund { get; set; }
        public decimal Ђ_Refund { get; set; }
        public decimal E_SUMRefund { get; set; }
        public decimal E_Refund { get; set; }
        public decimal F_SUMRefund { get; set; }
        public decimal F_Refund { get; set; }
        public decimal N_SUMRefund { get; set; }
        public decimal N_Refund { get; set; }
        public decimal P_SUMRefund { get; set; }
        public decimal P_Refund { get; set; }
        public decimal T_SUMRefund { get; set; }
        public decimal T_Refund { get; set; }
        public decimal B_SUMRefund { get; set; }
        public decimal B_Refund { get; set; }
        public decimal Ж_SUMRefund { get; set; }
        public decimal Ж_Refund { get; set; }
        public decimal C_SUMRefund { get; set; }
        public decimal C_Refund { get; set; }
        public decimal TaxSumRefund { get; set; }
        /// <summary>
        /// Nullable, so a row with no recorded last invoice holds null here rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? LastInvoiceCreatedAdded { get; set; }
        /// <summary>
        /// Labels and rates are strings initialised to empty, so an unset one reads as an empty
        /// string rather than null, and a rate must be parsed before any arithmetic.
        /// </summary>
        public string Г_Label { get; set; } = "";
        public string Г_Rate { get; set; } = "";
        public string A_Label { get; set; } = "";
        public string A_Rate { get; set; } = "";
        public string Ђ_Label { get; set; } = "";
        public string Ђ_Rate { get; set; } = "";
        public string E_Label { get; set; } = "";
        public string E_Rate { get; set; } = "";
        public string F_Label { get; set; } = "";
        public string F_Rate { get; set; } = "";
        public string N_Label { get; set; } = "";
        public string N_Rate { get; set; } = "";
        public string P_Label { get; set; } = "";
        public string P_Rate { get; set; } = "";
        public string T_Label { get; set; } = "";
        public string T_Rate { get; set; } = "";
        public string B_Label { get; set; } = "";
        public string B_Rate { get; set; } = "";
        public string Ж_Label { get; set; } = "";
        public string Ж_Rate { get; set; } = "";
        public string C_Label { get; set; } = "";
        public string C_Rate { get; set; } = "";
    }
}
