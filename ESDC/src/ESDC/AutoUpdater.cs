/*
 * Declares a public AutoUpdater class that has no members.
 */
using System.Net.Http;  
using Microsoft.Win32.TaskScheduler;  

namespace ESDC
{
    public class AutoUpdater
    {
    }
}
