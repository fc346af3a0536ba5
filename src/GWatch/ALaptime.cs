using System;
using System.Collections;
using ACtrls;

using System.Drawing;

using GWatch;


namespace GWatch {
    /// <summary>
    /// One lap row of the stopwatch page. The row holds no lap data itself: Draw gets the lap
    /// from StopWatch.GetLaptime, and DoOnPaint picks the lap so the newest one is on top.
    /// </summary>
    public class ALaptime : ACtrls.AControl {
        private static Font fntTime = new Font("Tahoma", 10, FontStyle.Bold);
        private static Font fntInfo = new Font("Tahoma", 8, FontStyle.Regular);
        
        public ALaptime(frmMain owner) {
            this.Owner = owner;
            // A full width row, 30 units tall. Callers set Top below the previous row.
            this.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 30);
        }
        
        /// <summary>
        /// lap is [lap ms, running total ms, 1-based lap number, lap distance in m, formatted
        /// speed]. The number stands on the left, the lap time and the running total on the upper
        /// line; the lap distance and speed take a smaller second line when there is one.
        /// </summary>
        public void Draw(Graphics g, int MouseMoveTop, ArrayList lap) {
            long LapTime = (long)lap[0];
            long TotalTime = (long)lap[1];
            int Number = (int)lap[2];
            string Distance = Functions.FormatDistance((decimal)lap[3]);
            string Speed = (string)lap[4];
            
            int top = this.Top + MouseMoveTop;
            SolidBrush b = new SolidBrush(Variables.FGColor);
            
            StringFormat sfNear = new StringFormat();
            sfNear.Alignment = StringAlignment.Near;
            sfNear.LineAlignment = StringAlignment.Center;
            StringFormat sfFar = new StringFormat();
            sfFar.Alignment = StringAlignment.Far;
            sfFar.LineAlignment = StringAlignment.Center;
            
            // Lap number column
            Rectangle rNr = new Rectangle(this.Left + AScale.Scale(4), top, AScale.Scale(30), this.Height);
            g.DrawString(Number.ToString() + ".", fntTime, b, rNr, sfNear);
            
            int x = rNr.Right;
            int w = this.Left + this.Width - AScale.Scale(6) - x;
            bool info = (Distance != "") || (Speed != null && Speed != "");
            // With a second line the times move up to the upper 3/5 of the row.
            int hTime = info ? this.Height * 3 / 5 : this.Height;
            
            Rectangle rTime = new Rectangle(x, top, w, hTime);
            g.DrawString(Functions.FormatTime(LapTime), fntTime, b, rTime, sfNear);
            g.DrawString(Functions.FormatTime(TotalTime), fntTime, b, rTime, sfFar);
            
            if(info) {
                Rectangle rInfo = new Rectangle(x, top + hTime, w, this.Height - hTime);
                g.DrawString(Distance, fntInfo, b, rInfo, sfNear);
                if(Speed != null) {
                    g.DrawString(Speed, fntInfo, b, rInfo, sfFar);
                }
            }
            b.Dispose();
        }
    }
}
