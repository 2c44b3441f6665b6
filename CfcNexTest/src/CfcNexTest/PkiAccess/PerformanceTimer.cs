using System.Runtime.InteropServices;

namespace CfcNexTest.PkiAccess
{
    /// <summary>
    /// Measures elapsed seconds between Start and Stop using the Windows high-resolution counter.
    /// </summary>
    internal class PerformanceTimer
    {
        private long startTime;
        private long stopTime;
        private long freq;

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// Create this performance timer object.
        /// </summary>
        public PerformanceTimer()
        {
            startTime = 0;
            stopTime = 0;
            // Throwing here keeps freq from staying 0, which Duration divides by.
            if (QueryPerformanceFrequency(out freq) == false)
            {
                throw new System.ComponentModel.Win32Exception();
            }
        }

        /// <summary>
        /// start point for the performance time. 
        /// </summary>
        public void Start()
        {
            // Yields the rest of the time slice so a thread switch is less likely just after the
            // start reading.
            System.Threading.Thread.Sleep(0);
            QueryPerformanceCounter(out startTime);
        }

        /// <summary>
        /// stop for the performance time.
        /// </summary>
        public void Stop()
        {
            QueryPerformanceCounter(out stopTime);
        }

        /// <summary>
        /// Duration based on frequency.
        /// </summary>
        public double Duration
        {
            get
            {
                // Read after Stop. Example: 3,000,000 ticks at a frequency of 10,000,000 per
                // second gives 0.3 s.
                return (double)(stopTime - startTime) / (double)freq;
            }
        }
    }
}
