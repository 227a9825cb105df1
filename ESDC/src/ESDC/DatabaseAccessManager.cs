/*
 * Holds two shared static semaphores, each admitting one holder at a time.
 */
using System.Threading;

namespace ESDC
{
    public class DatabaseAccessManager
    {
        public static SemaphoreSlim UpisSemaphore = new SemaphoreSlim(1);
        public static SemaphoreSlim SendSemaphore = new SemaphoreSlim(1);
    }
}
