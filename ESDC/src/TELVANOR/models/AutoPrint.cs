/*
 * Stores an Id and a Print flag that stays false until set.
 */
namespace TELVANOR.models
{
    public class AutoPrint
    {
        public int Id { get; set; }
    
        public bool Print { get; set; } = false;
    }
}
