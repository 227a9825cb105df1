using System.Runtime.InteropServices;

namespace ESDC
{
    public class SleepManagement
    {
        // Constants for monitor power management
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        // Import necessary Windows API functions
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint SetThreadExecutionState(uint esFlags);

        // Method to prevent sleep mode
        public static void PreventSleep()
        {
            // ES_CONTINUOUS keeps these flags in effect until the next call, holding both display
            // and system awake.
            SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED);
        }

        // Method to allow sleep mode
        public static void AllowSleep()
        {
            // ES_CONTINUOUS alone clears the earlier display and system requirements.
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }

    
}
