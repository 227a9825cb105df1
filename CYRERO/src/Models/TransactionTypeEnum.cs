/*
 * Defines two transaction kinds: Sale is 0 and the default, and Refund is 1.
 */
namespace CYRERO.Models
{
	public enum TransactionTypeEnum
	{
		Sale, Refund
	}
}
