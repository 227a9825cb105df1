/*
 * Pairs an integer Id with an optional SerialNumber string, null until assigned.
 */
namespace TELVANOR.models
{
    public class DeviceSerialNumber
    {
        public int Id { get; set; }

        public string? SerialNumber { get; set; }
    }
}
