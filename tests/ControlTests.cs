/*
 * Tests the ACtrls controls: how scaled layout stacks movable controls, how taps map through the
 * scroll offset, how numeric and combo boxes step and take input, and how an animated button picks
 * its frames. The first and last tests build controls directly, while the middle ones open a
 * settings page through AppDriver and tap it like a user. AScale.Ratio and AForm.MouseMoveTop are
 * static, so each test that changes one sets it back to leave later tests unaffected.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ACtrls;
using Xunit;

namespace GWatch.Tests
{
    public class ControlTests
    {
        [Fact]
        public void LayoutIsGivenUnscaledAndStacksBelowTheMovableControls()
        {
            // AScale.Ratio is static; the saved value is restored in finally so a failing assert
            // cannot leave the ratio at 2 for other tests.
            int ratio = AScale.Ratio;
            try
            {
                AScale.Ratio = 2;
                ASubPage sp = new ASubPage();
                sp.MovableRect = new Rectangle(0, 40, 240, 200);
                Assert.Equal(80, sp.GetNextMovableY());
                AChkBox chk = new AChkBox();
                // Positions are set unscaled and read back scaled: GetNextMovableY returns 80, so
                // Top is set to 40 and reads back as 80 at ratio 2.
                chk.Top = sp.GetNextMovableY() / AScale.Ratio;
                sp.Movable.Add(chk);
                Assert.Equal(80, chk.Top);
                ALabel lbl = new ALabel();
                lbl.Rectangle = new Rectangle(7, sp.GetNextMovableY() / AScale.Ratio, 100, 25);
                sp.Movable.Add(lbl);
                // The label's (7, y, 100, 25) comes back doubled as (14, y, 200, 50), with its top
                // landing exactly at the checkbox's scaled bottom.
                Assert.Equal(new Rectangle(14, chk.Top + chk.Height, 200, 50), lbl.Rectangle);
                // After the label, the next free Y is the label's scaled bottom.
                Assert.Equal(lbl.Top + 50, sp.GetNextMovableY());
            }
            finally
            {
                AScale.Ratio = ratio;
            }
        }

        [Fact]
        public void TapsHitMovableControlsWhereTheScrollOffsetShowsThem()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(46);
                AChkBox laps = app.Get<AChkBox>("chkLaptime");
                AChkBox metric = app.Get<AChkBox>("chkMetric");
                // The offset equals the distance between the two checkboxes, so a tap at metric's
                // unscrolled position lands on laps, where the scrolled view shows it; laps
                // becomes checked and metric stays checked.
                AForm.MouseMoveTop = -(laps.Top - metric.Top);
                app.Tap(20, metric.Top + metric.Height / 2);
                Assert.True(laps.Checked);
                Assert.True(metric.Checked);
                // MouseMoveTop is static, so it goes back to 0 for later taps.
                AForm.MouseMoveTop = 0;
            }
        }

        [Fact]
        public void NumericStepsClampsAndTakesTypedDigits()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(46);
                ANumeric nmr = app.Get<ANumeric>("nmrAutoSplit");
                // A tap near the left edge steps down and one near the right edge steps up; at 0
                // the down step is clamped.
                app.Tap(nmr, 5);
                Assert.Equal(0, nmr.Value);
                app.Tap(nmr, nmr.Width - 5);
                app.Tap(nmr, nmr.Width - 5);
                Assert.Equal(2, nmr.Value);
                // A tap in the middle focuses the field so typed keys reach it.
                app.Tap(nmr);
                Assert.True(nmr.Focused);
                // The letter is dropped, leaving 15.
                app.Type("1a5");
                Assert.Equal(15, nmr.Value);
                app.Type("99999");
                // Values above the range are clamped to 1200, and the text follows the clamped
                // value.
                Assert.Equal(1200, nmr.Value);
                Assert.Equal("1200", nmr.Text);
            }
        }

        [Fact]
        public void ComboStepsBothWaysWrapsAndLeavesTheIndexOnATextTap()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(46);
                ACmbBox cmb = app.Get<ACmbBox>("cmbAutoSplit");
                ANumeric nmr = app.Get<ANumeric>("nmrAutoSplit");
                nmr.Value = 5;
                // A left-edge tap steps back from index 0 and wraps to 6; the change also sets the
                // numeric to 1.
                app.Tap(cmb, 5);
                Assert.Equal(6, cmb.SelectedIndex);
                Assert.Equal(1, nmr.Value);
                // A right-edge tap from 6 wraps to 0, and the next one goes to 1.
                app.Tap(cmb, cmb.Width - 5);
                Assert.Equal(0, cmb.SelectedIndex);
                app.Tap(cmb, cmb.Width - 5);
                Assert.Equal(1, cmb.SelectedIndex);
                // A tap in the middle of the text leaves the index alone.
                app.Tap(cmb);
                Assert.Equal(1, cmb.SelectedIndex);
                Assert.Equal("kilometers", (string)cmb.Items[cmb.SelectedIndex]);
            }
        }

        /// <summary>Two square frames side by side at the given height, the first in a, the second in b.</summary>
        static IImage Strip(int height, Color a, Color b)
        {
            using (Bitmap bmp = new Bitmap(2 * height, height))
            using (Graphics g = Graphics.FromImage(bmp))
            using (SolidBrush first = new SolidBrush(a))
            using (MemoryStream m = new MemoryStream())
            {
                g.Clear(b);
                g.FillRectangle(first, 0, 0, height, height);
                bmp.Save(m, ImageFormat.Png);
                IImage image;
                // The PNG bytes are loaded through ImagingFactory into an IImage, the type the
                // button's images take.
                new ImagingFactory().CreateImageFromBuffer(m.ToArray(), (uint)m.Length, BufferDisposalFlag.BufferDisposalFlagNone, out image);
                return image;
            }
        }

        [Theory]
        [InlineData(30)] // images 1.5 times the button's height
        [InlineData(10)] // images half its height
        public void AnAnimatedButtonShowsOneWholeFrameAtATimeWhateverTheImageHeight(int height)
        {
            // With both frame times at 0, the test expects each Draw to show the next frame.
            AButton b = new AButton { Rectangle = new Rectangle(0, 0, 20, 20), FrameTime = 0, FrameTime_p = 0 };
            b.Image = Strip(height, Color.Red, Color.Blue);
            b.Image_p = Strip(height, Color.Lime, Color.Yellow);
            using (Bitmap wallpaper = new Bitmap(240, 320))
            using (Bitmap screen = new Bitmap(240, 320))
            using (Graphics g = Graphics.FromImage(screen))
            {
                // Cache is given the wallpaper before the first Draw.
                b.Cache(wallpaper);
                foreach (Color frame in new[] { Color.Red, Color.Blue, Color.Lime, Color.Yellow })
                {
                    // Red and blue are the frames of Image and lime and yellow those of Image_p,
                    // so Pressed switches images halfway through.
                    b.Pressed = frame == Color.Lime || frame == Color.Yellow;
                    b.Draw(g, IntPtr.Zero, 0);
                    // Both sample points, a quarter and three quarters across, must show the same
                    // colour, so no part of a neighbouring frame may appear whether the frames are
                    // taller or shorter than the button.
                    Assert.Equal(frame.ToArgb(), screen.GetPixel(b.Width / 4, b.Height / 2).ToArgb());
                    Assert.Equal(frame.ToArgb(), screen.GetPixel(3 * b.Width / 4, b.Height / 2).ToArgb());
                }
            }
        }
    }
}
