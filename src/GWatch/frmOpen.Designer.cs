using System;
using System.Drawing;
using System.Windows.Forms;
using ACtrls;

namespace GWatch {
	public partial class frmOpen : Form {
		#region Form construction
		/// <summary>
		/// Builds one page with a scrolling area between a path label at the top and Cancel and OK
		/// buttons at the bottom.
		/// </summary>
		public frmOpen() {
			//
			// Windows Form Designer support
			//
			InitializeComponent();
			this.imgFolder = ACtrls.ASkin.PNGFromFile("browser\\folder");
			this.imgFiles = ACtrls.ASkin.PNGFromFile("browser\\file");
			frmM = new ACtrls.AForm();{
				ACtrls.APage thisP = new ACtrls.APage();
				thisP.Name = "pMain";
				ACtrls.ASubPage thisS = new ACtrls.ASubPage();
				thisS.Name = "sMain";
				// The scrolling area starts below the 15 high label, at Y 20, and ends above the
				// 40 high buttons, so its height is the full height minus 60.
				thisS.MovableRect = new Rectangle(0, 20, AScale.FullWidth(), AScale.FullHeight() - 60);
				this.ToPaint = thisS.MovableRect;
				ALabel lblCurrent = new ALabel();
				lblCurrent.Name = "lblCurrent";
				lblCurrent.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 15);
				lblCurrent.col = Variables.FGColor;
				lblCurrent.fnt = new Font("Tahoma", 9, FontStyle.Regular);
				lblCurrent.Owner = this;
				lblCurrent.Text = "\\";
				thisS.Sticky.Add(lblCurrent);
				// Plain background bitmap used by both buttons for their cache; it is disposed
				// once both have used it.
				Bitmap cbmp = ABmp.ABitmap.Bmp(100, 100);
				using (Graphics g = Graphics.FromImage(cbmp)) {
					g.Clear(Variables.BGColor);
				}
				this.btnCancel = new AButton();
				this.btnCancel.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
				this.btnCancel.Image = ASkin.PNGFromFile("browser\\cancel");
				this.btnCancel.Image_p = ASkin.PNGFromFile("browser\\cancel_p");
				this.btnCancel.Owner = this;
				this.btnCancel.MouseUp += new AControl.MouseUpHandler(this.btnCancel_MouseUp);
				this.btnCancel.Cache(cbmp);
				thisS.Sticky.Add(this.btnCancel);
				this.btnOK = new AButton();
				this.btnOK.Rectangle = new Rectangle(AScale.FullWidth() / 2, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
				this.btnOK.Image = ASkin.PNGFromFile("browser\\ok");
				this.btnOK.Image_p = ASkin.PNGFromFile("browser\\ok_p");
				this.btnOK.Owner = this;
				this.btnOK.MouseUp += new AControl.MouseUpHandler(this.btnOK_MouseUp);
				this.btnOK.Cache(cbmp);
				thisS.Sticky.Add(this.btnOK);
				cbmp.Dispose();
				thisP.SubPages.Add(thisS);
				frmM.Pages.Add(thisP);
				// List rows take their colours from the app's shared settings, so they match the
				// rest of the program.
				AOpenItem.BackgroundColor = Variables.BGColor;
				AOpenItem.ForegroundColor = Variables.FGColor;
			}
			Invalidate();
			this.tmrInvalidate.Interval = Variables.RefreshRate;
			this.tmrInvalidate.Enabled = true;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.tmrStart = new System.Windows.Forms.Timer();
			this.tmrInvalidate = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// tmrStart
			// 
			this.tmrStart.Enabled = true;
			this.tmrStart.Interval = 10;
			this.tmrStart.Tick += new System.EventHandler(this.tmrStart_Tick);
			// 
			// tmrInvalidate
			// 
			this.tmrInvalidate.Interval = 40;
			this.tmrInvalidate.Tick += new System.EventHandler(this.tmrInvalidate_Tick);
			// 
			// frmOpen
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.MinimizeBox = false;
			this.Name = "frmOpen";
			this.Text = "Open Files";
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmOpen_MouseUp);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmOpen_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmOpen_Closing);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmOpen_MouseMove);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main window learns the choice in the Closing handler, which reads Cancel.
		/// </summary>
		private void btnOK_MouseUp(object sender, MouseEventArgs e, bool Movable) {
			this.Cancel = false;
			this.Close();
			return;
		}

		private void btnCancel_MouseUp(object sender, MouseEventArgs e, bool Movable) {
			this.Cancel = true;
			this.Close();
			return;
		}
	}
}
/* --- EOF --- */
