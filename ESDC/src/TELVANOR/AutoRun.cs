/*
 * Pairs a URL with an OnlyCheck flag.
 */
namespace TELVANOR
{
    public class AutoRun
    {
        public bool OnlyCheck { get; set; }
        public string URL { get; set; }
    }
}
