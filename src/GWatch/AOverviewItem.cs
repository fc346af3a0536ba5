/*
 * Draws one row of an overview list for either a stopwatch or a countdown, chosen by isCountdown
 * and looked up by ID in the owning frmMain's lists. The left side shows the item number and its
 * formatted time. The right side shows action buttons picked from the timer's state, plus a delete
 * button. The button images and their pre-rendered bitmaps are static, shared by every row and
 * loaded once through Cache. Draw paints buttons and labels live when not scrolling and copies the
 * pre-rendered bitmaps while scrolling.
 */
using System;
using ACtrls;
using ABmp;

using System.Windows.Forms;
using System.Drawing;

using GWatch;


namespace GWatch {
    public class AOverviewItem : ACtrls.AControl {
        /// <summary>
        /// Zero-based index into the owner's stopwatch or countdown list; the number shown is ID +
        /// 1.
        /// </summary>
        public int ID;
        public bool isCountdown;
        public string Text = "1: 00:00.000";
        public Font Font = new Font("Tahoma", 10, FontStyle.Bold);
        public Color Color = Variables.FGColor;
        
        /// <summary>
        /// TickCount when Text was last rebuilt; Draw rebuilds it only after more than 45 ms and
        /// otherwise redraws the old string.
        /// </summary>
        private int LastUpdate = 0;

        /// <summary>
        /// Static button images, assigned only in CacheIt and read by every instance's live drawing
        /// path.
        /// </summary>
        public static IImage Start;
        public static IImage Stop;
        public static IImage Reset;
        public static IImage Resume;
        public static IImage Split;
        public static IImage Delete;

        /// <summary>
        /// Static pre-rendered buttons, used only while scrolling. Their sizes come from the Width
        /// and Height of the instance that first ran Cache, so all rows are expected to share that
        /// size.
        /// </summary>
        private static Bitmap cStart;
        private static Bitmap cStop;
        private static Bitmap cReset;
        private static Bitmap cResume;
        private static Bitmap cSplit;
        private static Bitmap cDelete;
        
        /// <summary>
        /// Rows span AScale.FullWidth() and are 43 pixels tall, a height not passed through
        /// AScale.Scale.
        /// </summary>
        public AOverviewItem() {
            this.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 43);
        }
        
        /// <summary>
        /// Does work only while Start is null, so only the first call across all instances loads
        /// and renders. Owner must be set, because CacheIt creates a Graphics from it.
        /// </summary>
        public void Cache() {
            if(AOverviewItem.Start == null)
                this.CacheIt();
        }
        
        private void CacheIt() {
            AOverviewItem.Start = ASkin.PNGFromFile(@"main\start_sm");
            AOverviewItem.Stop = ASkin.PNGFromFile(@"main\stop_sm");
            AOverviewItem.Reset = ASkin.PNGFromFile(@"main\reset_sm");
            AOverviewItem.Resume = ASkin.PNGFromFile(@"main\resume_sm");
            AOverviewItem.Split = ASkin.PNGFromFile(@"main\split_sm");
            AOverviewItem.Delete = ASkin.PNGFromFile(@"main\delete_sm");
            
            // Each of the five action bitmaps is a quarter of the row wide. Since Rect starts at
            // 0,0, it serves both as the image target in edge form and as the label's layout box.
            Rectangle Rect = new Rectangle(0, 0, Width / 4, Height);
            StringFormat sF = new StringFormat();
            sF.LineAlignment = StringAlignment.Center;
            sF.Alignment = StringAlignment.Center;
            int ch;
            // The label bound is the measured height of the string "Lg" in Font by the quarter
            // width minus Scale(4); each label's font comes from GetFontSize given this size.
            using (Graphics og = Owner.CreateGraphics()) ch = ACtrlsFunctions.GetTextHeight(og, "Lg", Font, Width / 4);
            Size s = new Size(Width / 4 - ACtrls.AScale.Scale(4), ch);
            
            // Each bitmap is cleared to BGColor, gets its icon through the device context, and
            // only after ReleaseHdc gets its label through the Graphics object.
            AOverviewItem.cStart = ABitmap.Bmp(Width / 4, Height);
            using (Graphics g = Graphics.FromImage(AOverviewItem.cStart)) {
                g.Clear(Variables.BGColor);
                IntPtr hdc = g.GetHdc();
                Start.Draw(hdc, ref Rect, null);
                g.ReleaseHdc(hdc);

                g.DrawString(Variables.Languages[48], ACtrlsFunctions.GetFontSize(s, Variables.Languages[48], Font, this.Owner), new SolidBrush(Variables.FGColor), Rect, sF);
            }
            
            AOverviewItem.cSplit = ABitmap.Bmp(Width / 4, Height);
            using (Graphics g = Graphics.FromImage(AOverviewItem.cSplit)) {
                g.Clear(Variables.BGColor);
                IntPtr hdc = g.GetHdc();
                Split.Draw(hdc, ref Rect, null);
                g.ReleaseHdc(hdc);

                g.DrawString(Variables.Languages[50], ACtrlsFunctions.GetFontSize(s, Variables.Languages[50], Font, this.Owner), new SolidBrush(Variables.FGColor), Rect, sF);
            }
            
            AOverviewItem.cStop = ABitmap.Bmp(Width / 4, Height);
            using (Graphics g = Graphics.FromImage(AOverviewItem.cStop)) {
                g.Clear(Variables.BGColor);
                IntPtr hdc = g.GetHdc();
                Stop.Draw(hdc, ref Rect, null);
                g.ReleaseHdc(hdc);

                g.DrawString(Variables.Languages[49], ACtrlsFunctions.GetFontSize(s, Variables.Languages[49], Font, this.Owner), new SolidBrush(Variables.FGColor), Rect, sF);
            }
            
            AOverviewItem.cResume = ABitmap.Bmp(Width / 4, Height);
            using (Graphics g = Graphics.FromImage(AOverviewItem.cResume)) {
                g.Clear(Variables.BGColor);
                IntPtr hdc = g.GetHdc();
                Resume.Draw(hdc, ref Rect, null);
                g.ReleaseHdc(hdc);

                g.DrawString(Variables.Languages[51], ACtrlsFunctions.GetFontSize(s, Variables.Languages[51], Font, this.Owner), new SolidBrush(Variables.FGColor), Rect, sF);
            }
            
            AOverviewItem.cReset = ABitmap.Bmp(Width / 4, Height);
            using (Graphics g = Graphics.FromImage(AOverviewItem.cReset)) {
                g.Clear(Variables.BGColor);
                IntPtr hdc = g.GetHdc();
                Reset.Draw(hdc, ref Rect, null);
                g.ReleaseHdc(hdc);

                g.DrawString(Variables.Languages[52], ACtrlsFunctions.GetFontSize(s, Variables.Languages[52], Font, this.Owner), new SolidBrush(Variables.FGColor), Rect, sF);
            }
            
            // The delete bitmap is Scale(28) wide and has no label, so Rect is rebuilt to that
            // width before drawing.
            AOverviewItem.cDelete = ABitmap.Bmp(AScale.Scale(28), Height);
            using (Graphics g = Graphics.FromImage(AOverviewItem.cDelete)) {
                Rect = new Rectangle(0, 0, AScale.Scale(28), Height);
                g.Clear(Variables.BGColor);
                IntPtr hdc = g.GetHdc();
                Delete.Draw(hdc, ref Rect, null);
                g.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// While scrolling, cached bitmaps are copied. Otherwise buttons and labels are painted
        /// live only when DrawRect is at least as wide as the row, and skipped when it is narrower.
        /// The left text is drawn in every case. Cache must have run first, since both paths read
        /// the static fields.
        /// </summary>
        public void Draw(Graphics myBackBufferGraphics, IntPtr hdc, int MouseMoveTop, bool Scrolling, Rectangle DrawRect) {
            if(this.isCountdown == false) {
                // The owner must be a frmMain and ID a valid index into its StopwatchArrayList;
                // nothing here checks either.
                StopWatch SW = (StopWatch)((frmMain)this.Owner).StopwatchArrayList[this.ID];
                if(Scrolling == false) {
                    if(DrawRect.Width >= this.Rectangle.Width) {
                        Rectangle buttonl, buttonr, buttonm;
                        // Button areas are in edge form. Example with Width 240 and Scale(28) =
                        // 28: the left button spans x 92..152, the right one 152..212 and delete
                        // 212..240, so they touch without overlapping.
                        buttonl = new Rectangle(this.Width / 2 - AScale.Scale(28), this.Top + MouseMoveTop, this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop + this.Height);
                        buttonr = new Rectangle(this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop, this.Width - AScale.Scale(28), this.Top + MouseMoveTop + this.Height);
                        buttonm = new Rectangle(this.Width - AScale.Scale(28), this.Top + MouseMoveTop, this.Width, this.Top + MouseMoveTop + this.Height);
                        // Label boxes use width form, each Width/4 wide and starting at its
                        // button's left edge.
                        Rectangle lbl = new Rectangle(this.Width / 2 - AScale.Scale(28), this.Top + MouseMoveTop, this.Width / 4, this.Height);
                        Rectangle rbl = new Rectangle(this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop, this.Width / 4, this.Height);
                        StringFormat LNsf = new StringFormat();
                        LNsf.LineAlignment = StringAlignment.Center;
                        LNsf.Alignment = StringAlignment.Center;

                        int ch;
                        // A Graphics is created from the owner on each live draw, only to measure
                        // the sample text height.
                        using (Graphics og = Owner.CreateGraphics()) ch = ACtrlsFunctions.GetTextHeight(og, "Lg", Font, Width / 4);
                        Size MaxSize = new Size(this.Width / 4 - AScale.Scale(4), ch);

                        AOverviewItem.Delete.Draw(hdc, ref buttonm, null);

                        // A running stopwatch gets Stop and Split, a started but stopped one gets
                        // Resume and Reset, and any other gets Start and Split; the labels follow
                        // the same branches.
                        if(SW.Running == true) {
                            AOverviewItem.Stop.Draw(hdc, ref buttonl, null);
                            AOverviewItem.Split.Draw(hdc, ref buttonr, null);

                            myBackBufferGraphics.DrawString(Variables.Languages[49], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[49], Font, this.Owner), new SolidBrush(Variables.FGColor), lbl, LNsf);
                            myBackBufferGraphics.DrawString(Variables.Languages[50], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[50], Font, this.Owner), new SolidBrush(Variables.FGColor), rbl, LNsf);
                        }
                        else if(SW.Started == true) {
                            AOverviewItem.Resume.Draw(hdc, ref buttonl, null);
                            AOverviewItem.Reset.Draw(hdc, ref buttonr, null);

                            myBackBufferGraphics.DrawString(Variables.Languages[51], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[51], Font, this.Owner), new SolidBrush(Variables.FGColor), lbl, LNsf);
                            myBackBufferGraphics.DrawString(Variables.Languages[52], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[52], Font, this.Owner), new SolidBrush(Variables.FGColor), rbl, LNsf);
                        }
                        else {
                            AOverviewItem.Start.Draw(hdc, ref buttonl, null);
                            AOverviewItem.Split.Draw(hdc, ref buttonr, null);

                            myBackBufferGraphics.DrawString(Variables.Languages[48], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[48], Font, this.Owner), new SolidBrush(Variables.FGColor), lbl, LNsf);
                            myBackBufferGraphics.DrawString(Variables.Languages[50], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[50], Font, this.Owner), new SolidBrush(Variables.FGColor), rbl, LNsf);
                        }
                    }
                }
                else {
                    // The cached bitmaps go to the same left edges as the live buttons.
                    myBackBufferGraphics.DrawImage(AOverviewItem.cDelete, this.Width - AScale.Scale(28), this.Top + MouseMoveTop);
                    if(SW.Running == true) {
                        myBackBufferGraphics.DrawImage(AOverviewItem.cStop, this.Width / 2 - AScale.Scale(28), this.Top + MouseMoveTop);
                        myBackBufferGraphics.DrawImage(AOverviewItem.cSplit, this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop);
                    }
                    else if(SW.Started == true) {
                        myBackBufferGraphics.DrawImage(AOverviewItem.cResume, this.Width / 2 - AScale.Scale(28), this.Top + MouseMoveTop);
                        myBackBufferGraphics.DrawImage(AOverviewItem.cReset, this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop);
                    }
                    else {
                        myBackBufferGraphics.DrawImage(AOverviewItem.cStart, this.Width / 2 - AScale.Scale(28), this.Top + MouseMoveTop);
                        myBackBufferGraphics.DrawImage(AOverviewItem.cSplit, this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop);
                    }
                }
                
                // The time text spans from Left to the left button; with the example numbers that
                // is 92 pixels wide.
                Rectangle r = new Rectangle(this.Left, this.Top + MouseMoveTop, this.Width / 2 - AScale.Scale(28), this.Height);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                // Limits Text rebuilding to once per 45 ms; the time comes from FormatTime of the
                // stopwatch's total time.
                if(Environment.TickCount - this.LastUpdate > 45) {
                    this.LastUpdate = Environment.TickCount;
                    this.Text = String.Format("{0}: {1}", (this.ID + 1).ToString(), Functions.FormatTime(SW.GetTotalTime()));
                }
                myBackBufferGraphics.DrawString(this.Text, this.Font, new SolidBrush(this.Color), r, sf);
            }
            else {
                // Countdown rows have one action button, in the right slot, plus delete.
                CountDown CD = (CountDown)((frmMain)this.Owner).CountdownArrayList[this.ID];
                
                if(Scrolling == false) {
                    if(DrawRect.Width >= this.Rectangle.Width) {
                        Rectangle buttonr, buttonm;
                        buttonr = new Rectangle(this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop, this.Width - AScale.Scale(28), this.Top + MouseMoveTop + this.Height);
                        buttonm = new Rectangle(this.Width - AScale.Scale(28), this.Top + MouseMoveTop, this.Width, this.Top + MouseMoveTop + this.Height);
                        Rectangle rbl = new Rectangle(this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop, this.Width / 4, this.Height);
                        StringFormat LNsf = new StringFormat();
                        LNsf.LineAlignment = StringAlignment.Center;
                        LNsf.Alignment = StringAlignment.Center;

                        // Unlike the stopwatch labels, this bound is a full quarter width by the
                        // row height, not the measured text height.
                        Size MaxSize = new Size(this.Width / 4, this.Height);

                        AOverviewItem.Delete.Draw(hdc, ref buttonm, null);
                        
                        if(CD.Running == true) {
                            AOverviewItem.Stop.Draw(hdc, ref buttonr, null);

                            myBackBufferGraphics.DrawString(Variables.Languages[49], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[49], Font, this.Owner), new SolidBrush(Variables.FGColor), rbl, LNsf);
                        }
                        else if(CD.Time == 0 && Variables.SndPlayer.Playing() == true) {
                            AOverviewItem.Stop.Draw(hdc, ref buttonr, null);

                            myBackBufferGraphics.DrawString(Variables.Languages[49], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[49], Font, this.Owner), new SolidBrush(Variables.FGColor), rbl, LNsf);
                        }
                        else {
                            AOverviewItem.Start.Draw(hdc, ref buttonr, null);

                            myBackBufferGraphics.DrawString(Variables.Languages[48], ACtrlsFunctions.GetFontSize(MaxSize, Variables.Languages[48], Font, this.Owner), new SolidBrush(Variables.FGColor), rbl, LNsf);
                        }
                    }
                }
                else {
                    myBackBufferGraphics.DrawImage(AOverviewItem.cDelete, this.Width - AScale.Scale(28), this.Top + MouseMoveTop);
                    if(CD.Running == true) {
                        myBackBufferGraphics.DrawImage(AOverviewItem.cStop, this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop);
                    }
                    else if(CD.Time == 0 && Variables.SndPlayer.Playing() == true) {
                        myBackBufferGraphics.DrawImage(AOverviewItem.cStop, this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop);
                    }
                    else {
                        myBackBufferGraphics.DrawImage(AOverviewItem.cStart, this.Width / 2 + this.Width / 4 - AScale.Scale(28), this.Top + MouseMoveTop);
                    }
                }
                
                // With no left button the text reaches the right button's left edge: 240 - 60 - 28
                // = 152 with the example numbers.
                Rectangle r = new Rectangle(this.Left, this.Top + MouseMoveTop, this.Width - this.Width / 4 - AScale.Scale(28), this.Height);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                // Same 45 ms limit, with the time from FormatCountdownTime of the countdown's
                // Time.
                if(Environment.TickCount - this.LastUpdate > 45) {
                    this.LastUpdate = Environment.TickCount;
                    this.Text = String.Format("{0}: {1}", (this.ID + 1).ToString(), Functions.FormatCountdownTime(CD.Time));
                }
                myBackBufferGraphics.DrawString(this.Text, this.Font, new SolidBrush(this.Color), r, sf);
            }
        }
    }
}
