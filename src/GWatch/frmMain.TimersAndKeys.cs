/*
 * Handles the main form's page fades, its shutdown, and routing of input from txtInput to the
 * custom-drawn controls and to user-assigned hardware keys. It also runs the periodic timers for
 * countdowns, GPS status, press-and-hold stepping and keeping the device from idling, and it
 * refreshes texts when the language changes. Pages and subpages come from frmM.Pages, and each
 * subpage keeps its controls in Movable and Sticky lists. These handlers share form fields: fade
 * images, assignment-mode flags, pressed-button flags and the stopwatch and countdown lists.
 * frmMain_Closing tears all of them down in a set order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GWatch
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds the two images for a fade to PageAfterFade/SubPageAfterFade. The outgoing image
        /// must be drawn before frmM.CurPage is switched, because it paints frmM.CurrentSubpage.
        /// The incoming image is drawn after the switch, from the new subpage. Images from any
        /// earlier fade are disposed first.
        /// </summary>
        private void DoFadeOut(ACtrls.AFadeDirection aDir, Rectangle PaintRect)
        {
            FadeDirection = aDir;
            if (FadeInImage != null)
            {
                FadeInImage.Dispose();
                FadeInImage = null;
            }
            if (FadeOutImage != null)
            {
                FadeOutImage.Dispose();
                FadeOutImage = null;
            }
            if (aDir == ACtrls.AFadeDirection.LeftToRight || aDir == ACtrls.AFadeDirection.RightToLeft)
            {
                // The step is one eighth of the sliding dimension, rounded half up; for example, a
                // width of 244 gives 30.5 + 0.5 = 31 pixels. With Blend, FadeOutSpeed is left as
                // it was.
                FadeOutSpeed = (int)(0.125 * Screen.PrimaryScreen.WorkingArea.Width + 0.5);
            }
            else if (aDir == ACtrls.AFadeDirection.TopToBottom || aDir == ACtrls.AFadeDirection.BottomToTop)
            {
                FadeOutSpeed = (int)(0.125 * Screen.PrimaryScreen.WorkingArea.Height + 0.5);
            }
            FadeOut = true;
            // ToPaint keeps the caller's rectangle, because for Blend PaintRect is widened to the
            // whole working area on the next lines.
            ToPaint = PaintRect;
            if (aDir == ACtrls.AFadeDirection.Blend)
            {
                PaintRect = new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
            }
            FadeInImage = ABmp.ABitmap.Bmp(PaintRect.Width, PaintRect.Height);
            // Blend makes no outgoing image, so FadeOutImage stays null after the disposal above.
            if (aDir != ACtrls.AFadeDirection.Blend)
            {
                FadeOutImage =ABmp.ABitmap.Bmp(PaintRect.Width, PaintRect.Height);
                using (Graphics GrpOut = Graphics.FromImage(FadeOutImage))
                {
                    DoOnPaint(GrpOut, PaintRect, frmM.CurrentSubpage);
                }
            }

            frmM.CurPage = PageAfterFade;
            ((ACtrls.APage)(frmM.Pages[PageAfterFade])).CurSPage = SubPageAfterFade;
            ACtrls.ASubPage NSPage = frmM.CurrentSubpage;
            ACtrls.AForm.MouseMoveTop = 0;
            // The subpage's cached bitmap is used only when its size equals PaintRect. The blank
            // FadeInImage made above is disposed before it is replaced with one built from the
            // cache; otherwise the new subpage is painted into it.
            if (NSPage.CachedBmp != null && NSPage.CachedBmp.Size == PaintRect.Size)
            {
                FadeInImage.Dispose();
                FadeInImage = ABmp.ABitmap.Bmp(NSPage.CachedBmp);
            }
            else
            {
                Graphics GrpIn = Graphics.FromImage(FadeInImage);
                DoOnPaint(GrpIn, PaintRect, NSPage);
                GrpIn.Dispose();
            }
        }
        /// <summary>
        /// Shutdown order matters. The preThr thread is stopped first. Running stopwatches are then
        /// stopped and logged while Writer is still open, and only then is Writer closed. Timers
        /// are disabled before images, controls, GPS and sound are disposed, so no tick touches
        /// freed objects. The power listener and the power requirement are released last.
        /// </summary>
        private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (preThr != null)
            {
                preThr.Abort();
                preThr = null;
            }
            // One tick is read once for all stopwatches, so every running watch stops at the same
            // instant.
            long CurrentTick = StopWatch.HighPerformance.GetTick();
            // i counts every stopwatch in the list, not only running ones, so the number written
            // is the watch's 1-based position; the third watch logs as 3.
            int i = 0;
            decimal dAlt;
            decimal dSplitDistance;
            decimal dTotalDistance;
            foreach (StopWatch S in StopwatchArrayList)
            {
                i += 1;
                if (S.Running)
                {
                    S.Stop(CurrentTick);
                    dAlt = 0;
                    dTotalDistance = S.GetTotalDistance();
                    // Passing Count selects the last recorded split, so the Stop record describes
                    // the split in progress.
                    dSplitDistance = S.GetSplitDistance(S.SplitDistances.Count);
                    // Altitude is written as 0 unless GPS is switched on and the receiver object
                    // exists.
                    if (Variables.GPSOn && Variables.gps != null)
                    {
                        dAlt = Variables.gps.Altitude();
                    }
                    // The Stop record holds the last split distance and the speed over that split,
                    // then altitude, total distance and total time as text.
                    Writer.WriteData(i, "Stop", dSplitDistance, Convert.ToDecimal(Functions.CalcSpeed(dSplitDistance, S.GetSplitTime(S.SplitTimes.Count))), dAlt, Convert.ToDouble(dTotalDistance), S.GetTotalTime().ToString());
                    // The StopTime record holds total distance and the average speed over the
                    // whole run, plus a local timestamp. The timestamp is built from padded parts:
                    // four-digit year, two-digit month and day, an underscore, then two-digit
                    // hour, minute and second.
                    Writer.WriteData(i, "StopTime", dTotalDistance, Convert.ToDecimal(Functions.CalcSpeed(dTotalDistance, S.GetTotalTime())), dAlt, 0, System.DateTime.Now.Year.ToString("D4") + System.DateTime.Now.Month.ToString("D2") + System.DateTime.Now.Day.ToString("D2") + "_" + System.DateTime.Now.Hour.ToString("D2") + System.DateTime.Now.Minute.ToString("D2") + System.DateTime.Now.Second.ToString("D2"));
                }
            }
            if (Writer != null)
            {
                Writer.Close();
                Writer = null;
            }
            tmrCountdown.Enabled = false;
            tmrCTUpDown.Enabled = false;
            tmrInvalidate.Enabled = false;
            tmrSystemIdleTimer.Enabled = false;
            tmrUpdate.Enabled = false;
            tmrUpDown.Enabled = false;
            if (FadeOutImage != null)
                FadeOutImage.Dispose();
            if (FadeInImage != null)
                FadeInImage.Dispose();
            // Every subpage's cached bitmap is disposed and nulled, and every Movable and Sticky
            // control on every page is disposed.
            foreach (ACtrls.APage P in frmM.Pages)
            {
                foreach (ACtrls.ASubPage SP in P.SubPages)
                {
                    if (SP.CachedBmp != null)
                    {
                        SP.CachedBmp.Dispose();
                        SP.CachedBmp = null;
                    }
                    foreach (ACtrls.AControl C in SP.Movable)
                    {
                        C.Dispose();
                    }
                    foreach (ACtrls.AControl C in SP.Sticky)
                    {
                        C.Dispose();
                    }
                }
            }
            if (Variables.gps != null)
            {
                Variables.gps.Dispose();
                Variables.gps = null;
            }
            if (Variables.SndPlayer != null)
            {
                Variables.SndPlayer.Dispose();
                Variables.SndPlayer = null;
            }
            // Any vibration pattern still running is stopped so it does not outlast the form.
            if (ACtrls.AHaptic.PatternActive)
            {
                ACtrls.AHaptic.VibratePatternStop();
            }
            if (pwClass != null)
            {
                // This joins the power reader thread, so closing can wait about a second.
                pwClass.Dispose();
                pwClass = null;
            }
            // The handle is zeroed after release so it is never released twice.
            if (PtrAlwaysOne != System.IntPtr.Zero)
            {
                Functions.ReleasePowerRequirement(PtrAlwaysOne);
                PtrAlwaysOne = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Focus is pushed back to txtInput, so txtInput_TextChanged and txtInput_KeyUp keep
        /// receiving input however focus moves.
        /// </summary>
        private void txtInput_LostFocus(object sender, System.EventArgs e)
        {
            txtInput.Focus();
        }
        /// <summary>
        /// Copies txtInput's text into the first focused ATxtBox or ANumeric on the current
        /// subpage. Movable controls are searched before Sticky ones, and the method returns at the
        /// first match, so only one control receives the text. If no control is focused, the text
        /// goes nowhere.
        /// </summary>
        private void txtInput_TextChanged(object sender, System.EventArgs e)
        {
            ACtrls.APage tmpPage = (ACtrls.APage)frmM.Pages[frmM.CurPage];
            ACtrls.ASubPage tmpSPage = (ACtrls.ASubPage)tmpPage.SubPages[tmpPage.CurSPage];
            foreach (Object C in tmpSPage.Movable)
            {
                if (C is ACtrls.ATxtBox)
                {
                    if (((ACtrls.ATxtBox)C).Focused)
                    {
                        ((ACtrls.ATxtBox)C).Text = txtInput.Text;
                        return;
                    }
                }
                if (C is ACtrls.ANumeric)
                {
                    if (((ACtrls.ANumeric)C).Focused)
                    {
                        ((ACtrls.ANumeric)C).Text = txtInput.Text;
                        return;
                    }
                }
            }
            foreach (Object C in tmpSPage.Sticky)
            {
                if (C is ACtrls.ATxtBox)
                {
                    if (((ACtrls.ATxtBox)C).Focused)
                    {
                        ((ACtrls.ATxtBox)C).Text = txtInput.Text;
                        return;
                    }
                }
                if (C is ACtrls.ANumeric)
                {
                    if (((ACtrls.ANumeric)C).Focused)
                    {
                        ((ACtrls.ANumeric)C).Text = txtInput.Text;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Press-and-hold stepping for the numeric in ANmrMouseDown. Each tick sets the interval to
        /// 100 ms, so whatever interval the first tick used, later repeats come ten times a second.
        /// Up wins over down when both are pressed. For example, Step 5 held up for one second
        /// after the first tick adds about 50. The timer turns itself off once no numeric is held
        /// or neither arrow is pressed.
        /// </summary>
        private void tmrUpDown_Tick(object sender, System.EventArgs e)
        {
            tmrUpDown.Interval = 100;
            if (ANmrMouseDown != null)
            {
                if (ANmrMouseDown.PressedUp)
                {
                    ANmrMouseDown.Value += ANmrMouseDown.Step;
                }
                else if (ANmrMouseDown.PressedDown)
                {
                    ANmrMouseDown.Value -= ANmrMouseDown.Step;
                }
            }
            if (ANmrMouseDown == null || (!ANmrMouseDown.PressedDown && !ANmrMouseDown.PressedUp))
            {
                tmrUpDown.Enabled = false;
            }
        }
        /// <summary>
        /// Keeps the device from idling while something needs it. It checks running countdowns,
        /// running stopwatches, the AlwaysOn setting, and a loaded geocaching page with a
        /// coordinate selected above index 0. Each test runs only if the earlier ones found
        /// nothing. When none applies, nothing is done.
        /// </summary>
        private void tmrSystemIdleTimer_Tick(object sender, System.EventArgs e)
        {
            bool Action = false;
            foreach (CountDown C in CountdownArrayList)
            {
                if (C.Running)
                {
                    Action = true;
                    break;
                }
            }
            if (!Action)
            {
                foreach (StopWatch S in StopwatchArrayList)
                {
                    if (S.Running)
                    {
                        Action = true;
                        break;
                    }
                }
            }
            if (!Action && Variables.AlwaysOn)
            {
                Action = true;
            }
            if (!Action && GeocachingLoaded && cmbGCCoors.SelectedIndex > 0)
            {
                Action = true;
            }
            if (Action)
            {
                SystemIdleTimerReset();
                Functions.PowerPolicyNotify(Functions.PPN_UNATTENDEDMODE, true);
            }
        }
        /// <summary>
        /// Running countdowns are updated on every tick, whatever page is shown. After that come
        /// the countdown label, the GPS page labels and the GPS button states.
        /// </summary>
        private void tmrCountdown_Tick(object sender, System.EventArgs e)
        {
            foreach (CountDown C in CountdownArrayList)
            {
                if (C.Running)
                {
                    C.Update();
                }
            }
            ACtrls.ASubPage curSPage = frmM.CurrentSubpage;
            if (CountdownLoaded && curSPage.Name == "sCountDown")
            {
                CountDown CD = (CountDown)CountdownArrayList[CountdownCurrent];
                // The label and screen change only when the formatted time differs, so a tick that
                // leaves the time text the same repaints nothing.
                if (lblCTTime.Text != Functions.FormatCountdownTime(CD.Time))
                {
                    // Only the band above the movable area is repainted: the full working-area
                    // width, from the top down to MovableRect.Top. With a Top of 100, rows 0 to 99
                    // are redrawn.
                    Rectangle PaintRect = new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, curSPage.MovableRect.Top);
                    lblCTTime.Text = Functions.FormatCountdownTime(CD.Time);
                    Invalidate(PaintRect);
                }
            }
            if (GPSLoaded && curSPage.Name == "sGPS")
            {
                if (Variables.gps != null)
                {
                    // "{1}: {0}" puts the translated caption first and the value after it.
                    lblGPSstatus.Text = string.Format("{1}: {0}", Variables.gps.Status().ToString(), Variables.Languages[33]);
                    lblLongitude.Text = string.Format("{1}: {0}", Variables.gps.LongitudeString(), Variables.Languages[35]);
                    lblLatitude.Text = string.Format("{1}: {0}", Variables.gps.LatitudeString(), Variables.Languages[36]);
                    lblAltitude.Text = string.Format("{1}: {0}", Functions.FormatAltitude(Variables.gps.Altitude()), Variables.Languages[37]);
                    lblValidSats.Text = string.Format("{1}: {0}", Variables.gps.ValidSatellites().ToString(), Variables.Languages[38]);
                    // A comma is swapped for a dot, so a culture that writes "1,25" still shows
                    // "1.25".
                    lblHDOP.Text = string.Format("{1}: {0}", Variables.gps.HDOP().ToString("0.00").Replace(",", "."), Variables.Languages[39]);
                    lblVDOP.Text = string.Format("{1}: {0}", Variables.gps.VDOP().ToString("0.00").Replace(",", "."), Variables.Languages[40]);
                    lblPDOP.Text = string.Format("{1}: {0}", Variables.gps.PDOP().ToString("0.00").Replace(",", "."), Variables.Languages[41]);
                }
                else
                {
                    // Without a receiver, the status shows Languages[34] and all value labels are
                    // blank.
                    lblGPSstatus.Text = string.Format("{0}: {1}", Variables.Languages[33], Variables.Languages[34]);
                    lblLongitude.Text = "";
                    lblLatitude.Text = "";
                    lblAltitude.Text = "";
                    lblValidSats.Text = "";
                    lblHDOP.Text = "";
                    lblVDOP.Text = "";
                    lblPDOP.Text = "";
                }
                // The whole movable area is repainted on every tick while the GPS page is shown,
                // even if no text changed.
                Invalidate(curSPage.MovableRect);
            }

            // GPS Buttons
            if (Variables.gps != null && Variables.GPSOn)
            {
                // Each of the two button sets (stopwatch and geocaching) is updated only if its
                // page is loaded. Stopping or Stopped shows off, and Starting shows search.
                // Running is handled below. Any other status leaves the buttons as they were.
                int SatInUse = Variables.gps.ValidSatellites();

                if (Variables.gps.Status() == MyGPS.GPSStates.Stopping || Variables.gps.Status() == MyGPS.GPSStates.Stopped)
                {
                    if (StopwatchLoaded)
                    {
                        btnGPS_off.Visible = true;
                        btnGPS_on.Visible = false;
                        btnGPS_search.Visible = false;
                    }
                    if (GeocachingLoaded)
                    {
                        btnGCGPS_off.Visible = true;
                        btnGCGPS_on.Visible = false;
                        btnGCGPS_search.Visible = false;
                    }
                }
                else if (Variables.gps.Status() == MyGPS.GPSStates.Starting)
                {
                    if (StopwatchLoaded)
                    {
                        btnGPS_search.Visible = true;
                        btnGPS_off.Visible = false;
                        btnGPS_on.Visible = false;
                    }
                    if (GeocachingLoaded)
                    {
                        btnGCGPS_search.Visible = true;
                        btnGCGPS_off.Visible = false;
                        btnGCGPS_on.Visible = false;
                    }
                }
                else if (Variables.gps.Status() == MyGPS.GPSStates.Running)
                {
                    // A latitude or longitude of exactly zero counts as no fix: search is shown
                    // and GPSInactivityCount is left unchanged.
                    if (Variables.gps.Latitude() != 0 && Variables.gps.Longitude() != 0)
                    {
                        // A good fix needs at least 3 satellites and HDOP under 6.0. It shows on
                        // and resets the counter, so the test after it cannot fire on that tick.
                        if (SatInUse >= 3 && Variables.gps.HDOP() < 6.0)
                        {
                            GPSActive = true;
                            GPSInactivityCount = 0;
                            if (StopwatchLoaded)
                            {
                                btnGPS_on.Visible = true;
                                btnGPS_search.Visible = false;
                                btnGPS_off.Visible = false;
                            }
                            if (GeocachingLoaded)
                            {
                                btnGCGPS_on.Visible = true;
                                btnGCGPS_search.Visible = false;
                                btnGCGPS_off.Visible = false;
                            }
                        }
                        else
                        {
                            GPSInactivityCount += 1;
                        }
                        // Two poor ticks in a row are needed to fall back to search. For example,
                        // HDOP 7.2 on two ticks takes the count from 0 to 1 to 2, and only then
                        // does GPSActive turn false.
                        if (GPSInactivityCount >= 2)
                        {
                            GPSActive = false;
                            if (StopwatchLoaded)
                            {
                                btnGPS_search.Visible = true;
                                btnGPS_off.Visible = false;
                                btnGPS_on.Visible = false;
                            }
                            if (GeocachingLoaded)
                            {
                                btnGCGPS_search.Visible = true;
                                btnGCGPS_off.Visible = false;
                                btnGCGPS_on.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        if (StopwatchLoaded)
                        {
                            btnGPS_search.Visible = true;
                            btnGPS_off.Visible = false;
                            btnGPS_on.Visible = false;
                        }
                        if (GeocachingLoaded)
                        {
                            btnGCGPS_search.Visible = true;
                            btnGCGPS_off.Visible = false;
                            btnGCGPS_on.Visible = false;
                        }
                    }
                }
            }
            else
            {
                // With GPS switched off or no receiver, both button sets show off.
                if (GeocachingLoaded)
                {
                    btnGCGPS_off.Visible = true;
                    btnGCGPS_on.Visible = false;
                    btnGCGPS_search.Visible = false;
                }
                if (StopwatchLoaded)
                {
                    btnGPS_off.Visible = true;
                    btnGPS_on.Visible = false;
                    btnGPS_search.Visible = false;
                }
            }
        }
        /// <summary>
        /// Hardware keys do nothing unless the page is pStopWatch, pCountDown or pOptions, or the
        /// subpage is subHWButtons. On pOptions with subHWButtons, a key is recorded by AssignKey.
        /// Everywhere else that passes the test, including pOptions with another subpage, the key
        /// triggers whichever functions are bound to it.
        /// </summary>
        private void txtInput_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (frmM.CurrentPage.Name != "pStopWatch" && frmM.CurrentPage.Name != "pCountDown" && frmM.CurrentPage.Name != "pOptions" && frmM.CurrentSubpage.Name != "subHWButtons")
            {
                return;
            }
            if (frmM.CurrentPage.Name == "pOptions" && frmM.CurrentSubpage.Name == "subHWButtons")
            {
                // Only these eleven keys are recognised; their names are the same strings the else
                // branch compares with the button settings.
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey1)
                {
                    AssignKey("Windows 1");
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey2)
                {
                    AssignKey("Windows 2");
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey3)
                {
                    AssignKey("Windows 3");
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey4)
                {
                    AssignKey("Windows 4");
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey5)
                {
                    AssignKey("Windows 5");
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey6)
                {
                    AssignKey("Windows 6");
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Up)
                {
                    AssignKey("Up");
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Down)
                {
                    AssignKey("Down");
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Left)
                {
                    AssignKey("Left");
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Right)
                {
                    AssignKey("Right");
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Return)
                {
                    AssignKey("Enter");
                }
            }
            else
            {
                // For each key, the backlight, split and start/stop settings are tested one after
                // another in that order. Every match runs, so a key bound to two functions
                // triggers both.
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey1)
                {
                    if (Variables.ButtonBacklight == "Windows 1")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Windows 1")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Windows 1")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey2)
                {
                    if (Variables.ButtonBacklight == "Windows 2")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Windows 2")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Windows 2")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey3)
                {
                    if (Variables.ButtonBacklight == "Windows 3")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Windows 3")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Windows 3")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey4)
                {
                    if (Variables.ButtonBacklight == "Windows 4")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Windows 4")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Windows 4")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey5)
                {
                    if (Variables.ButtonBacklight == "Windows 5")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Windows 5")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Windows 5")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == (System.Windows.Forms.Keys)Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey6)
                {
                    if (Variables.ButtonBacklight == "Windows 6")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Windows 6")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Windows 6")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Up)
                {
                    if (Variables.ButtonBacklight == "Up")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Up")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Up")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Down)
                {
                    if (Variables.ButtonBacklight == "Down")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Down")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Down")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Left)
                {
                    if (Variables.ButtonBacklight == "Left")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Left")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Left")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Right)
                {
                    if (Variables.ButtonBacklight == "Right")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Right")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Right")
                    {
                        ButtonStartStop();
                    }
                }
                if (e.KeyCode == System.Windows.Forms.Keys.Return)
                {
                    if (Variables.ButtonBacklight == "Enter")
                    {
                        ButtonBacklight();
                    }
                    if (Variables.ButtonSplit == "Enter")
                    {
                        ButtonSplit();
                    }
                    if (Variables.ButtonStartStop == "Enter")
                    {
                        ButtonStartStop();
                    }
                }
            }
        }
        /// <summary>
        /// Toggles the display based on IsDisplayOff. The haptic click, when enabled, comes before
        /// the toggle.
        /// </summary>
        private void ButtonBacklight()
        {
            if (Variables.HapticFeedback)
            {
                ACtrls.AHaptic.ClickVibrate();
            }
            if (Variables.IsDisplayOff)
            {
                Display.PowerOn();
            }
            else
            {
                Display.PowerOff();
            }
        }
        /// <summary>
        /// Wakes the display, then presses the start button of the countdown or stopwatch page by
        /// faking a left mouse-down. With BacklightOffAfterKeyPress set, the display is turned off
        /// again afterwards, even if it was on before the key. On any other page only the display
        /// changes.
        /// </summary>
        private void ButtonStartStop()
        {
            if (Variables.IsDisplayOff)
            {
                Display.PowerOn();
            }
            if (frmM.CurrentPage.Name == "pCountDown")
            {
                btnCTStart_MouseDown(new object(), new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 1, 1, 0), false);
            }
            else if (frmM.CurrentPage.Name == "pStopWatch")
            {
                btnStart_MouseDown(new object(), new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 1, 1, 0), false);
            }
            if (Variables.BacklightOffAfterKeyPress)
            {
                Display.PowerOff();
            }
        }
        /// <summary>
        /// Does nothing at all outside pStopWatch, not even waking the display. On that page the
        /// haptic click comes after the split, unlike the backlight button, where it comes first.
        /// </summary>
        private void ButtonSplit()
        {
            if (frmM.CurrentPage.Name == "pStopWatch")
            {
                if (Variables.IsDisplayOff)
                {
                    Display.PowerOn();
                }
                btnSplit_MouseDown(new object(), new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 1, 1, 0), false);
                if (Variables.HapticFeedback)
                {
                    ACtrls.AHaptic.ClickVibrate();
                }
                if (Variables.BacklightOffAfterKeyPress)
                {
                    Display.PowerOff();
                }
            }
        }
        /// <summary>
        /// Only one assignment mode is served per key, in the priority split, then start/stop, then
        /// backlight. The chosen label takes the key name, and any other label showing the same
        /// name is reset to Languages[24], so a key stays bound to at most one function. For
        /// example, assigning Up to split while start shows Up resets start. Clearing the mode flag
        /// means the next key is not assigned. With no mode set, only the repaint happens.
        /// </summary>
        private void AssignKey(string Code)
        {
            if (AssignSplit)
            {
                lblHWSplitA.Text = Code;
                if (lblHWBacklightA.Text == Code)
                {
                    lblHWBacklightA.Text = Variables.Languages[24];
                }
                if (lblHWStartA.Text == Code)
                {
                    lblHWStartA.Text = Variables.Languages[24];
                }
                AssignSplit = false;
            }
            else if (AssignStartStop)
            {
                lblHWStartA.Text = Code;
                if (lblHWSplitA.Text == Code)
                {
                    lblHWSplitA.Text = Variables.Languages[24];
                }
                if (lblHWBacklightA.Text == Code)
                {
                    lblHWBacklightA.Text = Variables.Languages[24];
                }
                AssignStartStop = false;
            }
            else if (AssignBacklight)
            {
                lblHWBacklightA.Text = Code;
                if (lblHWSplitA.Text == Code)
                {
                    lblHWSplitA.Text = Variables.Languages[24];
                }
                if (lblHWStartA.Text == Code)
                {
                    lblHWStartA.Text = Variables.Languages[24];
                }
                AssignBacklight = false;
            }
            Invalidate(frmM.CurrentSubpage.MovableRect);
        }
        /// <summary>
        /// Releasing any key on the form always turns the display on.
        /// </summary>
        private void frmMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            Display.PowerOn();
        }
        /// <summary>
        /// Re-translates every control on every page. Each pMenu subpage also gets its cached
        /// bitmap rebuilt at full working-area size, because the old cache still shows the old
        /// texts, and DoFadeOut reuses a cache only when its size matches.
        /// </summary>
        private void UpdateLanguage()
        {
            foreach (ACtrls.APage P in frmM.Pages)
            {
                foreach (ACtrls.ASubPage SP in P.SubPages)
                {
                    foreach (ACtrls.AControl C in SP.Movable)
                    {
                        TranslateControl(C);
                    }
                    foreach (ACtrls.AControl C in SP.Sticky)
                    {
                        TranslateControl(C);
                    }
                    if (P.Name == "pMenu")
                    {
                        if (SP.CachedBmp != null)
                        {
                            SP.CachedBmp.Dispose();
                            SP.CachedBmp = null;
                        }
                        SP.CachedBmp = ABmp.ABitmap.Bmp(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
                        using (Graphics GrpOut = Graphics.FromImage(SP.CachedBmp))
                        {
                            DoOnPaint(GrpOut, new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height), SP);
                        }
                    }
                }
            }
        }
        private void TranslateControl(ACtrls.AControl C)
        {
            // Only controls with a LangID of 0 or more get a new Text. An AMenuItem also re-caches
            // its image against Wallpaper so that image shows the new text.
            if (C.LangID > -1)
            {
                if (C is ACtrls.ALabel)
                {
                    ((ACtrls.ALabel)C).Text = Variables.Languages[C.LangID];
                }
                else if (C is ACtrls.AChkBox)
                {
                    ((ACtrls.AChkBox)C).Text = Variables.Languages[C.LangID];
                }
                else if (C is AStartStop)
                {
                    ((AStartStop)C).Text = Variables.Languages[C.LangID];
                }
                else if (C is AMenuItem)
                {
                    ((AMenuItem)C).Text = Variables.Languages[C.LangID];
                    ((AMenuItem)C).Cache(Wallpaper);
                }
            }
            if (C is ACtrls.ACmbBox && C.LangIDs != null && C.LangIDs.Length > 0)
            {
                // The selection is read before Clear and written back after refilling, so it
                // survives when the rebuilt list keeps its length and order.
                int selectedIndex = ((ACtrls.ACmbBox)C).SelectedIndex;
                ((ACtrls.ACmbBox)C).Items.Clear();
                for (int i = 0; i <= C.LangIDs.Length - 1; i++)
                {
                    ((ACtrls.ACmbBox)C).Items.Add(Variables.Languages[C.LangIDs[i]]);
                }
                ((ACtrls.ACmbBox)C).SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Press-and-hold stepping for the current countdown. Only the first set flag applies, in
        /// the order hour down, hour up, minute down, minute up, second down, second up, one unit
        /// every 100 ms. The label is refreshed and only its rectangle repainted on every tick,
        /// even when no flag is set. Unlike tmrUpDown_Tick, this handler never disables its own
        /// timer.
        /// </summary>
        private void tmrCTUpDown_Tick(object sender, System.EventArgs e)
        {
            tmrCTUpDown.Interval = 100;
            CountDown CD = (CountDown)CountdownArrayList[CountdownCurrent];
            if (CTHourDown)
            {
                CD.AddHour(-1);
            }
            else if (CTHourUp)
            {
                CD.AddHour(1);
            }
            else if (CTMinDown)
            {
                CD.AddMinute(-1);
            }
            else if (CTMinUp)
            {
                CD.AddMinute(1);
            }
            else if (CTSecDown)
            {
                CD.AddSecond(-1);
            }
            else if (CTSecUp)
            {
                CD.AddSecond(1);
            }
            lblCTTime.Text = Functions.FormatCountdownTime(CD.Time);
            Invalidate(lblCTTime.Rectangle);
        }
        /// <summary>
        /// Returns the earliest StartTime among started stopwatches, or -1 when none has started.
        /// For example, started watches at 500 and 300 give 300.
        /// </summary>
        private long GetStartTick()
        {
            long Result = -1;
            foreach (StopWatch sw in StopwatchArrayList)
            {
                if (sw.Started && (Result == -1 || sw.StartTime < Result))
                {
                    Result = sw.StartTime;
                }
            }
            return Result;
        }
        private bool SWRunning(bool StartedReicht)
        {
            foreach (StopWatch SW in StopwatchArrayList)
            {
                // && binds tighter than ||, so a watch counts if it is running, or if it is
                // started and StartedReicht is true. An empty list returns false.
                if (SW.Running || StartedReicht && SW.Started)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
