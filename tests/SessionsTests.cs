/*
 * Checks the sessions page and its GPX and CSV exports against session files written by
 * WriteEngine. Those files come either from real stopwatch runs fed by a Feeder track or from
 * WriteSession, which writes a fixed session record by record. Files are cleared before and after
 * every test that writes them, because the page lists whatever files exist for the chosen month. A
 * session's name is its file name without extension. Exports land in the exports folder of
 * AppFolder, and each export is reported by one message box, collected by MessageBoxCloser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ACtrls;
using Xunit;

namespace GWatch.Tests
{
    public class SessionsTests
    {
        /// <summary>
        /// The items of cmbSessions as strings, in list order.
        /// </summary>
        static string[] Sessions(AppDriver app) { return app.Get<ACmbBox>("cmbSessions").Items.Cast<string>().ToArray(); }

        static string Name(string file) { return Path.GetFileNameWithoutExtension(file); }

        [Fact]
        public void TheSessionsPageListsTheRecordedRunsOfThisMonthButNotTheOneBeingRecorded()
        {
            AppDriver.ClearFiles();
            // 150 rows, each 10 m further east than the last, keep the position changing for 30 s
            // so that Pos records are written.
            List<string> rows = Enumerable.Range(0, 150).Select(i => Feeder.At(10 * i, 0)).ToList();
            using (new Feeder(rows, 0.2))
            using (AppDriver app = new AppDriver(beforeStart: GpsTests.ComPortGps))
            {
                AppDriver.WaitUntil(() => app.Get<AButton>("btnGPS_on").Visible, 4000);
                List<string> files = new List<string>();
                for (int run = 0; run < 3; run++)
                {
                    // A reset between runs, and the 1.05 s pump puts the next start in a later
                    // second; the three file names are then checked to differ.
                    if (run > 0) { app.Tap("btnReset"); AppDriver.Pump(1050); }
                    app.Tap("btnStart");
                    files.Add(app.Get<WriteEngine>("Writer").FileName);
                    // Only the first run waits for a Pos record, so at least one listed session
                    // holds a position.
                    if (run == 0)
                        AppDriver.WaitUntil(() => GpsTests.Records(files[0]).Any(r => r[1] == "Pos"), 6000);
                    // The third run is left running, so its file is still being recorded when the
                    // page opens.
                    if (run < 2) app.Tap("btnStop");
                }
                Assert.Equal(3, files.Distinct().Count());

                app.Menu(45);
                Assert.Equal("sSessions", app.SubPage);
                // The page opens on the current year and month; cmbMonth is zero-based, so month 3
                // is index 2.
                Assert.Equal(DateTime.Now.Year.ToString(), app.Get<ACmbBox>("cmbYear").Items[app.Get<ACmbBox>("cmbYear").SelectedIndex]);
                Assert.Equal(DateTime.Now.Month - 1, app.Get<ACmbBox>("cmbMonth").SelectedIndex);
                // Only the two stopped runs are listed, not the running one, and the last of them
                // is selected.
                Assert.Equal(new[] { Name(files[0]), Name(files[1]) }, Sessions(app));
                Assert.Equal(1, app.Get<ACmbBox>("cmbSessions").SelectedIndex);

                ACmbBox month = app.Get<ACmbBox>("cmbMonth");
                // A tap on the combo's left edge steps back one month: (Month + 10) % 12 is the
                // index Month − 2, wrapped; month 1 at index 0 goes to 11, and month 5 at index 4
                // goes to 3.
                app.Tap(month.Left + 4, month.Top + month.Height / 2);
                Assert.Equal((DateTime.Now.Month + 10) % 12, month.SelectedIndex);
                // A month without sessions lists a single entry, language text 57.
                Assert.Equal(new[] { Variables.Languages[57] }, Sessions(app));
            }
            AppDriver.ClearFiles();
        }

        /// <summary>
        /// A session as the stopwatch writes it: started 2024-03-15 14:25:30, two positions 111 m
        /// apart, stopped at 14:25:35, resumed at 14:25:45 and stopped after 7 s of running time;
        /// then a position stored with a comma as a device culture writes it.
        /// </summary>
        static string WriteSession(bool corrupt = false)
        {
            // WriteEngine names and opens its own file; each WriteData call adds one record, and
            // the last argument is either a time stamp or milliseconds, depending on the action.
            WriteEngine w = new WriteEngine();
            w.WriteData(1, "Start", 0, 0, 0, 0, "20240315_142530");
            w.WriteData(0, "Pos", 50.1m, 8.6m, 112.5m, 10.5, "1250");
            w.WriteData(1, "Split", 111m, 8m, 112.5m, 3000, "3000");
            w.WriteData(0, "Pos", 50.101m, 8.6m, 113m, 12, "4500");
            w.WriteData(1, "Stop", 0, 0, 113m, 111, "5000");
            w.WriteData(1, "StopTime", 111m, 80m, 113m, 0, "20240315_142535");
            w.WriteData(1, "Resume", 0, 0, 0, 0, "20240315_142545");
            w.WriteData(1, "Stop", 0, 0, 113m, 111, "7000");
            w.WriteData(1, "StopTime", 111m, 80m, 113m, 0, "20240315_142547");
            // Close ends the writer, so the extra lines below are appended after its records.
            w.Close();
            // Encrypted with the same KeySeed, so the exports read this line like any other
            // record; its commas check that decimals are taken either way.
            File.AppendAllText(w.FileName, Crypto.encrypt3des("0;Pos;50,102;8,6;113;12;17000;", Variables.KeySeed) + "\n");
            // An unencrypted line that the GPX test expects to be reported.
            if (corrupt) File.AppendAllText(w.FileName, "not a record\n");
            return w.FileName;
        }

        [Fact]
        public void GpxAndCsvExportsWriteTheRecordsOfTheSelectedSession()
        {
            AppDriver.ClearFiles();
            string name = Name(WriteSession());
            using (AppDriver app = new AppDriver())
            using (MessageBoxCloser messages = new MessageBoxCloser())
            {
                app.Menu(45);
                Assert.Equal(new[] { name }, Sessions(app));

                app.Tap("btnGPX");
                string gpx = Path.Combine(AppDriver.AppFolder, "exports", name + ".gpx");
                Assert.Single(messages.Texts);
                Assert.StartsWith(Variables.Languages[62] + ":", messages.Texts[0]);
                Assert.EndsWith(name + ".gpx", messages.Texts[0]);
                XNamespace ns = "http://www.topografix.com/GPX/1/1";
                // The GPX 1.1 namespace is needed to find the trkpt elements; each Pos record
                // becomes one point, and the comma record is written with dots.
                XElement[] points = XDocument.Load(gpx).Descendants(ns + "trkpt").ToArray();
                Assert.Equal(new[] { "50.1", "50.101", "50.102" }, points.Select(p => (string)p.Attribute("lat")));
                Assert.Equal(new[] { "8.6", "8.6", "8.6" }, points.Select(p => (string)p.Attribute("lon")));
                Assert.Equal(new[] { "112.5", "113", "113" }, points.Select(p => (string)p.Element(ns + "ele")));
                DateTime start = new DateTime(2024, 3, 15, 14, 25, 30, DateTimeKind.Local);
                // Each time is the start stamp plus the Pos record's milliseconds, written in UTC
                // with milliseconds, so the expected values are converted from local time in the
                // same way.
                Assert.Equal(new[] { start.AddMilliseconds(1250), start.AddMilliseconds(4500), start.AddSeconds(17) }.Select(t => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")),
                    points.Select(p => (string)p.Element(ns + "time")));

                app.Tap("btnCSV");
                Assert.Equal(2, messages.Texts.Count);
                Assert.EndsWith(name + ".csv", messages.Texts[1]);
                // The CSV has a header row, then one row per record in file order.
                string[][] csv = File.ReadAllLines(Path.Combine(AppDriver.AppFolder, "exports", name + ".csv")).Select(l => l.Split(';')).ToArray();
                Assert.Equal("Stopwatch ID;Action;Longitude;Latitude;Altitude;Speed;Distance;Timestamp;Milliseconds;", string.Join(";", csv[0]));
                Assert.Equal(new[] { "Start", "Pos", "Split", "Pos", "Stop", "StopTime", "Resume", "Stop", "StopTime", "Pos" }, csv.Skip(1).Select(r => r[1]));
                // Each Stop row is stamped when its StopTime row is, the pause before the second included.
                Assert.Equal(csv[6][7], csv[5][7]);
                Assert.Equal(csv[9][7], csv[8][7]);
                // Rows put longitude before latitude, the reverse of WriteData's order; the first
                // Pos has no distance, and the second has 0.111, the 111 m between the two points
                // in kilometres.
                Assert.Equal(new[] { "0", "Pos", "8.6", "50.1", "112.5", "10.5", "" }, csv[2].Take(7));
                Assert.Equal(new[] { "0", "Pos", "8.6", "50.101", "113", "12", "0.111" }, csv[4].Take(7));
                // The Milliseconds column keeps the value written for the record.
                Assert.Equal("4500", csv[4][8]);
            }
            AppDriver.ClearFiles();
        }

        [Fact]
        public void TheGpxExportOfADamagedSessionReportsTheFailure()
        {
            AppDriver.ClearFiles();
            string name = Name(WriteSession(corrupt: true));
            using (AppDriver app = new AppDriver())
            using (MessageBoxCloser messages = new MessageBoxCloser())
            {
                app.Menu(45);
                // The export stops at the unreadable line: one message, language text 63, ending
                // with the line itself, and the page stays on the sessions subpage.
                app.Tap("btnGPX");
                Assert.Single(messages.Texts);
                Assert.All(messages.Texts, t => Assert.StartsWith(Variables.Languages[63] + ":", t));
                Assert.All(messages.Texts, t => Assert.EndsWith("line: not a record", t));
                Assert.Equal("sSessions", app.SubPage);
            }
            AppDriver.ClearFiles();
        }

        /// <summary>
        /// Both buttons leave the sessions subpage for the menu page.
        /// </summary>
        [Theory]
        [InlineData("btnSessionOK")]
        [InlineData("btnSessionCancel")]
        public void OkAndCancelReturnToTheMenu(string button)
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(45);
                Assert.Equal("sSessions", app.SubPage);
                app.Tap(button);
                Assert.Equal("pMenu", app.Page);
            }
        }
    }
}
