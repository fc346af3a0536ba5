/*
 * Drives the countdown and stopwatch pages of the main form: adding countdowns to their overview
 * list, reacting when a countdown reaches zero, stepping a countdown's time with up/down controls,
 * starting and stopping it, building the stopwatch page once, and handling taps on overview items.
 * Countdowns and stopwatches live in CountdownArrayList and StopwatchArrayList, and each overview
 * item's ID is an index into one of them, with CountdownCurrent and StopwatchCurrent selecting the
 * active entry. Deleting an entry only sets its Deleted flag and rebuilds the overview items, so
 * indices of the remaining entries keep pointing at the same objects. Page changes are requested
 * by setting PageAfterFade and SubPageAfterFade and then calling DoFadeOut.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace GWatch
{    
    public partial class frmMain: System.Windows.Forms.Form
    {
        #region Countdown Page
        #region Private Methods
        #region GUI Related
        #region Overview
        /// <summary>
        /// Appends a new countdown and its overview row. The countdown and the row both get the
        /// index the countdown lands at in CountdownArrayList, which is what CountDown_TimeOver and
        /// aoItem_MouseUp use to find it again.
        /// </summary>
        private void btnCTAddAdd_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            CountDown cd = new CountDown();
            cd.TimeOver += new CountDown.TimeOverHandler(CountDown_TimeOver);
            // ID is taken before Add, so it equals the new element's index; for example, with 2
            // countdowns already present the new one gets ID 2 and sits at index 2.
            cd.ID = CountdownArrayList.Count;
            CountdownArrayList.Add(cd);
            AOverviewItem Item = new AOverviewItem();
            Item.isCountdown = true;
            Item.ID = CountdownArrayList.Count - 1;
            Item.Owner = this;
            // GetNextMovableY gives the next free row position, divided by AScale.Ratio like every
            // position read back from a control in this file; with a ratio of 2 and a next Y of
            // 200, Top becomes 100.
            Item.Top = sCTOverview.GetNextMovableY() / ACtrls.AScale.Ratio;
            Item.Cache();
            Item.MouseDown += new ACtrls.AControl.MouseDownHandler(aoItem_MouseDown);
            Item.MouseUp += new ACtrls.AControl.MouseUpHandler(aoItem_MouseUp);
            sCTOverview.Movable.Add(Item);
            // Only the scrolling list area is repainted, since the fixed buttons have not changed.
            this.Invalidate(sCTOverview.MovableRect);
        }

        /// <summary>
        /// Records the destination (the current page, subpage index 1) before starting the
        /// right-to-left fade; the switch itself is driven by PageAfterFade and SubPageAfterFade,
        /// not by this handler.
        /// </summary>
        private void btnCTAdd_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            PageAfterFade = frmM.CurPage;
            SubPageAfterFade = 1;
            DoFadeOut(ACtrls.AFadeDirection.RightToLeft);
        }
        #endregion
        #endregion
        #region Event Handling
        /// <summary>
        /// Every countdown created in this file is wired to this handler, so sender can be any of
        /// them. If the user is not already looking at that countdown, it schedules a fade to it
        /// with playback requested; otherwise it makes sure the alarm sound and vibration are
        /// running and repaints.
        /// </summary>
        private void CountDown_TimeOver(object sender)
        {
            Functions.ForcePower();
            CountDown cd = (CountDown)sender;
            // The display is forced to zero before either branch, so the label is right whether or
            // not a page switch follows.
            lblCTTime.Text = Functions.FormatCountdownTime(0);
            // All three must match to count as "already showing": the countdown page, its main
            // countdown subpage, and this countdown as the selected one.
            if ((frmM.CurrentPage.Name != "pCountDown") || (frmM.CurrentSubpage.Name != "sCountDown") || (CountdownCurrent != cd.ID))
            {
                PageAfterFade = frmM.PageID("pCountDown");
                SubPageAfterFade = 0;
                PlayAfterFade = true;
                CountdownCurrent = cd.ID;
                btnCTStart.Visible = false;
                btnCTStop.Visible = true;
                // IDs are zero-based, so ID 2 in a list of 4 shows as "3/4".
                lblActiveCT.Text = string.Format("{0}/{1}", (cd.ID + 1).ToString(), CountdownArrayList.Count.ToString());
                // Already on the countdown subpage but showing a different countdown: a
                // top-to-bottom fade. From anywhere else: a blend limited to a strip at the top of
                // the screen, one twenty-fourth of the working-area height (320 px high gives 320
                // / 24 = 13 px).
                if ((frmM.CurrentSubpage.Name == "sCountDown") && (frmM.CurrentPage.Name == "pCountDown"))
                {
                    DoFadeOut(ACtrls.AFadeDirection.TopToBottom);
                }
                else
                {
                    DoFadeOut(ACtrls.AFadeDirection.Blend, new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height / 24));
                }
            }
            else
            {
                // Checking Playing first keeps a sound that is already going from being replaced
                // by NextSong; nothing plays when CSoundPlay is off.
                if ((!Variables.SndPlayer.Playing()) && (Variables.CSoundPlay))
                {
                    Variables.SndPlayer.NextSong();
                }
                // Vibration starts only if enabled and no pattern is running, so an active pattern
                // is not restarted.
                if ((Variables.CVibrate) && (!ACtrls.AHaptic.PatternActive))
                {
                    ACtrls.AHaptic.VibratePatternStart();
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Ends a press on an up/down control: stops the repeat timer, puts its interval back to
        /// 800 so the next press starts from the same delay, and clears all six held-direction
        /// flags that ud_MouseDown may have set.
        /// </summary>
        private void ud_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            tmrCTUpDown.Enabled = false;
            tmrCTUpDown.Interval = 800;
            CTHourUp = false;
            CTHourDown = false;
            CTMinDown = false;
            CTMinUp = false;
            CTSecUp = false;
            CTSecDown = false;
            ACtrls.AUpDown ud = (ACtrls.AUpDown)sender;
            ud.Pressed = false;
        }

        /// <summary>
        /// Steps the selected countdown by one unit, chosen from the control's name: 1 s for
        /// udSecond, 60 s for udMinute, 3600 s for udHour. A tap on the right half adds, the left
        /// half subtracts. Any other name leaves sec at 0, so the time does not change and no flag
        /// is set. The matching flag records which unit and direction is held until ud_MouseUp
        /// clears it.
        /// </summary>
        private void ud_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            ACtrls.AUpDown ud = (ACtrls.AUpDown)sender;
            long sec = 0;
            if (ud.Name == "udSecond")
                sec = 1;
            else if (ud.Name == "udMinute")
                sec = 60;
            else if (ud.Name == "udHour")
                sec = 3600;
            // X exactly at half the width counts as down; with a width of 100, tapping udMinute at
            // X 70 adds 60 seconds, and at X 50 subtracts 60.
            if (e.X > ud.Width / 2)
            {
                ud.PressedUp = true;
                ((CountDown)CountdownArrayList[CountdownCurrent]).AddSecond(sec);
                if (sec == 1)
                    CTSecUp = true;
                else if (sec == 60)
                    CTMinUp = true;
                else if (sec == 3600)
                    CTHourUp = true;
            }
            else
            {
                ud.PressedDown = true;
                ((CountDown)CountdownArrayList[CountdownCurrent]).AddSecond(-sec);
                if (sec == 1)
                    CTSecDown = true;
                else if (sec == 60)
                    CTMinDown = true;
                else if (sec == 3600)
                    CTHourDown = true;
            }
            // The repaint rectangle runs from the top of the screen down to where the current
            // subpage's movable area begins, so only the header with the time and controls is
            // redrawn.
            ACtrls.ASubPage Subpage = frmM.CurrentSubpage;
            Rectangle rc = new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Subpage.MovableRect.Top);
            lblCTTime.Text = Functions.FormatCountdownTime(((CountDown)CountdownArrayList[CountdownCurrent]).Time);
            this.Invalidate(rc);
            // The timer is enabled only after the first step has been applied and shown, so the
            // tap itself always counts once.
            tmrCTUpDown.Enabled = true;
        }

        /// <summary>
        /// Toggles the selected countdown in three cases: a running countdown is stopped; a
        /// countdown at zero whose alarm sound or vibration is still active is silenced instead of
        /// restarted; anything else is started. The visible start or stop button is swapped to
        /// match, and a click vibration follows in every case when HapticFeedback is on.
        /// </summary>
        private void btnCTStart_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            CountDown cd = (CountDown)CountdownArrayList[CountdownCurrent];
            if (cd.Running)
            {
                cd.Stop();
                btnCTStart.Visible = true;
                btnCTStop.Visible = false;
            }
            else
            {
                // A countdown at zero with the alarm going is treated as an acknowledgement, so
                // the press ends the alarm and leaves the countdown stopped.
                if ((cd.Time == 0) && (Variables.SndPlayer.Playing() || ACtrls.AHaptic.PatternActive))
                {
                    if (Variables.SndPlayer.Playing())
                    {
                        Variables.SndPlayer.StopPlayback();
                    }
                    if (ACtrls.AHaptic.PatternActive)
                    {
                        ACtrls.AHaptic.VibratePatternStop();
                    }
                    btnCTStart.Visible = true;
                    btnCTStop.Visible = false;
                }
                else
                {
                    cd.Start();
                    btnCTStart.Visible = false;
                    btnCTStop.Visible = true;
                }
            }
            if (Variables.HapticFeedback)
            {
                ACtrls.AHaptic.ClickVibrate();
            }
        }
        #endregion
        #endregion
        #endregion
        #region Stopwatch Page
        #region Private Methods
        #region GUI Related
        /// <summary>
        /// Builds the stopwatch page once, guarded by StopwatchLoaded, which is only set after the
        /// page has been added to frmM.Pages. The page gets two subpages: sStopWatch with labels, a
        /// bottom bar of four quarter-width slots, and overlaid start/split/stop/resume/reset
        /// buttons; and sSWOverview with its own bottom bar and a list holding the first stopwatch.
        /// </summary>
        private void InitStopwatch()
        {
            if (StopwatchLoaded) return;
            ACtrls.APage Stopwatch = new ACtrls.APage();
            Stopwatch.Name = "pStopWatch";
            #region Stopwatch Subpage
            sStopWatch = new ACtrls.ASubPage();
            sStopWatch.Name = "sStopWatch";
            #region Labels
            lblActiveStopwatch = new ACtrls.ALabel();
            lblActiveStopwatch.Name = "lblActiveStopwatch";
            lblActiveStopwatch.Owner = this;
            lblActiveStopwatch.col = Variables.FGColor;
            lblActiveStopwatch.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            lblActiveStopwatch.Rectangle = new Rectangle(0, 0, 50, 32);
            lblActiveStopwatch.VAlign = ACtrls.TextVAlignment.Middle;
            lblActiveStopwatch.HAlign = ACtrls.TextHAlignment.Center;
            // Tapping the "n/m" counter label goes to the same handler as the add button.
            lblActiveStopwatch.MouseUp += new ACtrls.AControl.MouseUpHandler(btnSWAdd_MouseUp);
            lblActiveStopwatch.Text = "1/1";
            sStopWatch.Sticky.Add(lblActiveStopwatch);

            lblTime = new ACtrls.ALabel();
            lblTime.Name = "lblTime";
            lblTime.Owner = this;
            lblTime.col = Variables.FGColor;
            lblTime.Text = "00:00.000";
            lblTime.fnt = new Font("Tahoma", 18, FontStyle.Bold);
            // lblTime is 100 narrower than the screen and starts at 50, leaving 50 on each side;
            // the left 50 is taken by lblActiveStopwatch.
            lblTime.Rectangle = new Rectangle(50, 0, ACtrls.AScale.FullWidth() - 100, 32);
            lblTime.HAlign = ACtrls.TextHAlignment.Center;
            lblTime.VAlign = ACtrls.TextVAlignment.Middle;

            lblDistance = new ACtrls.ALabel();
            lblDistance.Name = "lblDistance";
            lblDistance.Owner = this;
            lblDistance.col = Variables.FGColor;
            lblDistance.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            // Distance, speed and altitude share one row of thirds, with the outer two 4 narrower.
            // With a full width of 240 and a ratio of 1 they span 4–80, 80–160 and 160–236,
            // leaving 4 at each edge.
            lblDistance.Rectangle = new Rectangle(4, 30, ACtrls.AScale.FullWidth() / 3 - 4, 18);
            lblDistance.HAlign = ACtrls.TextHAlignment.Left;
            lblSpeed = new ACtrls.ALabel();
            lblSpeed.Name = "lblSpeed";
            lblSpeed.Owner = this;
            lblSpeed.col = Variables.FGColor;
            lblSpeed.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            // Each label starts at the previous label's right edge, converted back through
            // AScale.Ratio because Left and Width are read from the placed control.
            lblSpeed.Rectangle = new Rectangle((lblDistance.Left + lblDistance.Width) / ACtrls.AScale.Ratio, 30, ACtrls.AScale.FullWidth() / 3, 18);
            lblSpeed.HAlign = ACtrls.TextHAlignment.Center;
            lblAlt = new ACtrls.ALabel();
            lblAlt.Name = "lblAlt";
            lblAlt.Owner = this;
            lblAlt.col = Variables.FGColor;
            lblAlt.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            lblAlt.Rectangle = new Rectangle((lblSpeed.Left + lblSpeed.Width) / ACtrls.AScale.Ratio, 30, ACtrls.AScale.FullWidth() / 3 - 4, 18);
            lblAlt.HAlign = ACtrls.TextHAlignment.Right;
            
            sStopWatch.Sticky.Add(lblTime);
            sStopWatch.Sticky.Add(lblSpeed);
            sStopWatch.Sticky.Add(lblDistance);
            sStopWatch.Sticky.Add(lblAlt);
            #endregion
            #region Buttons
            // The bottom bar is four slots of a quarter width each, 40 high, at the bottom edge;
            // with a width of 240 they start at 0, 60, 120 and 180.
            ACtrls.AButton btnSWAdd = new ACtrls.AButton();
            btnSWAdd.Name = "btnSWAdd";
            btnSWAdd.Rectangle = new Rectangle(0, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnSWAdd.Image = ACtrls.ASkin.PNGFromFile(@"stopwatch\add");
            btnSWAdd.Image_p = ACtrls.ASkin.PNGFromFile(@"stopwatch\add_p");
            btnSWAdd.MouseUp += new ACtrls.AControl.MouseUpHandler(btnSWAdd_MouseUp);
            btnSWAdd.Owner = this;
            btnSWAdd.Cache(Wallpaper);
            sStopWatch.Sticky.Add(btnSWAdd);

            // The three GPS buttons occupy the same second slot and share btnGPS_MouseUp.
            btnGPS_search = new ACtrls.AButton();
            btnGPS_search.Name = "btnGPS_search";
            btnGPS_search.Owner = this;
            btnGPS_search.Rectangle = new Rectangle((btnSWAdd.Left + btnSWAdd.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnGPS_search.Image = ACtrls.ASkin.PNGFromFile(@"stopwatch\gps_search");
            btnGPS_search.Image_p = ACtrls.ASkin.PNGFromFile(@"stopwatch\gps_search_p");
            btnGPS_search.MouseUp += new ACtrls.AControl.MouseUpHandler(btnGPS_MouseUp);
            btnGPS_search.Cache(Wallpaper);
            sStopWatch.Sticky.Add(btnGPS_search);

            btnGPS_on = new ACtrls.AButton();
            btnGPS_on.Name = "btnGPS_on";
            btnGPS_on.Owner = this;
            btnGPS_on.Rectangle = new Rectangle((btnSWAdd.Left + btnSWAdd.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnGPS_on.Image = ACtrls.ASkin.PNGFromFile(@"stopwatch\gps_on");
            btnGPS_on.Image_p = ACtrls.ASkin.PNGFromFile(@"stopwatch\gps_on_p");
            btnGPS_on.MouseUp += new ACtrls.AControl.MouseUpHandler(btnGPS_MouseUp);
            btnGPS_on.Cache(Wallpaper);
            sStopWatch.Sticky.Add(btnGPS_on);

            btnGPS_off = new ACtrls.AButton();
            btnGPS_off.Name = "btnGPS_off";
            btnGPS_off.Owner = this;
            btnGPS_off.Rectangle = new Rectangle((btnSWAdd.Left + btnSWAdd.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnGPS_off.Image = ACtrls.ASkin.PNGFromFile(@"stopwatch\gps_off");
            btnGPS_off.Image_p = ACtrls.ASkin.PNGFromFile(@"stopwatch\gps_off_p");
            btnGPS_off.MouseUp += new ACtrls.AControl.MouseUpHandler(btnGPS_MouseUp);
            btnGPS_off.Cache(Wallpaper);
            sStopWatch.Sticky.Add(btnGPS_off);

            // The spacer fills the third slot; it has no pressed image and no handler.
            ACtrls.AButton SWSpacer = new ACtrls.AButton();
            SWSpacer.Name = "btnSWSpacer";
            SWSpacer.Rectangle = new Rectangle((btnGPS_on.Left + btnGPS_on.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            SWSpacer.Image = ACtrls.ASkin.PNGFromFile(@"main\spacer");
            SWSpacer.Owner = this;
            SWSpacer.Cache(Wallpaper);
            sStopWatch.Sticky.Add(SWSpacer);

            ACtrls.AButton btnMenu = new ACtrls.AButton();
            btnMenu.Name = "btnMenu";
            btnMenu.Rectangle = new Rectangle((SWSpacer.Left + SWSpacer.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnMenu.Image = ACtrls.ASkin.PNGFromFile(@"main\menu");
            btnMenu.Image_p = ACtrls.ASkin.PNGFromFile(@"main\menu_p");
            btnMenu.MouseUp += new ACtrls.AControl.MouseUpHandler(btnMenu_MouseUp);
            btnMenu.Owner = this;
            btnMenu.Cache(Wallpaper);
            sStopWatch.Sticky.Add(btnMenu);

            #region Start/Split/Stop/Resume/Reset buttons
            // Start, Stop and Resume share the left half at Y 50, and Split and Reset share the
            // right half. Stop, Resume and Reset begin hidden, so Start and Split show first. Stop
            // and Resume use btnStart_MouseDown and Reset uses btnSplit_MouseDown, so each half
            // has one handler whichever button is visible.
            btnStart = new AStartStop();
            btnStart.Name = "btnStart";
            btnStart.Rectangle = new Rectangle(0, 50, ACtrls.AScale.FullWidth() / 2, 43);
            btnStart.Image = ACtrls.ASkin.PNGFromFile(@"main\start");
            btnStart.Image_p = ACtrls.ASkin.PNGFromFile(@"main\start_p");
            btnStart.MouseDown += new ACtrls.AControl.MouseDownHandler(btnStart_MouseDown);
            btnStart.Owner = this;
            btnStart.Font = new Font("Tahoma", 14, FontStyle.Bold);
            btnStart.Text = Variables.Languages[48];
            // LangID repeats the Languages index used for Text on the line above; the two must
            // agree.
            btnStart.LangID = 48;

            btnSplit = new AStartStop();
            btnSplit.Name = "btnSplit";
            btnSplit.Rectangle = new Rectangle(ACtrls.AScale.FullWidth() / 2, 50, ACtrls.AScale.FullWidth() / 2, 43);
            btnSplit.Image = ACtrls.ASkin.PNGFromFile(@"main\split");
            btnSplit.Image_p = ACtrls.ASkin.PNGFromFile(@"main\split_p");
            btnSplit.MouseDown += new ACtrls.AControl.MouseDownHandler(btnSplit_MouseDown);
            btnSplit.Owner = this;
            btnSplit.Font = new Font("Tahoma", 14, FontStyle.Bold);
            btnSplit.Text = Variables.Languages[50];
            btnSplit.LangID = 50;

            btnStop = new AStartStop();
            btnStop.Name = "btnStop";
            btnStop.Rectangle = new Rectangle(0, 50, ACtrls.AScale.FullWidth() / 2, 43);
            btnStop.Image = ACtrls.ASkin.PNGFromFile(@"main\stop");
            btnStop.Image_p = ACtrls.ASkin.PNGFromFile(@"main\stop_p");
            btnStop.MouseDown += new ACtrls.AControl.MouseDownHandler(btnStart_MouseDown);
            btnStop.Visible = false;
            btnStop.Owner = this;
            btnStop.Font = new Font("Tahoma", 14, FontStyle.Bold);
            btnStop.Text = Variables.Languages[49];
            btnStop.LangID = 49;

            btnResume = new AStartStop();
            btnResume.Name = "btnResume";
            btnResume.Rectangle = new Rectangle(0, 50, ACtrls.AScale.FullWidth() / 2, 43);
            btnResume.Image = ACtrls.ASkin.PNGFromFile(@"main\resume");
            btnResume.Image_p = ACtrls.ASkin.PNGFromFile(@"main\resume_p");
            btnResume.Visible = false;
            btnResume.MouseDown += new ACtrls.AControl.MouseDownHandler(btnStart_MouseDown);
            btnResume.Owner = this;
            btnResume.Font = new Font("Tahoma", 14, FontStyle.Bold);
            btnResume.Text = Variables.Languages[51];
            btnResume.LangID = 51;

            btnReset = new AStartStop();
            btnReset.Name = "btnReset";
            btnReset.Rectangle = new Rectangle(ACtrls.AScale.FullWidth() / 2, 50, ACtrls.AScale.FullWidth() / 2, 43);
            btnReset.Image = ACtrls.ASkin.PNGFromFile(@"main\reset");
            btnReset.Image_p = ACtrls.ASkin.PNGFromFile(@"main\reset_p");
            btnReset.Visible = false;
            btnReset.MouseDown += new ACtrls.AControl.MouseDownHandler(btnSplit_MouseDown);
            btnReset.Owner = this;
            btnReset.Font = new Font("Tahoma", 14, FontStyle.Bold);
            btnReset.Text = Variables.Languages[52];
            btnReset.LangID = 52;

            sStopWatch.Sticky.Add(btnStart);
            sStopWatch.Sticky.Add(btnSplit);
            sStopWatch.Sticky.Add(btnReset);
            sStopWatch.Sticky.Add(btnResume);
            sStopWatch.Sticky.Add(btnStop);
            #endregion
            #endregion
            #region Movable area
            // The movable area runs from the bottom of the start/split row to the top of the
            // bottom bar. With a ratio of 1 and a full height of 320, Y is 50 + 43 = 93 and the
            // height is 320 − (93 + 40) = 187, ending at 280 where the bar begins.
            sStopWatch.MovableRect = new Rectangle(0, (btnStart.Top + btnStart.Height) / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - ((btnStart.Top + btnStart.Height) + btnMenu.Height) / ACtrls.AScale.Ratio);
            Stopwatch.SubPages.Add(sStopWatch);
            #endregion
            #endregion
            #region Overviewpage
            sSWOverview = new ACtrls.ASubPage();
            sSWOverview.Name = "sSWOverview";
            // The overview list fills everything above the overview's own 40-high bottom bar.
            sSWOverview.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);

            ACtrls.AButton btnSWAddAdd = new ACtrls.AButton();
            btnSWAddAdd.Name = "btnSWAddAdd";
            btnSWAddAdd.Rectangle = new Rectangle(0, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnSWAddAdd.Image = ACtrls.ASkin.PNGFromFile(@"stopwatch\add_add");
            btnSWAddAdd.Image_p = ACtrls.ASkin.PNGFromFile(@"stopwatch\add_add_p");
            btnSWAddAdd.MouseUp += new ACtrls.AControl.MouseUpHandler(btnSWAddAdd_MouseUp);
            btnSWAddAdd.Owner = this;
            btnSWAddAdd.Cache(Wallpaper);
            sSWOverview.Sticky.Add(btnSWAddAdd);

            ACtrls.AButton btnSWAddStart = new ACtrls.AButton();
            btnSWAddStart.Name = "btnSWAddStart";
            // Its X comes from btnSWAdd on the other subpage; both bars use the same slot widths,
            // so this is the second slot.
            btnSWAddStart.Rectangle = new Rectangle((btnSWAdd.Left + btnSWAdd.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnSWAddStart.Image = ACtrls.ASkin.PNGFromFile(@"stopwatch\add_start_all");
            btnSWAddStart.Image_p = ACtrls.ASkin.PNGFromFile(@"stopwatch\add_start_all_p");
            btnSWAddStart.Owner = this;
            btnSWAddStart.MouseDown += new ACtrls.AControl.MouseDownHandler(btnSWAddStart_MouseDown);
            btnSWAddStart.Cache(Wallpaper);
            sSWOverview.Sticky.Add(btnSWAddStart);

            ACtrls.AButton btnSWAddStop = new ACtrls.AButton();
            btnSWAddStop.Name = "btnSWAddStop";
            btnSWAddStop.Rectangle = new Rectangle((btnSWAddStart.Left + btnSWAddStart.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnSWAddStop.Image = ACtrls.ASkin.PNGFromFile(@"stopwatch\add_stop_all");
            btnSWAddStop.Image_p = ACtrls.ASkin.PNGFromFile(@"stopwatch\add_stop_all_p");
            btnSWAddStop.Owner = this;
            btnSWAddStop.MouseDown += new ACtrls.AControl.MouseDownHandler(btnSWAddStop_MouseDown);
            btnSWAddStop.Cache(Wallpaper);
            sSWOverview.Sticky.Add(btnSWAddStop);

            ACtrls.AButton btnSWAddBack = new ACtrls.AButton();
            btnSWAddBack.Name = "btnSWAddBack";
            btnSWAddBack.Rectangle = new Rectangle((btnSWAddStop.Left + btnSWAddStop.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnSWAddBack.Image = ACtrls.ASkin.PNGFromFile(@"main\add_back");
            btnSWAddBack.Image_p = ACtrls.ASkin.PNGFromFile(@"main\add_back_p");
            btnSWAddBack.Owner = this;
            btnSWAddBack.MouseUp += new ACtrls.AControl.MouseUpHandler(btnSWAddBack_MouseUp);
            btnSWAddBack.Cache(Wallpaper);
            sSWOverview.Sticky.Add(btnSWAddBack);

            // The first stopwatch sits at index 0 and its overview item gets ID 0 to match;
            // isCountdown is left unset, which aoItem_MouseUp reads as a stopwatch item.
            StopWatch sw = new StopWatch(this);
            StopwatchArrayList.Add(sw);
            AOverviewItem Item = new AOverviewItem();
            Item.ID = 0;
            Item.Owner = this;
            Item.Cache();
            Item.MouseDown += new ACtrls.AControl.MouseDownHandler(aoItem_MouseDown);
            Item.MouseUp += new ACtrls.AControl.MouseUpHandler(aoItem_MouseUp);
            sSWOverview.Movable.Add(Item);
            Stopwatch.SubPages.Add(sSWOverview);
            #endregion
            // StopwatchLoaded is set only after the page is registered, so later calls return at
            // the guard.
            frmM.Pages.Add(Stopwatch);
            StopwatchLoaded = true;
        }
        #endregion
        #region Event handling
        /// <summary>
        /// Handles a tap released on a stopwatch or countdown overview row, split by horizontal
        /// position. A stopwatch row counts as an edit tap left of half the width minus Scale(28);
        /// a countdown row left of three quarters of the width minus Scale(28). Any row's delete
        /// zone is the rightmost Scale(28); taps in between do nothing here. With a width of 240
        /// and Scale(28) of 28: stopwatch edit below 92, countdown edit below 152, delete above
        /// 212.
        /// </summary>
        private void aoItem_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            AOverviewItem Item = (AOverviewItem)sender;
            // Both objects are created so the variables hold something; only the one matching the
            // item's type is replaced with the list entry and used.
            StopWatch sw = new StopWatch(this);
            CountDown cd = new CountDown();
            if (!Item.isCountdown)
            {
                sw = (StopWatch)StopwatchArrayList[Item.ID];
            }
            else
            {
                cd = (CountDown)CountdownArrayList[Item.ID];
            }
            // Checking if we're clicking on the edit-part of the item
            if (((!Item.isCountdown) && (e.X < Screen.PrimaryScreen.WorkingArea.Width / 2 - ACtrls.AScale.Scale(28))) || ((Item.isCountdown) && (e.X < Screen.PrimaryScreen.WorkingArea.Width - Screen.PrimaryScreen.WorkingArea.Width / 4 - ACtrls.AScale.Scale(28))))
            {
                if (!Item.isCountdown)
                {
                    // The selection is set first, because the back handler is reused to leave the
                    // overview for the chosen stopwatch.
                    StopwatchCurrent = Item.ID;
                    btnSWAddBack_MouseUp(sender, e, Movable);
                }
                else
                {
                    CountdownCurrent = Item.ID;
                    btnCTAddBack_MouseUp(sender, e, Movable);
                }
            }
            // Checking if we're clicking on the delete icon in the item
            else if (e.X > Screen.PrimaryScreen.WorkingArea.Width - ACtrls.AScale.Scale(28))
            {
                if (!Item.isCountdown)
                {
                    // The stopwatch is flagged Deleted, then every row is disposed and the list
                    // rebuilt. foundcount advances for every entry, deleted or not, so row IDs
                    // stay list indices: with [A, B deleted, C] the rows get IDs 0 and 2.
                    sw.Deleted = true;
                    foreach (AOverviewItem AOItem in sSWOverview.Movable)
                    {
                        AOItem.Dispose();
                    }
                    sSWOverview.Movable.Clear();
                    int foundcount = 0;
                    foreach (StopWatch swatch in StopwatchArrayList)
                    {
                        if (!swatch.Deleted)
                        {
                            AOverviewItem nItem = new AOverviewItem();
                            nItem.ID = foundcount;
                            nItem.Owner = this;
                            nItem.Cache();
                            nItem.MouseDown += new ACtrls.AControl.MouseDownHandler(aoItem_MouseDown);
                            nItem.MouseUp += new ACtrls.AControl.MouseUpHandler(aoItem_MouseUp);
                            nItem.Top = sSWOverview.GetNextMovableY() / ACtrls.AScale.Ratio;
                            sSWOverview.Movable.Add(nItem);
                        }
                        foundcount++;
                    }
                    // When no live stopwatch remains, a fresh one is appended so the list is never
                    // empty; its row ID is its index, Count − 1.
                    if (sSWOverview.Movable.Count < 1)
                    {
                        StopWatch nsw = new StopWatch(this);
                        StopwatchArrayList.Add(nsw);
                        AOverviewItem nItem = new AOverviewItem();
                        nItem.ID = StopwatchArrayList.Count - 1;
                        nItem.Owner = this;
                        nItem.Cache();
                        nItem.MouseDown += new ACtrls.AControl.MouseDownHandler(aoItem_MouseDown);
                        nItem.MouseUp += new ACtrls.AControl.MouseUpHandler(aoItem_MouseUp);
                        nItem.Top = sSWOverview.GetNextMovableY() / ACtrls.AScale.Ratio;
                        sSWOverview.Movable.Add(nItem);
                    }
                    this.Invalidate(sSWOverview.MovableRect);
                }
                else
                {
                    // The countdown is also stopped, so it no longer runs once removed from the
                    // list; the rows are then rebuilt the same way as for stopwatches.
                    cd.Deleted = true;
                    cd.Stop();
                    foreach (AOverviewItem AOItem in sCTOverview.Movable)
                    {
                        AOItem.Dispose();
                    }
                    sCTOverview.Movable.Clear();
                    int foundcount = 0;
                    foreach (CountDown cdd in CountdownArrayList)
                    {
                        if (!cdd.Deleted)
                        {
                            AOverviewItem nItem = new AOverviewItem();
                            nItem.isCountdown = true;
                            nItem.ID = foundcount;
                            nItem.Owner = this;
                            nItem.Cache();
                            nItem.MouseDown += new ACtrls.AControl.MouseDownHandler(aoItem_MouseDown);
                            nItem.MouseUp += new ACtrls.AControl.MouseUpHandler(aoItem_MouseUp);
                            nItem.Top = sCTOverview.GetNextMovableY() / ACtrls.AScale.Ratio;
                            sCTOverview.Movable.Add(nItem);
                        }
                        foundcount++;
                    }
                    if (sCTOverview.Movable.Count < 1)
                    {
                        // Like btnCTAddAdd_MouseUp, the replacement countdown is wired to
                        // CountDown_TimeOver and gets its index as ID before Add, and the row
                        // reuses that ID.
                        CountDown Scd = new CountDown();
                        Scd.TimeOver += new CountDown.TimeOverHandler(CountDown_TimeOver);
                        Scd.ID = CountdownArrayList.Count;
                        CountdownArrayList.Add(Scd);
                        AOverviewItem nItem = new AOverviewItem();
                        nItem.isCountdown = true;
                        nItem.ID = Scd.ID;
                        nItem.Owner = this;
                        nItem.Cache();
                        nItem.MouseDown += new ACtrls.AControl.MouseDownHandler(aoItem_MouseDown);
                        nItem.MouseUp += new ACtrls.AControl.MouseUpHandler(aoItem_MouseUp);
                        nItem.Top = sCTOverview.GetNextMovableY() / ACtrls.AScale.Ratio;
                        sCTOverview.Movable.Add(nItem);
                    }
                    this.Invalidate(sCTOverview.MovableRect);
                }
            }
        }
        #endregion
        #endregion  
        #endregion
    }
}
