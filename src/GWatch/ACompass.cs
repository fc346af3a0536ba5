using System;
using ACtrls;

using System.Drawing;
using System.Drawing.Drawing2D;

using GWatch;


namespace GWatch {
    /// <summary>
    /// Compass of the geocaching page. The rose turns so that the heading of travel (Bearing)
    /// points up, marked by a fixed mark on top of the ring; the arrow points to the target
    /// (Bearing_Target) and is left out while there is none (-1). Angles are degrees clockwise
    /// from north.
    /// </summary>
    public class ACompass : ACtrls.AControl {
        public double Bearing = 0;
        public double Bearing_Target = -1;
        
        private static Font fnt = new Font("Tahoma", 8, FontStyle.Bold);
        private static string[] Marks = new string[] { "N", "E", "S", "W" };
        
        public ACompass() {
            // The left half of the page, beside the distance, speed and altitude labels; callers
            // set Top.
            this.Rectangle = new Rectangle(7, 0, AScale.FullWidth() / 2 - 14, 86);
        }
        
        /// <summary>
        /// Point at angle deg (clockwise from up on the screen) and distance len from centre c,
        /// moved side units to the right of that direction.
        /// </summary>
        private static PointF Polar(PointF c, double deg, double len, double side) {
            double a = deg * Math.PI / 180.0;
            double dx = Math.Sin(a);
            double dy = -Math.Cos(a);
            return new PointF((float)(c.X + len * dx - side * dy), (float)(c.Y + len * dy + side * dx));
        }
        
        public void Draw(Graphics g, int MouseMoveTop) {
            SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            
            PointF c = new PointF(this.Left + this.Width / 2.0f, this.Top + MouseMoveTop + this.Height / 2.0f);
            // 6 units are kept free above the ring for the heading mark.
            float r = Math.Min(this.Width, this.Height) / 2.0f - AScale.Scale(6);
            
            Pen pen = new Pen(Variables.FGColor, AScale.Scale(2));
            Pen thin = new Pen(Variables.FGColor, AScale.Scale(1));
            SolidBrush b = new SolidBrush(Variables.FGColor);
            SolidBrush north = new SolidBrush(Color.Red);
            
            g.DrawEllipse(pen, c.X - r, c.Y - r, 2 * r, 2 * r);
            
            // Ticks every 30 degrees, turned by the heading
            for(int i = 0; i < 360; i += 30) {
                double a = i - this.Bearing;
                g.DrawLine(thin, Polar(c, a, r, 0), Polar(c, a, r - AScale.Scale(i % 90 == 0 ? 5 : 3), 0));
            }
            
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            for(int i = 0; i < 4; i++) {
                PointF p = Polar(c, i * 90 - this.Bearing, r - AScale.Scale(12), 0);
                g.DrawString(Marks[i], fnt, i == 0 ? north : b, p.X, p.Y, sf);
            }
            
            // Heading mark: a small triangle over the top of the ring, pointing down at it
            PointF[] mark = new PointF[] {
                new PointF(c.X, c.Y - r),
                new PointF(c.X - AScale.Scale(4), c.Y - r - AScale.Scale(6)),
                new PointF(c.X + AScale.Scale(4), c.Y - r - AScale.Scale(6))
            };
            g.FillPolygon(b, mark);
            
            if(this.Bearing_Target >= 0) {
                double t = this.Bearing_Target - this.Bearing;
                double len = r - AScale.Scale(4);
                double wing = AScale.Scale(8);
                PointF[] arrow = new PointF[] {
                    Polar(c, t, len, 0),
                    Polar(c, t, -len * 0.55, -wing),
                    Polar(c, t, -len * 0.3, 0),
                    Polar(c, t, -len * 0.55, wing)
                };
                SolidBrush ab = new SolidBrush(Color.Orange);
                g.FillPolygon(ab, arrow);
                g.DrawPolygon(thin, arrow);
                ab.Dispose();
            }
            
            pen.Dispose();
            thin.Dispose();
            b.Dispose();
            north.Dispose();
            g.SmoothingMode = oldMode;
        }
    }
}
