/*
 * Turns device power broadcasts into PowerMode values and hands them to OnPowerChange subscribers.
 * The constructor creates an unnamed message queue, registers it for every kind of power
 * notification and starts a background reader thread. That thread and Dispose share the queue
 * handle, the notification handle and the Running flag. Dispose clears Running and waits for the
 * reader before it stops notifications and closes the queue, so the handles are never released
 * while a read is still using them.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GWatch
{
    /// <summary>
    /// Listens for power notifications of the device on a background thread and reports each
    /// power state change through OnPowerChange. The event is raised on that thread.
    /// </summary>
    public class PowerClass : IDisposable
    {
        public enum PowerMode
        {
            PowerOn,
            PowerButtonOn,
            PowerIdle,
            PowerBacklightIdleOff,
            PowerOff
        }

        public delegate void PowerChangeDelegate(PowerMode newMode);
        public event PowerChangeDelegate OnPowerChange;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSGQUEUEOPTIONS
        {
            public int dwSize;
            public int dwFlags;
            public int dwMaxMessages;
            public int cbMaxMessage;
            public int bReadAccess;
        }

        [DllImport("coredll.dll")]
        private static extern IntPtr CreateMsgQueue(string lpszName, ref MSGQUEUEOPTIONS opts);
        [DllImport("coredll.dll")]
        private static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, int Flags);
        [DllImport("coredll.dll")]
        private static extern int ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbBufferSize, out int lpNumberOfBytesRead, int dwTimeout, out int pdwFlags);
        [DllImport("coredll.dll")]
        private static extern int StopPowerNotifications(IntPtr h);
        [DllImport("coredll.dll")]
        private static extern int CloseMsgQueue(IntPtr h);

        private const int MSGQUEUE_NOPRECOMMIT = 1;
        /// <summary>
        /// All bits are set, so RequestPowerNotifications is asked for every notification type and
        /// ReadQueue filters them itself.
        /// </summary>
        private const int POWER_NOTIFY_ALL = -1;

        // POWER_BROADCAST.Message
        private const int PBT_TRANSITION = 0x01;
        private const int PBT_RESUME = 0x02;

        // POWER_BROADCAST.Flags
        private const int POWER_STATE_ON = 0x00010000;
        private const int POWER_STATE_OFF = 0x00020000;
        private const int POWER_STATE_IDLE = 0x00100000;
        private const int POWER_STATE_SUSPEND = 0x00200000;
        private const int POWER_STATE_USERIDLE = 0x01000000;

        // POWER_BROADCAST is Message, Flags, Length and the state name (MAX_PATH wide chars)
        private const int MaxMessage = 12 + 260 * 2;

        /// <summary>
        /// Both handles stay valid from the constructor until Dispose, and the reader thread reads
        /// them the whole time.
        /// </summary>
        private IntPtr hMsgQ = IntPtr.Zero;
        private IntPtr hNotify = IntPtr.Zero;
        private Thread thr;
        /// <summary>
        /// Marked volatile so that a false written by Dispose on another thread is seen by the
        /// ReadQueue loop on its next pass.
        /// </summary>
        private volatile bool Running;

        public PowerClass()
        {
            MSGQUEUEOPTIONS opts = new MSGQUEUEOPTIONS();
            opts.dwSize = Marshal.SizeOf(typeof(MSGQUEUEOPTIONS));
            opts.dwFlags = MSGQUEUE_NOPRECOMMIT;
            opts.dwMaxMessages = 0;
            // The queue's message limit, 12 + 520 = 532 bytes, equals the read buffer in
            // ReadQueue, so one full broadcast always fits in a single read.
            opts.cbMaxMessage = MaxMessage;
            // The handle is opened for reading, which is what ReadMsgQueue in ReadQueue needs.
            opts.bReadAccess = 1;
            // With a null name the queue is private to this instance, and its only producer is the
            // notification request on the next line.
            hMsgQ = CreateMsgQueue(null, ref opts);
            hNotify = RequestPowerNotifications(hMsgQ, POWER_NOTIFY_ALL);

            Running = true;
            thr = new Thread(new ThreadStart(ReadQueue));
            // As a background thread it does not keep the process alive if Dispose is never
            // called.
            thr.IsBackground = true;
            thr.Start();
        }

        private void ReadQueue()
        {
            byte[] buffer = new byte[MaxMessage];
            int read;
            int flags;
            while (Running)
            {
                // The timeout lets the loop see Running go false.
                if (ReadMsgQueue(hMsgQ, buffer, buffer.Length, out read, 1000, out flags) != 0 && read >= 8)
                {
                    // The check above on at least 8 bytes guarantees these two ints exist: Message
                    // comes from bytes 0–3 and the state flags from bytes 4–7. A failed read or a
                    // timeout skips the block, and the loop tests Running again.
                    int Message = BitConverter.ToInt32(buffer, 0);
                    int State = BitConverter.ToInt32(buffer, 4);
                    if (Message == PBT_RESUME)
                    {
                        // A resume notification is always reported as PowerButtonOn, whatever the
                        // flags hold.
                        RaisePowerChange(PowerMode.PowerButtonOn);
                    }
                    else if (Message == PBT_TRANSITION)
                    {
                        // The order of the tests sets the priority: off or suspend first, then
                        // idle, then user idle, then on. For example, flags 0x01010000 (user idle
                        // plus on) give PowerBacklightIdleOff. A transition that carries none of
                        // these bits raises nothing.
                        if ((State & (POWER_STATE_OFF | POWER_STATE_SUSPEND)) != 0)
                            RaisePowerChange(PowerMode.PowerOff);
                        else if ((State & POWER_STATE_IDLE) != 0)
                            RaisePowerChange(PowerMode.PowerIdle);
                        else if ((State & POWER_STATE_USERIDLE) != 0)
                            RaisePowerChange(PowerMode.PowerBacklightIdleOff);
                        else if ((State & POWER_STATE_ON) != 0)
                            RaisePowerChange(PowerMode.PowerOn);
                    }
                }
            }
        }

        private void RaisePowerChange(PowerMode newMode)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null test and the call cannot leave a null to invoke.
            PowerChangeDelegate handler = OnPowerChange;
            if (handler != null)
            {
                handler(newMode);
            }
        }

        public void Dispose()
        {
            // After the first call thr is null, so later calls do nothing.
            if (thr != null)
            {
                Running = false;
                // Join can wait up to about one second, the ReadMsgQueue timeout, until the loop
                // sees Running false. The handles are closed only after this.
                thr.Join();
                thr = null;
                StopPowerNotifications(hNotify);
                CloseMsgQueue(hMsgQ);
                hNotify = IntPtr.Zero;
                hMsgQ = IntPtr.Zero;
            }
        }
    }
}
