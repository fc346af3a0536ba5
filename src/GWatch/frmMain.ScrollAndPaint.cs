/*
 * Handles touch scrolling, page swiping and drawing for the main form. Dragging inside the
 * scrollable area changes the shared offset AForm.MouseMoveTop in frmMain_MouseMove. On release,
 * frmMain_MouseUp does one of three things: it starts RestoreMovableThread to ease the offset back
 * into range on a background thread, it passes a tap to the control the press started on, or, for
 * a wide horizontal swipe, it starts a fade to a neighbouring subpage. tmrInvalidate_Tick runs
 * auto-splits and invalidates the regions that need redrawing, guided by the ThreadScroll and
 * ThreadScrollOld flags the thread sets. OnPaint either advances a fade animation or draws the
 * current subpage through DoOnPaint into a per-paint back buffer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ACtrls;
using System.Threading;
using Microsoft.WindowsCE.Forms;

namespace GWatch
{
	public partial class frmMain : Form
	{
        #region Scroll

        /// <summary>
        /// Runs on the RestoreMovable thread started by frmMain_MouseUp after a drag. It moves
        /// AForm.MouseMoveTop back into range by AScale.Scale(5) per step and sleeps
        /// Variables.RefreshRate between steps. It only writes the offset; the repaints come from
        /// tmrInvalidate_Tick, which invalidates ToPaint while ThreadScroll is true.
        /// </summary>
        private void RestoreMovableThread()
        {
            // Set first so the timer keeps repainting for the whole animation. The exit paths
            // below clear it and set ThreadScrollOld, so the two flags differ and the next tick
            // still repaints once after the thread ends.
            ThreadScroll = true;
            APage p = (APage)frmM.Pages[frmM.CurPage];
            ASubPage s = (ASubPage)p.SubPages[p.CurSPage];
            if (s.Movable.Count < 1)
            {
                ThreadScroll = false;
                ThreadScrollOld = true;
                return;
            }
            AControl first = (AControl)s.Movable[0];
            AControl last = (AControl)s.Movable[s.Movable.Count - 1];
            // A zero offset is already in range in both directions, so the thread ends without
            // animating.
            if (AForm.MouseMoveTop == 0)
            {
                ThreadScroll = false;
                ThreadScrollOld = true;
                return;
            }
            // A positive offset means the list has been pulled down past its top. Example with
            // Scale(5) = 5: an offset of 12 becomes 7, then 2, then 0 after the clamp, taking
            // three sleeps.
            if (AForm.MouseMoveTop > 0)
            {
                bool done = false;
                while (!done)
                {
                    int newOffset = AForm.MouseMoveTop - AScale.Scale(5);
                    if (newOffset < 0)
                    {
                        newOffset = 0;
                    }
                    AForm.MouseMoveTop = newOffset;
                    if (AForm.MouseMoveTop <= 0)
                    {
                        done = true;
                    }
                    Thread.Sleep(Variables.RefreshRate);
                }
            }
            else
            {
                // A negative offset only needs correcting when the end of the list sits above the
                // bottom of MovableRect. It is pulled down until its end touches that bottom edge,
                // or, for a list shorter than the visible area, until the offset is back at 0.
                if (AForm.MouseMoveTop + s.GetNextMovableY() < s.MovableRect.Top + s.MovableRect.Height)
                {
                    // Example with MovableRect.Top 40, Height 200 and GetNextMovableY 300: the
                    // target is min(0, 240 - 300) = -60, so an offset of -70 steps to -65 and then
                    // to -60, where the exit test below holds.
                    bool done = false;
                    while (!done)
                    {
                        int newOffset = AForm.MouseMoveTop + AScale.Scale(5);
                        if (newOffset + s.GetNextMovableY() > s.MovableRect.Top + s.MovableRect.Height || newOffset > 0)
                        {
                            // Clamp the last step so the list end lands exactly on the bottom of
                            // MovableRect rather than past it, and a short list's top on 0.
                            newOffset = Math.Min(0, s.MovableRect.Top + s.MovableRect.Height - s.GetNextMovableY());
                        }
                        AForm.MouseMoveTop = newOffset;
                        // For a list shorter than the area the target is 0. With GetNextMovableY
                        // 150, an offset of -8 goes to -3; the next step, 2, is clamped to 0 and
                        // the loop ends.
                        if (AForm.MouseMoveTop >= Math.Min(0, s.MovableRect.Top + s.MovableRect.Height - s.GetNextMovableY()))
                        {
                            done = true;
                        }
                        Thread.Sleep(Variables.RefreshRate);
                    }
                }
            }
            ThreadScroll = false;
            ThreadScrollOld = true;
        }

        #endregion Scroll
        
        /// <summary>
        /// Ends a touch. On a subpage that allows sliding, a wide horizontal movement starts a fade
        /// to the previous or next subpage. Otherwise an active drag is handed to
        /// RestoreMovableThread, and any other press is delivered as a tap to the control it
        /// started on.
        /// </summary>
        private void frmMain_MouseUp(object sender, MouseEventArgs e)
        {
            // Any touch clears the display-off flag, which OnPaint checks before drawing.
            if (Variables.IsDisplayOff)
            {
                Variables.IsDisplayOff = false;
            }
            // Input is ignored while a fade animation owns the screen.
            if (FadeOut)
            {
                return;
            }
            this.SlideEnd = new Point(e.X, e.Y);
            APage p = (APage)frmM.Pages[frmM.CurPage];
            if ((p.SubPages.Count > 1) && (p.AllowSlide))
            {
                // A swipe counts when the horizontal travel exceeds a quarter of
                // AScale.FullWidth() * AScale.Ratio, for example 240 * 2 / 4 = 120 pixels. A move
                // to the right goes to the previous subpage.
                if (this.SlideEnd.X > this.SlideStart.X + AScale.FullWidth() * AScale.Ratio / 4)
                {
                    // On the two overview subpages a swipe runs the matching back-button handler
                    // instead of changing subpage.
                    if (frmM.CurrentSubpage.Name == "sSWOverview")
                    {
                        btnSWAddBack_MouseUp(sender, e, false);
                        return;
                    }
                    if (frmM.CurrentSubpage.Name == "sCTOverview")
                    {
                        btnCTAddBack_MouseUp(sender, e, false);
                        return;
                    }
                    int targetSubPage = 0;
                    // Wraps around: from subpage 0 the target is the last subpage.
                    if (p.CurSPage - 1 < 0)
                    {
                        targetSubPage = p.SubPages.Count - 1;
                    }
                    else
                    {
                        targetSubPage = p.CurSPage - 1;
                    }
                    // The target is stored before DoFadeOut is called; OnPaint reads these fields
                    // when the fade ends.
                    this.PageAfterFade = frmM.CurPage;
                    this.SubPageAfterFade = targetSubPage;
                    this.DoFadeOut(AFadeDirection.LeftToRight);
                    return;
                }
                // A move to the left goes to the next subpage, wrapping from the last back to 0.
                if (this.SlideStart.X > this.SlideEnd.X + AScale.FullWidth() * AScale.Ratio / 4)
                {
                    if (frmM.CurrentSubpage.Name == "sSWOverview")
                    {
                        btnSWAddBack_MouseUp(sender, e, false);
                        return;
                    }
                    if (frmM.CurrentSubpage.Name == "sCTOverview")
                    {
                        btnCTAddBack_MouseUp(sender, e, false);
                        return;
                    }
                    int targetSubPage = 0;
                    if (p.CurSPage + 1 > p.SubPages.Count - 1)
                    {
                        targetSubPage = 0;
                    }
                    else
                    {
                        targetSubPage = p.CurSPage + 1;
                    }
                    
                    this.PageAfterFade = frmM.CurPage;
                    this.SubPageAfterFade = targetSubPage;
                    this.DoFadeOut(AFadeDirection.RightToLeft);
                    return;
                }
            }
            ASubPage sp = (ASubPage)p.SubPages[p.CurSPage];
            // Hit box of 12 by 12 scaled pixels starting 3 pixels up and left of the touch point,
            // so at a scale of 1 it spans x - 3 to x + 9.
            Rectangle rClick = new Rectangle(e.X - AScale.Scale(3), e.Y - AScale.Scale(3), AScale.Scale(12), AScale.Scale(12));
            // A drag that passed the threshold in frmMain_MouseMove ends here, without any tap.
            if ((this.IsInMovable) && (this.IsMoving))
            {
                this.IsInMovable = false;
                this.IsMoving = false;
                // Each Top is assigned its own value divided by AScale.Ratio, the same conversion
                // tmrInvalidate_Tick applies when it sets a new lap's Top from GetNextMovableY.
                foreach (AControl cm in sp.Movable)
                {
                    cm.Top = cm.Top / AScale.Ratio;
                }
                // A restore thread that is still running is stopped with Abort, and ThreadScroll
                // is cleared, before a new one starts from the current offset.
                if (RestoreMovable != null)
                {
                    ThreadScroll = false;
                    RestoreMovable.Abort();
                    RestoreMovable = null;
                }
                RestoreMovable = new Thread(new ThreadStart(this.RestoreMovableThread));
                RestoreMovable.Start();
                return;
            }
            this.IsInMovable = false;
            this.IsMoving = false;
            // Movable controls are hit-tested at their scrolled position (Top plus
            // AForm.MouseMoveTop). Only the control that received the mouse down may get the tap,
            // and the loop stops at the first such hit.
            foreach (AControl cm in sp.Movable)
            {
                if ((cm.Visible) && (rClick.IntersectsWith(new Rectangle(cm.Left, cm.Top + AForm.MouseMoveTop, cm.Width, cm.Height))) && (MouseDownCtrl == cm))
                {
                    // The tap is passed with Y shifted by the offset so the control sees a
                    // position in its unscrolled coordinates. For example, a touch at y 150 with
                    // offset -60 arrives as y 210.
                    MouseEventArgs e1 = new MouseEventArgs(e.Button, 1, e.X, e.Y - AForm.MouseMoveTop, 0);
                    cm.OnMouseUp(e1, true);
                    break;
                }
                else if (MouseDownCtrl == cm)
                {
                    // The pressed control was released outside its hit box, so its pressed look is
                    // cleared and its area repainted without a tap. The casts make each assignment
                    // target the Pressed member visible on ANumeric or ACmbBox.
                    if (cm is ANumeric)
                    {
                        ((ANumeric)cm).Pressed = false;
                    }
                    else if (cm is ACmbBox)
                    {
                        ((ACmbBox)cm).Pressed = false;
                    }
                    else
                    {
                        cm.Pressed = false;
                    }
                    if (cm.Owner != null)
                    {
                        cm.Owner.Invalidate(cm.Rectangle);
                    }
                }
                else
                {
                    // Every other control is un-pressed as well, without a repaint.
                    if (cm is ANumeric)
                    {
                        ((ANumeric)cm).Pressed = false;
                    }
                    else if (cm is ACmbBox)
                    {
                        ((ACmbBox)cm).Pressed = false;
                    }
                    else
                    {
                        cm.Pressed = false;
                    }
                }
            }
            // Sticky controls do not scroll, so they are hit-tested with their plain Rectangle and
            // get the unchanged event. Unlike the movable loop, this one does not stop at a hit.
            foreach (AControl cm in sp.Sticky)
            {
                if ((cm.Visible) && (rClick.IntersectsWith(cm.Rectangle)) && (MouseDownCtrl == cm))
                {
                    cm.OnMouseUp(e, false);
                }
                else if (MouseDownCtrl == cm)
                {
                    if (cm is ANumeric)
                    {
                        ((ANumeric)cm).Pressed = false;
                    }
                    else if (cm is ACmbBox)
                    {
                        ((ACmbBox)cm).Pressed = false;
                    }
                    else
                    {
                        cm.Pressed = false;
                    }
                    if (cm.Owner != null)
                    {
                        cm.Owner.Invalidate(cm.Rectangle);
                    }
                }
                else
                {
                    if (cm is ANumeric)
                    {
                        ((ANumeric)cm).Pressed = false;
                    }
                    else if (cm is ACmbBox)
                    {
                        ((ACmbBox)cm).Pressed = false;
                    }
                    else
                    {
                        cm.Pressed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Timer handler that drives repainting. It first checks running stopwatches for an
        /// automatic split, then invalidates only the regions the current subpage needs.
        /// </summary>
        private void tmrInvalidate_Tick(object sender, EventArgs e)
        {
            // Auto-split is off when the interval is 0 or less.
            if (Variables.AutoSplitInt > 0)
            {
                long CurTime = StopWatch.HighPerformance.GetTick();
                int StopwatchIDX = 0;
                // StopwatchIDX follows the list position, counting stopped watches too, so it can
                // be compared with StopwatchCurrent.
                foreach (StopWatch sw in this.StopwatchArrayList)
                {
                    if (sw.Running)
                    {
                        // The current lap is the split after the last recorded one. Its time and
                        // distance are compared with the interval in the unit that AutoSplitUnit
                        // selects.
                        long oLap = sw.GetSplitTime(sw.SplitTimes.Count);
                        decimal oLapD = sw.GetSplitDistance(sw.SplitDistances.Count);
                        bool DoSplit = false;
                        // Units 0 and 3 compare lap time with 60000 and 1000 times the interval;
                        // with interval 5 the limits are 300000 and 5000. Units 1, 2, 4 and 5
                        // compare lap distance with 1000, 1609, 1 or 0.3048 times the interval,
                        // the last one rounded: interval 100 gives 30.48 + 0.5 = 30.98, cast down
                        // to 30.
                        if ((Variables.AutoSplitUnit == 0) && (oLap >= (60000 * Variables.AutoSplitInt)))
                        {
                            DoSplit = true;
                        }
                        else if ((Variables.AutoSplitUnit == 1) && (oLapD >= (1000 * Variables.AutoSplitInt)))
                        {
                            DoSplit = true;
                        }
                        else if ((Variables.AutoSplitUnit == 2) && (oLapD >= (1609 * Variables.AutoSplitInt)))
                        {
                            DoSplit = true;
                        }
                        else if ((Variables.AutoSplitUnit == 3) && (oLap >= (1000 * Variables.AutoSplitInt)))
                        {
                            DoSplit = true;
                        }
                        else if ((Variables.AutoSplitUnit == 4) && (oLapD >= Variables.AutoSplitInt))
                        {
                            DoSplit = true;
                        }
                        else if ((Variables.AutoSplitUnit == 5) && (oLapD >= (int)((0.3048 * Variables.AutoSplitInt) + 0.5)))
                        {
                            DoSplit = true;
                        }
                        if (DoSplit)
                        {
                            // The split is stamped with the tick read once before the loop, so
                            // watches split on the same tick share a time.
                            sw.Split(CurTime);
                            // Only when this watch is on screen is a new ALaptime row appended at
                            // the bottom of the scroll list and the list area repainted.
                            if ((frmM.CurrentSubpage.Name == "sStopWatch") && (this.StopwatchCurrent == StopwatchIDX))
                            {
                                ALaptime lap = new ALaptime(this);
                                lap.Top = (frmM.CurrentSubpage.GetNextMovableY()) / AScale.Ratio;
                                frmM.CurrentSubpage.Movable.Add(lap);
                                this.Invalidate(frmM.CurrentSubpage.MovableRect);
                            }
                        }
                    }
                    StopwatchIDX++;
                }
            }
            ASubPage sb = frmM.CurrentSubpage;
            {
                bool inv = false;
                // ToPaint is fully repainted in four cases: during a fade, while the restore
                // thread scrolls, on the tick after it stops, or, when tmrUpDown is off, during a
                // drag or while ToPaint differs from the current MovableRect. Because && binds
                // tighter than ||, the drag test and the rectangle test are alternatives.
                if ((this.FadeOut) || (ThreadScroll) || (ThreadScrollOld != ThreadScroll) || ((!this.tmrUpDown.Enabled) && (this.IsMoving && this.IsInMovable || ToPaint != sb.MovableRect)))
                {
                    this.Invalidate(ToPaint);
                    inv = true;
                }
                // The flags are synchronised only after the test above, so the change made by the
                // finishing thread causes one extra repaint.
                if (ThreadScroll != ThreadScrollOld)
                {
                    ThreadScrollOld = ThreadScroll;
                }
                // Without a full repaint, the overview pages still refresh the left part of the
                // list area each tick. That part is half the width minus Scale(28) for sSWOverview
                // and three quarters minus Scale(28) for sCTOverview; with width 480 and a scale
                // of 1 that is 212 and 332 pixels.
                if ((sb.Name == "sSWOverview") || (sb.Name == "sCTOverview"))
                {
                    if (!(inv))
                    {
                        Rectangle hr = frmM.CurrentSubpage.MovableRect;
                        if (sb.Name == "sSWOverview")
                        {
                            hr.Width = hr.Width / 2 - AScale.Scale(28);
                        }
                        else if (sb.Name == "sCTOverview")
                        {
                            hr.Width = hr.Width - hr.Width / 4 - AScale.Scale(28);
                        }
                        this.Invalidate(hr);
                    }
                }
                // The visible GPS search button is repainted every tick.
                if ((sb.Name == "sStopWatch") && (this.btnGPS_search.Visible))
                {
                    this.Invalidate(btnGPS_search.Rectangle);
                }
                else if ((sb.Name == "sGeocaching") && (btnGCGPS_search.Visible))
                {
                    this.Invalidate(btnGCGPS_search.Rectangle);
                }
                // On the stopwatch page without a full repaint, a running watch updates the time,
                // distance and altitude labels. It then repaints the header strip above
                // MovableRect and the first lap row.
                if (sb.Name == "sStopWatch")
                {
                    if (!(inv))
                    {
                        StopWatch stw = (StopWatch)StopwatchArrayList[this.StopwatchCurrent];
                        if (stw.Running)
                        {
                            Rectangle rT = new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, sb.MovableRect.Top);
                            // LapTime switches the big label between the total time and the
                            // current lap time.
                            if (!Variables.LapTime)
                            {
                                this.lblTime.Text = Functions.FormatTime(stw.GetTotalTime());
                            }
                            else
                            {
                                this.lblTime.Text = Functions.FormatTime(stw.GetSplitTime(stw.SplitTimes.Count));
                            }
                            this.lblDistance.Text = Functions.FormatDistance(stw.GetTotalDistance());
                            if (Variables.gps != null)
                            {
                                this.lblAlt.Text = Functions.FormatAltitude(Variables.gps.Altitude());
                            }
                            this.Invalidate(rT);
                            if (sb.Movable.Count > 0)
                            {
                                // The first movable item is cast to ALaptime, so on this page the
                                // scroll list holds lap rows; DoOnPaint draws this row with
                                // GetLaptime(Count - 1).
                                ALaptime topLap = (ALaptime)sb.Movable[0];
                                Rectangle rL = new Rectangle(topLap.Left, topLap.Top + AForm.MouseMoveTop, topLap.Width, topLap.Height);
                                // The row's scrolled rectangle is cut to MovableRect so the
                                // repaint stays out of the header and footer. For example, top 90
                                // and height 40 against MovableRect.Top 100 becomes top 100,
                                // height 30.
                                if (rL.IntersectsWith(sb.MovableRect))
                                {
                                    if (rL.Top < sb.MovableRect.Top)
                                    {
                                        rL.Height = rL.Height - (sb.MovableRect.Top - rL.Top);
                                        rL.Y = sb.MovableRect.Top;
                                    }
                                    else if ((rL.Top + rL.Height) > (sb.MovableRect.Top + sb.MovableRect.Height))
                                    {
                                        rL.Height = sb.MovableRect.Top + sb.MovableRect.Height - rL.Top;
                                    }
                                    this.Invalidate(rL);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Left empty so the background is not erased before OnPaint, which covers the screen from
        /// the back buffer or the fade images.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs paintg)
        {
        }    

        #region DoubleBuffering
        /// <summary>
        /// A screen-sized 32-bit RGB bitmap (libgdiplus cannot draw into 16-bit ones) is created
        /// for each paint and freed by DisposeBackBuffer after it has been copied to the screen.
        /// </summary>
        private void PrepareBackBuffer()
        {
            myBackBuffer = ABmp.ABitmap.Bmp(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height, PixelFormat.Format32bppRgb);
            myBackBufferGraphics = Graphics.FromImage(myBackBuffer);
        }

        /// <summary>
        /// Each field is checked separately, so calling this twice, or before PrepareBackBuffer,
        /// does nothing.
        /// </summary>
        private void DisposeBackBuffer()
        {
            if (myBackBuffer != null)
            {
                myBackBuffer.Dispose();
                myBackBuffer = null;
            }
            if (myBackBufferGraphics != null)
            {
                myBackBufferGraphics.Dispose();
                myBackBufferGraphics = null;
            }
        }
        #endregion DoubleBuffering

        /// <summary>
        /// Blends the rect area of gxSrc onto the same area of gxDest through the native AlphaBlend
        /// call with constant alpha 192. Each call therefore gives the source a weight of 192/255,
        /// about three quarters.
        /// </summary>
        private Graphics DoAlpha(Graphics gxSrc, Graphics gxDest, Rectangle rect)
        {
            #region Alpha
            Int32 nLevel = 128 + 64;
            Rectangle Src = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            Rectangle Dest = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            // Both device contexts are released before returning, because a Graphics cannot be
            // drawn on while its HDC is held.
            IntPtr hdcDest = gxDest.GetHdc();
            IntPtr hdcSrc = gxSrc.GetHdc();
            BlendFunction blend = new BlendFunction();
            blend.BlendOp = (byte)PlatformAPIs.AC_SRC_OVER;
            blend.BlendFlags = 0;
            blend.SourceConstantAlpha = (byte) nLevel;
            blend.AlphaFormat = (byte)PlatformAPIs.AC_SRC_OVER;
            PlatformAPIs.AlphaBlend(hdcDest, Dest.X, Dest.Y, Dest.Width, Dest.Height, hdcSrc, Src.X, Src.Y, Src.Width, Src.Height, blend);
            gxSrc.ReleaseHdc(hdcSrc);
            gxDest.ReleaseHdc(hdcDest);
            #endregion Alpha
            return gxDest;
        }

        /// <summary>
        /// Either advances one frame of a fade, or draws the current subpage off screen and copies
        /// it to the screen with a single DrawImage.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is drawn while the display is flagged off; a touch clears the flag in the
            // mouse handlers.
            if (Variables.IsDisplayOff)
            {
                return;
            }
            if (this.FadeOut)
            {
                #region FadeOut
                if (Variables.Animations)
                {
                    // The step shrinks by Scale(1) every frame, down to 1, so slides decelerate.
                    // With a scale of 1 and a step of 10, the offset moves by 9, then 8, then 7,
                    // and then 1 per frame once the step reaches 1.
                    this.FadeOutSpeed = this.FadeOutSpeed - AScale.Scale(1);
                    if (this.FadeOutSpeed < 1)
                    {
                        this.FadeOutSpeed = 1;
                    }
                    // FadeOutLeft is the offset of the old screen image, and the new image is
                    // drawn right beside it. The slide ends once the old image is a full width off
                    // screen, and the offset is reset for the next fade.
                    if (FadeDirection == AFadeDirection.RightToLeft)
                    {
                        this.FadeOutLeft = this.FadeOutLeft - this.FadeOutSpeed;
                        if (this.FadeOutLeft < -this.FadeOutImage.Width)
                        {
                            this.FadeOutLeft = -this.FadeOutImage.Width;
                        }
                        e.Graphics.DrawImage(FadeOutImage, FadeOutLeft, 0);
                        e.Graphics.DrawImage(FadeInImage, FadeOutLeft + FadeOutImage.Width, 0);
                        if (this.FadeOutLeft <= -this.FadeOutImage.Width)
                        {
                            this.FadeOut = false;
                            this.FadeOutLeft = 0;
                        }
                    }
                    else if (FadeDirection == AFadeDirection.LeftToRight)
                    {
                        this.FadeOutLeft = this.FadeOutLeft + this.FadeOutSpeed;
                        if (this.FadeOutLeft > this.FadeOutImage.Width)
                        {
                            this.FadeOutLeft = this.FadeOutImage.Width;
                        }
                        e.Graphics.DrawImage(FadeOutImage, FadeOutLeft, 0);
                        e.Graphics.DrawImage(FadeInImage, FadeOutLeft - FadeInImage.Width, 0);
                        if (this.FadeOutLeft >= this.FadeOutImage.Width)
                        {
                            this.FadeOut = false;
                            this.FadeOutLeft = 0;
                        }
                    }
                    else if (FadeDirection == AFadeDirection.BottomToTop)
                    {
                        // Vertical slides mirror the horizontal ones using the image height: the
                        // images move up for BottomToTop and down for TopToBottom.
                        this.FadeOutLeft = this.FadeOutLeft - this.FadeOutSpeed;
                        if (this.FadeOutLeft < -this.FadeOutImage.Height)
                        {
                            this.FadeOutLeft = -this.FadeOutImage.Height;
                        }
                        e.Graphics.DrawImage(FadeOutImage, 0, FadeOutLeft);
                        e.Graphics.DrawImage(FadeInImage, 0, FadeOutLeft + FadeOutImage.Height);
                        if (this.FadeOutLeft <= -this.FadeOutImage.Height)
                        {
                            this.FadeOut = false;
                            this.FadeOutLeft = 0;
                        }
                    }
                    else if (FadeDirection == AFadeDirection.TopToBottom)
                    {
                        this.FadeOutLeft = this.FadeOutLeft + this.FadeOutSpeed;
                        if (this.FadeOutLeft > this.FadeOutImage.Height)
                        {
                            this.FadeOutLeft = this.FadeOutImage.Height;
                        }
                        e.Graphics.DrawImage(FadeOutImage, 0, FadeOutLeft);
                        e.Graphics.DrawImage(FadeInImage, 0, FadeOutLeft - FadeInImage.Height);
                        if (this.FadeOutLeft >= this.FadeOutImage.Height)
                        {
                            this.FadeOut = false;
                            this.FadeOutLeft = 0;
                        }
                    }
                    else if (FadeDirection == AFadeDirection.Blend)
                    {
                        // Blend mode fades FadeInImage over the screen inside ToPaint, cut at the
                        // bottom of the working area. Repeated frames at 192/255 alpha move that
                        // area toward the new image.
                        using (Graphics gAlpha1 = Graphics.FromImage(this.FadeInImage))
                        {
                            if (ToPaint.Top + ToPaint.Height <= Screen.PrimaryScreen.WorkingArea.Height)
                            {
                                DoAlpha(gAlpha1, e.Graphics, ToPaint);
                            }
                            else
                            {
                                DoAlpha(gAlpha1, e.Graphics, new Rectangle(ToPaint.Left, ToPaint.Top, ToPaint.Width, Screen.PrimaryScreen.WorkingArea.Height - ToPaint.Top));
                            }
                        }
                        // For the first four frames ToPaint grows by a 24th of the screen height;
                        // after that it moves down by a quarter of its height each frame. For
                        // example, a 320-row screen adds 13 per frame, and an area 252 high then
                        // moves down 63 per frame.
                        BlendCount++;
                        if (BlendCount <= 4)
                        {
                            int Add = (Screen.PrimaryScreen.WorkingArea.Height) / 24;
                            ToPaint = new Rectangle(ToPaint.Left, ToPaint.Top, ToPaint.Width, ToPaint.Height + Add);
                        }
                        else
                        {
                            ToPaint = new Rectangle(ToPaint.Left, ToPaint.Top + ToPaint.Height / 4, ToPaint.Width, ToPaint.Height);
                        }
                        // Once the area's top reaches the bottom row, the fade ends and the stored
                        // page and subpage become current. The last downward move is then taken
                        // back.
                        if (ToPaint.Top >= Screen.PrimaryScreen.WorkingArea.Height - 1)
                        {
                            BlendCount = 0;
                            FadeOut = false;
                            frmM.CurPage = PageAfterFade;
                            ((APage)(frmM.Pages[PageAfterFade])).CurSPage = SubPageAfterFade;
                            ToPaint = new Rectangle(ToPaint.Left, ToPaint.Top - ToPaint.Height / 4, ToPaint.Width, ToPaint.Height);
                        }
                    }
                }
                else
                {
                    // With animations off, the fade ends at once without drawing a frame.
                    this.FadeOut = false;
                }
                #endregion FadeOut
                if (!(FadeOut))
                {
                    #region Repaint
                    // After a fade ends, ToPaint goes back to the new subpage's list area and the
                    // whole form is invalidated for a normal paint.
                    APage p = (APage)frmM.Pages[frmM.CurPage];
                    ASubPage s = (ASubPage)p.SubPages[p.CurSPage];
                    ToPaint = s.MovableRect;
                    Invalidate();
                    // PlayAfterFade starts sound and vibration where enabled and not already
                    // active, and swaps the CT start and stop buttons.
                    if (PlayAfterFade)
                    {
                        PlayAfterFade = false;
                        if ((!Variables.SndPlayer.Playing()) && (Variables.CSoundPlay))
                        {
                            Variables.SndPlayer.NextSong();
                        }
                        if ((Variables.CVibrate) && (!AHaptic.PatternActive))
                        {
                            AHaptic.VibratePatternStart();
                        }
                        this.btnCTStop.Visible = true;
                        this.btnCTStart.Visible = false;
                    }
                    #endregion Repaint
                }
                return;
            }
            #region DoubleBuffering
            // The back buffer lives only for this paint: DoOnPaint draws into it, testing controls
            // against the clip rectangle, then it is copied at 0,0 and freed.
            PrepareBackBuffer();
            DoOnPaint(myBackBufferGraphics, e.ClipRectangle, frmM.CurrentSubpage);
            e.Graphics.DrawImage(myBackBuffer, 0, 0);
            DisposeBackBuffer();
            #endregion DoubleBuffering
        }

        #region HubPage

        /// <summary>
        /// Draws subpage thisS into g in layers: the background, then the scrolled controls shifted
        /// by AForm.MouseMoveTop, a scroll bar while dragging or restoring, wallpaper patches above
        /// and below MovableRect, and finally the sticky controls. Controls whose area misses
        /// DrawRect are skipped.
        /// </summary>
        private void DoOnPaint(Graphics g, Rectangle DrawRect, ASubPage thisS)
        {
            // The device context comes from a second Graphics over the same surface, so g stays
            // free for DrawImage and FillRectangle while the HDC is out.
            IntPtr h = g.GetHdc(); Graphics dc = Graphics.FromHdc(h); g.ReleaseHdc(h);
            // This HDC is shared by the controls that draw with native calls, and it is released
            // together with dc at the end.
            IntPtr DChdc = dc.GetHdc();
            // Counts down as the list is walked, so the first movable item gets index Count - 1
            // and the last gets 0; hidden items decrement it too.
            int MovableIndex = thisS.Movable.Count - 1;
            // While scrolling, the overview pages use a plain BGColor clear instead of the
            // wallpaper.
            if (((frmM.CurrentSubpage.Name == "sSWOverview") || (frmM.CurrentSubpage.Name == "sCTOverview")) && ((this.IsInMovable && this.IsMoving) || ThreadScroll))
            {
                g.Clear(Variables.BGColor);
            }
            else
            {
                g.DrawImage(this.Wallpaper, 0, 0);
            }

            // The first matching type test wins, so a control that is also an instance of a type
            // tested earlier is drawn by that earlier branch. AStartStop is tested on its
            // unscrolled Rectangle and draws into myBackBufferGraphics.
            foreach (AControl ls in thisS.Movable)
            {
                if (ls.Visible)
                {                    
                    bool Done = false;
                    int Try = 0;
                    // Drawing is tried up to three times with exceptions swallowed; after the
                    // third failure the control is skipped and painting moves on.
                    while (!Done)
                    {
                        try
                        {
                            if ((ls is ALaptime) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((ALaptime)ls).Draw(g, AForm.MouseMoveTop, ((StopWatch)(this.StopwatchArrayList[this.StopwatchCurrent])).GetLaptime(MovableIndex));
                            }
                            else if ((ls is AChkBox) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((AChkBox)ls).Draw(g, DChdc, AForm.MouseMoveTop);
                            }
                            else if ((ls is ACmbBox) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((ACmbBox)ls).Draw(g, DChdc, AForm.MouseMoveTop);
                            }
                            else if ((ls is ATxtBox) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((ATxtBox)ls).Draw(g, AForm.MouseMoveTop);
                            }
                            else if ((ls is ANumeric) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((ANumeric)ls).Draw(g, DChdc, AForm.MouseMoveTop);
                            }
                            else if ((ls is ALabel) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((ALabel)ls).Draw(g, AForm.MouseMoveTop);
                            }
                            else if ((ls is AStartStop) && (ls.Rectangle.IntersectsWith(DrawRect)))
                            {
                                ((AStartStop)ls).Draw(DChdc, myBackBufferGraphics, 0);
                            }
                            else if ((ls is AButton) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((AButton)ls).Draw(g, DChdc, AForm.MouseMoveTop);
                            }
                            else if ((ls is AUpDown) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((AUpDown)ls).Draw(g, DChdc, AForm.MouseMoveTop);
                            }
                            else if ((ls is AOverviewItem) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                // Overview items get bDrawPercent while the list is being dragged
                                // or restored.
                                bool bDrawPercent = false;
                                if ((this.IsInMovable && this.IsMoving) || ThreadScroll)
                                {
                                    bDrawPercent = true;
                                }
                                ((AOverviewItem)ls).Draw(g, DChdc, AForm.MouseMoveTop, bDrawPercent, DrawRect);
                            }
                            else if ((ls is ACompass) && (DrawRect.IntersectsWith(new Rectangle(ls.Left, ls.Top + AForm.MouseMoveTop, ls.Width, ls.Height))))
                            {
                                ((ACompass)ls).Draw(g, AForm.MouseMoveTop);
                            }
                            Done = true;
                        }
                        catch
                        {
                            Try++;
                            if (Try > 2)
                            {
                                Done = true;
                            }
                        }
                    }
                }
                MovableIndex--;
            }
            // The scroll bar is 4 scaled pixels wide at the right edge, spanning MovableRect's
            // height. The thumb's height is visible over total times the bar height, and its top
            // follows -MouseMoveTop over total. With height 200, total 800 and offset -300, the
            // thumb is 50 high and sits 75 below the bar top.
            if ((this.IsInMovable && this.IsMoving) || ThreadScroll)
            {
                Rectangle BarRect = new Rectangle(Screen.PrimaryScreen.WorkingArea.Width - AScale.Scale(4), thisS.MovableRect.Top, AScale.Scale(4), thisS.MovableRect.Height);
                Rectangle BarRectPage = BarRect;
                int movable = thisS.GetNextMovableY() - thisS.MovableRect.Top;
                BarRectPage.Height = (int)(((double)thisS.MovableRect.Height / movable * BarRect.Height) + 0.5);
                BarRectPage.Y = (int)(((double)(-AForm.MouseMoveTop) / movable * BarRect.Height) + 0.5) + BarRect.Top;
                g.FillRectangle(new SolidBrush(Color.LightGray), BarRect);
                g.FillRectangle(new SolidBrush(Color.Gray), BarRectPage);
            }
            // Wallpaper is redrawn over the strips above and below MovableRect after the scrolled
            // items, covering any part of them drawn outside the list area.
            if (thisS.MovableRect.Top > 0)
            {
                Rectangle ScrR = new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, thisS.MovableRect.Top);
                if (DrawRect.IntersectsWith(ScrR))
                {
                    g.DrawImage(this.Wallpaper, ScrR, ScrR, GraphicsUnit.Pixel);
                }
            }
            if (thisS.MovableRect.Height > 0)
            {
                if (thisS.MovableRect.Top + thisS.MovableRect.Height < Screen.PrimaryScreen.WorkingArea.Height)
                {
                    Rectangle ScrRH = new Rectangle(0, thisS.MovableRect.Top + thisS.MovableRect.Height, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height - thisS.MovableRect.Top - thisS.MovableRect.Height);
                    if (DrawRect.IntersectsWith(ScrRH))
                    {
                        g.DrawImage(this.Wallpaper, ScrRH, ScrRH, GraphicsUnit.Pixel);
                    }
                }
            }
            // Sticky controls are drawn last, on top and without the scroll offset.
            foreach (AControl ls in thisS.Sticky)
            {
                if (ls.Visible)
                {
                    bool Done = false;
                    int Try = 0;
                    while (!Done)
                    {
                        try
                        {
                            if (((ls is AStartStop) && (ls.Rectangle.IntersectsWith(DrawRect))))
                            {
                                ((AStartStop)ls).Draw(DChdc, g, 0);
                            }
                            else if ((ls is AButton) && (ls.Rectangle.IntersectsWith(DrawRect)))
                            {
                                ((AButton)ls).Draw(g, DChdc, 0);
                            }
                            else if ((ls is ALabel) && (ls.Rectangle.IntersectsWith(DrawRect)))
                            {
                                ((ALabel)ls).Draw(g, 0);
                            }
                            else if ((ls is AMenuItem) && (ls.Rectangle.IntersectsWith(DrawRect)))
                            {
                                ((AMenuItem)ls).Draw(g, DChdc, 0);
                            }
                            Done = true;
                        }
                        catch
                        {
                            Try++;
                            if (Try > 2)
                            {
                                Done = true;
                            }
                        }
                    }
                }
            }
            // The shared HDC is released and the helper Graphics disposed; g itself belongs to the
            // caller.
            dc.ReleaseHdc(DChdc);
            dc.Dispose();
        }

        #endregion HubPage

        /// <summary>
        /// Drag handler: after a press inside the movable area, vertical movement becomes the
        /// scroll offset once it passes a threshold.
        /// </summary>
        private void frmMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (Variables.IsDisplayOff)
            {
                Variables.IsDisplayOff = false;
            }
            // No scrolling happens while tmrUpDown runs, during a fade, or for presses that
            // started outside the list.
            if (this.tmrUpDown.Enabled)
            {
                return;
            }
            if (this.FadeOut)
            {
                return;
            }
            if (!this.IsInMovable)
            {
                return;
            }

            APage p = (APage)frmM.Pages[frmM.CurPage];
            ASubPage s = (ASubPage)p.SubPages[p.CurSPage];
            if (s.Movable.Count < 1)
            {
                return;
            }
            // diff is the change from the current offset; the offset set below becomes e.Y -
            // IsInMovablePoint.Y, the total travel from the press point.
            int diff = e.Y - IsInMovablePoint.Y - AForm.MouseMoveTop;
            if (!IsMoving)
            {
                // A drag starts only beyond 5% of the screen height plus a half, in either
                // direction; with 320 rows that means more than 16.5, so 17 pixels.
                if ((diff >= 0) && (diff > 0.05 * Screen.PrimaryScreen.WorkingArea.Height + 0.5))
                {
                    IsMoving = true;
                }
                else if ((diff < 0) && (-diff > 0.05 * Screen.PrimaryScreen.WorkingArea.Height + 0.5))
                {
                    IsMoving = true;
                }
            }
            if (!IsMoving)
            {
                return;
            }
            // Once dragging starts, every movable control is un-pressed and MouseDownCtrl cleared,
            // so frmMain_MouseUp treats the release as the end of a drag and fires no tap.
            if (this.MouseDownCtrl != null)
            {
                foreach (AControl mtd in s.Movable)
                {
                    mtd.Pressed = false;
                }
                MouseDownCtrl = null;
            }
            // A move is rejected, leaving the offset unchanged, if the first item's top would pass
            // the upper third of MovableRect or the last item's bottom would pass above its lower
            // third. With Top 40 and Height 240 the limits are 120 and 200. RestoreMovableThread
            // later pulls the list fully back.
            if (((AControl)s.Movable[0]).Top + diff + AForm.MouseMoveTop > s.MovableRect.Top + s.MovableRect.Height / 3)
            {
                return;
            }
            if (((AControl)s.Movable[s.Movable.Count - 1]).Top + ((AControl)s.Movable[s.Movable.Count - 1]).Height + diff + AForm.MouseMoveTop < s.MovableRect.Top + 2 * s.MovableRect.Height / 3)
            {
                return;
            }
            diff += AForm.MouseMoveTop;
            AForm.MouseMoveTop = diff;
        }

        /// <summary>
        /// Fades across the whole working area.
        /// </summary>
        private void DoFadeOut(AFadeDirection aDir)
        {
            this.DoFadeOut(aDir, new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height));
        }
    }
}
