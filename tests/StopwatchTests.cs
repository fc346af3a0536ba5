/*
 * Drives the stopwatch and countdown screens end to end through AppDriver taps, presses and timed
 * pumping, then checks the StopWatch and CountDown objects the form holds, the labels it shows and
 * the session log its WriteEngine writes. Two helpers read shared app state: Current resolves the
 * selected stopwatch from the StopwatchCurrent index, and SessionLines decrypts the writer's
 * current file. The last three tests call StopWatch, CountDown and Functions directly with fixed
 * timestamps or values, so their arithmetic can be checked exactly instead of within timer
 * tolerances.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using ACtrls;
using Xunit;

namespace GWatch.Tests
{
    public class StopwatchTests
    {
        /// <summary>
        /// StopwatchCurrent is an index into the form's StopwatchArrayList, so the lookup is
        /// repeated whenever the selection may have changed.
        /// </summary>
        static StopWatch Current(AppDriver app)
        {
            return (StopWatch)app.Form.StopwatchArrayList[app.Get<int>("StopwatchCurrent")];
        }

        static string[] SessionLines(AppDriver app)
        {
            string file = ((WriteEngine)app.Get<WriteEngine>("Writer")).FileName;
            ArrayList lines = new ArrayList();
            // FileShare.ReadWrite lets the log be opened while the app's writer may still hold it
            // open.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(fs))
            {
                string l;
                // Empty lines are skipped; every other line is one encrypted record, decrypted
                // with Variables.KeySeed.
                while ((l = r.ReadLine()) != null)
                    if (l.Length > 0) lines.Add(Crypto.decrypt3des(l, Variables.KeySeed));
            }
            return (string[])lines.ToArray(typeof(string));
        }

        [Fact]
        public void StartSplitStopResumeAndReset()
        {
            using (AppDriver app = new AppDriver())
            {
                // Starting adds exactly one movable row to the current subpage.
                app.Tap("btnStart");
                Assert.True(Current(app).Running);
                Assert.Single(app.Pages.CurrentSubpage.Movable);
                AppDriver.Pump(300);
                // A split appends an ALaptime as the second movable entry, after the row created
                // at start.
                app.Tap("btnSplit");
                Assert.Equal(2, app.Pages.CurrentSubpage.Movable.Count);
                Assert.IsType<ALaptime>(app.Pages.CurrentSubpage.Movable[1]);
                AppDriver.Pump(300);
                app.Tap("btnStop");
                StopWatch sw = Current(app);
                Assert.False(sw.Running);
                // Once stopped, the big label shows the formatted total time.
                Assert.Equal(Functions.FormatTime(sw.GetTotalTime()), app.Get<ALabel>("lblTime").Text);
                Assert.True(app.ScreenIsCurrent());
                long stopped = sw.GetTotalTime();
                AppDriver.Pump(300);
                // While stopped, pumping 300 ms must leave the total unchanged.
                Assert.Equal(stopped, sw.GetTotalTime());

                app.Tap("btnResume");
                Assert.True(sw.Running);
                AppDriver.Pump(300);
                app.Tap("btnStop");
                // Only the 300 ms run after Resume may be added; the range leaves room for timer
                // slack.
                Assert.InRange(sw.GetTotalTime() - stopped, 250, 1500);
                // Reset clears the Started flag, all rows and the label, and btnStart must be
                // reachable again.
                app.Tap("btnReset");
                Assert.False(Current(app).Started);
                Assert.Empty(app.Pages.CurrentSubpage.Movable);
                Assert.Equal("00:00.000", app.Get<ALabel>("lblTime").Text);
                app.Find("btnStart");
                Assert.True(app.ScreenIsCurrent());
            }
        }

        [Fact]
        public void WithLapTimeOnTheBigLabelShowsTheCurrentLap()
        {
            // LapTime is set before the form is built, so the big label shows the running lap
            // instead of the total.
            using (AppDriver app = new AppDriver(beforeStart: () => Variables.LapTime = true))
            {
                app.Tap("btnStart");
                AppDriver.Pump(600);
                app.Tap("btnSplit");
                AppDriver.Pump(200);
                app.Tap("btnStop");
                StopWatch sw = Current(app);
                // With one split, SplitTimes.Count is 1 and GetSplitTime(1) is the lap after that
                // split, about 200 ms here.
                Assert.Equal(Functions.FormatTime(sw.GetSplitTime(sw.SplitTimes.Count)), app.Get<ALabel>("lblTime").Text);
                // The current lap (about 200 ms) must be well below the total (about 800 ms) minus
                // 400.
                Assert.True(sw.GetSplitTime(1) < sw.GetTotalTime() - 400);
            }
        }

        [Fact]
        public void OverviewAddsStartsStopsSplitsResetsDeletesAndOpensStopwatches()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Tap("lblActiveStopwatch");
                Assert.Equal("sSWOverview", app.SubPage);
                // The app starts with one stopwatch, so two adds give three.
                app.Tap("btnSWAddAdd");
                app.Tap("btnSWAddAdd");
                Assert.Equal(3, app.Form.StopwatchArrayList.Count);
                Assert.Equal(3, app.Pages.CurrentSubpage.Movable.Count);
                AControl first = (AControl)app.Pages.CurrentSubpage.Movable[0];
                // Rows are hit by x position: 30 opens, 120 starts, stops or resumes, 180 splits
                // or resets, 230 deletes.
                app.Tap(180, first.Top + first.Height / 2);    // reset before any start: no log yet
                Assert.False(((StopWatch)app.Form.StopwatchArrayList[0]).Started);

                app.Tap("btnSWAddStart");
                foreach (StopWatch s in app.Form.StopwatchArrayList) Assert.True(s.Running);
                app.Tap("btnSWAddStop");
                foreach (StopWatch s in app.Form.StopwatchArrayList) Assert.False(s.Running);

                AControl row = (AControl)app.Pages.CurrentSubpage.Movable[1];
                StopWatch second = (StopWatch)app.Form.StopwatchArrayList[1];
                int y = row.Top + row.Height / 2;
                app.Tap(120, y);               // resume the second one
                Assert.True(second.Running);
                app.Tap(180, y);               // split it
                Assert.Single(second.SplitTimes);
                app.Tap(120, y);               // stop it
                Assert.False(second.Running);
                app.Tap(180, y);               // reset it
                Assert.False(((StopWatch)app.Form.StopwatchArrayList[1]).Started);

                app.Tap(230, y);               // delete it
                // A deleted stopwatch stays in StopwatchArrayList with Deleted set but loses its
                // row, so three stopwatches leave two rows and Movable[1] now belongs to the
                // third.
                Assert.True(((StopWatch)app.Form.StopwatchArrayList[1]).Deleted);
                Assert.Equal(2, app.Pages.CurrentSubpage.Movable.Count);
                app.Tap("btnSWAddStart");
                Assert.False(((StopWatch)app.Form.StopwatchArrayList[1]).Running);  // start all skips it

                row = (AControl)app.Pages.CurrentSubpage.Movable[1];
                // Opening the remaining second row selects list index 2, shown as "3/3".
                app.Tap(30, row.Top + row.Height / 2);
                Assert.Equal("sStopWatch", app.SubPage);
                Assert.Equal(2, app.Get<int>("StopwatchCurrent"));
                Assert.Equal("3/3", app.Get<ALabel>("lblActiveStopwatch").Text);
            }
        }

        [Fact]
        public void AutoSplitByTimeAddsLaps()
        {
            // With AutoSplitInt 1 and AutoSplitUnit 3 a split is added about every second, as the
            // first lap's range of 1000 to 1300 ms checks.
            using (AppDriver app = new AppDriver(beforeStart: () => { Variables.AutoSplitInt = 1; Variables.AutoSplitUnit = 3; }))
            {
                app.Tap("btnStart");
                AppDriver.WaitUntil(() => Current(app).SplitTimes.Count >= 2, 5000);
                Assert.InRange((long)Current(app).SplitTimes[0], 1000, 1300);
                // The start row plus at least two laps.
                Assert.True(app.Pages.CurrentSubpage.Movable.Count >= 3);
            }
        }

        [Fact]
        public void ARunWritesASessionFileTheExportsCanRead()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Tap("lblActiveStopwatch");
                app.Tap("btnSWAddAdd");        // a second stopwatch, never started
                AControl first = (AControl)app.Pages.CurrentSubpage.Movable[0];
                // Opening the first row makes stopwatch 1 current, so every record below names it
                // in field 0.
                app.Tap(30, first.Top + first.Height / 2);
                app.Tap("btnStart");
                AppDriver.Pump(200);
                app.Tap("btnSplit");
                app.Tap("btnStop");
                string file = app.Get<WriteEngine>("Writer").FileName;
                // Backslashes are replaced so the directory compares correctly where '/' is the
                // separator.
                Assert.Equal(Path.GetFullPath(Path.Combine(AppDriver.AppFolder, "sessions")), Path.GetFullPath(Path.GetDirectoryName(file.Replace('\\', '/'))));
                string[] lines = SessionLines(app);
                // One record each for start, split, stop and the closing StopTime, each with eight
                // ';' fields and an empty last field.
                Assert.Equal(4, lines.Length);
                string[] actions = { "Start", "Split", "Stop", "StopTime" };
                for (int i = 0; i < 4; i++)
                {
                    string[] f = lines[i].Split(';');
                    Assert.Equal(8, f.Length);
                    Assert.Equal("1", f[0]);
                    Assert.Equal(actions[i], f[1]);
                    Assert.Equal("", f[7]);
                }
                // Field 6 is a date-time stamp on Start and StopTime but the elapsed milliseconds
                // on Split, about 200 here.
                Assert.Matches(@"^\d{8}_\d{6}$", lines[0].Split(';')[6]);
                Assert.Matches(@"^\d{8}_\d{6}$", lines[3].Split(';')[6]);
                Assert.InRange(long.Parse(lines[1].Split(';')[6]), 150, 2000);
            }
        }

        [Fact]
        public void ExitWhileAStopwatchRunsStopsAndLogsIt()
        {
            // No using block: the exit command disposes the form, and the log is read after that,
            // before Dispose.
            AppDriver app = new AppDriver();
            app.Tap("btnStart");
            AppDriver.Pump(200);
            WriteEngine writer = app.Get<WriteEngine>("Writer");
            string file = writer.FileName;
            // This menu command closes the form, as the IsDisposed check confirms.
            app.Menu(42);
            Assert.True(app.Form.IsDisposed);
            Assert.False(Current(app).Running);
            ArrayList actions = new ArrayList();
            foreach (string l in File.ReadAllLines(file))
                actions.Add(Crypto.decrypt3des(l, Variables.KeySeed).Split(';')[1]);
            // Exiting while running appends Stop and StopTime after Start.
            Assert.Equal(new object[] { "Start", "Stop", "StopTime" }, actions.ToArray());
            app.Dispose();
        }

        [Fact]
        public void CountdownIsSetWithTheRowsRunsAndRaisesTheAlarm()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(44);
                Assert.Equal("sCountDown", app.SubPage);
                CountDown cd = (CountDown)app.Form.CountdownArrayList[0];
                AControl sec = app.Find("udSecond"), min = app.Find("udMinute"), hour = app.Find("udHour");
                // On an up-down control, a tap 200 px from the left adds one unit and 20 px
                // removes one; hour up then down and minute up leave 60000 ms.
                app.Tap(hour.Left + 200, hour.Top + 10);
                app.Tap(hour.Left + 20, hour.Top + 10);
                app.Tap(min.Left + 200, min.Top + 10);
                Assert.Equal(60000, cd.Time);
                app.Press(sec.Left + 200, sec.Top + 10);    // held: repeats after 800 ms
                AppDriver.Pump(1200);
                app.Release(sec.Left + 200, sec.Top + 10);
                // The held press repeats after 800 ms, so 1200 ms of pumping adds a few seconds on
                // top of 60000.
                Assert.InRange(cd.Time, 63000, 70000);
                app.Press(min.Left + 20, min.Top + 10);
                app.Release(min.Left + 20, min.Top + 10);
                // One minute-down tap removes 60000 ms, leaving 3000 to 10000.
                Assert.InRange(cd.Time, 3000, 10000);
                Assert.Equal(Functions.FormatCountdownTime(cd.Time), app.Get<ALabel>("lblCTTime").Text);

                app.Tap("btnCTStart");
                Assert.True(cd.Running);
                AppDriver.Pump(1100);
                app.Tap("btnCTStop");
                Assert.False(cd.Running);
                long left = cd.Time;
                AppDriver.Pump(1100);
                // A stopped countdown must not move while time passes.
                Assert.Equal(left, cd.Time);

                // 1500 ms remain, so the alarm fires soon after starting from the overview.
                cd.Time = 1500;
                app.Tap("lblActiveCT");        // another page is showing when the time is over
                Assert.Equal("sCTOverview", app.SubPage);
                app.Tap("btnCTAddStart");
                // On time over the app switches back to sCountDown and plays the sound; 8000 ms
                // bounds the wait.
                AppDriver.WaitUntil(() => app.SubPage == "sCountDown" && Variables.SndPlayer.Playing(), 8000);
                Assert.Equal(0, cd.Time);
                Assert.True(AHaptic.PatternActive);
                // Stopping silences both the sound and the haptic pattern.
                app.Tap("btnCTStop");
                Assert.False(Variables.SndPlayer.Playing());
                Assert.False(AHaptic.PatternActive);
                app.Find("btnCTStart");
            }
        }

        [Fact]
        public void CountdownOverviewAddsStartsStopsDeletesAndOpens()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(44);
                app.Tap("lblActiveCT");
                app.Tap("btnCTAddAdd");
                Assert.Equal(2, app.Form.CountdownArrayList.Count);
                // Each countdown gets one minute so Start has time to run.
                foreach (CountDown c in app.Form.CountdownArrayList) c.AddMinute(1);
                app.Tap("btnCTAddStart");
                foreach (CountDown c in app.Form.CountdownArrayList) Assert.True(c.Running);
                app.Tap("btnCTAddStop");
                foreach (CountDown c in app.Form.CountdownArrayList) Assert.False(c.Running);

                AControl row = (AControl)app.Pages.CurrentSubpage.Movable[0];
                CountDown first = (CountDown)app.Form.CountdownArrayList[0];
                // 1000 ms left, then started and deleted while running; pumping 2500 ms passes its
                // end.
                first.Time = 1000;
                app.Tap(180, row.Top + row.Height / 2);        // start it, then delete it running
                Assert.True(first.Running);
                app.Tap(230, row.Top + row.Height / 2);
                Assert.True(first.Deleted);
                AppDriver.Pump(2500);
                Assert.Equal("sCTOverview", app.SubPage);      // it never rings
                Assert.False(Variables.SndPlayer.Playing());
                // The deleted countdown stays at list index 0, so the one remaining row opens
                // index 1.
                Assert.Single(app.Pages.CurrentSubpage.Movable);
                row = (AControl)app.Pages.CurrentSubpage.Movable[0];
                app.Tap(30, row.Top + row.Height / 2);
                Assert.Equal("sCountDown", app.SubPage);
                Assert.Equal(1, app.Get<int>("CountdownCurrent"));
            }
        }

        [Fact]
        public void PausesAreTakenOffOnlyTheLapTheyFellIn()
        {
            using (AppDriver app = new AppDriver())
            {
                // Timestamps are passed in, so the pause from 4000 to 6000 is exactly 2000 ms.
                StopWatch sw = new StopWatch(app.Form);
                sw.Start(1000);
                sw.Split(3000);
                sw.Stop(4000);
                sw.Resume(6000);
                sw.Split(9000);
                sw.Stop(10000);
                // Laps are stored as durations: 3000 - 1000 = 2000, then 9000 - 3000 - 2000 paused
                // = 4000.
                Assert.Equal(new object[] { 2000L, 4000L }, sw.SplitTimes.ToArray());
                // 10000 - 1000 - 2000 paused = 7000.
                Assert.Equal(7000, sw.GetTotalTime());
                // Lap 1 is 4000 ms long, ends 6000 ms in (2000 + 4000), and its third entry is 2,
                // one more than the index.
                ArrayList lap = sw.GetLaptime(1);
                Assert.Equal(4000L, lap[0]);
                Assert.Equal(6000L, lap[1]);
                Assert.Equal(2, lap[2]);
                // Index 2 is the lap after the last split: 7000 - 2000 - 4000 = 1000.
                Assert.Equal(1000, sw.GetSplitTime(2));
            }
        }

        [Fact]
        public void TimesSpeedsAndDistancesAreFormattedInTheChosenUnits()
        {
            // 3723004 ms is 1 h 2 min 3.004 s; from one hour up, milliseconds are dropped, below
            // it they show as .fff.
            Assert.Equal("01:02:03", Functions.FormatTime(3723004));
            Assert.Equal("01:02.003", Functions.FormatTime(62003));
            // Countdown times truncate to whole seconds, so 3723999 and 999 both lose their
            // milliseconds.
            Assert.Equal("01:02:03", Functions.FormatCountdownTime(3723999));
            Assert.Equal("00:00:00", Functions.FormatCountdownTime(999));
            // MetricUnits is global, so it is restored in finally even if an assertion fails.
            bool metric = Variables.MetricUnits;
            try
            {
                Variables.MetricUnits = true;
                // 10000 m in 3600000 ms is 10 km/h; ToString("F") keeps the expected text in the
                // current culture's number format.
                Assert.Equal(10.0.ToString("F") + " km/h", Functions.FormatSpeed(10000, 3600000));
                Assert.Equal("", Functions.FormatSpeed(0, 1));
                // From 1000 m distances show in km, below that in m, and zero gives an empty
                // string.
                Assert.Equal(1.5.ToString("F") + " km", Functions.FormatDistance(1500));
                Assert.Equal(999.0.ToString("F") + " m", Functions.FormatDistance(999));
                Assert.Equal("", Functions.FormatDistance(0));
                Variables.MetricUnits = false;
                // 1609.344 m is one mile, 30.48 m is 100 ft, and a mile per hour is 1 mph.
                Assert.Equal(1.0.ToString("F") + " mi", Functions.FormatDistance(1609.344m));
                Assert.Equal(100.0.ToString("F") + " ft", Functions.FormatDistance(30.48m));
                Assert.Equal(1.0.ToString("F") + " mph", Functions.FormatSpeed(1609.344m, 3600000));
            }
            finally
            {
                Variables.MetricUnits = metric;
            }
        }

        [Fact]
        public void ACountdownNeverGoesBelowZeroAndRaisesTimeOverOnce()
        {
            // No form is involved; Update is called by hand so the end of the countdown is
            // deterministic.
            CountDown cd = new CountDown();
            int over = 0;
            cd.TimeOver += delegate { over++; };
            cd.AddSecond(2);
            // 2 s minus one minute clamps at zero instead of going negative.
            cd.AddMinute(-1);
            Assert.Equal(0, cd.Time);
            cd.AddHour(1);
            cd.AddMinute(-59);
            cd.AddSecond(-59);
            // 3600000 - 3540000 - 59000 = 1000 ms.
            Assert.Equal(1000, cd.Time);
            cd.Time = 100;
            cd.Start();
            System.Threading.Thread.Sleep(150);
            // The first Update reaches zero, stops the countdown and raises TimeOver; the second
            // must not raise it again.
            cd.Update();
            cd.Update();
            Assert.Equal(0, cd.Time);
            Assert.False(cd.Running);
            Assert.Equal(1, over);
        }
    }
}
