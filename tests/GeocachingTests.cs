/*
 * Tests the geocaching page end to end: adding, editing, deleting and keeping targets in the
 * cmbGCCoors list, refusing malformed coordinates, and showing live GPS data against a target.
 * Enter drives the target form the way a user does, and each test then reads back list items,
 * positions and labels. The first test restarts AppDriver with keepSettings to check what survives
 * in the saved settings. The GPS test feeds generated fixes through Feeder before the app starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ACtrls;
using Xunit;

namespace GWatch.Tests
{
    public class GeocachingTests
    {
        static ACmbBox Targets(AppDriver app) { return app.Get<ACmbBox>("cmbGCCoors"); }

        /// <summary>Opens the entry form of the selected target, fills it as typed and taps OK.</summary>
        static void Enter(AppDriver app, int entry, string lat, string lon, string title)
        {
            // Index 0 is the placeholder item, so entering with 0 adds a new target, while a
            // higher index opens that target for editing.
            Targets(app).SelectedIndex = entry;
            // The tap adds MouseMoveTop so it hits the combo where the scrolled page shows it.
            app.Tap(Targets(app).Left + Targets(app).Width / 2, Targets(app).Top + AForm.MouseMoveTop + Targets(app).Height / 2);
            Assert.Equal("sAddCoor", app.SubPage);
            foreach (var field in new[] { Tuple.Create("txtGCLat", lat), Tuple.Create("txtGCLong", lon), Tuple.Create("txtGCTitle", title) })
            {
                // A touch outside the fields first closes the input panel, which shifts the form
                // back: frmMain unfocuses the fields on every press, so a tap from one field
                // straight into the next lands where the shifted form had it.
                app.Tap(100, 20);
                app.Tap(app.Get<ATxtBox>(field.Item1));
                app.Type(field.Item2);
            }
            app.Tap(app.Get<AButton>("btnGCOK"));
        }

        /// <summary>
        /// The list items as strings, with the placeholder first.
        /// </summary>
        static string[] Items(AppDriver app) { return Targets(app).Items.Cast<string>().ToArray(); }

        [Fact]
        public void TargetsAreAddedInBothFormsKeptOverARestartEditedAndDeletedAndBadOnesRefused()
        {
            string none;
            using (AppDriver app = new AppDriver())
            using (MessageBoxCloser messages = new MessageBoxCloser())
            {
                // The placeholder's text comes from the language table; it is read while the app
                // runs and compared again after the restarts.
                none = Variables.Languages[71];
                app.Menu(46);
                app.Tap("btnOptOK");           // the first save creates the settings key the targets go under
                app.Menu(65);
                Assert.Equal("sGeocaching", app.SubPage);
                // A comma is accepted as the decimal separator.
                Enter(app, 0, "50.12345", "8,6543", "Decimal");
                Assert.Equal("sGeocaching", app.SubPage);
                // Degrees and decimal minutes: 50 + 7.5/60 = 50.125 and 8 + 40/60 = 8.6666666667;
                // a lowercase hemisphere letter and a comma are accepted too.
                Enter(app, 0, "N 50\u00B0 07.500", "e 8\u00B0 40,000", "MinDec");
                Assert.Equal(new[] { none, "Decimal", "MinDec" }, Items(app));
                // The newly added target becomes the selected one.
                Assert.Equal(2, Targets(app).SelectedIndex);
                MyGPSPosition target = app.Get<MyGPSPosition>("GCPosition");
                Assert.Equal(50.125m, target.Latitude);
                Assert.Equal(8.6666666667m, target.Longitude);

                // Degrees and minutes without a hemisphere or degree sign are refused: exactly one
                // message appears, the form stays open, and cancelling adds nothing.
                Enter(app, 0, "50 07.5", "8.5", "Bad");
                Assert.Equal(new[] { Variables.Languages[60] }, messages.Texts);
                Assert.Equal("sAddCoor", app.SubPage);
                app.Tap(app.Get<AButton>("btnGCCancel"));
                Assert.Equal(3, Targets(app).Items.Count);
            }
            // keepSettings starts a new app over the saved settings, so the list must come back as
            // stored.
            using (AppDriver app = new AppDriver(keepSettings: true))
            {
                app.Menu(65);
                Assert.Equal(new[] { none, "Decimal", "MinDec" }, Items(app));
                // Editing replaces entry 1 in place; S and W give negative values, -(12 + 30/60) =
                // -12.5 and -(45 + 15/60) = -45.25.
                Enter(app, 1, "S 12\u00B0 30.000", "W 45\u00B0 15.000", "Edited");
                Assert.Equal(new[] { none, "Edited", "MinDec" }, Items(app));
                Assert.Equal(-12.5m, app.Get<MyGPSPosition>("GCPosition").Latitude);
                Assert.Equal(-45.25m, app.Get<MyGPSPosition>("GCPosition").Longitude);

                Targets(app).SelectedIndex = 2;
                app.Tap(Targets(app).Left + Targets(app).Width / 2, Targets(app).Top + Targets(app).Height / 2);
                // The form reopens with the stored text as typed, not as a reformatted number.
                Assert.Equal("N 50\u00B0 07.500", app.Get<ATxtBox>("txtGCLat").Text);
                app.Tap(app.Get<AButton>("btnGCDelete"));
                Assert.Equal("sGeocaching", app.SubPage);
                Assert.Equal(new[] { none, "Edited" }, Items(app));
            }
            using (AppDriver app = new AppDriver(keepSettings: true))
            {
                app.Menu(65);
                Assert.Equal(new[] { none, "Edited" }, Items(app));
                // Selecting an entry alone updates GCPosition.
                Targets(app).SelectedIndex = 1;
                Assert.Equal(-12.5m, app.Get<MyGPSPosition>("GCPosition").Latitude);
                app.Tap(Targets(app).Left + Targets(app).Width / 2, Targets(app).Top + Targets(app).Height / 2);
                app.Tap(app.Get<AButton>("btnGCDelete"));
            }
            using (AppDriver app = new AppDriver(keepSettings: true))
            {
                app.Menu(65);
                Assert.Equal(new[] { none }, Items(app));     // no blank target once all are deleted
            }
        }

        [Fact]
        public void WithATargetAndTheReceiverThePageShowsDistanceSpeedPositionAltitudeAndPointsTheCompass()
        {
            // Walking north-east, 2 m east and 2 m north per fix.
            List<string> rows = Enumerable.Range(0, 120).Select(i => Feeder.At(2 * i, 2 * i)).ToList();
            // The usings dispose in reverse order, so the app closes before the feeder stops.
            using (new Feeder(rows, 0.2))
            using (AppDriver app = new AppDriver(beforeStart: GpsTests.ComPortGps))
            {
                app.Menu(65);
                Enter(app, 0, "50.12", "8.69", "Cache");
                // The speed label stays empty until fixes arrive, and the wait bounds how long the
                // test polls for them.
                AppDriver.WaitUntil(() => app.Get<ALabel>("lblGCSpeed").Text != "", 8000);

                MyGPSPosition fix = app.Get<MyGPSPosition>("LastGCPosition");
                MyGPSPosition target = new MyGPSPosition { Latitude = 50.12m, Longitude = 8.69m };
                // CalculateDistance in kilometers times 1000 gives metres for FormatDistance,
                // which prints this range in km.
                Assert.Equal(Functions.FormatDistance(MyGPS.CalculateDistance(fix, target, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000), app.Get<ALabel>("lblGCDistance").Text);
                Assert.EndsWith(" km", app.Get<ALabel>("lblGCDistance").Text);
                Assert.EndsWith(" km/h", app.Get<ALabel>("lblGCSpeed").Text);
                Assert.Equal("Alt.: 112 m", app.Get<ALabel>("lblGCAlt").Text);
                string pos = app.Get<ALabel>("lblGCCurPos").Text;
                Assert.StartsWith("N ", pos);
                // The position text must hold the hemisphere letters and the same converted values
                // as the last fix.
                Assert.Contains(Variables.gps.ConvertToString(fix.Latitude), pos);
                Assert.Contains("E ", pos);
                Assert.Contains(Variables.gps.ConvertToString(fix.Longitude), pos);

                ACompass compass = app.Get<ACompass>("cmpGC");
                // The target bearing matches CalculateBearing to six places and lies between 20
                // and 30 degrees, while the heading of a north-east walk lies near 45.
                Assert.Equal((double)Variables.gps.CalculateBearing(fix, target), compass.Bearing_Target, 6);
                Assert.InRange(compass.Bearing_Target, 20, 30);
                Assert.InRange(compass.Bearing, 40, 50);
            }
        }

        [Theory]
        [InlineData("abc", "8.5")]
        [InlineData("50.1", "N 8\u00B0 30.000")]       // a latitude hemisphere for the longitude
        [InlineData("N 50\u00B0 1\u00B0 2", "8.5")]     // two degree signs
        public void TheTargetFormRefusesBadCoordinatesWithAMessage(string lat, string lon)
        {
            // Each bad pair must raise exactly the one message, keep the form open and leave only
            // the placeholder in the list.
            using (AppDriver app = new AppDriver())
            using (MessageBoxCloser messages = new MessageBoxCloser())
            {
                app.Menu(65);
                Enter(app, 0, lat, lon, "Bad");
                Assert.Equal(new[] { Variables.Languages[60] }, messages.Texts);
                Assert.Equal("sAddCoor", app.SubPage);
                Assert.Single(Targets(app).Items);
            }
        }
    }
}
