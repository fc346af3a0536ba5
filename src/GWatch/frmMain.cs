/*
 * Builds the options screen of the main form once, as a page of eight sub pages: stopwatch,
 * countdown, GC, GPS, hardware buttons, misc, language and about. It adds the page to frmM.Pages.
 * Every sub page shares the same four bottom button objects as sticky controls and stacks its
 * scrollable controls from top to bottom with GetNextMovableY, so each control's position depends
 * on the controls added before it. Initial control states are copied from the Variables settings
 * at build time. The language list is read from the text files in the lang folder, which also
 * fills the Languages and Translators lists in step with the language combo. Most captions take
 * their text from Variables.Languages and keep the same index in LangID or LangIDs.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using Microsoft.WindowsCE.Forms;

namespace GWatch
{
    public partial class frmMain : Form
    {
        #region Options
        /// <summary>
        /// Runs its body at most once, because OptionsLoaded is set only at the very end. If a step
        /// throws first, such as Directory.GetFiles on a missing lang folder, the flag stays false
        /// and a later call rebuilds everything from the start.
        /// </summary>
        private void InitOptions()
        {
            if (OptionsLoaded)
                return;
            ACtrls.APage pOptions = new ACtrls.APage();
            pOptions.Name = "pOptions";

            ACtrls.AButton btnOptLeft = new ACtrls.AButton();
            btnOptLeft.Name = "btnOptLeft";
            btnOptLeft.Owner = this;
            // The four buttons split the bottom 40 rows into quarters of the width. Each later
            // button starts at the previous one's right edge, read back through Left and Width and
            // divided by AScale.Ratio before it goes into a new Rectangle. If Width reads back as
            // 120 with Ratio 2, Cancel starts at 60, OK at 120 and Right at 180.
            btnOptLeft.Rectangle = new Rectangle(0, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnOptLeft.Image = ACtrls.ASkin.PNGFromFile("common\\left");
            btnOptLeft.Image_p = ACtrls.ASkin.PNGFromFile("common\\left_p");
            btnOptLeft.MouseUp += new ACtrls.AControl.MouseUpHandler(btnOptLeft_MouseUp);
            ACtrls.AButton btnOptCancel = new ACtrls.AButton();
            btnOptCancel.Name = "btnOptCancel";
            btnOptCancel.Owner = this;
            btnOptCancel.Rectangle = new Rectangle(btnOptLeft.Width / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnOptCancel.Image = ACtrls.ASkin.PNGFromFile("common\\cancel");
            btnOptCancel.Image_p = ACtrls.ASkin.PNGFromFile("common\\cancel_p");
            btnOptCancel.MouseUp += new ACtrls.AControl.MouseUpHandler(btnOptCancel_MouseUp);
            ACtrls.AButton btnOptOK = new ACtrls.AButton();
            btnOptOK.Name = "btnOptOK";
            btnOptOK.Owner = this;
            btnOptOK.Rectangle = new Rectangle((btnOptCancel.Left + btnOptCancel.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnOptOK.Image = ACtrls.ASkin.PNGFromFile("common\\ok");
            btnOptOK.Image_p = ACtrls.ASkin.PNGFromFile("common\\ok_p");
            btnOptOK.MouseUp += new ACtrls.AControl.MouseUpHandler(btnOptOK_MouseUp);
            ACtrls.AButton btnOptRight = new ACtrls.AButton();
            btnOptRight.Name = "btnOptRight";
            btnOptRight.Owner = this;
            btnOptRight.Rectangle = new Rectangle((btnOptOK.Left + btnOptOK.Width) / ACtrls.AScale.Ratio, ACtrls.AScale.FullHeight() - 40, ACtrls.AScale.FullWidth() / 4, 40);
            btnOptRight.Image = ACtrls.ASkin.PNGFromFile("common\\right");
            btnOptRight.Image_p = ACtrls.ASkin.PNGFromFile("common\\right_p");
            btnOptRight.MouseUp += new ACtrls.AControl.MouseUpHandler(btnOptRight_MouseUp);
            
            // These four button objects are added to the Sticky list of every sub page, so one set
            // of MouseUp handlers serves all pages. MovableRect stops 40 rows above the bottom, so
            // the scrolling area ends where the button strip begins.
            ACtrls.ASubPage subStopwatchOptions = new ACtrls.ASubPage();
            subStopwatchOptions.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);
            subStopwatchOptions.Sticky.Add(btnOptOK);
            subStopwatchOptions.Sticky.Add(btnOptLeft);
            subStopwatchOptions.Sticky.Add(btnOptCancel);
            subStopwatchOptions.Sticky.Add(btnOptRight);
            // The controls that follow ask GetNextMovableY for their Y after the previous control
            // was added to Movable. Moving an Add call or reordering creation therefore shifts
            // every later control on this sub page.
            ACtrls.ALabel lblStopwatchOptions = new ACtrls.ALabel();
            lblStopwatchOptions.Name = "lblStopwatch";
            lblStopwatchOptions.Owner = this;
            lblStopwatchOptions.Text = Variables.Languages[0];
            lblStopwatchOptions.LangID = 0;
            lblStopwatchOptions.Rectangle = new Rectangle(7, 7, ACtrls.AScale.FullWidth() - 14, 23);
            subStopwatchOptions.Movable.Add(lblStopwatchOptions);
            // Checkboxes get only Top; the rest of their bounds is left to AChkBox. Checked is a
            // copy of the stored setting taken now, so later changes to Variables.MetricUnits do
            // not reach the box by themselves.
            chkMetric = new ACtrls.AChkBox();
            chkMetric.Name = "chkMetric";
            chkMetric.Owner = this;
            chkMetric.Top = subStopwatchOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkMetric.Text = Variables.Languages[1];
            chkMetric.LangID = 1;
            chkMetric.Checked = Variables.MetricUnits;
            subStopwatchOptions.Movable.Add(chkMetric);
            ACtrls.ALabel lblAutoSplit = new ACtrls.ALabel();
            lblAutoSplit.Name = "lblAutoSplit";
            lblAutoSplit.Owner = this;
            lblAutoSplit.Text = Variables.Languages[2];
            lblAutoSplit.LangID = 2;
            lblAutoSplit.Rectangle = new Rectangle(7, subStopwatchOptions.GetNextMovableY() / ACtrls.AScale.Ratio + 7, ACtrls.AScale.FullWidth() - 14, 25);
            subStopwatchOptions.Movable.Add(lblAutoSplit);
            nmrAutoSplit = new ACtrls.ANumeric();
            nmrAutoSplit.Name = "nmrAutoSplit";
            nmrAutoSplit.Owner = this;
            // Centered: 126 wide, starting at half the width minus 63. MaxValue caps input at
            // 1200. The focus handlers are the same txtBox ones used for text fields, and the
            // value starts from the stored auto-split interval.
            nmrAutoSplit.Rectangle = new Rectangle(ACtrls.AScale.FullWidth() / 2 - 63, subStopwatchOptions.GetNextMovableY() / ACtrls.AScale.Ratio, 126, 44);
            nmrAutoSplit.MaxValue = 1200;
            nmrAutoSplit.Value = Variables.AutoSplitInt;
            nmrAutoSplit.MouseDown += new ACtrls.AControl.MouseDownHandler(nmr_MouseDown);
            nmrAutoSplit.MouseUp += new ACtrls.AControl.MouseUpHandler(nmr_MouseUp);
            nmrAutoSplit.GotFocus += new ACtrls.ANumeric.GotFocusHandler(txtBox_GotFocus);
            nmrAutoSplit.LostFocus += new ACtrls.ANumeric.LostFocusHandler(txtBox_LostFocus);
            nmrAutoSplit.ValueChanged += new ACtrls.ANumeric.ValueChangedHandler(nmr_ValueChanged);
            subStopwatchOptions.Movable.Add(nmrAutoSplit);
            ACtrls.ALabel lblNoAutoSplit = new ACtrls.ALabel();
            lblNoAutoSplit.Name = "lblNoAutoSplit";
            lblNoAutoSplit.Owner = this;
            lblNoAutoSplit.Text = Variables.Languages[3];
            lblNoAutoSplit.LangID = 3;
            lblNoAutoSplit.Rectangle = new Rectangle(0, subStopwatchOptions.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth(), 15);
            lblNoAutoSplit.fnt = new Font("Tahoma", 8F, FontStyle.Regular);
            lblNoAutoSplit.VAlign = ACtrls.TextVAlignment.Top;
            lblNoAutoSplit.HAlign = ACtrls.TextHAlignment.Center;
            subStopwatchOptions.Movable.Add(lblNoAutoSplit);
            cmbAutoSplit = new ACtrls.ACmbBox();
            cmbAutoSplit.Owner = this;
            cmbAutoSplit.Name = "cmbAutoSplit";
            // Centered like the numeric field above it: 180 wide, starting at half the width minus
            // 90. Its seven items are the unit choices in the order listed below.
            cmbAutoSplit.Rectangle = new Rectangle(ACtrls.AScale.FullWidth() / 2 - 90, subStopwatchOptions.GetNextMovableY() / ACtrls.AScale.Ratio, 180, 44);
            cmbAutoSplit.Items.Add(Variables.Languages[4]);
            cmbAutoSplit.Items.Add(Variables.Languages[5]);
            cmbAutoSplit.Items.Add(Variables.Languages[6]);
            cmbAutoSplit.Items.Add(Variables.Languages[7]);
            cmbAutoSplit.Items.Add(Variables.Languages[8]);
            cmbAutoSplit.Items.Add(Variables.Languages[9]);
            cmbAutoSplit.Items.Add(Variables.Languages[74]);

            // LangIDs must stay the same length and order as Items, because entry n is the
            // language index of item n; the seventh item pairs with 74. Adding or moving an item
            // means doing the same here.
            cmbAutoSplit.LangIDs = new int[]{ 4, 5, 6, 7, 8, 9, 74 };

            // The stored unit is used as the index into the seven items and is assigned before the
            // change handler is subscribed, so that assignment happens with no handler attached.
            cmbAutoSplit.SelectedIndex = Variables.AutoSplitUnit;
            cmbAutoSplit.SelectedIndexChanged += new ACtrls.ACmbBox.SelectedIndexChangedHandler(cmbAutoSplit_SelectedIndexChanged);
            subStopwatchOptions.Movable.Add(cmbAutoSplit);
            chkLaptime = new ACtrls.AChkBox();
            chkLaptime.Name = "chkLaptime";
            chkLaptime.Owner = this;
            chkLaptime.Top = subStopwatchOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkLaptime.Text = Variables.Languages[10];
            chkLaptime.LangID = 10;
            chkLaptime.Checked = Variables.LapTime;
            subStopwatchOptions.Movable.Add(chkLaptime);
            pOptions.SubPages.Add(subStopwatchOptions);

            ACtrls.ASubPage subCountdownOptions = new ACtrls.ASubPage();
            subCountdownOptions.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);
            subCountdownOptions.Sticky.Add(btnOptCancel);
            subCountdownOptions.Sticky.Add(btnOptLeft);
            subCountdownOptions.Sticky.Add(btnOptOK);
            subCountdownOptions.Sticky.Add(btnOptRight);
            ACtrls.ALabel lblCountdownOptions = new ACtrls.ALabel();
            lblCountdownOptions.Name = "lblCountdownOptions";
            lblCountdownOptions.Owner = this;
            lblCountdownOptions.Rectangle = new Rectangle(7, 7, ACtrls.AScale.FullWidth() - 14, 30);
            lblCountdownOptions.Text = Variables.Languages[11];
            lblCountdownOptions.LangID = 11;
            subCountdownOptions.Movable.Add(lblCountdownOptions);
            chkCTVibrate = new ACtrls.AChkBox();
            chkCTVibrate.Name = "chkCTVibrate";
            chkCTVibrate.Owner = this;
            // The countdown controls stack the same way: vibrate, then sound playback, then the
            // sound file label, each placed at the next free Y of this sub page.
            chkCTVibrate.Top = subCountdownOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkCTVibrate.Text = Variables.Languages[12];
            chkCTVibrate.LangID = 12;
            chkCTVibrate.Checked = Variables.CVibrate;
            subCountdownOptions.Movable.Add(chkCTVibrate);
            chkCTSoundPlay = new ACtrls.AChkBox();
            chkCTSoundPlay.Owner = this;
            chkCTSoundPlay.Top = subCountdownOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkCTSoundPlay.Text = Variables.Languages[13];
            chkCTSoundPlay.LangID = 13;
            chkCTSoundPlay.Checked = Variables.CSoundPlay;
            subCountdownOptions.Movable.Add(chkCTSoundPlay);
            lblCTSoundfile = new ACtrls.ALabel();
            lblCTSoundfile.Name = "lblCTSoundfile";
            lblCTSoundfile.Owner = this;
            // Fills from its top to 50 rows above the bottom, which leaves the 40-row button strip
            // plus 10 spare rows. With FullHeight 320 and a next Y of 100 after dividing by Ratio,
            // the height is 170. The underlined text is the stored sound path, and tapping it runs
            // lblCTSoundfile_MouseUp.
            lblCTSoundfile.Rectangle = new Rectangle(14, subCountdownOptions.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - 21, ACtrls.AScale.FullHeight() - subCountdownOptions.GetNextMovableY() / ACtrls.AScale.Ratio - 50);
            lblCTSoundfile.fnt = new Font("Tahoma", 9F, FontStyle.Underline);
            lblCTSoundfile.Text = Variables.CSound;
            lblCTSoundfile.MouseUp += new ACtrls.AControl.MouseUpHandler(lblCTSoundfile_MouseUp);
            subCountdownOptions.Movable.Add(lblCTSoundfile);
            pOptions.SubPages.Add(subCountdownOptions);

            ACtrls.ASubPage subGCOptions = new ACtrls.ASubPage();
            subGCOptions.Name = "subGCOptions";
            subGCOptions.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);
            subGCOptions.Sticky.Add(btnOptCancel);
            subGCOptions.Sticky.Add(btnOptLeft);
            subGCOptions.Sticky.Add(btnOptOK);
            subGCOptions.Sticky.Add(btnOptRight);
            ACtrls.ALabel lblGCOptions = new ACtrls.ALabel();
            lblGCOptions.Owner = this;
            lblGCOptions.Rectangle = new Rectangle(7, 7, ACtrls.AScale.FullWidth() - 14, 30);
            lblGCOptions.Text = Variables.Languages[77];
            lblGCOptions.LangID = 77;
            subGCOptions.Movable.Add(lblGCOptions);
            chkGCSave = new ACtrls.AChkBox();
            chkGCSave.Owner = this;
            chkGCSave.Top = subGCOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkGCSave.Checked = Variables.GCSave;
            chkGCSave.Text = Variables.Languages[78];
            chkGCSave.LangID = 78;
            subGCOptions.Movable.Add(chkGCSave);
            pOptions.SubPages.Add(subGCOptions);

            ACtrls.ASubPage subGPSOptions = new ACtrls.ASubPage();
            subGPSOptions.Name = "subGPSOptions";
            subGPSOptions.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);
            subGPSOptions.Sticky.Add(btnOptCancel);
            subGPSOptions.Sticky.Add(btnOptLeft);
            subGPSOptions.Sticky.Add(btnOptOK);
            subGPSOptions.Sticky.Add(btnOptRight);
            ACtrls.ALabel lblGPSOptions = new ACtrls.ALabel();
            lblGPSOptions.Name = "lblGPSOptions";
            lblGPSOptions.Owner = this;
            lblGPSOptions.Rectangle = new Rectangle(7, 7, ACtrls.AScale.FullWidth() - 14, 30);
            lblGPSOptions.Text = Variables.Languages[14];

            lblGPSOptions.LangID = 14;

            subGPSOptions.Movable.Add(lblGPSOptions);
            chkGPS = new ACtrls.AChkBox();
            chkGPS.Name = "chkGPS";
            chkGPS.Owner = this;
            chkGPS.Top = subGPSOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkGPS.Text = Variables.Languages[15];
            chkGPS.LangID = 15;
            chkGPS.Checked = Variables.GPSOn;
            subGPSOptions.Movable.Add(chkGPS);
            // The driver combo's four items pair with LangIDs 16 to 19 by position. Its selection
            // comes straight from Variables.GPSDriver, and the change handler is attached only
            // after that assignment.
            cmbGPSOptions = new ACtrls.ACmbBox();
            cmbGPSOptions.Name = "cmbGPSOptions";
            cmbGPSOptions.Owner = this;
            cmbGPSOptions.Top = subGPSOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            cmbGPSOptions.Items.Add(Variables.Languages[16]);
            cmbGPSOptions.Items.Add(Variables.Languages[17]);
            cmbGPSOptions.Items.Add(Variables.Languages[18]);
            cmbGPSOptions.Items.Add(Variables.Languages[19]);

            cmbGPSOptions.LangIDs = new int[]{ 16, 17, 18, 19 };

            cmbGPSOptions.SelectedIndex = Variables.GPSDriver;
            cmbGPSOptions.SelectedIndexChanged += new ACtrls.ACmbBox.SelectedIndexChangedHandler(cmbGPSOptions_SelectedIndexChanged);
            subGPSOptions.Movable.Add(cmbGPSOptions);
            // The COM and baud rows start hidden. lblCOM and lblBaud are stacked through
            // GetNextMovableY, and each combo is then placed beside its label on the same row
            // instead of being stacked.
            lblCOM = new ACtrls.ALabel();
            lblCOM.Name = "lblCOM";
            lblCOM.Owner = this;
            lblCOM.Visible = false;
            lblCOM.Rectangle = new Rectangle(14, subGPSOptions.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() / 3, 44);
            lblCOM.Text = Variables.Languages[20];
            lblCOM.LangID = 20;
            lblCOM.VAlign = ACtrls.TextVAlignment.Middle;
            subGPSOptions.Movable.Add(lblCOM);
            lblBaud = new ACtrls.ALabel();
            lblBaud.Name = "lblBaud";
            lblBaud.Owner = this;
            lblBaud.Visible = false;
            lblBaud.Rectangle = new Rectangle(14, subGPSOptions.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() / 3, 44);
            lblBaud.Text = Variables.Languages[21];
            lblBaud.LangID = 21;
            lblBaud.VAlign = ACtrls.TextVAlignment.Middle;
            subGPSOptions.Movable.Add(lblBaud);
            cmbCOM = new ACtrls.ACmbBox();
            cmbCOM.Name = "cmbCOM";
            cmbCOM.Owner = this;
            cmbCOM.Visible = false;
            // Starts 2 rows right of lblCOM's right edge, shares its top and height, and takes the
            // rest of the width. With Ratio 1 and FullWidth 240, lblCOM ends at 14 + 80 = 94, so
            // the combo spans 96 to 240, which is 144 wide.
            cmbCOM.Rectangle = new Rectangle((lblCOM.Left + lblCOM.Width) / ACtrls.AScale.Ratio + 2, lblCOM.Top / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - (lblCOM.Left + lblCOM.Width) / ACtrls.AScale.Ratio - 2, lblCOM.Height / ACtrls.AScale.Ratio);
            // Adds 21 entries, COM0: through COM20:, and selects the one whose text equals
            // Variables.COMPort exactly. A stored value in another case or without the trailing
            // colon matches none, so no index is set here.
            for (int i = 0; i <= 20; i++)
            {
                cmbCOM.Items.Add(string.Format("COM{0}:", i.ToString()));
                if ((string)cmbCOM.Items[i] == Variables.COMPort)
                    cmbCOM.SelectedIndex = i;
            }
            subGPSOptions.Movable.Add(cmbCOM);
            cmbBaud = new ACtrls.ACmbBox();
            cmbBaud.Name = "cmbBaud";
            cmbBaud.Owner = this;
            cmbBaud.Visible = false;
            cmbBaud.Rectangle = new Rectangle((lblBaud.Left + lblBaud.Width) / ACtrls.AScale.Ratio + 2, lblBaud.Top / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - (lblBaud.Left + lblBaud.Width) / ACtrls.AScale.Ratio - 2, lblBaud.Height / ACtrls.AScale.Ratio);
            cmbBaud.Items.Add("1200");
            cmbBaud.Items.Add("2400");
            cmbBaud.Items.Add("4800");
            cmbBaud.Items.Add("9600");
            cmbBaud.Items.Add("19200");
            cmbBaud.Items.Add("38400");
            cmbBaud.Items.Add("57600");
            cmbBaud.Items.Add("115200");
            // ctr tracks the position in Items. The stored rate is compared as text, and the loop
            // stops at the first match; a rate outside the eight listed values leaves no selection
            // set here.
            int ctr = 0;
            foreach (string s in cmbBaud.Items)
            {
                if (s == Variables.Baudrate.ToString())
                {
                    cmbBaud.SelectedIndex = ctr;
                    break;
                }
                ctr++;
            }
            subGPSOptions.Movable.Add(cmbBaud);
            cmbBTDevices = new ACtrls.ACmbBox();
            // Takes the same Top as cmbCOM, so it occupies the COM row, and it starts hidden. It
            // holds at most the saved device name, which is added only when that name is not blank
            // after trimming.
            cmbBTDevices.Top = cmbCOM.Top / ACtrls.AScale.Ratio;
            cmbBTDevices.Owner = this;
            cmbBTDevices.Visible = false;
            if (Variables.BTName.Trim().Length > 0)
                cmbBTDevices.Items.Add(Variables.BTName);
            subGPSOptions.Movable.Add(cmbBTDevices);
            lblBTRefresh = new ACtrls.ALabel();
            // Full width, 5 rows below the device combo, also hidden at first. Its position is
            // read back from cmbBTDevices, so it must be created after that combo's Top is set.
            lblBTRefresh.Rectangle = new Rectangle(0, (cmbBTDevices.Top + cmbBTDevices.Height) / ACtrls.AScale.Ratio + 5, ACtrls.AScale.FullWidth(), 30);
            lblBTRefresh.HAlign = ACtrls.TextHAlignment.Center;
            lblBTRefresh.Owner = this;
            lblBTRefresh.Text = Variables.Languages[75];

            lblBTRefresh.LangID = 75;

            lblBTRefresh.Visible = false;
            lblBTRefresh.MouseUp += new ACtrls.AControl.MouseUpHandler(lblBTRefresh_MouseUp);

            subGPSOptions.Movable.Add(lblBTRefresh);
            pOptions.SubPages.Add(subGPSOptions);

            ACtrls.ASubPage subHWButtons = new ACtrls.ASubPage();
            subHWButtons.Name = "subHWButtons";
            subHWButtons.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);
            subHWButtons.Sticky.Add(btnOptCancel);
            subHWButtons.Sticky.Add(btnOptLeft);
            subHWButtons.Sticky.Add(btnOptOK);
            subHWButtons.Sticky.Add(btnOptRight);
            // Each hardware action gets a caption label followed by a value label. The value label
            // shows Languages[24] unless a button name is stored, in which case the stored name
            // replaces that text; the value labels are given no LangID.
            ACtrls.ALabel lblHWButtons = new ACtrls.ALabel();
            lblHWButtons.Owner = this;
            lblHWButtons.Rectangle = new Rectangle(7, 7, ACtrls.AScale.FullWidth() - 14, 30);
            lblHWButtons.Text = Variables.Languages[22];

            lblHWButtons.LangID = 22;

            subHWButtons.Movable.Add(lblHWButtons);
            ACtrls.ALabel lblHWBacklight = new ACtrls.ALabel();
            lblHWBacklight.Owner = this;
            lblHWBacklight.Rectangle = new Rectangle(7, subHWButtons.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - 14, 25);
            lblHWBacklight.Text = Variables.Languages[23];

            lblHWBacklight.LangID = 23;

            subHWButtons.Movable.Add(lblHWBacklight);
            lblHWBacklightA = new ACtrls.ALabel();
            lblHWBacklightA.Name = "lblHWBacklightA";
            lblHWBacklightA.Owner = this;
            lblHWBacklightA.Rectangle = new Rectangle(0, subHWButtons.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth(), 30);
            lblHWBacklightA.VAlign = ACtrls.TextVAlignment.Top;
            lblHWBacklightA.HAlign = ACtrls.TextHAlignment.Center;
            // origFnt keeps the base font, and fnt starts as a separate Clone of it, so changing
            // fnt leaves origFnt as it was.
            lblHWBacklightA.origFnt = new Font("Tahoma", 9F, FontStyle.Regular);
            lblHWBacklightA.fnt = (Font)lblHWBacklightA.origFnt.Clone();
            lblHWBacklightA.Text = Variables.Languages[24];
            lblHWBacklightA.MouseUp += new ACtrls.AControl.MouseUpHandler(lblHWBacklightA_MouseUp);
            if (Variables.ButtonBacklight.Length > 0)
                lblHWBacklightA.Text = Variables.ButtonBacklight;
            subHWButtons.Movable.Add(lblHWBacklightA);
            ACtrls.ALabel lblHWStart = new ACtrls.ALabel();
            lblHWStart.Owner = this;
            lblHWStart.Rectangle = new Rectangle(7, subHWButtons.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - 14, 25);
            lblHWStart.Text = Variables.Languages[25];

            lblHWStart.LangID = 25;

            subHWButtons.Movable.Add(lblHWStart);
            lblHWStartA = new ACtrls.ALabel();
            lblHWStartA.Name = "lblHWStartA";
            lblHWStartA.Owner = this;
            lblHWStartA.Rectangle = new Rectangle(0, subHWButtons.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth(), 30);
            lblHWStartA.VAlign = ACtrls.TextVAlignment.Top;
            lblHWStartA.HAlign = ACtrls.TextHAlignment.Center;
            lblHWStartA.origFnt = new Font("Tahoma", 9F, FontStyle.Regular);
            lblHWStartA.fnt = (Font)lblHWStartA.origFnt.Clone();
            lblHWStartA.Text = Variables.Languages[24];
            lblHWStartA.MouseUp += new ACtrls.AControl.MouseUpHandler(lblHWStartA_MouseUp);
            if (Variables.ButtonStartStop.Length > 0)
                lblHWStartA.Text = Variables.ButtonStartStop;
            subHWButtons.Movable.Add(lblHWStartA);
            ACtrls.ALabel lblHWSplit = new ACtrls.ALabel();
            lblHWSplit.Owner = this;
            lblHWSplit.Rectangle = new Rectangle(7, subHWButtons.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - 14, 25);
            lblHWSplit.Text = Variables.Languages[26];
            lblHWSplit.LangID = 26;
            subHWButtons.Movable.Add(lblHWSplit);
            lblHWSplitA = new ACtrls.ALabel();
            lblHWSplitA.Owner = this;
            lblHWSplitA.Name = "lblHWSplitA";
            lblHWSplitA.Rectangle = new Rectangle(0, subHWButtons.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth(), 30);
            lblHWSplitA.VAlign = ACtrls.TextVAlignment.Top;
            lblHWSplitA.HAlign = ACtrls.TextHAlignment.Center;
            lblHWSplitA.origFnt = new Font("Tahoma", 9F, FontStyle.Regular);
            lblHWSplitA.fnt = (Font)lblHWSplitA.origFnt.Clone();
            lblHWSplitA.Text = Variables.Languages[24];
            if (Variables.ButtonSplit.Length > 0)
                lblHWSplitA.Text = Variables.ButtonSplit;
            lblHWSplitA.MouseUp += new ACtrls.AControl.MouseUpHandler(lblHWSplitA_MouseUp);

            subHWButtons.Movable.Add(lblHWSplitA);
            chkHWBacklight = new ACtrls.AChkBox();
            chkHWBacklight.Owner = this;
            chkHWBacklight.Name = "chkHWBacklight";
            chkHWBacklight.Top = subHWButtons.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkHWBacklight.Text = Variables.Languages[27];

            chkHWBacklight.LangID = 27;

            chkHWBacklight.Checked = Variables.BacklightOffAfterKeyPress;
            subHWButtons.Movable.Add(chkHWBacklight);
            pOptions.SubPages.Add(subHWButtons);

            ACtrls.ASubPage subMiscOptions = new ACtrls.ASubPage();
            subMiscOptions.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);
            subMiscOptions.Sticky.Add(btnOptCancel);
            subMiscOptions.Sticky.Add(btnOptLeft);
            subMiscOptions.Sticky.Add(btnOptOK);
            subMiscOptions.Sticky.Add(btnOptRight);
            ACtrls.ALabel lblMiscOptions = new ACtrls.ALabel();
            lblMiscOptions.Name = "lblMiscOptions";
            lblMiscOptions.Owner = this;
            lblMiscOptions.Rectangle = new Rectangle(7, 7, ACtrls.AScale.FullWidth() - 14, 30);
            lblMiscOptions.Text = Variables.Languages[28];

            lblMiscOptions.LangID = 28;

            subMiscOptions.Movable.Add(lblMiscOptions);
            // The misc checkboxes mirror the backlight, haptic feedback and animation settings at
            // build time and stack one below another.
            chkBacklight = new ACtrls.AChkBox();
            chkBacklight.Name = "chkBacklight";
            chkBacklight.Owner = this;
            chkBacklight.Top = subMiscOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkBacklight.Text = Variables.Languages[29];
            chkBacklight.LangID = 29;
            chkBacklight.Checked = Variables.AlwaysOn;
            subMiscOptions.Movable.Add(chkBacklight);
            chkHaptic = new ACtrls.AChkBox();
            chkHaptic.Name = "chkHaptic";
            chkHaptic.Owner = this;
            chkHaptic.Top = subMiscOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkHaptic.Text = Variables.Languages[30];
            chkHaptic.LangID = 30;
            chkHaptic.Checked = Variables.HapticFeedback;
            subMiscOptions.Movable.Add(chkHaptic);
            chkAnimations = new ACtrls.AChkBox();
            chkAnimations.Name = "chkAnimations";
            chkAnimations.Owner = this;
            chkAnimations.Top = subMiscOptions.GetNextMovableY() / ACtrls.AScale.Ratio;
            chkAnimations.Text = Variables.Languages[31];
            chkAnimations.LangID = 31;
            chkAnimations.Checked = Variables.Animations;
            subMiscOptions.Movable.Add(chkAnimations);
            pOptions.SubPages.Add(subMiscOptions);

            ACtrls.ASubPage subLanguage = new ACtrls.ASubPage();
            subLanguage.Name = "subLanguage";
            subLanguage.MovableRect = new Rectangle(0, 0, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 40);
            subLanguage.Sticky.Add(btnOptCancel);
            subLanguage.Sticky.Add(btnOptLeft);
            subLanguage.Sticky.Add(btnOptOK);
            subLanguage.Sticky.Add(btnOptRight);
            ACtrls.ALabel lblLanguage = new ACtrls.ALabel();
            lblLanguage.Owner = this;
            lblLanguage.Rectangle = new Rectangle(7, 7, ACtrls.AScale.FullWidth() - 14, 30);
            lblLanguage.Text = Variables.Languages[59];
            lblLanguage.LangID = 59;
            subLanguage.Movable.Add(lblLanguage);
            cmbLanguage = new ACtrls.ACmbBox();
            cmbLanguage.Owner = this;
            cmbLanguage.Top = subLanguage.GetNextMovableY() / ACtrls.AScale.Ratio;
            // The combo items follow the order in which GetFiles returns the files. If the lang
            // folder under StartupPath is missing, GetFiles throws and OptionsLoaded stays false.
            string[] files = Directory.GetFiles(Functions.StartupPath + "\\lang\\");
            string LangName = "";
            string Credits = "";
            int idx = 0;
            int listedCount = 0;
            foreach (string filename in files)
            {
                // LangName and Credits are cleared for each file, so values read from one file
                // never carry into the next.
                LangName = "";
                Credits = "";
                // shortName is the file name with the folder prefix (and the '/' Mono puts after it)
                // removed, for example "de.txt".
                // Without ".txt" it becomes the language key compared with Variables.Language.
                string shortName = filename.Replace(Functions.StartupPath + "\\lang\\", "").TrimStart('/');

                // Only names whose second dot-separated part is exactly "txt" are read. "de.txt"
                // splits into "de" and "txt" and passes, "readme" has one part and is skipped,
                // "DE.TXT" fails on case, and "de.txt.old" passes because later parts are not
                // checked.
                string[] nameParts = shortName.Split('.');
                if (nameParts.Length > 1 && nameParts[1] == "txt")
                {
                    // The file is read with the system's default code page, and the reader is
                    // closed after the last line.
                    StreamReader reader = new StreamReader(filename, System.Text.Encoding.Default);
                    string line = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        // A line whose first '=' is at position 0 has an empty key and is skipped,
                        // as is any line without '='.
                        if (line.IndexOf('=') > 0)
                        {
                            // Each line with a key before an '=' is key=value; others are passed over.
                            // Only the text between the first and second '=' is taken, so a value
                            // that contains '=' is cut short.
                            string[] keyValue = line.Split('=');
                            // A later Creator or LanguageLocalName line overrides an earlier one.
                            // In Creator, the escape text \r\n is turned into a newline before \n
                            // is; in the other order, "\r\n" would leave a literal "\r" before the
                            // newline.
                            if (keyValue[0] == "Creator")
                                Credits = keyValue[1].Replace("\\r\\n", "\n").Replace("\\n", "\n");
                            if (keyValue[0] == "LanguageLocalName")
                                LangName = keyValue[1];
                        }
                    }
                    reader.Close();

                    // A file with no non-empty LanguageLocalName is not listed at all. Items,
                    // Languages and Translators are appended together, so one index selects a
                    // display name, its language key and its credits. A missing Creator is stored
                    // as "-none-" to keep the three in line.
                    if (LangName.Length > 0)
                    {
                        cmbLanguage.Items.Add(LangName);
                        // listedCount counts only listed files, so idx is an index into the combo
                        // items and not into files. If the current language is not found, idx stays
                        // 0 and the first listed file is selected.
                        if (shortName.Replace(".txt", "") == Variables.Language)
                            idx = listedCount;
                        listedCount++;
                        Languages.Add(shortName.Replace(".txt", ""));
                        if (Credits.Length > 0)
                            Translators.Add(Credits);
                        else
                            Translators.Add("-none-");
                    }
                }
            }
            // The selection is set before the change handler is attached. The handler is then
            // called directly further down, once lblTranslator exists.
            cmbLanguage.SelectedIndex = idx;
            cmbLanguage.SelectedIndexChanged += new ACtrls.ACmbBox.SelectedIndexChangedHandler(cmbLanguage_SelectedIndexChanged);
            subLanguage.Movable.Add(cmbLanguage);
            lblTranslator = new ACtrls.ALabel();
            lblTranslator.Owner = this;
            lblTranslator.Rectangle = new Rectangle(7, subLanguage.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - 14, 30);
            // The height stretches from the label's top to the bottom of the movable area, with
            // the difference divided by Ratio. With Ratio 2, a MovableRect height of 560 and Top
            // 200, the height is (560 - 200) / 2 = 180.
            lblTranslator.Height = (subLanguage.MovableRect.Height - lblTranslator.Top) / ACtrls.AScale.Ratio;
            lblTranslator.fnt = new Font("Tahoma", 10F, FontStyle.Regular);
            lblTranslator.HAlign = ACtrls.TextHAlignment.Center;
            lblTranslator.Text = "-none-";
            subLanguage.Movable.Add(lblTranslator);
            // Calls the language handler directly, with a new object as sender, so the initial
            // selection goes through the same code as a user change. It runs only after
            // lblTranslator has been created and added.
            cmbLanguage_SelectedIndexChanged(new object());
            pOptions.SubPages.Add(subLanguage);
            ACtrls.ASubPage subAbout = new ACtrls.ASubPage();
            subAbout.Name = "subAbout";
            // The about page's movable area starts 40 rows down and ends 40 rows above the bottom.
            // This leaves the top strip for the sticky logo and the bottom strip for the shared
            // buttons.
            subAbout.MovableRect = new Rectangle(0, 40, ACtrls.AScale.FullWidth(), ACtrls.AScale.FullHeight() - 80);
            subAbout.Sticky.Add(btnOptCancel);
            subAbout.Sticky.Add(btnOptLeft);
            subAbout.Sticky.Add(btnOptOK);
            subAbout.Sticky.Add(btnOptRight);
            ACtrls.AButton btnAboutIcon = new ACtrls.AButton();
            btnAboutIcon.Owner = this;
            btnAboutIcon.Image = ACtrls.ASkin.PNGFromEmbedded("GWatch.Gfx.logo.png");
            // Centered logo, 105 wide, starting at half the width minus 53 and kept in the top
            // strip as a sticky control; Cache is handed the form's Wallpaper.
            btnAboutIcon.Rectangle = new Rectangle(ACtrls.AScale.FullWidth() / 2 - 53, 7, 105, 30);
            btnAboutIcon.Cache(Wallpaper);
            subAbout.Sticky.Add(btnAboutIcon);
            ACtrls.ALabel lblAboutVersion = new ACtrls.ALabel();
            lblAboutVersion.Owner = this;
            lblAboutVersion.Rectangle = new Rectangle(7, subAbout.GetNextMovableY() / ACtrls.AScale.Ratio + 4, ACtrls.AScale.FullWidth() - 14, 30);
            lblAboutVersion.Text = string.Format("G-Watch v{0}", Variables.Version);
            subAbout.Movable.Add(lblAboutVersion);
            ACtrls.ALabel lblAboutText = new ACtrls.ALabel();
            lblAboutText.Owner = this;
            // The height leaves room below for the button strip and the 30-row label at the
            // bottom. It is FullHeight minus its own top, minus the button height divided by
            // Ratio, minus 30.
            lblAboutText.Rectangle = new Rectangle(7, subAbout.GetNextMovableY() / ACtrls.AScale.Ratio, ACtrls.AScale.FullWidth() - 14, ACtrls.AScale.FullHeight() - subAbout.GetNextMovableY() / ACtrls.AScale.Ratio - btnOptCancel.Height / ACtrls.AScale.Ratio - 30);
            lblAboutText.origFnt = new Font("Tahoma", 9F, FontStyle.Regular);
            lblAboutText.fnt = (Font)lblAboutText.origFnt.Clone();
            lblAboutText.Text = Variables.Languages[32];
            lblAboutText.LangID = 32;
            subAbout.Movable.Add(lblAboutText);
            ACtrls.ALabel lblAboutURL = new ACtrls.ALabel();
            lblAboutURL.Owner = this;
            // Sits in the last 30 rows of the movable area, whose end is MovableRect's top plus
            // height divided by Ratio. With FullHeight 320 at Ratio 1, the area ends at 40 + 240 =
            // 280, so the label spans 250 to 280.
            lblAboutURL.Rectangle = new Rectangle(7, (subAbout.MovableRect.Top + subAbout.MovableRect.Height) / ACtrls.AScale.Ratio - 30, ACtrls.AScale.FullWidth() - 14, 30);
            lblAboutURL.origFnt = new Font("Tahoma", 9F, FontStyle.Bold | FontStyle.Underline);
            lblAboutURL.fnt = (Font)lblAboutURL.origFnt.Clone();
            lblAboutURL.Text = "www.watchmaker.example";
            lblAboutURL.HAlign = ACtrls.TextHAlignment.Center;
            lblAboutURL.VAlign = ACtrls.TextVAlignment.Middle;
            lblAboutURL.MouseUp += new ACtrls.AControl.MouseUpHandler(lblAboutURL_MouseUp);
            subAbout.Movable.Add(lblAboutURL);
            pOptions.SubPages.Add(subAbout);
            // The options page is registered with frmM only after all eight sub pages are built.
            // OptionsLoaded is set last, so any later call returns at the top.
            frmM.Pages.Add(pOptions);
            OptionsLoaded = true;
        }
        #endregion Options
    }
}
