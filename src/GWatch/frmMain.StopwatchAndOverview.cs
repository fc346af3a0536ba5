/*
 * Handles presses on the stopwatch page, the stopwatch overview list, numeric inputs and text
 * boxes, and the buttons that lead to other pages. Each press handler reads a high-performance
 * tick before doing anything else and passes that tick to Start, Stop, Split or Resume.
 * Stopwatches live in StopwatchArrayList and are reached either by an overview item's ID or by
 * StopwatchCurrent. Actions are logged through the shared Writer with a 1-based stopwatch number,
 * which is the list index plus one. A new WriteEngine replaces the old one when a fresh stopwatch
 * starts while SWRunning(true) returns false. frmMain_MouseDown hit-tests the current subpage and
 * sends each press to either its scrolling Movable controls or its fixed Sticky controls.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using Microsoft.WindowsCE.Forms;

namespace GWatch
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Splits an overview row into two touch zones. The first starts Scale(28) left of the
        /// screen centre and is a quarter-screen wide; it is play/stop. The second runs from there
        /// to Scale(28) before the right edge; it is lap/reset. With a width of 240 and
        /// Scale(28)=28, the zones are 92–152 and 152–212. The bounds are exclusive, so x=152 hits
        /// neither zone. Countdown items react only in the second zone.
        /// </summary>
        private void aoItem_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            // Sampled first so that the recorded time is the moment of the touch and not the time
            // after lookups and logging.
            long DownTick = StopWatch.HighPerformance.GetTick();
            AOverviewItem oItem = (AOverviewItem)sender;
            // Both objects exist only so that sw and cd are always assigned; the branch below
            // replaces the one that matches the item's type.
            StopWatch sw = new StopWatch(this);
            CountDown cd = new CountDown();
            if (!oItem.isCountdown)
            {
                // The item's ID is used directly as the index into the list, so it must stay
                // aligned with list positions.
                sw = (StopWatch)StopwatchArrayList[oItem.ID];
            }
            else
            {
                cd = (CountDown)CountdownArrayList[oItem.ID];
            }
            //Double play button
            int ButtonWdt = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 4;
            // The left edge of the play zone is the screen centre minus Scale(28), and the zone is
            // ButtonWdt (a quarter of the width) wide.
            if (e.X > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2 - ACtrls.AScale.Scale(28)
                && e.X < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2 - ACtrls.AScale.Scale(28) + ButtonWdt)
            {
                //Play/Stop
                if (!oItem.isCountdown)
                {
                    if (sw.Running)
                    {
                        // Stopping first lets the distance and time getters below include the
                        // segment that was just ended.
                        sw.Stop(DownTick);
                        decimal dAlt = 0;
                        decimal dTotalDistance = sw.GetTotalDistance();
                        // Passing SplitDistances.Count selects the segment in progress after the
                        // last recorded split; the split path uses Count - 1 for the segment it
                        // has just closed.
                        decimal dSplitDistance = sw.GetSplitDistance(sw.SplitDistances.Count);
                        // Altitude is logged as 0 unless GPS is switched on and the GPS object
                        // exists.
                        if (Variables.GPSOn && Variables.gps != null)
                        {
                            dAlt = Variables.gps.Altitude();
                        }
                        // The "Stop" record holds the last segment's distance and speed, the
                        // altitude, the total distance and the total time as text.
                        Writer.WriteData(oItem.ID + 1, "Stop", dSplitDistance, (decimal)Functions.CalcSpeed(
                            dSplitDistance, sw.GetSplitTime(sw.SplitTimes.Count)), dAlt, (double)dTotalDistance, 
                            sw.GetTotalTime().ToString());
                        // The "StopTime" record holds the total distance and overall speed plus a
                        // local timestamp in the form yyyyMMdd_HHmmss. D2 pads each part, so
                        // 9:05:07 ends in "_090507".
                        Writer.WriteData(oItem.ID + 1, "StopTime", dTotalDistance,
                            (decimal)Functions.CalcSpeed(dTotalDistance, sw.GetTotalTime()),
                            dAlt, 0, DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                            + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                            DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));

                    }
                    else
                    {
                        // A stopwatch that was never started begins fresh; one that was started
                        // and then stopped is resumed.
                        if (!sw.Started)
                        {
                            // When SWRunning(true) returns false, the previous writer is closed
                            // and a new WriteEngine is created, so this start logs into a new
                            // writer.
                            if (!SWRunning(true))
                            {
                                if (Writer != null)
                                {
                                    Writer.Close();
                                    Writer = null;
                                }
                                Writer = new WriteEngine();
                            }
                            // The start is logged with zero measurements and only the timestamp,
                            // before the stopwatch itself is started.
                            Writer.WriteData(oItem.ID + 1, "Start", 0m, 0m, 0m, 0, 
                                DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                                + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                                DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                            sw.Start(DownTick);
                        }
                        else
                        {
                            // Resume uses the same press tick, so the pause ends at the moment of
                            // the touch.
                            sw.Resume(DownTick);
                            Writer.WriteData(oItem.ID + 1, "Resume", 0m, 0m, 0m, 0, 
                                DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                                + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                                DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                        }
                    }
                }
            }
            else if (e.X > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2 - ACtrls.AScale.Scale(28) + ButtonWdt
                && e.X < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - ACtrls.AScale.Scale(28))
            {
                //Reset/Lap
                if (!oItem.isCountdown)
                {
                    // In the second zone, a running stopwatch takes a lap; a stopped or
                    // never-started one is reset.
                    if (sw.Running)
                    {
                        // After Split, the segment that was just closed sits at index Count - 1 in
                        // both the distance and the time lists.
                        sw.Split(DownTick);
                        decimal dSplitDistance = sw.GetSplitDistance(sw.SplitDistances.Count - 1);
                        decimal dAlt = 0;
                        if (Variables.GPSOn && Variables.gps != null)
                        {
                            dAlt = Variables.gps.Altitude();
                        }
                        // The "Split" record holds the segment distance and speed, the altitude,
                        // the total time, and the span from GetStartTick() to the press tick as
                        // text.
                        Writer.WriteData(oItem.ID + 1, "Split", dSplitDistance, (decimal)Functions.CalcSpeed(
                            dSplitDistance, sw.GetSplitTime(sw.SplitTimes.Count - 1)), dAlt, 
                            sw.GetTotalTime(), StopWatch.HighPerformance.Duration(GetStartTick(), DownTick).ToString());
                    }
                    else
                    {
                        // The reset replaces the entry in place rather than removing it, so the
                        // index, and the overview item's ID, still points at the same slot.
                        StopwatchArrayList[oItem.ID] = new StopWatch(this);
                        // As on the stopwatch page, a reset is logged only when a writer exists.
                        if (Writer != null)
                        Writer.WriteData(oItem.ID + 1, "Reset", 0m, 0m, 0m, 0, 
                            DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                            + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                            DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                    }
                }
                else
                {
                    // For a countdown, a running one is stopped. One that has reached 0 while a
                    // sound or a vibration pattern is still active only has that alert silenced.
                    // Any other state starts it.
                    if (cd.Running)
                    {
                        cd.Stop();
                    }
                    else if (cd.Time == 0 && (Variables.SndPlayer.Playing() || ACtrls.AHaptic.PatternActive))
                    {
                        // Sound and vibration are checked and stopped independently, because
                        // either one can be active without the other.
                        if (Variables.SndPlayer.Playing())
                        {
                            Variables.SndPlayer.StopPlayback();
                        }
                        if (ACtrls.AHaptic.PatternActive)
                        {
                            ACtrls.AHaptic.VibratePatternStop();
                        }
                    }
                    else
                    {
                        // This covers a paused countdown and a countdown at zero with no active
                        // alert.
                        cd.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Stops every running stopwatch using one shared press tick, so all of them end at the
        /// same instant. Each log entry is numbered by list position from 1, which matches the ID+1
        /// numbering of the overview items.
        /// </summary>
        private void btnSWAddStop_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            long DownTick = StopWatch.HighPerformance.GetTick();
            int i = 1;
            foreach (StopWatch sw in StopwatchArrayList)
            {
                if (sw.Running)
                {
                    sw.Stop(DownTick);
                    decimal dAlt = 0;
                    decimal dTotalDistance = sw.GetTotalDistance();
                    decimal dSplitDistance = sw.GetSplitDistance(sw.SplitDistances.Count);
                    if (Variables.GPSOn && Variables.gps != null)
                    {
                        dAlt = Variables.gps.Altitude();
                    }
                    Writer.WriteData(i, "Stop", dSplitDistance, (decimal)Functions.CalcSpeed(
                        dSplitDistance, sw.GetSplitTime(sw.SplitTimes.Count)), dAlt, (double)dTotalDistance, 
                        sw.GetTotalTime().ToString());
                    Writer.WriteData(i, "StopTime", dTotalDistance, (decimal)Functions.CalcSpeed(
                        dTotalDistance, sw.GetTotalTime()), dAlt, 0, DateTime.Now.Year.ToString("D4") + 
                        DateTime.Now.Month.ToString("D2") + DateTime.Now.Day.ToString("D2") + "_" +
                        DateTime.Now.Hour.ToString("D2") + DateTime.Now.Minute.ToString("D2") +
                        DateTime.Now.Second.ToString("D2"));
                }
                // i advances for every entry, including deleted or idle ones, so log numbers stay
                // equal to list position + 1.
                i++;
            }
            // Only the overview's movable area is redrawn, since that is the only area these state
            // changes affect.
            this.Invalidate(sSWOverview.MovableRect);
        }
        /// <summary>
        /// Starts or resumes every stopwatch that is neither running nor deleted, all with the same
        /// press tick. Deleted entries are skipped but still counted in i.
        /// </summary>
        private void btnSWAddStart_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            long DownTick = StopWatch.HighPerformance.GetTick();
            int i = 1;
            foreach (StopWatch sw in StopwatchArrayList)
            {
                if (!sw.Running && !sw.Deleted)
                {
                    if (sw.Started)
                    {
                        sw.Resume(DownTick);
                        Writer.WriteData(i, "Resume", 0m, 0m, 0m, 
                            0, DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                            + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                            DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                    }
                    else
                    {
                        // SWRunning(true) is checked again for each stopwatch in the loop, before
                        // that stopwatch's Start is called.
                        if (!SWRunning(true))
                        {
                            if (Writer != null)
                            {
                                Writer.Close();
                                Writer = null;
                            }
                            Writer = new WriteEngine();
                        }
                        Writer.WriteData(i, "Start", 0m, 0m, 0m, 0, 
                            DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                            + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                            DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                        sw.Start(DownTick);
                    }
                }
                i++;
            }
            this.Invalidate(sSWOverview.MovableRect);
        }
        /// <summary>
        /// Appends a fresh stopwatch and an overview item whose ID is the new last index. The
        /// item's Top is the next free Y divided by the scale ratio, so it is stored in unscaled
        /// units. Its press handlers are then hooked up.
        /// </summary>
        private void btnSWAddAdd_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            StopWatch sw = new StopWatch(this);
            StopwatchArrayList.Add(sw);
            AOverviewItem aoItem = new AOverviewItem();
            aoItem.ID = StopwatchArrayList.Count - 1;
            aoItem.Owner = this;
            aoItem.Top = (sSWOverview.GetNextMovableY() / ACtrls.AScale.Ratio);
            aoItem.Cache();
            aoItem.MouseDown += this.aoItem_MouseDown;
            aoItem.MouseUp += this.aoItem_MouseUp;
            sSWOverview.Movable.Add(aoItem);
            this.Invalidate(sSWOverview.MovableRect);
        }
        /// <summary>
        /// Returns the index of the first stopwatch that is not deleted. If every entry is deleted,
        /// or the list is empty, it returns 0.
        /// </summary>
        private int FindValidSW()
        {
            int i = 0;
            foreach (StopWatch sw in StopwatchArrayList)
            {
                if (!sw.Deleted)
                {
                    return i;
                }
                i++;
            }
            return 0;
        }
        /// <summary>
        /// Returns the index of the first countdown that is not deleted, and 0 if there is none.
        /// </summary>
        private int FindValidCT()
        {
            int i = 0;
            foreach (CountDown cd in CountdownArrayList)
            {
                if (!cd.Deleted)
                {
                    return i;
                }
                i++;
            }
            return 0;
        }
        /// <summary>
        /// Rebuilds the single-stopwatch page for StopwatchCurrent. It moves StopwatchCurrent to a
        /// valid entry if it points at a deleted one, recreates one lap row per split, and then
        /// sets the labels and the visible buttons from the stopwatch's state.
        /// </summary>
        private void ResetStopwatches()
        {
            sStopWatch.Movable.Clear();
            int i = 0;
            // The loop stops at the StopwatchCurrent index. If StopwatchCurrent is past the end of
            // the list, the loop finishes without changing it.
            foreach (StopWatch sw in StopwatchArrayList)
            {
                if (i == StopwatchCurrent && sw.Deleted)
                {
                    StopwatchCurrent = FindValidSW();
                    break;
                }
                else if (i == StopwatchCurrent && !sw.Deleted)
                {
                    break;
                }
                i++;
            }
            StopWatch sW = (StopWatch)StopwatchArrayList[StopwatchCurrent];
            // Each recorded split gets one ALaptime row, stacked by placing it at the subpage's
            // next free Y.
            foreach (long splitTime in sW.SplitTimes)
            {
                ALaptime alTmp = new ALaptime(this);
                alTmp.Top = (this.sStopWatch.GetNextMovableY() / ACtrls.AScale.Ratio);
                sStopWatch.Movable.Add(alTmp);
            }
            // Shows the 1-based position over the total count, for example "2/3". Deleted entries
            // are included in the total.
            lblActiveStopwatch.Text = string.Format("{0}/{1}", (StopwatchCurrent + 1).ToString(),
                StopwatchArrayList.Count.ToString());
            // In lap-time mode, a running or paused stopwatch shows the time of the current
            // segment; a stopwatch that has not been started shows its total time.
            if (!Variables.LapTime)
            {
                lblTime.Text = Functions.FormatTime(sW.GetTotalTime());
            }
            else
            {
                if (sW.Running || sW.Started)
                {
                    lblTime.Text = Functions.FormatTime(sW.GetSplitTime(sW.SplitTimes.Count));
                }
                else
                {
                    lblTime.Text = Functions.FormatTime(sW.GetTotalTime());
                }
            }
            // Distance and speed are shown only once the stopwatch has been started; otherwise the
            // labels are blanked.
            if (sW.Running || sW.Started)
            {
                lblDistance.Text = Functions.FormatDistance(sW.GetTotalDistance());
                lblSpeed.Text = Functions.FormatSpeed(sW.GetTotalDistance(), sW.GetTotalTime());
            }
            else
            {
                lblDistance.Text = "";
                lblSpeed.Text = "";
            }
            // Altitude is shown only while the GPS status is Running.
            if (Variables.gps != null && Variables.gps.Status() == MyGPS.GPSStates.Running)
            {
                lblAlt.Text = Functions.FormatAltitude(Variables.gps.Altitude());
            }
            else
            {
                lblAlt.Text = "";
            }
            // All five buttons are hidden first, then shown by state. Running shows Stop and
            // Split, paused shows Reset and Resume, and idle shows Start and Split.
            btnStart.Visible = false;
            btnSplit.Visible = false;
            btnResume.Visible = false;
            btnReset.Visible = false;
            btnStop.Visible = false;
            if (sW.Running)
            {
                btnStop.Visible = true;
                btnSplit.Visible = true;
                // One extra row is added for the segment in progress, on top of the rows for
                // completed splits.
                ALaptime alTmp = new ALaptime(this);
                alTmp.Top = (this.sStopWatch.GetNextMovableY() / ACtrls.AScale.Ratio);
                sStopWatch.Movable.Add(alTmp);
            }
            else if (sW.Started)
            {
                btnReset.Visible = true;
                btnResume.Visible = true;
                ALaptime alTmp = new ALaptime(this);
                alTmp.Top = (this.sStopWatch.GetNextMovableY() / ACtrls.AScale.Ratio);
                sStopWatch.Movable.Add(alTmp);
            }
            else
            {
                btnStart.Visible = true;
                btnSplit.Visible = true;
            }
        }
        /// <summary>
        /// Returns to subpage 0 of the current page. The stopwatch page is rebuilt before the fade
        /// starts.
        /// </summary>
        private void btnSWAddBack_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            PageAfterFade = frmM.CurPage;
            SubPageAfterFade = 0;
            ResetStopwatches();
            DoFadeOut(ACtrls.AFadeDirection.LeftToRight);
        }
        /// <summary>
        /// Moves to subpage 1 of the current page with a right-to-left fade.
        /// </summary>
        private void btnSWAdd_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            PageAfterFade = frmM.CurPage;
            SubPageAfterFade = 1;
            DoFadeOut(ACtrls.AFadeDirection.RightToLeft);
        }
        /// <summary>
        /// Loads GPS support on first use behind a wait cursor. It stores the current page as the
        /// return target for both the GPS page and the menu, then fades to the page named "pGPS".
        /// </summary>
        private void btnGPS_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!GPSLoaded)
            {
                Cursor.Current = Cursors.WaitCursor;
                InitGPS();
                Cursor.Current = Cursors.Default;
            }

            PageAfterGPS = frmM.CurPage;
            PageAfterFade = frmM.PageID("pGPS");
            SubPageAfterFade = 0;
            PageAfterMenu = frmM.CurPage;
            SubPageAfterMenu = 0;
            DoFadeOut(ACtrls.AFadeDirection.BottomToTop);
        }
        /// <summary>
        /// On a running stopwatch, the Split button records a lap. On a paused one it acts as
        /// reset. On a stopwatch that has not been started it does nothing.
        /// </summary>
        private void btnSplit_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            long DownTick = StopWatch.HighPerformance.GetTick();
            StopWatch sW = (StopWatch)StopwatchArrayList[StopwatchCurrent];
            ACtrls.ASubPage sCurrent = frmM.CurrentSubpage;
            if (sW.Running)
            {
                // A new row is added for the segment that begins at this split.
                sW.Split(DownTick);
                ALaptime alTmp = new ALaptime(this);
                alTmp.Top = (sCurrent.GetNextMovableY() / ACtrls.AScale.Ratio);
                sCurrent.Movable.Add(alTmp);
                this.Invalidate(sCurrent.MovableRect);
                decimal dSplitDistance = sW.GetSplitDistance(sW.SplitDistances.Count - 1);
                decimal dAlt = 0;
                if (Variables.GPSOn && Variables.gps != null)
                {
                    dAlt = Variables.gps.Altitude();
                }
                Writer.WriteData(StopwatchCurrent + 1, "Split", dSplitDistance, (decimal)Functions.CalcSpeed(
                    dSplitDistance, sW.GetSplitTime(sW.SplitTimes.Count - 1)), dAlt, sW.GetTotalTime(), 
                    StopWatch.HighPerformance.Duration(GetStartTick(), DownTick).ToString());
                lblSpeed.Text = "";
                lblDistance.Text = "";
                lblAlt.Text = "";
            }
            else
            {
                if (sW.Started)
                {
                    // The reset clears the lap rows and sets the scroll offset MouseMoveTop to 0,
                    // so the empty list is not left scrolled.
                    sCurrent.Movable.Clear();
                    ACtrls.AForm.MouseMoveTop = 0;
                    // The list entry is replaced by a fresh StopWatch at the same index, as the
                    // overview reset does.
                    StopwatchArrayList[StopwatchCurrent] = new StopWatch(this);
                    btnStart.Visible = true;
                    btnSplit.Visible = true;
                    btnResume.Visible = false;
                    btnReset.Visible = false;
                    lblTime.Text = "00:00.000";
                    lblSpeed.Text = "";
                    lblDistance.Text = "";
                    lblAlt.Text = "";
                    if (Variables.HapticFeedback)
                    {
                        ACtrls.AHaptic.ClickVibrate();
                    }
                    // The reset is logged only when a writer exists.
                    if (Writer != null)
                    {
                        Writer.WriteData(StopwatchCurrent + 1, "Reset", 0m, 0m, 
                            0m, 0, DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                            + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                            DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                    }
                }
            }
        }
        /// <summary>
        /// This single button toggles the current stopwatch: running stops it, a never-started one
        /// starts, and a paused one resumes.
        /// </summary>
        private void btnStart_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            long DownTick = StopWatch.HighPerformance.GetTick();
            StopWatch sW = (StopWatch)StopwatchArrayList[StopwatchCurrent];
            ACtrls.ASubPage sCurrent = frmM.CurrentSubpage;
            if (sW.Running)
            {
                // After stopping, the display switches to the paused buttons, Resume and Reset.
                sW.Stop(DownTick);
                btnResume.Visible = true;
                btnReset.Visible = true;
                btnStop.Visible = false;
                btnSplit.Visible = false;
                // In lap-time mode, the stopped display shows the time of the last segment instead
                // of the total.
                if (Variables.LapTime)
                {
                    lblTime.Text = Functions.FormatTime(sW.GetSplitTime(sW.SplitTimes.Count));
                }
                else
                {
                    lblTime.Text = Functions.FormatTime(sW.GetTotalTime());
                }
                decimal dAlt = 0;
                decimal dTotalDistance = sW.GetTotalDistance();
                decimal dSplitDistance = sW.GetSplitDistance(sW.SplitDistances.Count);
                if (Variables.GPSOn && Variables.gps != null)
                {
                    dAlt = Variables.gps.Altitude();
                }
                Writer.WriteData(StopwatchCurrent + 1, "Stop", dSplitDistance, (decimal)Functions.CalcSpeed(
                    dSplitDistance, sW.GetSplitTime(sW.SplitTimes.Count)), dAlt, (double)dTotalDistance, 
                    sW.GetTotalTime().ToString());
                Writer.WriteData(StopwatchCurrent + 1, "StopTime", dTotalDistance, 
                    (decimal)Functions.CalcSpeed(dTotalDistance, sW.GetTotalTime()), dAlt, 0, 
                    DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                    + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                    DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
            }
            else
            {
                if (!sW.Started)
                {
                    if (!SWRunning(true))
                    {
                        if (Writer != null)
                        {
                            Writer.Close();
                            Writer = null;
                        }
                        Writer = new WriteEngine();
                    }
                    Writer.WriteData(StopwatchCurrent + 1, "Start", 0m, 0m, 
                        0m, 0, DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                        + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                        DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                    // The start is logged before the stopwatch starts, and then a row is added for
                    // the first segment.
                    sW.Start(DownTick);
                    btnStop.Visible = true;
                    btnStart.Visible = false;
                    ALaptime alTmp = new ALaptime(this);
                    alTmp.Top = (sCurrent.GetNextMovableY() / ACtrls.AScale.Ratio);
                    sCurrent.Movable.Add(alTmp);
                    this.Invalidate(sCurrent.MovableRect);
                }
                else
                {
                    sW.Resume(DownTick);
                    btnStop.Visible = true;
                    btnSplit.Visible = true;
                    btnResume.Visible = false;
                    btnReset.Visible = false;
                    Writer.WriteData(StopwatchCurrent + 1, "Resume", 0m, 0m, 
                        0m, 0, DateTime.Now.Year.ToString("D4") + DateTime.Now.Month.ToString("D2")
                        + DateTime.Now.Day.ToString("D2") + "_" + DateTime.Now.Hour.ToString("D2") +
                        DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2"));
                }
            }
            // The haptic click fires on every press that reaches this point, whichever branch ran.
            if (Variables.HapticFeedback)
            {
                ACtrls.AHaptic.ClickVibrate();
            }
        }
        /// <summary>
        /// Releasing the press stops the repeat timer and forgets which numeric control was held.
        /// </summary>
        private void nmr_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            tmrUpDown.Enabled = false;
            ANmrMouseDown = null;
        }
        /// <summary>
        /// Holding a press records the numeric control and arms tmrUpDown with an initial 800 ms
        /// interval.
        /// </summary>
        private void nmr_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            ANmrMouseDown = (ACtrls.ANumeric)sender;
            tmrUpDown.Interval = 800;
            tmrUpDown.Enabled = true;
        }
        /// <summary>
        /// Copies a focused numeric control's text into txtInput and puts the caret at the end.
        /// </summary>
        private void nmr_ValueChanged(object sender)
        {
            if (((ACtrls.ANumeric)sender).Focused)
            {
                txtInput.Text = ((ACtrls.ANumeric)sender).Text;
                txtInput.SelectionLength = 0;
                txtInput.SelectionStart = txtInput.Text.Length;
            }
            // Separately, nmrAutoSplit is capped at 1 while cmbAutoSplit has index 6 selected.
            if (sender == nmrAutoSplit && cmbAutoSplit.SelectedIndex == 6 && nmrAutoSplit.Value > 1)
            {
                nmrAutoSplit.Value = 1;
            }
        }
        /// <summary>
        /// Losing focus clears the tracked control and turns off the software input panel.
        /// </summary>
        private void txtBox_LostFocus(object sender)
        {
            FocusedControl = null;
            sip.Enabled = false;
        }
        /// <summary>
        /// Gaining focus records the control and loads its text into txtInput with the caret at the
        /// end, before the input panel is shown.
        /// </summary>
        private void txtBox_GotFocus(object sender)
        {
            FocusedControl = (ACtrls.AControl)sender;
            if (sender is ACtrls.ATxtBox)
            {
                txtInput.Text = ((ACtrls.ATxtBox)sender).Text;
            }
            else if (sender is ACtrls.ANumeric)
            {
                txtInput.Text = ((ACtrls.ANumeric)sender).Text;
            }
            txtInput.SelectionLength = 0;
            txtInput.SelectionStart = txtInput.Text.Length;
            sip.Enabled = true;
        }
        /// <summary>
        /// If the menu has not finished loading, the handler waits by pumping messages in 100 ms
        /// sleeps until MenuLoaded becomes true. It then records the current page and its subpage
        /// for the return trip.
        /// </summary>
        private void btnMenu_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!MenuLoaded)
            {
                Cursor.Current = Cursors.WaitCursor;
                while (!MenuLoaded)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                Cursor.Current = Cursors.Default;
            }
            PageAfterMenu = frmM.CurPage;
            SubPageAfterMenu = ((ACtrls.APage)frmM.Pages[PageAfterMenu]).CurSPage;
            SubPageAfterFade = 0;
            int i = 0;
            // Finds the page named "pMenu" by its position in the list. If no page has that name,
            // PageAfterFade keeps its previous value.
            foreach (ACtrls.APage p in frmM.Pages)
            {
                if (p.Name == "pMenu")
                {
                    PageAfterFade = i;
                    break;
                }
                i++;
            }
            DoFadeOut(ACtrls.AFadeDirection.BottomToTop);
        }
        /// <summary>
        /// Any press clears the display-off flag, and presses are ignored while a fade is running.
        /// Otherwise it removes focus from all movable text and numeric controls and hit-tests the
        /// press.
        /// </summary>
        private void frmMain_MouseDown(object sender, MouseEventArgs e)
        {
            if (Variables.IsDisplayOff)
            {
                Variables.IsDisplayOff = false;
            }
            if (FadeOut) return;
            ACtrls.ASubPage sCurrent = frmM.CurrentSubpage;
            foreach (ACtrls.AControl c in sCurrent.Movable)
            {
                if (c is ACtrls.ATxtBox && ((ACtrls.ATxtBox)c).Focused)
                {
                    ((ACtrls.ATxtBox)c).Focused = false;
                }
                else if (c is ACtrls.ANumeric && ((ACtrls.ANumeric)c).Focused)
                {
                    ((ACtrls.ANumeric)c).Focused = false;
                }
            }
            SlideStart = new Point(e.X, e.Y);
            // The hit box is 12 by 12 and starts 3 units left of and above the touch. It is not
            // centred: it reaches 9 units right of and below the touch point.
            Rectangle mouseRectangle = new Rectangle(e.X - ACtrls.AScale.Scale(3), e.Y - ACtrls.AScale.Scale(3), 
                ACtrls.AScale.Scale(12), ACtrls.AScale.Scale(12));
            // A press inside a non-empty movable area is tested against the scrolling controls;
            // any other press goes to the fixed controls.
            if (sCurrent.Movable.Count > 0 && mouseRectangle.IntersectsWith(sCurrent.MovableRect))
            {
                IsMoving = false;
                if (RestoreMovable != null)
                {
                    // Any running restore-scroll thread is aborted and cleared, so it cannot move
                    // the list during this press.
                    RestoreMovable.Abort();
                    RestoreMovable = null;
                    ThreadScroll = false;
                }
                // n is the next free Y, which is the bottom of the stacked content. It is compared
                // with the bottom of the area below.
                int n = sCurrent.GetNextMovableY();
                foreach (ACtrls.AControl c2 in sCurrent.Movable)
                {
                    // Control rectangles are shifted by MouseMoveTop, so the hit test uses
                    // on-screen positions.
                    if (c2.Visible && mouseRectangle.IntersectsWith(new Rectangle(c2.Left, c2.Top + 
                        ACtrls.AForm.MouseMoveTop, c2.Width, c2.Height)))
                    {
                        // The event's Y is converted back to content coordinates by subtracting
                        // the scroll offset.
                        MouseEventArgs me1 = new MouseEventArgs(e.Button, 1, e.X, e.Y - ACtrls.AForm.MouseMoveTop, 
                            0);
                        c2.OnMouseDown(me1, true);
                        MouseDownCtrl = c2;
                        break;
                    }
                }
                // Drag tracking is enabled only when the content extends below the visible movable
                // area, that is, when the list can scroll.
                if (n > (sCurrent.MovableRect.Height + sCurrent.MovableRect.Top))
                {
                    IsInMovablePoint = new Point(e.X, e.Y - ACtrls.AForm.MouseMoveTop);
                    IsInMovable = true;
                }
            }
            else
            {
                IsInMovable = false;
                // Fixed controls are tested against their own rectangles, and they receive the
                // original, unshifted event.
                foreach (ACtrls.AControl c in sCurrent.Sticky)
                {
                    if (c.Visible && mouseRectangle.IntersectsWith(c.Rectangle))
                    {
                        c.OnMouseDown(e, false);
                        MouseDownCtrl = c;
                        break;
                    }
                }
            }
        }
    }
}
