using System;
using System.Runtime.InteropServices;

namespace GWatch.IO.Serial
{
    /// <summary>
    /// A serial port opened through the device's file API (CreateFile on a name like "COM1:").
    /// Reads wait at most ReadTimeout ms; Read returns 0 then, and -1 once the port is gone.
    /// </summary>
    public class Port
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private IntPtr handle = INVALID_HANDLE_VALUE;
        private string portName;
        private int baudRate;

        public int ReadTimeout = 500;

        public Port(string portName, int baudRate)
        {
            this.portName = portName;
            this.baudRate = baudRate;
        }

        public bool IsOpen
        {
            get { return this.handle != INVALID_HANDLE_VALUE; }
        }

        /// <summary>
        /// Opens the port at the baud rate, 8 data bits, no parity, one stop bit.
        /// </summary>
        public bool Open()
        {
            this.handle = CreateFile(this.portName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (this.handle == INVALID_HANDLE_VALUE)
            {
                return false;
            }

            DCB dcb = new DCB();
            dcb.DCBlength = (uint)Marshal.SizeOf(typeof(DCB));
            GetCommState(this.handle, ref dcb);
            dcb.BaudRate = (uint)this.baudRate;
            dcb.flags = 1; // fBinary
            dcb.ByteSize = 8;
            dcb.Parity = 0;
            dcb.StopBits = 0;
            if (SetCommState(this.handle, ref dcb) == 0)
            {
                this.Close();
                return false;
            }

            // MAXDWORD interval and multiplier: return as soon as anything arrived, or after the
            // constant when nothing did.
            COMMTIMEOUTS timeouts = new COMMTIMEOUTS();
            timeouts.ReadIntervalTimeout = uint.MaxValue;
            timeouts.ReadTotalTimeoutMultiplier = uint.MaxValue;
            timeouts.ReadTotalTimeoutConstant = (uint)this.ReadTimeout;
            SetCommTimeouts(this.handle, ref timeouts);
            return true;
        }

        /// <summary>
        /// Number of bytes read into buffer; 0 when nothing came within the timeout, -1 when the
        /// port is closed or failed.
        /// </summary>
        public int Read(byte[] buffer)
        {
            int read;
            if (!this.IsOpen || ReadFile(this.handle, buffer, buffer.Length, out read, IntPtr.Zero) == 0)
            {
                return -1;
            }
            return read;
        }

        public void Close()
        {
            if (this.IsOpen)
            {
                CloseHandle(this.handle);
                this.handle = INVALID_HANDLE_VALUE;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DCB
        {
            public uint DCBlength;
            public uint BaudRate;
            public uint flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public sbyte XonChar;
            public sbyte XoffChar;
            public sbyte ErrorChar;
            public sbyte EofChar;
            public sbyte EvtChar;
            public ushort wReserved1;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COMMTIMEOUTS
        {
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }

        [DllImport("coredll.dll")]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("coredll.dll")]
        private static extern int GetCommState(IntPtr h, ref DCB dcb);

        [DllImport("coredll.dll")]
        private static extern int SetCommState(IntPtr h, ref DCB dcb);

        [DllImport("coredll.dll")]
        private static extern int SetCommTimeouts(IntPtr h, ref COMMTIMEOUTS t);

        [DllImport("coredll.dll")]
        private static extern int ReadFile(IntPtr h, byte[] buffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("coredll.dll")]
        private static extern int CloseHandle(IntPtr h);
    }
}
