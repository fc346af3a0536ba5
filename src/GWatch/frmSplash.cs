using System;
using System.Drawing;
using System.Windows.Forms;

namespace GWatch
{
    /// <summary>
    /// Shown by the frmMain constructor while options, skin and the start page load. It fills
    /// the working area and only paints the name, the version and a loading line.
    /// </summary>
    public class frmSplash : Form
    {
        private Font fntTitle = new Font("Tahoma", 16, FontStyle.Bold);
        private Font fntText = new Font("Tahoma", 9, FontStyle.Regular);

        public frmSplash()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ControlBox = false;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "G-Watch";
            this.BackColor = Variables.BGColor;
            this.StartPosition = FormStartPosition.Manual;
            this.Bounds = Screen.PrimaryScreen.WorkingArea;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Variables.BGColor);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            SolidBrush b = new SolidBrush(Variables.FGColor);
            // The title sits just above the middle, the loading line just below it.
            Rectangle rTitle = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height / 2);
            Rectangle rText = new Rectangle(0, this.ClientSize.Height / 2, this.ClientSize.Width, this.ClientSize.Height / 8);
            sf.LineAlignment = StringAlignment.Far;
            g.DrawString("G-Watch v" + Variables.Version, fntTitle, b, rTitle, sf);
            sf.LineAlignment = StringAlignment.Center;
            g.DrawString("loading...", fntText, b, rText, sf);
            b.Dispose();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // everything is painted in OnPaint
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                fntTitle.Dispose();
                fntText.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
