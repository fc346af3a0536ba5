/*
 * Drives touch-style scrolling and painting for the current subpage of frmM. MouseDown hit-tests a
 * small box around the touch point against the movable list, whose positions are shifted by the
 * shared static AForm.MouseMoveTop, or against the sticky controls. MouseMove turns a press into a
 * drag past a threshold and moves that offset. MouseUp either delivers a tap or starts
 * RestoreMovableThread to pull the list back inside its bounds. tmrInvalidate repaints ToPaint on
 * each tick; OnPaint renders through a per-paint back buffer with DoOnPaint, or slides the two
 * images DoFadeOut prepared while FadeOut is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using ACtrls;

namespace GWatch {
	public partial class frmOpen : Form {
		#region Form-based
		public delegate void StatusEventHandler(Bitmap bmp, int Index);
		#endregion

		#region Touch-Screen-Handling

		private ACtrls.AForm frmM;
		/// <summary>
		/// Set on MouseDown only when the content is taller than MovableRect; MouseMove does
		/// nothing while it is false.
		/// </summary>
		private bool IsInMovable = false;
		/// <summary>
		/// Becomes true once a drag passes the move threshold; MouseUp uses it to tell a drag from
		/// a tap.
		/// </summary>
		private bool IsMoving = false;
		/// <summary>
		/// Worker that eases the list back after a drag; a new press or release stops the running
		/// one before anything else moves the offset.
		/// </summary>
		private Thread RestoreMovable = null;
		/// <summary>
		/// Region the timer invalidates: MovableRect normally, the whole fade area while a fade
		/// runs.
		/// </summary>
		private Rectangle ToPaint;
		private bool FadeOut = false;
		/// <summary>
		/// Current offset in pixels of the outgoing image along the fade axis; reset to 0 when the
		/// slide ends.
		/// </summary>
		private int FadeOutLeft = 0;
		private AFadeDirection FadeDirection;
		private Bitmap FadeOutImage = null;
		private Bitmap FadeInImage = null;
		/// <summary>
		/// Target page and subpage that DoFadeOut switches frmM to; they must be set before calling
		/// it.
		/// </summary>
		private int PageAfterFade;
		/// <summary>
		/// Press point in content coordinates (screen Y minus the offset at press time), so
		/// MouseMove can derive the new offset directly.
		/// </summary>
		private Point IsInMovablePoint = new Point(0, 0);
		private int SubPageAfterFade;
		/// <summary>
		/// Control that received MouseDown; MouseUp delivers a click only to it, and a drag clears
		/// it.
		/// </summary>
		private AControl MouseDownCtrl = null;
		/// <summary>
		/// Pixels the slide advances per paint; DoFadeOut starts it at an eighth of the screen and
		/// OnPaint lowers it each frame, floored at 1.
		/// </summary>
		private int FadeOutSpeed = 1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer tmrStart;
		private System.Windows.Forms.Timer tmrInvalidate;

		/// <summary>
		/// Runs on RestoreMovable's thread and moves the offset by AScale.Scale(5) every
		/// RefreshRate milliseconds until the list is back in range. A positive offset (list pulled
		/// down) is stepped to 0; with Scale(5)=5, 12 goes 7, 2, 0 and stops. ThreadScroll stays
		/// true meanwhile so DoOnPaint keeps drawing the scroll bar.
		/// </summary>
		private void RestoreMovableThread() {
			ThreadScroll = true;
			APage myPage = (APage)frmM.Pages[frmM.CurPage];
			ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
			if (myS.Movable.Count<1) {
				ThreadScroll = false;
				ThreadScrollOld = true;
				return;
			}
			AControl ctrlFirst = (AControl)myS.Movable[0];
			AControl ctrlLast = (AControl)myS.Movable[myS.Movable.Count-1];
			if (AForm.MouseMoveTop == 0) {
				ThreadScroll = false;
				ThreadScrollOld = true;
				return;
			} else if (AForm.MouseMoveTop > 0) {
				bool done = false;
				while (!done) {
					int newOffset = AForm.MouseMoveTop - AScale.Scale(5);
					if (newOffset < 0)
						newOffset = 0;
					AForm.MouseMoveTop = newOffset;
					if (AForm.MouseMoveTop<=0)
						done = true;
					Thread.Sleep(Variables.RefreshRate);
				}
			} else {
				// Negative offset: moves down only when the content end lies above the viewport
				// bottom. With MovableRect Top 20 and Height 234 (bottom 254), end 400 and offset
				// -160 give 240, so steps go -155, -150, then -145 would pass 254 and is clamped
				// to -146.
				if (myS.GetNextMovableY()+AForm.MouseMoveTop<myS.MovableRect.Top+myS.MovableRect.Height) {
					bool done = false;
					while (!done) {
						int newOffset = AForm.MouseMoveTop + AScale.Scale(5);
						if (newOffset+myS.GetNextMovableY()>myS.MovableRect.Top+myS.MovableRect.Height)
							newOffset = myS.MovableRect.Top + myS.MovableRect.Height - myS.GetNextMovableY();
						AForm.MouseMoveTop = newOffset;
						if (myS.GetNextMovableY()+AForm.MouseMoveTop>=myS.MovableRect.Top+myS.MovableRect.Height)
							done = true;
						Thread.Sleep(Variables.RefreshRate);
					}
				}
			}
			// Clearing the flag stops the scroll bar being drawn; the timer then copies it into
			// ThreadScrollOld.
			ThreadScroll = false;
			ThreadScrollOld = true;
		}
		#region Event handlers
		/// <summary>
		/// Ignored during a fade. Any focused text box or numeric loses focus first, so a touch
		/// anywhere ends editing.
		/// </summary>
		private void frmOpen_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (FadeOut) return;
			APage myPage = (APage)frmM.Pages[frmM.CurPage];
			ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
			foreach (AControl c in myS.Movable) {
				if (c is ATxtBox && ((ATxtBox)c).Focused) {
					((ATxtBox)c).Focused = false;
				} else if (c is ANumeric && ((ANumeric)c).Focused) {
					((ANumeric)c).Focused = false;
				}
			}

			// Hit box reaches 3 scaled pixels above and left of the touch and 9 below and right of
			// it.
			Rectangle rect = new Rectangle(e.X - AScale.Scale(3), e.Y - AScale.Scale(3), AScale.Scale(12), AScale.Scale(12));

			// A press in the scrollable area stops any running restore so the finger takes over at
			// the current offset.
			if (myS.Movable.Count > 0 && rect.IntersectsWith(myS.MovableRect)) {
				IsMoving = false;
				if (RestoreMovable != null) {
					RestoreMovable.Abort();
					RestoreMovable = null;
					ThreadScroll = false;
				}
				int TopMostBottom = 0;
				AControl first = (AControl)myS.Movable[0];
				// Diff shifts the first item to the viewport top, so TopMostBottom is the content
				// height measured from there; e.g. last item at Top 380 and Height 36 with Top 20
				// and Diff 0 gives 396.
				int Diff = myS.MovableRect.Top - first.Top;
				foreach (AControl c in myS.Movable) {
					if (c.Top + c.Height + Diff - myS.MovableRect.Top > TopMostBottom) {
						TopMostBottom = c.Top + c.Height + Diff - myS.MovableRect.Top;
					}
					// Item rectangles are shifted by the offset for hit testing, and the event Y
					// is moved back into content coordinates before forwarding.
					if (c.Visible && rect.IntersectsWith(new Rectangle(c.Left, c.Top + AForm.MouseMoveTop, c.Width, c.Height))) {
						MouseEventArgs ev = new MouseEventArgs(e.Button, 1, e.X, e.Y - AForm.MouseMoveTop, 0);
						c.OnMouseDown(ev, true);
						MouseDownCtrl = c;
					}
				}
				// Dragging is enabled only when the content is taller than the viewport; e.g. 396
				// > 234.
				if (TopMostBottom > myS.MovableRect.Height) {
					this.IsInMovablePoint = new Point(e.X, e.Y - AForm.MouseMoveTop);
					IsInMovable = true;
				}
			} else {
				IsInMovable = false;
				// Sticky controls do not scroll, so the raw event and their own rectangles are
				// used.
				foreach (AControl c in myS.Sticky) {
					if (c.Visible && rect.IntersectsWith(c.Rectangle)) {
						c.OnMouseDown(e, false);
						MouseDownCtrl = c;
					}
				}
			}
		}

		private void frmOpen_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (FadeOut) return;
			APage myPage = (APage)frmM.Pages[frmM.CurPage];
			ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
			Rectangle rect = new Rectangle(e.X - AScale.Scale(3), e.Y - AScale.Scale(3), AScale.Scale(12), AScale.Scale(12));
			// A drag ended: the restore thread takes over, and no click is delivered.
			if (IsInMovable && IsMoving) {
				IsInMovable = false;
				IsMoving = false;
				foreach (AControl c in myS.Movable) {
					// Reassigns each Top as its value divided by AScale.Ratio, the same form
					// ScanDir uses when it places rows.
					c.Top = c.Top / AScale.Ratio;
				}
				if (RestoreMovable != null) {
					ThreadScroll = false;
					RestoreMovable.Abort();
					RestoreMovable = null;
				}
				// Only one restore thread at a time: the old one is stopped just above.
				RestoreMovable = new Thread(new ThreadStart(this.RestoreMovableThread));
				RestoreMovable.Start();
			} else {
				IsInMovable = false;
				IsMoving = false;
				foreach (AControl c in myS.Movable) {
					// A tap counts only if the finger is still over the same control that got
					// MouseDown; the other controls only lose their pressed state.
					if (c.Visible && rect.IntersectsWith(new Rectangle(c.Left, c.Top + AForm.MouseMoveTop, c.Width, c.Height)) && this.MouseDownCtrl == c) {
						MouseEventArgs ev = new MouseEventArgs(e.Button, 1, e.X, e.Y - AForm.MouseMoveTop, 0);
						c.OnMouseUp(ev, true);
						// A folder row's handler calls ScanDir, which clears and refills this
						// Movable list; returning at once avoids going on with an ArrayList
						// enumeration after it changed.
						if (c is AOpenItem) {
							return;
						} else
							continue;
					} else if (MouseDownCtrl == c) {
						if (c is ANumeric) {
							((ANumeric)c).Pressed = false;
						} else if (c is ACmbBox) {
							((ACmbBox)c).Pressed = false;
						} else {
							c.Pressed = false;
						}
						// The pressed control was drawn pressed, so its area is repainted to show
						// it released.
						if (c.Owner != null)
							c.Owner.Invalidate(c.Rectangle);
					} else {
						if (c is ANumeric) {
							((ANumeric)c).Pressed = false;
						} else if (c is ACmbBox) {
							((ACmbBox)c).Pressed = false;
						} else {
							c.Pressed = false;
						}
					}
				}
				foreach (AControl c in myS.Sticky) {
					if (c.Visible && rect.IntersectsWith(c.Rectangle) && this.MouseDownCtrl == c) {
						c.OnMouseUp(e, false);
					} else if (this.MouseDownCtrl == c) {
						if (c is ANumeric) {
							((ANumeric)c).Pressed = false;
						} else if (c is ACmbBox) {
							((ACmbBox)c).Pressed = false;
						} else {
							c.Pressed = false;
						}
						if (c.Owner != null)
							c.Owner.Invalidate(c.Rectangle);
					} else {
						if (c is ANumeric) {
							((ANumeric)c).Pressed = false;
						} else if (c is ACmbBox) {
							((ACmbBox)c).Pressed = false;
						} else {
							c.Pressed = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Mov is the move since the press relative to the current offset, so Mov plus the offset
		/// is simply e.Y minus the press Y.
		/// </summary>
		private void frmOpen_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (FadeOut) return;
			if (!IsInMovable) return;
			APage myPage = (APage)frmM.Pages[frmM.CurPage];
			ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
			if (myS.Movable.Count < 1) return;
			int Mov = e.Y - IsInMovablePoint.Y - AForm.MouseMoveTop;
			if (!IsMoving) {
				// Threshold is 5% of the working-area height, rounded: 320 pixels gives (int)16.5
				// = 16, so moves of 17 or more start a drag.
				if (Mov >= 0 && Mov > (int)(0.05 * Screen.PrimaryScreen.WorkingArea.Height + 0.5) || Mov < 0 && -Mov > (int)(0.05 * Screen.PrimaryScreen.WorkingArea.Height + 0.5))
					IsMoving = true;
			}
			if (!IsMoving) return;
			// Once dragging, every pressed row is released and MouseDownCtrl cleared so MouseUp
			// will not click.
			if (MouseDownCtrl != null) {
				foreach (AControl c in myS.Movable) {
					c.Pressed = false;
				}
				MouseDownCtrl = null;
			}
			// Overscroll limits: the first item may not drop below a third of the viewport, and
			// the last item's bottom may not rise above two thirds; the restore thread later pulls
			// back any overshoot inside these limits.
			if (((AControl)myS.Movable[0]).Top + Mov + AForm.MouseMoveTop > myS.MovableRect.Top + myS.MovableRect.Height / 3)
				return;
			if (((AControl)myS.Movable[myS.Movable.Count - 1]).Top + ((AControl)myS.Movable[myS.Movable.Count - 1]).Height + Mov + AForm.MouseMoveTop < myS.MovableRect.Top + 2 * myS.MovableRect.Height / 3)
				return;
			Mov = Mov + AForm.MouseMoveTop;
			AForm.MouseMoveTop = Mov;
		}

		/// <summary>
		/// Periodic repaint of ToPaint; it shows offset changes made by the restore thread and
		/// advances the fade slide.
		/// </summary>
		private void tmrInvalidate_Tick(object sender, EventArgs e) {
			APage myPage = (APage)frmM.Pages[frmM.CurPage];
			ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
			this.Invalidate(ToPaint);
			if (ThreadScroll != ThreadScrollOld)
				ThreadScrollOld = ThreadScroll;
		}
		#endregion

		#region OnPaint
		/// <summary>
		/// Empty on purpose: OnPaint covers the whole area through the back buffer, so no separate
		/// background erase happens.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs paintg) {

		}

		private Bitmap myBackBuffer;
		private Graphics myBackBufferGraphics;

		/// <summary>
		/// Screen-sized buffer, built for each normal paint and disposed right after it in OnPaint.
		/// </summary>
		private void PrepareBackBuffer() {
			// 32-bit RGB format for the back buffer (libgdiplus cannot draw into 16-bit ones).
			myBackBuffer = ABmp.ABitmap.Bmp(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height,System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			myBackBufferGraphics = Graphics.FromImage(myBackBuffer);
		}

		private void DisposeBackBuffer() {
			if (myBackBuffer != null) {
				myBackBuffer.Dispose();
				myBackBuffer = null;
			}
			if (myBackBufferGraphics != null) {
				myBackBufferGraphics.Dispose();
				myBackBufferGraphics = null;
			}
		}

		/// <summary>
		/// During a fade, the outgoing and incoming images are drawn next to each other and shifted
		/// by FadeOutLeft. RightToLeft on a 240-pixel width starts at speed 30; with Scale(1)=1 the
		/// steps are 29, 28, ... until the offset is clamped at -240 and the fade ends.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			if (FadeOut) {
				this.FadeOutSpeed -= AScale.Scale(1);
				if (this.FadeOutSpeed < 1)
					this.FadeOutSpeed = 1;
				if (FadeDirection == AFadeDirection.RightToLeft) {
					FadeOutLeft -= this.FadeOutSpeed;
					if (FadeOutLeft < -FadeOutImage.Width)
						FadeOutLeft = -FadeOutImage.Width;
					e.Graphics.DrawImage(FadeOutImage, FadeOutLeft, 0);
					e.Graphics.DrawImage(FadeInImage, FadeOutLeft + FadeOutImage.Width, 0);
					if (FadeOutLeft <= -FadeOutImage.Width) {
						FadeOut = false;
						FadeOutLeft = 0;
					}
				} else if (FadeDirection == AFadeDirection.LeftToRight) {
					FadeOutLeft += this.FadeOutSpeed;
					if (FadeOutLeft > FadeOutImage.Width)
						FadeOutLeft = FadeOutImage.Width;
					e.Graphics.DrawImage(FadeOutImage, FadeOutLeft, 0);
					e.Graphics.DrawImage(FadeInImage, FadeOutLeft - FadeInImage.Width, 0);
					if (FadeOutLeft >= FadeOutImage.Width) {
						FadeOut = false;
						FadeOutLeft = 0;
					}
				} else if (FadeDirection == AFadeDirection.BottomToTop) {
					FadeOutLeft -= this.FadeOutSpeed;
					if (FadeOutLeft < -FadeOutImage.Height)
						FadeOutLeft = -FadeOutImage.Height;
					e.Graphics.DrawImage(FadeOutImage, 0, FadeOutLeft);
					e.Graphics.DrawImage(FadeInImage, 0, FadeOutLeft + FadeOutImage.Height);
					if (FadeOutLeft <= -FadeOutImage.Height) {
						FadeOut = false;
						FadeOutLeft = 0;
					}
				} else if (FadeDirection == AFadeDirection.TopToBottom) {
					FadeOutLeft += this.FadeOutSpeed;
					if (FadeOutLeft > FadeOutImage.Height)
						FadeOutLeft = FadeOutImage.Height;
					e.Graphics.DrawImage(FadeOutImage, 0, FadeOutLeft);
					e.Graphics.DrawImage(FadeInImage, 0, FadeOutLeft - FadeInImage.Height);
					if (FadeOutLeft >= FadeOutImage.Height) {
						FadeOut = false;
						FadeOutLeft = 0;
					}
				}
				// After the fade, ToPaint returns to the list area; a paint that did not cover the
				// full working area triggers one full repaint so the normal view replaces the last
				// slide frame.
				if (!FadeOut) {
					APage myPage = (APage)frmM.Pages[frmM.CurPage];
					ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
					ToPaint = myS.MovableRect;
					if (e.ClipRectangle.Height != Screen.PrimaryScreen.WorkingArea.Height || e.ClipRectangle.Width != Screen.PrimaryScreen.WorkingArea.Width) {
						Invalidate();
					}
				}
			} else {
				PrepareBackBuffer();
				APage myPage = (APage)frmM.Pages[frmM.CurPage];
				ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
				DoOnPaint(myBackBufferGraphics, e.ClipRectangle, myS);
				e.Graphics.DrawImage(myBackBuffer, 0, 0);
				DisposeBackBuffer();
			}
		}

		/// <summary>
		/// Order matters: list rows first, then the scroll bar, then background bands above and
		/// below MovableRect that hide rows scrolled past its edges, then sticky controls on top of
		/// those bands.
		/// </summary>
		private void DoOnPaint(Graphics bGraphics, Rectangle DrawRect, ASubPage thisS) {
			bGraphics.Clear(Variables.BGColor);
			// One device context, taken from a second Graphics over the same surface, is shared by
			// the controls drawn below and released at the end of the method.
			IntPtr h = bGraphics.GetHdc(); Graphics dc = Graphics.FromHdc(h); bGraphics.ReleaseHdc(h);
			IntPtr hdc = dc.GetHdc();
			foreach (AControl c in thisS.Movable) {
				if (c is AOpenItem && DrawRect.IntersectsWith(new Rectangle(c.Left, c.Top + AForm.MouseMoveTop, c.Width, c.Height))) {
					((AOpenItem)c)
						.Draw(bGraphics, AForm.MouseMoveTop);
				}
			}
			// Bar is 4 scaled pixels wide at the right edge. With viewport Top 20 and Height 234
			// and content end 488, ToScroll is 468, the thumb is 234/468*234 = 117 high, and
			// offset -234 puts its top at 117 + 20 = 137.
			if ((IsInMovable && IsMoving) || ThreadScroll) {
				Rectangle desk = Screen.PrimaryScreen.WorkingArea;
				Rectangle MoveBar = new Rectangle(desk.Width - AScale.Scale(4), thisS.MovableRect.Top, AScale.Scale(4), thisS.MovableRect.Height);
				Rectangle MoveButton = MoveBar;
				int ToScroll = thisS.GetNextMovableY() - thisS.MovableRect.Top;
				MoveButton.Height = (int)((double)thisS.MovableRect.Height / ToScroll * MoveBar.Height + 0.5);
				MoveButton.Y = (int)((double)(-AForm.MouseMoveTop) / ToScroll * MoveBar.Height + 0.5) + MoveBar.Top;
				bGraphics.FillRectangle(new SolidBrush(Color.LightGray), MoveBar);
				bGraphics.FillRectangle(new SolidBrush(Color.Gray), MoveButton);

			}
			if (thisS.MovableRect.Top > 0) {
				Rectangle paintTop = new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, thisS.MovableRect.Top);
				if (DrawRect.IntersectsWith(paintTop))
					bGraphics.FillRectangle(new SolidBrush(Variables.BGColor), paintTop);
			}
			if (thisS.MovableRect.Height > 0 && (thisS.MovableRect.Top + thisS.MovableRect.Height < Screen.PrimaryScreen.WorkingArea.Height)) {
				Rectangle paintBottom = new Rectangle(0, thisS.MovableRect.Top + thisS.MovableRect.Height, Screen.PrimaryScreen.WorkingArea.Width, (Screen.PrimaryScreen.WorkingArea.Height - thisS.MovableRect.Top - thisS.MovableRect.Height));
				if (DrawRect.IntersectsWith(paintBottom))
					bGraphics.FillRectangle(new SolidBrush(Variables.BGColor), paintBottom);
			}
			// Buttons are drawn only when they have an image; labels and menu items whenever they
			// meet the redraw area.
			foreach (AControl c in thisS.Sticky) {
				if (c is AButton) {
					if (c.Rectangle.IntersectsWith(DrawRect) && ((AButton)c).Image != null) {
						((AButton)c).Draw(bGraphics, hdc, 0);
					}
				} else if (c is ALabel) {
					if (c.Rectangle.IntersectsWith(DrawRect)) {
						((ALabel)c).Draw(bGraphics, 0);
					}
				} else if (c is AMenuItem) {
					if (c.Rectangle.IntersectsWith(DrawRect)) {
						((AMenuItem)c).Draw(bGraphics, hdc, 0);
					}
				}
			}
			dc.ReleaseHdc(hdc);
			dc.Dispose();
		}

		/// <summary>
		/// Fades the whole working area.
		/// </summary>
		private void DoFadeOut(AFadeDirection aDir) {
			DoFadeOut(aDir, new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height));
		}

		/// <summary>
		/// Renders the current subpage into FadeOutImage, then switches frmM to
		/// PageAfterFade/SubPageAfterFade, resets the offset and builds FadeInImage from the
		/// target's cached bitmap when its size matches, else renders it. FadeOut is set before
		/// this work, so the mouse handlers ignore input until the slide ends.
		/// </summary>
		private void DoFadeOut(AFadeDirection aDir, Rectangle PaintRect) {
			FadeDirection = aDir;
			if (FadeInImage != null) {
				FadeInImage.Dispose();
				FadeInImage = null;
			}
			if (FadeOutImage != null) {
				FadeOutImage.Dispose();
				FadeOutImage = null;
			}
			FadeInImage = ABmp.ABitmap.Bmp(PaintRect.Width, PaintRect.Height);
			FadeOutImage = ABmp.ABitmap.Bmp(PaintRect.Width, PaintRect.Height);
			if (aDir == AFadeDirection.LeftToRight || aDir == AFadeDirection.RightToLeft) {
				// Starting step is one eighth of the axis length, e.g. 240 wide gives 30.
				FadeOutSpeed = (int)(0.125 * Screen.PrimaryScreen.WorkingArea.Width + 0.5);
			} else {
				FadeOutSpeed = (int)(0.125 * Screen.PrimaryScreen.WorkingArea.Height + 0.5);
			}
			this.FadeOut = true;
			ToPaint = PaintRect;
			Graphics FadeOutGraphics = Graphics.FromImage(FadeOutImage);
			APage myPage = (APage)frmM.Pages[frmM.CurPage];
			ASubPage myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
			DoOnPaint(FadeOutGraphics, PaintRect, myS);
			FadeOutGraphics.Dispose();
			frmM.CurPage = this.PageAfterFade;
			((APage)frmM.Pages[this.PageAfterFade]).CurSPage = this.SubPageAfterFade;
			myPage = (APage)frmM.Pages[frmM.CurPage];
			myS = (ASubPage)myPage.SubPages[myPage.CurSPage];
			AForm.MouseMoveTop = 0;
			if (myS.CachedBmp != null && myS.CachedBmp.Size == PaintRect.Size) {
				FadeInImage.Dispose();
				FadeInImage = ABmp.ABitmap.Bmp(myS.CachedBmp);
				return;
			} else {
				Graphics FadeInGraphics = Graphics.FromImage(FadeInImage);
				DoOnPaint(FadeInGraphics, PaintRect, myS);
				FadeInGraphics.Dispose();
			}
		}

		#endregion
		#endregion
	}
}
