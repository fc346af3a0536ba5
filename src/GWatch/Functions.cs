/*
 * Static helpers used across the app: native power-management calls, conversion of millisecond
 * times and metre distances into display strings, and persistence of the settings held in
 * Variables. The speed, distance and altitude formatters pick metric or imperial output from
 * Variables.MetricUnits and call Misc for the metre conversions. SaveOptions writes each setting
 * to a registry key under HKEY_CURRENT_USER, and LoadOptions reads the same names back.
 * LoadOptions then applies them by setting haptics, optionally switching on the Bluetooth radio,
 * starting the GPS reader and loading the language text. LoadLanguage fills Variables.Languages
 * from text files in the lang folder under the startup path.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms;
using GWatch.IO.Serial.GPS;
using System.Runtime.InteropServices;
using System.Text;

namespace GWatch
{
    public class Functions
    {
        //for standby
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr SetPowerRequirement(string device, CEDevicePowerState ceDevicePowerState, uint deviceFlags, IntPtr systemState, UInt64 stateFlags);
        /// <summary>
        /// Takes the handle returned by SetPowerRequirement to drop that device power requirement.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int ReleasePowerRequirement(IntPtr handle);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern void SystemIdleTimerReset();
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool PowerPolicyNotify(int dwMessage, bool dwData);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        public enum CEDevicePowerState : int
        {
            D0 = 0, //Full power, as in completely on.
            D1 = 1, //Low power. 
            D2 = 2, //Lower power.
            D3 = 3, //Very low power, nearly off.
            D4 = 4, //Completely off.
        }

        //For tkaing out of stand by
        public const uint POWER_NAME = 0x00000001;
        public const int PPN_REEVALUATESTATE = 1;
        public const int PPN_POWERCHANGE = 2;
        public const int PPN_UNATTENDEDMODE = 3;
        public const int PPN_SUSPENDKEYPRESSED = 4;
        public const int PPN_POWERBUTTONPRESSED = 4;
        public const int PPN_SUSPENDKEYRELEASED = 5;
        public const int PPN_APPBUTTONPRESSED = 6;
        //goto on always first
        public const int POWER_STATE_ON = 0x00010000;
        public const int POWER_STATE_IDLE = 0x00100000;
        public const int POWER_STATE_OFF = 0x00020000;
        public const int POWER_STATE_SUSPEND = 0x00200000;
        public const int POWER_FORCE = 0x00001000;
        public const int POWER_STATE_RESET = 0x00800000;

        /// <summary>
        /// Get the startup path
        /// </summary>
        public static string StartupPath
        {
            // Resolves the directory of the assembly that calls this getter by turning its
            // CodeBase URI into a local file path; LoadLanguage uses it to find the lang folder.
            get { return Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath); }
        }

        /// <summary>
        /// Forces the display to turn on if its off even if the Idle timer has been reset
        /// </summary>
        /// <returns></returns>
        public static int ForcePower()
        {
            // The flag is cleared before the power-state request, so it reads false even if
            // SetSystemPowerState fails; the native result is returned unchanged for the caller to
            // check.
            Variables.IsDisplayOff = false;
            return SetSystemPowerState(null, POWER_STATE_ON, POWER_FORCE);
        }

        /// <summary>
        /// Formats a time from milliseconds to hours:minutes:seconds:ms
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static string FormatTime(long ms)
        {
            // Example: 3725042 ms gives 1 hour and leaves 125042, then 2 minutes and leaves 5042,
            // then 5 seconds and 42 ms. This prints "01:02:05" with the milliseconds dropped,
            // while 125042 ms alone prints "02:05.042". The int casts truncate, so for
            // non-negative input each remainder stays below the next unit.
            int hours = 0;
            int minutes = 0;
            int seconds = 0;
            //hours
            if (ms >= 3600000)
            {
                hours = (int)(ms / 3600000.0);
                ms -= hours * 3600000;
            }
            //minutes
            if (ms >= 60000)
            {
                minutes = (int)(ms / 60000.0);
                ms -= minutes * 60000;
            }
            //seconds
            if (ms >= 1000)
            {
                seconds = (int)(ms / 1000.0);
                ms -= seconds * 1000;
            }
            //grab those milliseconds ;-)
            if (hours > 0)
            {
                return hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
            }
            else
            {
                return minutes.ToString("D2") + ":" + seconds.ToString("D2") + "." + ms.ToString("D3");
            }
        }
        /// <summary>
        /// Formats a time from milliseconds to hours:minutes:seconds
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string FormatCountdownTime(long s)
        {
            // Milliseconds are truncated to whole seconds first, so 3725999 ms becomes 3725 s,
            // splits into 1 hour, 2 minutes and 5 seconds, and prints as "01:02:05". Hours are not
            // capped, so 100 hours or more widens the first field past two digits.
            s = s / 1000L;
            long hours = 0;
            long minutes = 0;
            if (s >= 3600)
            {
                hours = (long)(s / 3600.0);
                s -= hours * 3600;
            }
            if (s >= 60)
            {
                minutes = (long)(s / 60.0);
                s -= minutes * 60;
            }
            return hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + s.ToString("D2");
        }
        /// <summary>
        /// Formats a speed from distinms & time in ms to speed to mph or kmh
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static string FormatSpeed(decimal distinms, long timeinms)
        {
            // Example: 5000 m in 1800000 ms is 1800 s, so the metric branch computes 5 km over 0.5
            // h and prints "10.00 km/h", with decimal places taken from the culture's "F" default.
            // A speed of exactly zero, as for zero distance over a non-zero time, returns an empty
            // string. With zero time the double division gives infinity or NaN rather than
            // throwing.
            double dist = (double)distinms;
            double time = timeinms / 1000.0; //time in seconds
            double speed = 0;
            if (Variables.MetricUnits == true)
            {
                //without the /1000 its in mps => convert to kmps
                speed = dist / 1000.0 / (time / 3600.0);
                if (speed == 0)
                {
                    return "";
                }
                return speed.ToString("F") + " km/h";
            }
            else
            {
                dist = (double)Misc.MetersToMiles((decimal)dist);
                speed = dist / (time / 3600.0);
                if (speed == 0)
                {
                    return "";
                }
                return speed.ToString("F") + " mph";
            }
        }
        /// <summary>
        /// Calcs the speed for logging
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static double CalcSpeed(decimal distinms, long timeinms)
        {
            // Uses the same formulas as FormatSpeed but returns the raw double, including 0,
            // infinity or NaN, with no empty-string case. Units follow Variables.MetricUnits at
            // the time of the call.
            double time = timeinms / 1000.0; //time in seconds
            double dist = (double)distinms;
            if (Variables.MetricUnits == true)
            {
                return dist / 1000.0 / (time / 3600.0);
            }
            else
            {
                dist = (double)Misc.MetersToMiles((decimal)dist);
                return dist / (time / 3600.0);
            }
        }
        /// <summary>
        /// Calcs the speed for logging with fixed unitsystem
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static double CalcSpeed(decimal distinms, long timeinms, bool metric)
        {
            // Takes the unit system from the metric argument instead of Variables.MetricUnits;
            // otherwise it matches the overload above.
            double dist = (double)distinms;
            double time = timeinms / 1000.0; //time in seconds
            if (metric == true)
            {
                //without the /1000 its in mps => convert to kmps
                return dist / 1000.0 / (time / 3600.0);
            }
            else
            {
                dist = (double)Misc.MetersToMiles((decimal)dist);
                return dist / (time / 3600.0);
            }
        }
        /// <summary>
        /// Formats a distance from meters to meters/km or feet/miles
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static string FormatDistance(decimal d)
        {
            // Metric output switches from metres to kilometres at 1000 m, so 1500 prints "1.50 km"
            // and 999 stays "999.00 m". Imperial output first converts to feet, then switches to
            // miles at 5280 ft. A zero result gives an empty string.
            decimal retVal = d;
            string unit;

            if (Variables.MetricUnits == true)
            {
                unit = " m";
                if (d >= 1000)
                {
                    retVal = d / 1000;
                    unit = " km";
                }
                if (retVal == 0) return "";
                return retVal.ToString("F") + unit;
            }
            else
            {
                unit = " ft";
                d = Misc.MetersToFeet(d);
                retVal = d;
                if (d >= 5280)
                {
                    retVal = d / 5280;
                    unit = " mi";
                }
                if (retVal == 0) return "";
                return retVal.ToString("F") + unit;
            }
        }
        /// <summary>
        /// Formats a altitude from ms to meters
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static string FormatAltitude(decimal d)
        {
            decimal retVal = d;
            string unit;
            if (Variables.MetricUnits == true)
            {
                unit = " m";
                // The empty check runs on the unrounded value, so 0.3 m still prints as "0 m",
                // while exactly 0 gives an empty string.
                if (retVal == 0) return "";
                // Convert.ToInt32 on a decimal rounds to the nearest whole number on its own.
                return Convert.ToString(Convert.ToInt32(retVal)) + unit;
            }
            else
            {
                unit = " ft";
                d = Misc.MetersToFeet(d);
                retVal = d;
                if (retVal == 0) return "";
                return Convert.ToString(Convert.ToInt32(retVal)) + unit;
            }
        }
        /// <summary>
        /// Saves the options
        /// </summary>
        public static void SaveOptions()
        {
            // If the settings key is missing, the two-level path is created one subkey at a time.
            // Each parent is opened writable, the child is created, and the parent is flushed and
            // closed before the result is reopened. If the key still cannot be opened, nothing is
            // saved.
            Microsoft.Win32.RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch", true);
            if (key == null)
            {
                key = Registry.CurrentUser.OpenSubKey(@"Software\syvarel", true);
                if (key == null)
                {
                    key = Registry.CurrentUser.OpenSubKey(@"Software", true);
                    key.CreateSubKey("syvarel");
                    key.Flush();
                    key.Close();
                    key = Registry.CurrentUser.OpenSubKey(@"Software\syvarel", true);
                }
                key.CreateSubKey("G-Watch");
                key.Flush();
                key.Close();
                key = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch", true);
            }
            if (key != null)
            {
                // Booleans are stored as their ToString text ("True"/"False") and integers as
                // numeric values. LoadOptions relies on this pairing when it parses some names
                // with Convert.ToBoolean and unboxes others as int.
                key.SetValue("BTName", Variables.BTName);
                key.SetValue("BTAddress", Variables.BTAddress);
                key.SetValue("BacklightOffAfterKeyPress", Variables.BacklightOffAfterKeyPress.ToString());
                key.SetValue("ButtonBacklight", Variables.ButtonBacklight);
                key.SetValue("ButtonSplit", Variables.ButtonSplit);
                key.SetValue("ButtonStartStop", Variables.ButtonStartStop);
                key.SetValue("HapticFeedback", Variables.HapticFeedback.ToString());
                key.SetValue("LapTime", Variables.LapTime.ToString());
                key.SetValue("AlwaysOn", Variables.AlwaysOn.ToString());
                key.SetValue("CSound", Variables.CSound);
                key.SetValue("CVibrate", Variables.CVibrate.ToString());
                key.SetValue("AutoSplitUnit", Variables.AutoSplitUnit);
                key.SetValue("AutoSplitInt", Variables.AutoSplitInt);
                key.SetValue("MetricUnits", Variables.MetricUnits.ToString());
                key.SetValue("Language", Variables.Language);
                key.SetValue("Skin", Variables.Skin);
                key.SetValue("Baudrate", Variables.Baudrate);
                key.SetValue("COMPort", Variables.COMPort);
                key.SetValue("LastFolder", Variables.LastFolder);
                key.SetValue("GPSOn", Variables.GPSOn.ToString());
                key.SetValue("GPSDriver", Variables.GPSDriver);
                key.SetValue("Animations", Variables.Animations.ToString());
                key.SetValue("CSoundPlay", Variables.CSoundPlay.ToString());
                key.SetValue("GCSave", Variables.GCSave.ToString());
                key.Flush();
                key.Close();
            }
        }
        /// <summary>
        /// Loads the options
        /// </summary>
        public static void LoadOptions()
        {
            // Each read passes the current Variables value as the default, so a name absent from
            // the registry leaves the in-memory value unchanged. When the whole key is missing,
            // every setting keeps its default, but the steps after the block still run.
            Microsoft.Win32.RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch", false);
            if (key != null)
            {
                Variables.Animations = Convert.ToBoolean((string)key.GetValue("Animations", Variables.Animations.ToString()));
                Variables.BTName = (string)key.GetValue("BTName", Variables.BTName);
                Variables.BTAddress = (string)key.GetValue("BTAddress", Variables.BTAddress);
                Variables.BacklightOffAfterKeyPress = Convert.ToBoolean((string)key.GetValue("BacklightOffAfterKeyPress", Variables.BacklightOffAfterKeyPress.ToString()));
                Variables.ButtonBacklight = (string)key.GetValue("ButtonBacklight", Variables.ButtonBacklight);
                Variables.ButtonSplit = (string)key.GetValue("ButtonSplit", Variables.ButtonSplit);
                Variables.ButtonStartStop = (string)key.GetValue("ButtonStartStop", Variables.ButtonStartStop);
                Variables.HapticFeedback = Convert.ToBoolean((string)key.GetValue("HapticFeedback", Variables.HapticFeedback.ToString()));
                Variables.LapTime = Convert.ToBoolean((string)key.GetValue("LapTime", Variables.LapTime.ToString()));
                Variables.AlwaysOn = Convert.ToBoolean((string)key.GetValue("AlwaysOn", Variables.AlwaysOn.ToString()));
                Variables.CSound = (string)key.GetValue("CSound", Variables.CSound);
                Variables.CVibrate = Convert.ToBoolean((string)key.GetValue("CVibrate", Variables.CVibrate.ToString()));
                Variables.CSoundPlay = Convert.ToBoolean((string)key.GetValue("CSoundPlay", Variables.CSoundPlay.ToString()));
                // These values are unboxed directly as int, so they must be stored as numbers, as
                // SaveOptions does; a string under one of these names throws InvalidCastException.
                Variables.AutoSplitUnit = (int)key.GetValue("AutoSplitUnit", Variables.AutoSplitUnit);
                Variables.AutoSplitInt = (int)key.GetValue("AutoSplitInt", Variables.AutoSplitInt);
                Variables.MetricUnits = Convert.ToBoolean((string)key.GetValue("MetricUnits", Variables.MetricUnits.ToString()));
                Variables.Language = (string)key.GetValue("Language", Variables.Language);
                Variables.Skin = (string)key.GetValue("Skin", Variables.Skin);
                Variables.Baudrate = (int)key.GetValue("Baudrate", Variables.Baudrate);
                Variables.COMPort = (string)key.GetValue("COMPort", Variables.COMPort);
                Variables.LastFolder = (string)key.GetValue("LastFolder", Variables.LastFolder);
                Variables.GPSOn = Convert.ToBoolean((string)key.GetValue("GPSOn", Variables.GPSOn.ToString()));
                Variables.GPSDriver = (int)key.GetValue("GPSDriver", Variables.GPSDriver);
                Variables.GCSave = Convert.ToBoolean((string)key.GetValue("GCSave", Variables.GCSave.ToString()));
                key.Close();
            }
            // This runs after the registry block, so it takes effect whether or not the key
            // exists.
            ACtrls.AHaptic.Enabled = Variables.HapticFeedback;
            // With GPS on and driver setting 3, a Bluetooth radio object is created only while
            // none exists yet. If that radio is off, it is switched on and DisableBTAfterExit
            // records that this call turned it on.
            if ((Variables.GPSOn) && (Variables.GPSDriver == 3) && (Variables.BT == null))
            {
                Variables.BT = new Microsoft.WindowsMobile.SharedSource.Bluetooth.BluetoothRadio();
                if (Variables.BT.BluetoothRadioMode == Microsoft.WindowsMobile.SharedSource.Bluetooth.BluetoothRadioMode.Off)
                {
                    Variables.BT.BluetoothRadioMode = Microsoft.WindowsMobile.SharedSource.Bluetooth.BluetoothRadioMode.On;
                    Variables.DisableBTAfterExit = true;
                }
            }
            if (Variables.GPSOn)
            {
                // Baud rate, port and Bluetooth details are set before Start is called. Each
                // LoadOptions call with GPSOn replaces Variables.gps with a fresh instance.
                Variables.gps = new MyGPS();
                Variables.gps.BaudRate = FormatBaudrates(Variables.Baudrate);
                Variables.gps.BaudRateInt = Variables.Baudrate;
                Variables.gps.ComPort = Variables.COMPort;
                Variables.gps.BTAddress = Variables.BTAddress;
                Variables.gps.BTName = Variables.BTName;
                Variables.gps.Start();
            }
            //Load Language File
            LoadLanguage("english");
            // English is loaded first and the chosen language is read over it, so any id missing
            // from the chosen file keeps its English text.
            if (Variables.Language != "english") LoadLanguage(Variables.Language);
        }

        /// <summary>
        /// Loads a language file
        /// </summary>
        public static void LoadLanguage(string lang)
        {
            // A missing file is skipped and leaves Variables.Languages as it was. The file is read
            // with Encoding.Default, the system's current code page.
            if (File.Exists(StartupPath + "\\lang\\" + lang + ".txt"))
            {
                int langid = -1;
                StreamReader sr = new StreamReader(StartupPath + "\\lang\\" + lang + ".txt", Encoding.Default);
                string line = "";
                while ((line = sr.ReadLine()) != null)
                {
                    // A line without a key before an '=' is passed over.
                    if (line.IndexOf('=') > 0)
                    {
                        langid = -1;
                        // Splitting on '=' cuts off anything after a second '=' in the value.
                        string[] item = line.Split('=');
                        if (item[0] == "Creator")
                        {
                            // Escaped line breaks become real ones. The literal text \r\n is
                            // replaced before \n, so it turns into one newline rather than a
                            // leftover \r plus a newline.
                            Variables.LangCreator = item[1].Replace("\\r\\n", "\n").Replace("\\n", "\n");
                            continue;
                        }
                        // Apart from Creator, only a key made entirely of digits is used as a
                        // string id; for example "12=Start" sets entry 12. A key with any other
                        // character, including a sign, is ignored.
                        bool nonDigit = false;
                        foreach (char c in item[0])
                        {
                            if (!char.IsDigit(c))
                            {
                                nonDigit = true;
                            }
                        }
                        if (!nonDigit)
                        {
                            // A digit-only key too long for an int makes Convert.ToInt32 throw
                            // OverflowException out of LoadLanguage.
                            langid = Convert.ToInt32(item[0]);
                            if (langid >= 0)
                            {
                                Variables.Languages[langid] = item[1].Replace("\\r\\n", "\n").Replace("\\n", "\n");
                            }
                        }
                    }
                }
                sr.Close();
            }
        }


        /// <summary>
        /// Loads the colors
        /// </summary>
        public static void LoadColors()
        {
        }

        /// <summary>
        /// Converts a baud rate to the serial baud rate value
        /// </summary>
        public static GWatch.IO.Serial.BaudRates FormatBaudrates(int b)
        {
            // Maps an integer rate to the matching BaudRates member; any other value, such as
            // 14400 or 0, falls back to CBR_4800.
            if (b == 1200) return GWatch.IO.Serial.BaudRates.CBR_1200;
            else if (b == 2400) return GWatch.IO.Serial.BaudRates.CBR_2400;
            else if (b == 4800) return GWatch.IO.Serial.BaudRates.CBR_4800;
            else if (b == 9600) return GWatch.IO.Serial.BaudRates.CBR_9600;
            else if (b == 19200) return GWatch.IO.Serial.BaudRates.CBR_19200;
            else if (b == 38400) return GWatch.IO.Serial.BaudRates.CBR_38400;
            else if (b == 57600) return GWatch.IO.Serial.BaudRates.CBR_57600;
            else if (b == 115200) return GWatch.IO.Serial.BaudRates.CBR_115200;
            else return GWatch.IO.Serial.BaudRates.CBR_4800;
        }
        /// <summary>
        /// Check if the incoming value (theValue) is a double
        /// </summary>
        public static bool IsDouble(string theValue)
        {
            try
            {
                // Parsing follows the current culture's number format. An empty or non-numeric
                // string throws and yields false, while null converts to 0 and yields true.
                Convert.ToDouble(theValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
