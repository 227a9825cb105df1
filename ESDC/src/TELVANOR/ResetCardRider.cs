/*
 * Restarts the smart-card reader service with an external command chosen by operating system, and
 * reports success only when that command exits with code zero.
 */
using System.Diagnostics;
using Serilog;

namespace TELVANOR
{
    public static class ResetCardRider
    {
        // restarts the smart-card service: SCardSvr on Windows, a reader rescan of pcscd elsewhere
        public static bool Reset()
        {
            var startInfo = OperatingSystem.IsWindows()
                ? new ProcessStartInfo("powershell", "-NoProfile -Command Restart-Service SCardSvr -Force")
                : new ProcessStartInfo("pcscd", "--hotplug");
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            try
            {
                using var process = Process.Start(startInfo);
                // WaitForExit has no timeout, so the caller blocks until the command ends.
                process.WaitForExit();
                Log.Information("+Card reader service reset, exit code: " + process.ExitCode);
                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Log.Information("-Card reader service reset failed: " + ex.Message);
                return false;
            }
        }
    }
}
