using System.ComponentModel;

/// <summary>
/// Values follow declaration order, Other 0 to MobileMoney 6; reordering changes each member's
/// number.
/// </summary>
public enum PaymentTypeEnum
{
    [Description("Other")]
    Other, // Other
    [Description("Cash")]
    Cash, // Cash
    [Description("Card")]
    Card, // Payment card
    [Description("Check")]
    Check, // Check
    [Description("WireTransfer")]
    WireTransfer, // Wire transfer
    [Description("Voucher")]
    Voucher, // Voucher
    [Description("MobileMoney")]
    MobileMoney // Mobile money
}
