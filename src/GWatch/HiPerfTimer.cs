using System;
using System.Runtime.InteropServices;

namespace GWatch
{
    /// <summary>
    /// Millisecond clock read from the high-resolution performance counter. GetTick gives the
    /// counter converted to milliseconds, so Duration is the plain difference of two ticks.
    /// </summary>
    public class HiPerfTimer
    {
        [DllImport("coredll.dll")]
        private static extern int QueryPerformanceCounter(out long count);

        [DllImport("coredll.dll")]
        private static extern int QueryPerformanceFrequency(out long freq);

        private long freq;

        public HiPerfTimer()
        {
            QueryPerformanceFrequency(out freq);
        }

        /// <summary>
        /// Current counter value in milliseconds. Whole seconds and the remainder are converted
        /// apart, so the multiplication by 1000 cannot overflow.
        /// </summary>
        public long GetTick()
        {
            long count;
            QueryPerformanceCounter(out count);
            return (count / freq) * 1000 + (count % freq) * 1000 / freq;
        }

        /// <summary>
        /// Milliseconds from start to end, both taken from GetTick.
        /// </summary>
        public long Duration(long start, long end)
        {
            return end - start;
        }
    }
}
