using System.Security.Cryptography;
using System.Text;

namespace ESDC
{
    public static class Licencing
    {
        // a stable id of this machine: from the OS machine id where there is one, else from the machine name
        public static string getDeviceSerial()
        {
            // Only the first 4 hash bytes are kept, as 8 uppercase hex characters. A changed
            // machine-id or machine name gives a new serial.
            string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineId)), 0, 4);
        }
    }
}
