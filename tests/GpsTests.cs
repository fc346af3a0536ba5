/*
 * Drives the running app through AppDriver while a Feeder plays rows of a track every 0.2 s for
 * the receiver to read. The tests check how the GPS settings, the live fix, stopwatch distance,
 * auto-splits and the recorded session file follow from that track. Settings and the shared
 * receiver (Variables.gps) live in static Variables, so each test sets them either in a
 * beforeStart callback or on the options page before tapping OK. ComPortGps and Records are shared
 * with SessionsTests. The NMEA parser, the distance and bearing maths and the receiver's start and
 * stop states are also tested on their own, without the app.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ACtrls;
using GWatch.IO.Serial.GPS;
using Xunit;

namespace GWatch.Tests
{
    public class GpsTests
    {
        /// <summary>
        /// The tests read the receiver's state from which of btnGPS_off, btnGPS_search and
        /// btnGPS_on is visible.
        /// </summary>
        static bool Shown(AppDriver app, string button) { return app.Get<AButton>(button).Visible; }

        /// <summary>GPS on with the COM-port driver on COM1: at 4800, as the options store it.</summary>
        internal static void ComPortGps()
        {
            // These must be set before the app reads its settings, so tests pass this method as
            // beforeStart; Baudrate is the number itself, while the options page picks it from
            // cmbBaud by index.
            Variables.GPSOn = true; Variables.GPSDriver = 1; Variables.COMPort = "COM1:"; Variables.Baudrate = 4800;
        }

        /// <summary>The decrypted records of a session file, split at ';'.</summary>
        internal static List<string[]> Records(string file)
        {
            // Each line of the file is one record; an empty file gives an empty list.
            List<string[]> records = new List<string[]>();
            // FileShare.ReadWrite lets the file be read while the app may still hold it open for
            // writing during a run.
            using (StreamReader r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                for (string line; (line = r.ReadLine()) != null; )
                    records.Add(Crypto.decrypt3des(line, Variables.KeySeed).Split(';'));
            // Fields are split as written, so a record ending in ';' has a trailing empty field;
            // field 1 is the action name, such as "Pos".
            return records;
        }

        /// <summary>
        /// Runs once per index of cmbGPSOptions; only driver 1 also needs the COM port and the baud
        /// rate chosen.
        /// </summary>
        [Theory]
        [InlineData(1)] // NMEA from COM1: at 4800
        [InlineData(0)] // the GPS Intermediate Driver, which reads COM1: too
        public void OptionsSwitchTheReceiverOnAndTheGpsPageShowsItsFix(int driver)
        {
            // No fix (0,0) for the first two seconds, then the fix of the track.
            List<string> rows = Feeder.Repeat("0;0;0", 12).Concat(Feeder.Repeat(Feeder.At(0, 0), 100)).ToList();
            // The app starts with default settings here and GPS is switched on through the options
            // page, not through Variables.
            using (AppDriver app = new AppDriver())
            {
                // With default settings GPS is off, so the off button shows before anything is
                // changed.
                Assert.True(Shown(app, "btnGPS_off"));
                // Opens the options page, then taps the right arrow until the GPS subpage is
                // current.
                app.Menu(46);
                while (app.SubPage != "subGPSOptions") app.Tap("btnOptRight");
                // chkGPS switches GPS on, and cmbGPSOptions then picks the driver by its index.
                app.Tap("chkGPS");
                app.Select("cmbGPSOptions", driver);
                // Index 1 of cmbCOM and index 2 of cmbBaud give the same COM1: at 4800 that
                // ComPortGps sets directly.
                if (driver == 1) { app.Select("cmbCOM", 1); app.Select("cmbBaud", 2); }
                // The feed starts only now, so its 12 no-fix rows (12 × 0.2 s = 2.4 s) play while
                // OK starts the receiver.
                using (new Feeder(rows, 0.2))
                {
                    // OK saves the options, starts the receiver and returns to the menu.
                    app.Tap("btnOptOK");
                    Assert.Equal("pMenu", app.Page);
                    app.Menu(43);
                    // The search button must appear within 3 s while rows report no fix, then the
                    // on button within 5 s once fix rows arrive; waiting in this order checks that
                    // the state passes through searching.
                    AppDriver.WaitUntil(() => Shown(app, "btnGPS_search"), 3000);
                    AppDriver.WaitUntil(() => Shown(app, "btnGPS_on"), 5000);

                    // The on button opens the GPS status subpage.
                    app.Tap("btnGPS_on");
                    Assert.Equal("sGPS", app.SubPage);
                    // Waiting for a non-empty PDOP label gives the page time to take a fix row
                    // before all the labels are compared.
                    AppDriver.WaitUntil(() => app.Get<ALabel>("lblPDOP").Text != "", 3000);
                    Assert.Equal("GPS status: Running", app.Get<ALabel>("lblGPSstatus").Text);
                    // Positions show a hemisphere letter, zero-padded degrees and minutes with
                    // three decimals; altitude shows in whole metres and DOP values with two
                    // decimals.
                    Assert.Equal("Longitude: E 008\u00B0 40.928", app.Get<ALabel>("lblLongitude").Text);
                    Assert.Equal("Latitude: N 50\u00B0 06.655", app.Get<ALabel>("lblLatitude").Text);
                    Assert.Equal("Altitude: 112 m", app.Get<ALabel>("lblAltitude").Text);
                    Assert.Equal("Satellites: 8", app.Get<ALabel>("lblValidSats").Text);
                    Assert.Equal("HDOP: 0.90", app.Get<ALabel>("lblHDOP").Text);
                    Assert.Equal("VDOP: 1.30", app.Get<ALabel>("lblVDOP").Text);
                    Assert.Equal("PDOP: 1.60", app.Get<ALabel>("lblPDOP").Text);
                }
            }
        }

        [Fact]
        public void ARunningStopwatchTakesDistanceSpeedAltitudeAndPositionsFromTheTrackAndSplitsBackAtTheStart()
        {
            // Clears stored session files before and after, so the test neither finds earlier runs
            // nor leaves its own behind.
            AppDriver.ClearFiles();
            // At the start for 7 s, 100 m east for 3 s, back at the start for 5 s: each stay spans a
            // 2-second update tick, so the round trip arms and then fires the back-at-start split.
            // Then 500 m north, walked while the stopwatch is stopped.
            List<string> rows = Feeder.Repeat(Feeder.At(0, 0), 35).Concat(Feeder.Repeat(Feeder.At(100, 0, 130), 15))
                .Concat(Feeder.Repeat(Feeder.At(0, 0), 25)).Concat(Feeder.Repeat(Feeder.At(0, 500), 100)).ToList();
            // Timing of the rows: 35 × 0.2 s = 7 s, 15 × 0.2 s = 3 s, 25 × 0.2 s = 5 s, then 100
            // rows = 20 s; the third argument of the east point is an altitude of 130, which the
            // first Pos record shows later.
            using (new Feeder(rows, 0.2))
            using (AppDriver app = new AppDriver(beforeStart: () => { ComPortGps(); Variables.AutoSplitUnit = 6; Variables.AutoSplitInt = 1; }))
            {
                // The on button means the receiver has a fix before the stopwatch starts, so the
                // lap begins at the start point.
                AppDriver.WaitUntil(() => Shown(app, "btnGPS_on"), 4000);
                app.Tap("btnStart");
                // The stopwatch's SplitDistances field is read by reflection; the same ArrayList
                // is then watched as splits are added to it.
                object sw = app.Get<System.Collections.ArrayList>("StopwatchArrayList")[0];
                System.Collections.ArrayList splits = (System.Collections.ArrayList)sw.GetType().GetField("SplitDistances").GetValue(sw);
                // 100 m out and 100 m back make about 200 m; the 195–205 range absorbs the error
                // of the sampled track.
                AppDriver.WaitUntil(() => splits.Count == 1, 14000);
                Assert.InRange((decimal)splits[0], 195m, 205m);     // the lap holds the way back
                Assert.Equal(2, app.Pages.CurrentSubpage.Movable.Count); // the lap row of the split

                // The total distance must match the lap, since the whole track so far is this one
                // round trip.
                Assert.InRange(app.Get<decimal>("AllDistance"), 195m, 205m);
                // The pump lets the display take the distance before lblDistance is read; the
                // number is parsed in the current culture, like the label text.
                AppDriver.Pump(100);
                string distance = app.Get<ALabel>("lblDistance").Text;
                Assert.EndsWith(" m", distance);
                Assert.InRange(decimal.Parse(distance.Replace(" m", ""), CultureInfo.CurrentCulture), 195m, 205m);
                Assert.EndsWith(" km/h", app.Get<ALabel>("lblSpeed").Text);
                // The altitude ends in 112 m because the stopwatch is back at the start point,
                // which shows 112 m on the GPS page as well.
                Assert.EndsWith("112 m", app.Get<ALabel>("lblAlt").Text);

                app.Tap("btnStop");
                // Only the Pos records are kept: pos[0] is the turn point 100 m east and pos[1]
                // the point back at the start.
                List<string[]> pos = Records(app.Get<WriteEngine>("Writer").FileName).Where(r => r[1] == "Pos").ToList();
                Assert.Equal(2, pos.Count);
                // Field 3 of the record must equal field 1 of the Feeder row to five decimals, and
                // field 4 must equal the altitude of 130 given to Feeder.At.
                Assert.Equal(double.Parse(Feeder.At(100, 0, 130).Split(';')[1], CultureInfo.InvariantCulture), double.Parse(pos[0][3], CultureInfo.InvariantCulture), 5);
                Assert.Equal(130m, decimal.Parse(pos[0][4], CultureInfo.InvariantCulture));
                // Field 2 of the second record is the start latitude to six decimals; field 6 must
                // grow, so the records are written in time order.
                Assert.Equal(Feeder.Lat, (double)decimal.Parse(pos[1][2], CultureInfo.InvariantCulture), 6);
                Assert.True(long.Parse(pos[1][6]) > long.Parse(pos[0][6]));

                // 0.004° of latitude is about 445 m (0.004 × 111.19 km), so the wait ends once the
                // receiver has moved most of the 500 m north while the stopwatch is stopped.
                AppDriver.WaitUntil(() => Variables.gps.Latitude() > (decimal)Feeder.Lat + 0.004m, 10000);
                // Resuming after the move must not count the jump from the start to the new
                // position as walked distance.
                app.Tap("btnResume");
                // 4.5 s spans two of the 2-second update ticks, so any distance the jump added
                // would have shown by now.
                AppDriver.Pump(4500);
                Assert.InRange(app.Get<decimal>("AllDistance"), 195m, 205m);   // nothing walked while stopped
            }
            AppDriver.ClearFiles();
        }

        [Fact]
        public void WithoutAFixTheLabelsStayEmptyAndBluetoothWithoutAPairedDeviceSwitchesGpsOff()
        {
            AppDriver.ClearFiles();
            // 60 no-fix rows keep the receiver running without a fix for 12 s.
            using (new Feeder(Feeder.Repeat("0;0;0", 60), 0.2))
            using (AppDriver app = new AppDriver(beforeStart: ComPortGps))
            using (MessageBoxCloser messages = new MessageBoxCloser())
            {
                // The stopwatch is started so the distance, speed and altitude labels would be
                // filled if there were a fix.
                app.Tap("btnStart");
                AppDriver.Pump(2500);
                // The receiver is running and reading rows, but the 0;0;0 rows give no position,
                // so it stays on searching and the labels stay empty.
                Assert.Equal(MyGPS.GPSStates.Running, Variables.gps.Status());
                Assert.True(Shown(app, "btnGPS_search"));
                Assert.Equal("", app.Get<ALabel>("lblDistance").Text);
                Assert.Equal("", app.Get<ALabel>("lblSpeed").Text);
                Assert.Equal("", app.Get<ALabel>("lblAlt").Text);

                app.Menu(46);
                while (app.SubPage != "subGPSOptions") app.Tap("btnOptRight");
                // Index 3 is the choice whose receiver carries a BTAddress in the next test; with
                // no paired device it shows one message at once, language text 76.
                app.Select("cmbGPSOptions", 3);
                Assert.Equal(new[] { Variables.Languages[76] }, messages.Texts);
                app.Tap("btnOptOK");
                // After OK, GPS is off, the driver falls back to 0 and the shared receiver is
                // dropped.
                Assert.False(Variables.GPSOn);
                Assert.Equal(0, Variables.GPSDriver);
                Assert.Null(Variables.gps);
                app.Menu(43);
                // Pumping just over 2 s lets the page refresh before the off button and the empty
                // labels are checked.
                AppDriver.Pump(2200);
                Assert.True(Shown(app, "btnGPS_off"));
                Assert.Equal("", app.Get<ALabel>("lblAlt").Text);
                Assert.Equal("", app.Get<ALabel>("lblDistance").Text);
            }
            AppDriver.ClearFiles();
        }

        [Fact]
        public void ChoosingAnotherPairedDeviceRestartsTheBluetoothReceiverWithIt()
        {
            // Paired devices are read from subkeys of this LocalMachine key, one per address, each
            // with a "name" value.
            const string devices = @"Software\Microsoft\Bluetooth\Device";
            try
            {
                // Two pairings are written so that cmbBTDevices has two entries to choose between.
                foreach (string address in new[] { "00-0A-0B-0C-0D-01", "00-0A-0B-0C-0D-02" })
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(devices + "\\" + address))
                        key.SetValue("name", "GPS " + address);
                using (AppDriver app = new AppDriver())
                {
                    // Holds the receiver's BTAddress after each OK.
                    string[] chosen = new string[2];
                    for (int device = 0; device < 2; device++)
                    {
                        app.Menu(46);
                        while (app.SubPage != "subGPSOptions") app.Tap("btnOptRight");
                        ACmbBox paired = app.Get<ACmbBox>("cmbBTDevices");
                        // The first round switches GPS on and selects driver 3, which selects the
                        // first paired device; the second round taps near the combo's right edge,
                        // which steps it to the next device.
                        if (device == 0) { app.Tap("chkGPS"); app.Select("cmbGPSOptions", 3); }
                        else app.Tap(paired, paired.Width - 4);
                        Assert.Equal(device, paired.SelectedIndex);
                        app.Tap("btnOptOK");
                        // Variables.gps is the receiver as rebuilt by OK, so a different address
                        // shows it was restarted with the new device.
                        chosen[device] = Variables.gps.BTAddress;
                    }
                    Assert.NotEqual(chosen[0], chosen[1]);
                    // The saved setting follows the last choice.
                    Assert.Equal(Variables.BTAddress, chosen[1]);
                }
            }
            finally
            {
                // Removes the key together with both device subkeys, even when an assertion
                // failed; false means no error is raised if the key is already gone.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(devices, false);
            }
        }

        /// <summary>
        /// In every row, below is 0.1 m under reached, so the split must fire at the threshold
        /// itself and not later.
        /// </summary>
        [Theory]
        [InlineData(4, 100, "99.9", "100")]         // metres
        [InlineData(1, 1, "999.9", "1000")]         // kilometres
        [InlineData(2, 1, "1608.9", "1609")]        // miles, 1609 m each
        [InlineData(5, 100, "29.9", "30")]          // feet, 0.3048 m each rounded to whole metres
        public void AutoSplitByDistanceSplitsWhenTheLapReachesTheInterval(int unit, int interval, string below, string reached)
        {
            // No GPS is set up here; AllDistance is set directly, so the split depends only on the
            // total distance.
            using (AppDriver app = new AppDriver(beforeStart: () => { Variables.AutoSplitUnit = unit; Variables.AutoSplitInt = interval; }))
            {
                app.Tap("btnStart");
                object sw = app.Get<System.Collections.ArrayList>("StopwatchArrayList")[0];
                System.Collections.ArrayList splits = (System.Collections.ArrayList)sw.GetType().GetField("SplitDistances").GetValue(sw);
                // Just under the interval: after 300 ms of timer ticks there must still be no
                // split.
                app.Set("AllDistance", decimal.Parse(below, CultureInfo.InvariantCulture));
                AppDriver.Pump(300);
                Assert.Empty(splits);
                app.Set("AllDistance", decimal.Parse(reached, CultureInfo.InvariantCulture));
                // Reaching the interval gives exactly one split, and another 300 ms must not add a
                // second split for the same lap.
                AppDriver.WaitUntil(() => splits.Count == 1, 1000);
                AppDriver.Pump(300);
                Assert.Single(splits);
            }
            AppDriver.ClearFiles();
        }

        /// <summary>
        /// Wraps an NMEA body in '$' and '*', followed by the checksum: the XOR of every character
        /// between them, written as two upper-case hex digits. For example the body "A" (0x41)
        /// gives "$A*41", and a body whose XOR is 10 ends in "*0A".
        /// </summary>
        static string Sentence(string body)
        {
            byte sum = 0;
            // The cast keeps the low 8 bits of each character, which for ASCII bodies is the whole
            // character.
            foreach (char c in body) sum ^= (byte)c;
            return "$" + body + "*" + sum.ToString("X2");
        }

        [Fact]
        public void TheNmeaParserTakesCheckedSentencesOnlyAndClearsTheFixWhenItIsLost()
        {
            NmeaParser p = new NmeaParser();
            // 4807.038 N is 48 + 7.038/60 = 48.1173; 01131.000 E is 11 + 31/60 = 11.5166667, hence
            // the rounding to six places.
            Assert.True(p.Parse(Sentence("GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,")));
            Assert.Equal(48.1173m, p.Latitude);
            Assert.Equal(11.516667m, Math.Round(p.Longitude, 6));
            Assert.Equal(545.4m, p.Altitude);
            Assert.Equal(8, p.Satellites);
            Assert.Equal(0.9, p.HDOP);
            // GSA sets PDOP, HDOP and VDOP from its last three fields, so HDOP changes from GGA's
            // 0.9 to 1.3.
            Assert.True(p.Parse(Sentence("GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1")));
            Assert.Equal(new[] { 2.5, 1.3, 2.1 }, new[] { p.PDOP, p.HDOP, p.VDOP });

            // A wrong, missing or truncated checksum leaves the fix as it was.
            string south = Sentence("GNRMC,123519,A,3352.128,S,15112.558,W,022.4,084.4,230394,003.1,W");
            // Three variants are refused: the checksum replaced by 00, the checksum dropped
            // together with its '*', and the checksum cut to one digit.
            Assert.False(p.Parse(south.Substring(0, south.Length - 2) + "00"));
            Assert.False(p.Parse(south.Substring(0, south.Length - 3)));
            Assert.False(p.Parse(south.Substring(0, south.Length - 1)));
            Assert.Equal(48.1173m, p.Latitude);
            // Any talker; south and west are negative.
            Assert.True(p.Parse(south));
            Assert.Equal(-33.8688m, p.Latitude);
            Assert.Equal(-151.2093m, p.Longitude);

            // Status V in RMC marks the fix as lost: the parse succeeds, yet it zeroes the
            // position, the altitude and the satellite count.
            Assert.True(p.Parse(Sentence("GPRMC,123520,V,,,,,,,230394,,")));
            Assert.Equal(new[] { 0m, 0m, 0m }, new[] { p.Latitude, p.Longitude, p.Altitude });
            Assert.Equal(0, p.Satellites);
        }

        [Theory]
        [InlineData(0, 0, 0, 1, 111.1949, 90.0)]
        [InlineData(51.5074, -0.1278, 40.7128, -74.006, 5570.2222, 288.3297)]
        public void DistanceAndBearingOfKnownPoints(double lat1, double lon1, double lat2, double lon2, double km, double bearing)
        {
            // MyGPSPosition holds decimal coordinates, so the double inputs are converted before
            // the call.
            MyGPSPosition a = new MyGPSPosition { Latitude = (decimal)lat1, Longitude = (decimal)lon1 };
            MyGPSPosition b = new MyGPSPosition { Latitude = (decimal)lat2, Longitude = (decimal)lon2 };
            // One degree of longitude at the equator is 111.1949 km; the miles result must equal
            // the kilometres divided by 1.609344, and the second pair gives a bearing of 288.33°,
            // west of north.
            Assert.Equal(km, (double)MyGPS.CalculateDistance(a, b, Units.Kilometers), 2);
            Assert.Equal(km / 1.609344, (double)MyGPS.CalculateDistance(a, b, Units.Miles), 2);
            Assert.Equal(bearing, (double)new MyGPS().CalculateBearing(a, b), 3);
        }

        [Fact]
        public void TheReceiverIsStoppedWhenThePortIsMissingOrTheSourceEnds()
        {
            // MyGPS is built here without the app, so the driver is chosen through the shared
            // Variables.
            Variables.GPSDriver = 1;
            // Without a Feeder the port yields nothing, and the receiver must reach Stopped within
            // 3 s.
            MyGPS missing = new MyGPS { ComPort = "COM1:" };
            missing.Start();
            AppDriver.WaitUntil(() => missing.Status() == MyGPS.GPSStates.Stopped, 3000);

            // 8 rows last 1.6 s; once the feeder process exits, the receiver must notice that its
            // source has ended and stop.
            using (Feeder feeder = new Feeder(Feeder.Repeat(Feeder.At(0, 0), 8), 0.2))
            {
                MyGPS gps = new MyGPS { ComPort = "COM1:" };
                gps.Start();
                AppDriver.WaitUntil(() => gps.Status() == MyGPS.GPSStates.Running, 3000);
                Assert.Equal(Feeder.Lat, (double)gps.Latitude(), 6);
                // Waits for the feeder process to end before the stop is expected.
                feeder.Process.WaitForExit(5000);
                AppDriver.WaitUntil(() => gps.Status() == MyGPS.GPSStates.Stopped, 3000);
                // Disposing a receiver that has already stopped leaves its state at Stopped.
                gps.Dispose();
                Assert.Equal(MyGPS.GPSStates.Stopped, gps.Status());
            }
        }
    }
}
