using ESDC.TaxCoreApi.models;
using Serilog;

namespace ESDC.TaxCoreApi
{
    public static class Helper
    {
        /// <summary>
        /// One shared client for every probe. The 3-second timeout bounds how long a status request
        /// waits here.
        /// </summary>
        private static readonly HttpClient probe = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

        // folder that stands in for the USB flash drive, from appsettings "UsbDrive"
        public static string UsbDrive { get; set; }

        // true when the TaxCore API named by the card's certificate (SandBox.db) answers within a short timeout
        public static bool IsInternetAvailable()
        {
            try
            {
                // Blocks the calling thread until the stored URL is read.
                string url = SandboxUrlOperations.getUrl().GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(url))
                {
                    return false;
                }
                // Any HTTP answer counts as available, error statuses included. Only a timeout or
                // a failed connection returns false.
                using var response = probe.GetAsync(url).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception ex)
            {
                Log.Information("-TaxCore API does not answer: " + ex.Message);
                return false;
            }
        }

        // roots of the ready removable drives, each ending in a separator; the UsbDrive folder when it is set; null when none
        public static List<string> GetAllUsbFlashDrives()
        {
            // A set UsbDrive is returned alone, with a separator appended, and real drives are not
            // checked.
            if (!string.IsNullOrEmpty(UsbDrive))
            {
                return new List<string> { Path.EndsInDirectorySeparator(UsbDrive) ? UsbDrive : UsbDrive + Path.DirectorySeparatorChar };
            }
            var drives = DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                .Select(d => d.RootDirectory.FullName)
                .ToList();
            return drives.Count > 0 ? drives : null;
        }
    }
}
