/*
 * Lists one folder at a time as AOpenItem rows in the current subpage's movable list and keeps a
 * set of ticked file paths. tmrStart's first tick calls ScanDir with the last folder; folder rows
 * rescan into a child or the parent through ao_MouseUp, and file rows toggle entries in Checked
 * through aoFile_MouseUp. Paths use "\\" for the root and are built as folder + "\\" + name.
 * MyMother sets the caller and filters; on closing, Checked and whether the dialog was confirmed
 * are handed to the caller's OpenReturn.
 */
#region Using

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.IO;

#endregion

namespace GWatch {
	public partial class frmOpen : Form {
		private frmMain StartMother;
		/// <summary>
		/// Set by the OK and Cancel buttons; closing with no ticked file is treated as a cancel
		/// unless DirOnly is set.
		/// </summary>
		private bool Cancel = false;
		private bool Preview = false;
		private bool DirOnly = false;
		/// <summary>
		/// Suffixes matched case-insensitively; a first entry of "*" turns filtering off.
		/// </summary>
		private String[] FileTypes = new String[] { "*" };
		private ImageList imgList;
		/// <summary>
		/// "\\" for the root, otherwise a form like "\\Docs\\Sub"; saved as LastFolder on a
		/// confirmed close.
		/// </summary>
		private string CurrentDir = "";
		private static ArrayList FilesInList;
		private Bitmap EmptyBmp = ABmp.ABitmap.Bmp(ACtrls.AScale.Scale(32),ACtrls.AScale.Scale(32));
		private ACtrls.IImage imgFolder;
		private ACtrls.IImage imgFiles;
		/// <summary>
		/// Full paths of ticked files, kept while moving between folders.
		/// </summary>
		private ArrayList Checked = new ArrayList();
		private bool Multi = true;
		private System.Threading.Thread thr;

		[DllImport("coredll.dll")]
		private static extern int ExtractIconEx(
			string szFileName, int nIconIndex, IntPtr[] phiconLarge, 
			IntPtr[] phiconSmall, uint nIcons);

		[DllImport("coredll.dll", SetLastError=true)]
		private static extern int DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// Asks for one icon at index 0 into the large or small slot. The managed Icon is cloned so
		/// the finally block can destroy every native handle in both arrays. Returns null when
		/// nothing was read or the call throws.
		/// </summary>
		public static Icon ExtractIconFromExe(string file, bool large) {
			int read = 0;
			IntPtr[] hDummy = {IntPtr.Zero};
			IntPtr[] hIconEx = {IntPtr.Zero};
 
			try {
				if (large)
					read = ExtractIconEx(file, 0, hIconEx, hDummy, 1);
				else
					read = ExtractIconEx(file, 0, hDummy, hIconEx, 1);
				if (read > 0 && hIconEx[0] != IntPtr.Zero) {
					Icon icon = (Icon)Icon.FromHandle(hIconEx[0]).Clone();
					return icon;
				} else
					return null;
			} catch (Exception) {
			} finally {
				foreach (IntPtr ptr in hIconEx) {
					if (ptr!=IntPtr.Zero)
						DestroyIcon(ptr);
				}
				foreach (IntPtr ptr in hDummy) {
					if (ptr!=IntPtr.Zero)
						DestroyIcon(ptr);
				}
			}
			return null;
		}

		#region Browser Render

		/// <summary>
		/// Fills a tree node's children and grandchildren from the file system, so each child
		/// already knows whether it has subfolders. The placeholder node is skipped, and I/O errors
		/// are ignored, leaving what was added so far.
		/// </summary>
		private void Scan(TreeNode t) {
			if (t.Text == "Loading directory structure...")
				return;
			try {
				if (t.Nodes.Count < 1) {
					String[] dirs = Directory.GetDirectories(t.FullPath);
					dirs = SortArray(dirs);
					foreach (String dir in dirs) {
						t.Nodes.Add(dir.Replace(t.FullPath + "\\", ""));
					}
				}
				for (int i = 0; i < t.Nodes.Count; i++) {
					TreeNode child = t.Nodes[i];
					if (child.Nodes.Count < 1) {
						String[] subDirs = Directory.GetDirectories(child.FullPath);
						subDirs = SortArray(subDirs);
						foreach (String subDir in subDirs) {
							child.Nodes.Add(subDir.Replace(child.FullPath + "\\", ""));
						}
					}
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Rebuilds the list: disposes and clears the old rows, adds ".." unless at the root, then
		/// sorted folders, then sorted files that pass the filter. Each row's Top comes from
		/// GetNextMovableY, so rows stack downward in this order. If listing throws, the rows added
		/// so far stay and the label and CurrentDir are still updated.
		/// </summary>
		private void ScanDir(string CurDir) {
			ACtrls.ASubPage s = this.frmM.CurrentSubpage;
			foreach (AOpenItem it in s.Movable) {
				it.Dispose();
			}
			s.Movable.Clear();
			if (CurDir != "\\") {
				AOpenItem ao = new AOpenItem();
				ao.Owner = this;
				ao.Top = s.GetNextMovableY()/ACtrls.AScale.Ratio;
				ao.Text = "..";
				ao.Directory = true;
				ao.TransformIcon(imgFolder);
				ao.MouseUp += new ACtrls.AControl.MouseUpHandler(ao_MouseUp);
				s.Movable.Add(ao);
			}
			try {
				String[] dirs = Directory.GetDirectories(CurDir);
				dirs = SortArray(dirs);
				foreach (String dir in dirs) {
					AOpenItem ao = new AOpenItem();
					ao.Owner = this;
					ao.Directory = true;
					ao.Top = s.GetNextMovableY()/ACtrls.AScale.Ratio;
					// Strips the folder prefix and any separators ('\\' or the '/' Mono joins
					// with) to leave a bare name. Because
					// Replace removes every match, a name that also contains the folder path text
					// loses that part too.
					ao.Text = dir.Replace(CurDir,"").Replace("\\","").Replace("/","");
					ao.MouseUp += new ACtrls.AControl.MouseUpHandler(ao_MouseUp);
					ao.TransformIcon(imgFolder);
					s.Movable.Add(ao);
				}
				// Each file gets its own icon from ExtractIconFromExe when one exists, else the
				// generic file image.
				string[] files = Directory.GetFiles(CurDir);
				files = SortArray(files);
				foreach (String file in files) {
					bool show = false;
					// "*" as the first type turns off filtering; otherwise the file is shown when
					// its path ends with any listed suffix, in any letter case.
					if (this.FileTypes[0] == "*")
						show = true;
					else {
						for (int i = 0; i<this.FileTypes.Length; i++) {
							if (file.ToLower().EndsWith(this.FileTypes[i].ToLower())) {
								show = true; 
								break;
							}
						}
					}
					if (show) {
						AOpenItem ao = new AOpenItem();
						ao.Owner = this;
						ao.Top = s.GetNextMovableY()/ACtrls.AScale.Ratio;
						ao.Text = file.Replace(CurDir,"").Replace("\\","").Replace("/","");
						ao.MouseUp += new ACtrls.AControl.MouseUpHandler(aoFile_MouseUp);
						System.Drawing.Icon icn = ExtractIconFromExe(file,true);
						if (icn != null) {
							ao.TransformIcon(icn);
							icn.Dispose();
						} else
							ao.TransformIcon(imgFiles);
						// Restores the tick for files picked earlier, so a selection survives
						// leaving a folder and coming back to it. The key is built as the tick
						// builds it, since Mono joins the listed path with a '/'.
						foreach (String s1 in Checked) {
							if (s1 == (CurDir == "\\" ? "" : CurDir) + "\\" + ao.Text)
								ao.Checked = true;
						}
						s.Movable.Add(ao);
					}
				}
			} catch (Exception) {
			}
			((ACtrls.ALabel)s.Sticky[0]).Text = CurDir;
			this.CurrentDir = CurDir;
			if (((ACtrls.ALabel)s.Sticky[0]).TooLong())
				((ACtrls.ALabel)s.Sticky[0]).TrimLeft();
			// New listing starts at its top.
			ACtrls.AForm.MouseMoveTop = 0;
			this.Invalidate();
		}

		/// <summary>
		/// Toggles one file in the selection. In single mode every other tick is cleared first when
		/// a file is ticked, so at most one path stays in Checked.
		/// </summary>
		private void aoFile_MouseUp(object sender,MouseEventArgs e,bool Movable) {
			AOpenItem ao = (AOpenItem)sender;
			// The root is "\\", an empty prefix here as in ao_MouseUp.
			string CurDir = this.CurrentDir == "\\" ? "" : this.CurrentDir;
			if (!Multi && !ao.Checked) {
				this.Checked.Clear();
				foreach (AOpenItem it in this.frmM.CurrentSubpage.Movable) {
					it.Checked = false;
				}
			}
			// Keys look like "\\Docs\\a.txt", or "\\a.txt" at the root.
			if (ao.Checked) {
				this.Checked.Remove(CurDir + "\\" + ao.Text);
				ao.Checked = false;
			} else {
				this.Checked.Add(CurDir + "\\" + ao.Text);
				ao.Checked = true;
			}
		}

		/// <summary>
		/// Opens a child as folder + "\\" + name, or goes up on "..". Going up drops the last
		/// segment: "\\Docs\\Sub" splits into "", "Docs", "Sub", and the loop keeps indexes below
		/// 2, giving "\\Docs"; from "\\Docs" nothing is kept and the empty result becomes "\\".
		/// </summary>
		private void ao_MouseUp(object sender, MouseEventArgs e,bool Movable) {
			AOpenItem ao = (AOpenItem)sender;
			string CurDir = this.CurrentDir;
			if (CurDir == "\\")
				CurDir = "";
			if (ao.Text != "..") {
				this.ScanDir(CurDir + "\\" + ao.Text);
			} else {
				string newDir = "";
				string[] parts = CurDir.Split('\\');
				for (int i = 0; i < parts.Length - 1; i++) {
					if (parts[i].Trim().Length>0) {
						newDir = newDir + "\\" + parts[i];
					}
				}
				if (newDir.Trim().Length<1)
					newDir = "\\";
				this.ScanDir(newDir);
			}
		}

		/// <summary>
		/// Sorts a copy with the default string comparer, so the caller's array is left as it was.
		/// </summary>
		public static string[] SortArray(string[] array) {
			string[] result = (string[])array.Clone();
			Array.Sort(result);
			return result;
		}

		/// <summary>
		/// One-shot: disabled first so the first scan runs once, 10 milliseconds after start.
		/// </summary>
		private void tmrStart_Tick(object sender, EventArgs e) {
			this.tmrStart.Enabled = false;
			this.ScanDir(Variables.LastFolder);
		}
		
		private void lstFiles_ItemCheck(object sender, ItemCheckEventArgs e) {

		}

		private void lstFiles_ItemActivate(object sender, EventArgs e) {
			return;
		}

		private void trvDir_AfterCheck(object sender, TreeViewEventArgs e) {			
		}

		private void lstFiles_SelectedIndexChanged(object sender, System.EventArgs e) {
		}
		#endregion

		/// <summary>
		/// Settles Cancel, stops the worker thread and both timers, and releases images before
		/// reporting. A confirmed close saves the folder as LastFolder, saves options and passes
		/// Checked with true; a cancel passes it with false.
		/// </summary>
		private void frmOpen_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(!Cancel && Checked.Count <1 && !DirOnly)
				Cancel = true;
			if (thr != null) {
				thr.Abort();
				thr = null;
			}
			tmrInvalidate.Enabled = false;
			tmrStart.Enabled = false;
			// The scroll offset is shared with the main window, whose page is shown unscrolled again.
			ACtrls.AForm.MouseMoveTop = 0;
			if (imgList!=null) {
				for(int f=0;f<imgList.Images.Count;f++) {
					imgList.Images[f].Dispose();
				}
				imgList.Images.Clear();
				imgList.Dispose();
			}
			if(!Cancel) {
				Variables.LastFolder = this.CurrentDir;
				Functions.SaveOptions();
				if(StartMother != null)
					StartMother.OpenReturn(this.Checked,true);
				if (FadeOutImage != null) {
					FadeOutImage.Dispose();
				}
				if (FadeInImage != null) {
					FadeInImage.Dispose();
				}
				foreach (AOpenItem it in frmM.CurrentSubpage.Movable) {
					it.Dispose();
				}
			} else {
				StartMother.OpenReturn(this.Checked,false);
			}
			this.btnOK.Dispose();
			this.btnCancel.Dispose();
		}

		/// <summary>
		/// For each path in FilesInList, builds a 32-scaled-pixel thumbnail and hands it with its
		/// index to UpdateStatus on the UI thread through Invoke, pausing 10 milliseconds between
		/// files.
		/// </summary>
		private void LoadThumbs() {
			StatusEventHandler ev = new StatusEventHandler(UpdateStatus);
			int size = ACtrls.AScale.Scale(32);
			for(int i=0;i<FilesInList.Count;i++) {
				Bitmap bmp = ACtrls.ASkin.Resize((string)FilesInList[i],new Rectangle(0, 0, size, size));
				this.Invoke(ev,new object[] {bmp,i});
				System.Threading.Thread.Sleep(10);
			}
		}

		private void UpdateStatus(Bitmap bmp, int Index) {

		}

		#region Menu links

		/// <summary>
		/// True while the restore thread is moving the list; DoOnPaint draws the scroll bar while
		/// it is set. Static, so shared by all instances.
		/// </summary>
		private static bool ThreadScroll = false;
		private static bool ThreadScrollOld = false;

		#endregion

		private ACtrls.AButton btnCancel;
		private ACtrls.AButton btnOK;

		#region Skin handling

		/// <summary>
		/// One list row, full width and 36 high. The icon is rendered once onto three bitmaps with
		/// the normal, pressed and selected backgrounds, so Draw only copies the one that matches
		/// the state. The static colors are shared by every row and are set from Variables in the
		/// constructor.
		/// </summary>
		internal class AOpenItem : ACtrls.AControl {
			public Bitmap Image;
			public Bitmap Image_p;
			public Bitmap Image_s;
			public bool Directory = false;
			public bool Checked = false;
			public string Text = "Item";
			public static Color ForegroundColor = Color.White;
			public static Color BackgroundColor = Color.Black;
			public static Color ForegroundColorPressed = Color.White;
			public static Color BackgroundColorPressed = Color.FromArgb(84,89, 84);
			public static Color BackgroundColorSelected = Color.FromArgb(54, 116, 139);
			public static Font fnt = new Font("Tahoma", 9,FontStyle.Bold);

			public AOpenItem() {
				base.Rectangle = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), 36);
			}

			/// <summary>
			/// Releases the three state bitmaps; TransformIcon calls it first to drop an earlier
			/// set before building a new one.
			/// </summary>
			protected override void Dispose(bool disposing) {
				if (this.Image != null) {
					this.Image.Dispose();
					this.Image = null;
				}
				if (this.Image_p != null) {
					this.Image_p.Dispose();
					this.Image_p = null;
				}
				if (this.Image_s != null) {
					this.Image_s.Dispose();
					this.Image_s = null;
				}
				base.Dispose (disposing);
			}

			~AOpenItem() {
				this.Dispose(false);
			}

			/// <summary>
			/// Draws the skin image through a device context onto three 32-scaled-pixel squares.
			/// Any exception is swallowed, and Draw skips bitmaps that are null.
			/// </summary>
			public void TransformIcon(ACtrls.IImage ico) {
				try {
					this.Dispose();
					Image = ABmp.ABitmap.Bmp(ACtrls.AScale.Scale(32),ACtrls.AScale.Scale(32));
					Image_p = ABmp.ABitmap.Bmp(ACtrls.AScale.Scale(32),ACtrls.AScale.Scale(32));
					Image_s = ABmp.ABitmap.Bmp(ACtrls.AScale.Scale(32),ACtrls.AScale.Scale(32));
					Rectangle r = new Rectangle(0, 0, ACtrls.AScale.Scale(32),ACtrls.AScale.Scale(32));
					using (Graphics g = Graphics.FromImage(Image)) {
						g.Clear(BackgroundColor);
						IntPtr ptr = g.GetHdc();
						ico.Draw(ptr, ref r,null);
						g.ReleaseHdc(ptr);
					}
					using (Graphics g_p = Graphics.FromImage(Image_p)) {
						g_p.Clear(BackgroundColorPressed);
						IntPtr ptr_p = g_p.GetHdc();
						ico.Draw(ptr_p, ref r,null);
						g_p.ReleaseHdc(ptr_p);
					}
					using (Graphics g_s = Graphics.FromImage(Image_s)) {
						g_s.Clear(BackgroundColorSelected);
						IntPtr ptr_s = g_s.GetHdc();
						ico.Draw(ptr_s, ref r,null);
						g_s.ReleaseHdc(ptr_s);
					}
				} catch {
				}
			}

			/// <summary>
			/// Same three-bitmap build, sized to the icon itself.
			/// </summary>
			public void TransformIcon(System.Drawing.Icon ico) {
				try {
					this.Dispose();
					Image = ABmp.ABitmap.Bmp(ico.Width,ico.Height);
					Image_p = ABmp.ABitmap.Bmp(ico.Width,ico.Height);
					Image_s = ABmp.ABitmap.Bmp(ico.Width,ico.Height);
					using (Graphics g = Graphics.FromImage(Image)) {
						g.Clear(BackgroundColor);
						g.DrawIcon(ico, 0,0);
					}
					using (Graphics g_p = Graphics.FromImage(Image_p)) {
						g_p.Clear(BackgroundColorPressed);
						g_p.DrawIcon(ico, 0,0);
					}
					using (Graphics g_s = Graphics.FromImage(Image_s)) {
						g_s.Clear(BackgroundColorSelected);
						g_s.DrawIcon(ico, 0,0);
					}
				} catch {
				}
			}

			/// <summary>
			/// Selected wins over pressed, which wins over normal, for both the background and the
			/// icon. With Scale as identity, the icon sits at (Left+2, Top+offset+2) and the text
			/// starts at Left+36, reaches the screen edge and is centered vertically in the row.
			/// </summary>
			public void Draw(Graphics myBackBufferGraphics,int MouseMoveTop) {
				Rectangle rec = new Rectangle(this.Rectangle.Left + ACtrls.AScale.Scale(2), MouseMoveTop + this.Rectangle.Top + ACtrls.AScale.Scale(2), ACtrls.AScale.Scale(32), ACtrls.AScale.Scale(32));
				Rectangle recText = new Rectangle(rec.Left + rec.Width+ACtrls.AScale.Scale(2), MouseMoveTop + this.Rectangle.Top, Screen.PrimaryScreen.WorkingArea.Width-(rec.Left + rec.Width+ACtrls.AScale.Scale(2)), Rectangle.Height);
				Rectangle backRect = this.Rectangle;
				backRect.Y = backRect.Y + MouseMoveTop;
				if (Checked) {
					myBackBufferGraphics.FillRectangle(new SolidBrush(BackgroundColorSelected),backRect);
				} else if (!Pressed) {
					myBackBufferGraphics.FillRectangle(new SolidBrush(BackgroundColor),backRect);
				} else {
					myBackBufferGraphics.FillRectangle(new SolidBrush(BackgroundColorPressed),backRect);
				}
				if (Image_s!=null && Checked) {
					myBackBufferGraphics.DrawImage(
						Image_s,
						rec,
						new Rectangle(0,0,Image_s.Width,Image_s.Height),
						GraphicsUnit.Pixel);
				} else if (Image != null && !Pressed) {
					myBackBufferGraphics.DrawImage(
						Image,
						rec,
						new Rectangle(0,0,Image.Width,Image.Height),
						GraphicsUnit.Pixel);
				} else if (Image_p != null && Pressed) {
					myBackBufferGraphics.DrawImage(
						Image_p,
						rec,
						new Rectangle(0,0,Image_p.Width,Image_p.Height),
						GraphicsUnit.Pixel);
				}
				StringFormat stf = new StringFormat();
				stf.Alignment = StringAlignment.Near;
				stf.LineAlignment = StringAlignment.Center;
				myBackBufferGraphics.DrawString(this.Text,fnt,new SolidBrush(ForegroundColor),recText,stf);
			}
		}
		#endregion

		#region Aggregating from startform

		/// <summary>
		/// Must run before the form is shown, so the caller and filters are set before tmrStart's
		/// first scan.
		/// </summary>
		public void MyMother(frmMain Mother, string[] fileTypes, bool multiple, bool preview, bool dironly) {
			this.StartMother = Mother;
			this.SetOptions(fileTypes, multiple, preview, dironly);
		}

		/// <summary>
		/// Flags are only ever switched on, so a false argument keeps the defaults: Multi true,
		/// Preview and DirOnly false.
		/// </summary>
		private void SetOptions(string[] fileTypes, bool multiple, bool preview, bool dironly) {
			if(!multiple) {
				this.Multi = false;
			}
			if(preview) {
				this.Preview = true;
			}
			if(dironly) {
				this.DirOnly = true;
			}
			this.FileTypes = fileTypes;
		}
		#endregion
	}
}

/* --- EOF --- */
