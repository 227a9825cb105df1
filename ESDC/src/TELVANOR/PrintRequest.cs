/*
 * Plain data holder pairing a Text string with a QRURL string.
 */
namespace TELVANOR
{
    public class PrintRequest
    {
        public string Text { get; set; }
        public string QRURL { get; set; }
    }
}
