/*
 * Holds a two-value flag in which True is 0 and False is 1.
 */
namespace CYRERO.Models
{
	public enum OmitEnum
	{
		True, False
	}
}
