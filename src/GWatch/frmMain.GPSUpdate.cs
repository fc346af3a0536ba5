/*
 * Runs on each update-timer tick to turn the latest GPS fix into the geocaching and stopwatch
 * displays, and also holds a handler that shifts the view when the sip is shown or hidden. A fix
 * is used only while GPS is on and running, HDOP is below 6, a page that needs it is loaded, and
 * either a stopwatch runs or a geocaching target or page is active. Each accepted fix first seeds
 * the start point of any running stopwatch that lacks one. It then updates distance, position
 * text, altitude, compass and speed for geocaching, then speed, total distance, auto splits and
 * logging for the stopwatch. Previous fixes and ticks kept in fields between ticks supply the
 * distances and durations.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using ACtrls;
using GWatch.IO.Serial;

using Microsoft.WindowsCE.Forms;

using System.Diagnostics;

namespace GWatch
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Fix from the previous geocaching update; together with LastGCSpeedUpdate it gives the
        /// distance and time for the geocaching speed and the direction of travel, and it is
        /// replaced on every accepted tick while geocaching is loaded.
        /// </summary>
        private MyGPSPosition LastGCPosition;

        #region Top-Timer

        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            // Runs on every tick, even when there is no usable fix, so stopwatch speed and
            // distance always restart from a fresh fix.
            if (!SWRunning(false))
            {
                // A start or resume after a time with no stopwatch running begins from its first fix.
                LastPosition = null;
                LastSpeedPosition = null;
            }
            // Ignores the tick unless every gate passes; with HDOP of 6 or more the fix is dropped
            // entirely, so nothing on screen changes until accuracy improves.
            if ((Variables.GPSOn) && (Variables.gps != null) && (Variables.gps.Status() == MyGPS.GPSStates.Running) && (GPSActive) && (Variables.gps.HDOP() < 6) && ((GeocachingLoaded || StopwatchLoaded) && (SWRunning(false) || ((cmbGCCoors != null) && (cmbGCCoors.SelectedIndex != 0 || frmM.CurrentPage.Name == "pGeocaching")))))
            {
                MyGPSPosition pos = Variables.gps.GetPosition();
                // One tick is read per update, so every duration computed below spans the same
                // interval ending now.
                long tick = StopWatch.HighPerformance.GetTick();

                // A fix with latitude or longitude exactly 0 is skipped, so the hemisphere letters
                // below never see a zero and S or W always means a negative value.
                if ((pos.Latitude != 0) && (pos.Longitude != 0))
                {
                    #region Stopwatch active
                    foreach (StopWatch sw in StopwatchArrayList)
                    {
                        // Each running stopwatch without a start point takes this fix as its home
                        // for auto splits, and starts out marked as not yet having left it.
                        if ((sw.Running) && (sw.FirstPosition == null))
                        {
                            sw.FirstPosition = pos.clone();
                            sw.FirstPositionLeft = false;
                        }
                    }
                    #endregion

                    #region Geocaching
                    if (GeocachingLoaded)
                    {
                        if (cmbGCCoors.SelectedIndex > 0 && GCPosition != null)
                        {
                            // The distance comes back in kilometres and is scaled to metres before
                            // formatting.
                            lblGCDistance.Text = Functions.FormatDistance(MyGPS.CalculateDistance(pos, GCPosition, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000);
                        }
                        else
                        {
                            lblGCDistance.Text = "";
                        }
                        string Lat = "S ";
                        if (pos.Latitude > 0)
                        {
                            Lat = "N ";
                        }
                        string Long = "W ";
                        if (pos.Longitude > 0)
                        {
                            Long = "E ";
                        }
                        lblGCCurPos.Text = Lat + " " + Variables.gps.ConvertToString(pos.Latitude) + " - " + Long + " " + Variables.gps.ConvertToString(pos.Longitude);

                        lblGCAlt.Text = string.Format("{0} {1}", Variables.Languages[61], Functions.FormatAltitude(Variables.gps.Altitude()));

                        #region Compass
                        if (cmbGCCoors.SelectedIndex > 0 && GCPosition != null)
                        {
                            cmpGC.Bearing_Target = (double)Variables.gps.CalculateBearing(pos, GCPosition);
                        }
                        else
                        {
                            cmpGC.Bearing_Target = -1;
                        }
                        // The first accepted fix has nothing to compare with, so speed and heading
                        // wait one tick; the heading is the bearing from the previous fix to this
                        // one.
                        if (LastGCPosition != null && LastGCPosition.Latitude != 0 && LastGCPosition.Longitude != 0)
                        {
                            decimal distance = MyGPS.CalculateDistance(LastGCPosition, pos, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000;
                            lblGCSpeed.Text = Functions.FormatSpeed(distance, StopWatch.HighPerformance.Duration(LastGCSpeedUpdate, tick));
                            cmpGC.Bearing = (double)Variables.gps.CalculateBearing(LastGCPosition, pos);
                        }
                        // Stored even when no speed was shown, so the next tick measures from this
                        // fix.
                        LastGCSpeedUpdate = tick;
                        LastGCPosition = pos.clone();
                        #endregion
                    }
                    #endregion

                    #region Stopwatch active?
                    if (SWRunning(false))
                    {
                        lblAlt.Text = string.Format("{0} {1}", Variables.Languages[61], Functions.FormatAltitude(Variables.gps.Altitude()));

                        #region Speed
                        if (LastSpeedPosition != null)
                        {
                            // The noise floor grows with HDOP but never drops under MinSpeed: with
                            // MinSpeed 2, HDOP 1.5 gives 3, while HDOP 0.8 gives 1.6, which is
                            // raised to 2; any speed at or below the floor shows as zero.
                            double CalcMinSpeed = Variables.MinSpeed * Variables.gps.HDOP();
                            if (CalcMinSpeed < Variables.MinSpeed)
                            {
                                CalcMinSpeed = Variables.MinSpeed;
                            }
                            if (Functions.CalcSpeed(MyGPS.CalculateDistance(LastSpeedPosition, pos, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000, StopWatch.HighPerformance.Duration(LastSpeedUpdate, tick), true) > CalcMinSpeed)
                            {
                                lblSpeed.Text = Functions.FormatSpeed(MyGPS.CalculateDistance(LastSpeedPosition, pos, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000, StopWatch.HighPerformance.Duration(LastSpeedUpdate, tick));
                            }
                            else
                            {
                                // Zero distance over a duration of 1 displays a speed of zero.
                                lblSpeed.Text = Functions.FormatSpeed(0, 1);
                            }
                        }
                        else
                        {
                            lblSpeed.Text = Functions.FormatSpeed(0, 1);
                        }
                        // Speed is always measured against the last fix, unlike the total distance
                        // below.
                        LastSpeedPosition = pos.clone();
                        LastSpeedUpdate = tick;
                        #endregion

                        #region Positions
                        // The anchor moves only when a step reaches MinDist, so small jitter is
                        // not summed but slow movement still counts: with MinDist 5, two straight
                        // 3 m steps first add nothing and then add 6 m.
                        if (LastPosition != null)
                        {
                            decimal wps = MyGPS.CalculateDistance(LastPosition, pos, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000;
                            if (wps >= Variables.MinDist)
                            {
                                AllDistance += wps;
                                // Auto splits run only when AutoSplitInt is positive and
                                // AutoSplitUnit is 6, and only on ticks whose step from the anchor
                                // reached MinDist.
                                if (Variables.AutoSplitInt > 0 && Variables.AutoSplitUnit == 6)
                                {
                                    long fTick = StopWatch.HighPerformance.GetTick();
                                    // nsw counts every stopwatch, running or not, so it matches
                                    // StopwatchCurrent as an index into StopwatchArrayList.
                                    int nsw = 0;
                                    foreach (StopWatch sw in StopwatchArrayList)
                                    {
                                        // A stopwatch must first get more than 50 m from its home
                                        // fix and then come back within 25 m before it splits; the
                                        // gap between the two limits keeps it from splitting again
                                        // while it lingers near home, and clearing
                                        // FirstPositionLeft arms the next cycle.
                                        if ((sw.Running) && (sw.FirstPosition != null) && (!sw.FirstPositionLeft))
                                        {
                                            decimal newDis = MyGPS.CalculateDistance(sw.FirstPosition, pos, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000;
                                            if (newDis > 50)
                                            {
                                                sw.FirstPositionLeft = true;
                                            }
                                        }
                                        else if ((sw.Running) && (sw.FirstPosition != null) && (sw.FirstPositionLeft))
                                        {
                                            decimal newDis = MyGPS.CalculateDistance(sw.FirstPosition, pos, GWatch.IO.Serial.GPS.Units.Kilometers) * 1000;
                                            if (newDis < 25)
                                            {
                                                sw.Split(fTick);
                                                sw.FirstPositionLeft = false;

                                                // A lap row is added and its area repainted only
                                                // when the stopwatch that split is the one shown on
                                                // the stopwatch subpage.
                                                if ((frmM.CurrentSubpage.Name == "sStopWatch") && (StopwatchCurrent == nsw))
                                                {
                                                    ALaptime la = new ALaptime(this);
                                                    la.Top = frmM.CurrentSubpage.GetNextMovableY() / AScale.Ratio;
                                                    frmM.CurrentSubpage.Movable.Add(la);

                                                    this.Invalidate(frmM.CurrentSubpage.MovableRect);
                                                }
                                            }
                                        }
                                        nsw++;
                                    }
                                }
                                // This speed covers the time since the anchor last moved, not the
                                // time since the previous tick.
                                double Speed = Functions.CalcSpeed(wps, StopWatch.HighPerformance.Duration(LastPositionUpdate, tick));

                                if (SWRunning(true))
                                {
                                    // A row is written only when SWRunning(true) holds, and it
                                    // carries the elapsed time since the start tick as text.
                                    Writer.WriteData(0, "Pos", pos.Latitude, pos.Longitude, pos.Altitude, Speed, Convert.ToString(StopWatch.HighPerformance.Duration(GetStartTick(), tick)));
                                }
                                LastPositionUpdate = tick;
                                LastPosition = pos.clone();
                            }
                        }
                        else
                        {
                            // The first fix after a reset only sets the anchor, and no distance is
                            // added.
                            LastPosition = pos.clone();
                            LastPositionUpdate = tick;
                        }
                        #endregion

                    }

                    // The geocaching subpage is repainted for every fix that passes the coordinate
                    // check, whether or not a stopwatch runs.
                    if (frmM.CurrentSubpage.Name == "sGeocaching")
                    {
                        this.Invalidate(sGeocaching.MovableRect);
                    }
                    #endregion
                }
            }
        }
        #endregion

        #region SIP EnabledChanged
        /// <summary>
        /// Keeps the focused control visible above the sip. When it opens, the view shifts up so
        /// that control sits AScale.Scale(20) from the top; for example, Top 200 with a scale of 20
        /// gives -180. When it closes, the shift and the focus are cleared.
        /// </summary>
        private void sip_EnabledChanged(object sender, EventArgs e)
        {
            if (sip.Enabled)
            {
                if (FocusedControl != null)
                {
                    AForm.MouseMoveTop = -FocusedControl.Top + AScale.Scale(20);
                }
            }
            else
            {
                AForm.MouseMoveTop = 0;
                FocusedControl = null;
            }

            this.Invalidate();
        }
        #endregion
    }

}
