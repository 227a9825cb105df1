/*
 * Defines seven payment kinds; Other takes the default value 0 and MobileMoney is 6.
 */
namespace CYRERO.Models
{
	public enum PaymentTypeEnum
	{
		Other, Cash, Card, Check, WireTransfer, Voucher, MobileMoney
	}
}
