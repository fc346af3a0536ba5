using System;
using ACtrls;

using System.Drawing;

using GWatch;


namespace GWatch {
    /// <summary>
    /// An image button with a caption, used for Start, Stop, Split, Resume and Reset. The image
    /// is drawn as by AButton, the caption centred over it.
    /// </summary>
    public class AStartStop : ACtrls.AButton {
        public Font Font = new Font("Tahoma", 14, FontStyle.Bold);
        public string Text = "";
        
        private static SolidBrush TextBrush = new SolidBrush(Color.White);
        
        /// <summary>
        /// Note the argument order: the device context comes first, unlike AButton.Draw.
        /// </summary>
        public void Draw(IntPtr hdc, Graphics g, int MouseMoveTop) {
            base.Draw(g, hdc, MouseMoveTop);
            
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            g.DrawString(this.Text, this.Font, TextBrush, new Rectangle(this.Left, this.Top + MouseMoveTop, this.Width, this.Height), sf);
        }
    }
}
