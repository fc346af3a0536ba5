/*
 * Turns the driver's polling interface into an event. Open gets a device handle and, only on
 * success, starts a background loop that calls GetPosition about once a second and raises
 * LocationChanged on that thread. Close clears the running flag, waits for the thread and only
 * then closes the handle. The handle doubles as the open flag, being IntPtr.Zero while closed.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GWatch.GPSIntermediate
{
    public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);

    /// <summary>
    /// Wrapper over the GPS Intermediate Driver (gpsapi.dll). Open() opens the device and starts a
    /// background thread that reads the position once a second and raises LocationChanged with
    /// it; Close() stops the thread and closes the device.
    /// </summary>
    public class Gps
    {
        private IntPtr gpsHandle = IntPtr.Zero;
        private Thread thread;
        private volatile bool running;

        public event LocationChangedEventHandler LocationChanged;

        public bool Opened
        {
            get { return this.gpsHandle != IntPtr.Zero; }
        }

        public void Open()
        {
            if (this.Opened)
            {
                return;
            }
            // A zero handle means the open failed; then no thread is started and Opened stays
            // false.
            this.gpsHandle = GPSOpenDevice(IntPtr.Zero, IntPtr.Zero, null, 0);
            if (this.Opened)
            {
                this.running = true;
                this.thread = new Thread(new ThreadStart(this.WaitForGpsEvents));
                this.thread.IsBackground = true;
                this.thread.Start();
            }
        }

        public void Close()
        {
            this.running = false;
            if (this.thread != null)
            {
                // The thread is joined before the handle closes, so the loop never calls the
                // driver on a closed handle.
                this.thread.Join();
                this.thread = null;
            }
            if (this.Opened)
            {
                GPSCloseDevice(this.gpsHandle);
                this.gpsHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The latest position, at most 500 ms old; null when the driver gives none.
        /// </summary>
        public GpsPosition GetPosition()
        {
            GpsPosition gpsPosition = null;
            if (this.Opened)
            {
                GpsPosition p = new GpsPosition();
                // The record is copied into native memory with dwSize already set by the
                // constructor to the marshaled size.
                IntPtr ptr = Marshal.AllocHGlobal(p.dwSize);
                Marshal.StructureToPtr(p, ptr, false);
                // A return of zero is success; on any other value the memory is still freed and
                // null is returned.
                if (GPSGetPosition(this.gpsHandle, ptr, 500, 0) == 0)
                {
                    gpsPosition = (GpsPosition)Marshal.PtrToStructure(ptr, typeof(GpsPosition));
                }
                Marshal.FreeHGlobal(ptr);
            }
            return gpsPosition;
        }

        private void WaitForGpsEvents()
        {
            while (this.running)
            {
                GpsPosition position = this.GetPosition();
                if (position != null && this.LocationChanged != null)
                {
                    this.LocationChanged(this, new LocationChangedEventArgs(position));
                }
                // The one-second pause is split into ten 100 ms sleeps that each re-check running,
                // so Close waits at most about 100 ms plus the current GetPosition call.
                for (int i = 0; i < 10 && this.running; i++)
                {
                    Thread.Sleep(100);
                }
            }
        }

        [DllImport("gpsapi.dll")]
        private static extern IntPtr GPSOpenDevice(IntPtr hNewLocationData, IntPtr hDeviceStateChange, string szDeviceName, int dwFlags);

        [DllImport("gpsapi.dll")]
        private static extern int GPSGetPosition(IntPtr hGPSDevice, IntPtr pGPSPosition, int dwMaximumAge, int dwFlags);

        [DllImport("gpsapi.dll")]
        private static extern int GPSCloseDevice(IntPtr hGPSDevice);
    }
}
