using System.Threading;

namespace waitmonitor
{
    /// <summary>
    /// Waits that give a reason, so a delay in a test flow says why it happens.
    /// </summary>
    public static class WaitMonitor
    {
        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds.
        /// </summary>
        /// <param name="milliseconds">Time to wait.</param>
        /// <param name="reason">Why the caller waits.</param>
        public static void Wait(int milliseconds, string reason)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
