/*
 * Declares TaxItem, a class without members.
 */
namespace CYRERO
{
    public class TaxItem
    {
    }
}
