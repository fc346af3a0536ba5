/*
 * Drives the device vibrator through the NLED driver, with SetVibrator sending only the vibrator
 * number and an on or off state. A click turns the vibrator on and starts a short-lived thread
 * that turns it off after ClickTime ms. The pattern runs on its own thread, alternating on and off
 * every 500 ms until a ManualResetEvent is set. Both paths share patternActive, so a click's
 * switch-off does not cut into a running pattern.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ACtrls {
    /// <summary>
    /// Vibration through the notification LED driver; the vibrator is LED number 1.
    /// </summary>
    public static class AHaptic {
        [StructLayout(LayoutKind.Sequential)]
        private struct NLED_SETTINGS_INFO {
            public uint LedNum;
            public uint OffOnBlink;
            public int TotalCycleTime;
            public int OnTime;
            public int OffTime;
            public int MetaCycleOn;
            public int MetaCycleOff;
        }

        [DllImport("coredll.dll")]
        private static extern int NLedSetDevice(int nDeviceId, ref NLED_SETTINGS_INFO info);

        private const int NLED_SETTINGS_INFO_ID = 2;
        private const uint VibratorLed = 1;

        private const int ClickTime = 50;
        private const int PatternOnTime = 500;
        private const int PatternOffTime = 500;

        /// <summary>
        /// Click vibration on taps; the pattern does not depend on it.
        /// </summary>
        public static bool Enabled = false;

        private static bool patternActive = false;
        private static Thread patternThread = null;
        private static ManualResetEvent patternStop = new ManualResetEvent(false);

        public static bool PatternActive {
            get {
                return patternActive;
            }
        }

        private static void SetVibrator(bool On) {
            // Every other field is left at zero; only the LED number and the on or off state are
            // set.
            NLED_SETTINGS_INFO info = new NLED_SETTINGS_INFO();
            info.LedNum = VibratorLed;
            info.OffOnBlink = On ? 1u : 0u;
            NLedSetDevice(NLED_SETTINGS_INFO_ID, ref info);
        }

        /// <summary>
        /// A short pulse, switched off again by a worker thread.
        /// </summary>
        public static void ClickVibrate() {
            if(!Enabled) {
                return;
            }
            SetVibrator(true);
            // Each click starts its own thread, so the caller returns at once while the pulse
            // lasts ClickTime ms.
            Thread t = new Thread(new ThreadStart(ClickOff));
            t.IsBackground = true;
            t.Start();
        }

        private static void ClickOff() {
            Thread.Sleep(ClickTime);
            // A running pattern owns the vibrator.
            if(!patternActive) {
                SetVibrator(false);
            }
        }

        /// <summary>
        /// Vibrates on and off until VibratePatternStop is called.
        /// </summary>
        public static void VibratePatternStart() {
            if(patternActive) {
                return;
            }
            patternActive = true;
            // The event is reset before the thread starts, because a Set left over from the last
            // stop would otherwise end the new pattern at its first wait.
            patternStop.Reset();
            patternThread = new Thread(new ThreadStart(PatternLoop));
            patternThread.IsBackground = true;
            patternThread.Start();
        }

        private static void PatternLoop() {
            while(true) {
                SetVibrator(true);
                // WaitOne returns true once the stop event is set, so a stop ends the loop within
                // the current on or off phase rather than after a full cycle.
                if(patternStop.WaitOne(PatternOnTime, false)) {
                    break;
                }
                SetVibrator(false);
                if(patternStop.WaitOne(PatternOffTime, false)) {
                    break;
                }
            }
            // This line is reached only through a stop, so the vibrator is always left off.
            SetVibrator(false);
        }

        public static void VibratePatternStop() {
            patternActive = false;
            patternStop.Set();
            if(patternThread != null) {
                // Join blocks the caller until the loop has switched the vibrator off.
                patternThread.Join();
                patternThread = null;
            }
        }
    }
}
