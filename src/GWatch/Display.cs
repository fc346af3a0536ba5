/*
 * Switches the backlight between full power and off through SetDevicePower and records the
 * requested state in Variables.IsDisplayOff, whatever the call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace GWatch
{
    /// <summary>
    /// Switches the display backlight on and off.
    /// </summary>
    public static class Display
    {
        [DllImport("coredll.dll")]
        private static extern int SetDevicePower(string pvDevice, int dwDeviceFlags, int DeviceState);

        private const int POWER_NAME = 1;
        private const int D0 = 0; //full power
        private const int D4 = 4; //off

        public static void PowerOn()
        {
            SetDevicePower("BKL1:", POWER_NAME, D0);
            Variables.IsDisplayOff = false;
        }

        public static void PowerOff()
        {
            SetDevicePower("BKL1:", POWER_NAME, D4);
            Variables.IsDisplayOff = true;
        }
    }
}
