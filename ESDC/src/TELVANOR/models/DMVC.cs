/*
 * Pairs an integer Id with an optional dmvc string, null by default.
 */
namespace TELVANOR.models
{
    public class DMVC
    {
        public int Id { get; set; }

        public string? dmvc { get; set; }
    }
}
