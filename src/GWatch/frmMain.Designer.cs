using System;
using System.Windows.Forms;

namespace GWatch
{
    public partial class frmMain : Form
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer components only when called from Dispose(), not from the
        /// finalizer. The base form is disposed in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.tmrInvalidate = new System.Windows.Forms.Timer();
            this.sip = new Microsoft.WindowsCE.Forms.InputPanel();
            this.txtInput = new System.Windows.Forms.TextBox();
            this.tmrUpDown = new System.Windows.Forms.Timer();
            this.tmrSystemIdleTimer = new System.Windows.Forms.Timer();
            this.tmrCountdown = new System.Windows.Forms.Timer();
            this.tmrCTUpDown = new System.Windows.Forms.Timer();
            this.tmrUpdate = new System.Windows.Forms.Timer();

            this.SuspendLayout();
            // 
            // tmrInvalidate
            // 
            this.tmrInvalidate.Interval = 60;
            this.tmrInvalidate.Tick += new System.EventHandler(this.tmrInvalidate_Tick);
            // 
            // sip
            // 
            this.sip.EnabledChanged += new System.EventHandler(this.sip_EnabledChanged);
            // 
            // txtInput
            // 
            this.txtInput.Location = new System.Drawing.Point(0, -100);
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(100, 21);
            this.txtInput.TabIndex = 0;
            this.txtInput.TextChanged += new System.EventHandler(this.txtInput_TextChanged);
            this.txtInput.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtInput_KeyUp);
            this.txtInput.LostFocus += new System.EventHandler(this.txtInput_LostFocus);
            // 
            // tmrUpDown
            // 
            this.tmrUpDown.Interval = 800;
            this.tmrUpDown.Tick += new System.EventHandler(this.tmrUpDown_Tick);
            // 
            // tmrSystemIdleTimer
            // 
            this.tmrSystemIdleTimer.Enabled = true;
            this.tmrSystemIdleTimer.Interval = 10000;
            this.tmrSystemIdleTimer.Tick += new System.EventHandler(this.tmrSystemIdleTimer_Tick);
            // 
            // tmrCountdown
            // 
            this.tmrCountdown.Interval = 1000;
            this.tmrCountdown.Tick += new System.EventHandler(this.tmrCountdown_Tick);
            // 
            // tmrCTUpDown
            // 
            this.tmrCTUpDown.Interval = 800;
            this.tmrCTUpDown.Tick += new System.EventHandler(this.tmrCTUpDown_Tick);
            // 
            // tmrUpdate
            // 
            this.tmrUpdate.Interval = 2000;
            this.tmrUpdate.Tick += new System.EventHandler(this.tmrUpdate_Tick);

            // 
            // frmMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.txtInput);
            this.Name = "frmMain";
            this.Text = "G-Watch";
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseMove);

            this.ResumeLayout(false);
        }


        #endregion

        private System.Windows.Forms.Timer tmrInvalidate;
        private Microsoft.WindowsCE.Forms.InputPanel sip;
        private System.Windows.Forms.TextBox txtInput;
        private System.Windows.Forms.Timer tmrUpDown;
        private System.Windows.Forms.Timer tmrSystemIdleTimer;
        private System.Windows.Forms.Timer tmrCountdown;
        private System.Windows.Forms.Timer tmrCTUpDown;
        private System.Windows.Forms.Timer tmrUpdate;

        private System.Drawing.Bitmap Wallpaper;
        private System.Drawing.Bitmap myBackBuffer;
        private System.Drawing.Graphics myBackBufferGraphics;
        private ACtrls.AForm frmM;
        private bool IsInMovable = false;
        private System.Drawing.Point IsInMovablePoint = new System.Drawing.Point(0, 0);
        private bool IsMoving = false;
        private System.Threading.Thread RestoreMovable;
        private System.Drawing.Rectangle ToPaint;
        private System.Drawing.Point SlideStart = new System.Drawing.Point(0, 0);
        private System.Drawing.Point SlideEnd = new System.Drawing.Point(0, 0);
        private bool FadeOut = false;
        private int FadeOutLeft = 0;
        private int FadeOutSpeed = 1;
        private int BlendCount = 0;
        private ACtrls.AFadeDirection FadeDirection;
        private System.Drawing.Bitmap FadeOutImage;
        private System.Drawing.Bitmap FadeInImage;

        private int PageAfterFade;
        private int SubPageAfterFade;
        private int PageAfterGPS;
        private bool PlayAfterFade = false;
        private int PageAfterMenu;
        private int SubPageAfterMenu;
        private System.Threading.Thread preThr;

        private ACtrls.AControl MouseDownCtrl;
        private ACtrls.ANumeric ANmrMouseDown;

        static bool ThreadScroll = false;
        static bool ThreadScrollOld = false;

        //GPS
        private decimal GPSInactivityCount = 10;
        private bool GPSActive = false;

        private MyGPSPosition LastPosition = null;
        private MyGPSPosition LastSpeedPosition = null;
        private MyGPSPosition GCPosition = new MyGPSPosition();
        private long LastSpeedUpdate = 0;
        private long LastGCSpeedUpdate = 0;
        private long LastPositionUpdate = 0;

        public decimal AllDistance = 0;

        private WriteEngine Writer;

        private bool AssignSplit;
        private bool AssignStartStop;
        private bool AssignBacklight;
        private bool MenuLoaded;
        private bool GPSLoaded;
        private bool StopwatchLoaded;
        private bool CountdownLoaded;
        private bool OptionsLoaded;
        private bool SessionsLoaded;
        private bool GeocachingLoaded;

        private int StopwatchCurrent;
        private int CountdownCurrent;
        private frmSplash m_Splash;

        private PowerClass pwClass = null;

        public System.Collections.ArrayList StopwatchArrayList = new System.Collections.ArrayList();
        public System.Collections.ArrayList CountdownArrayList = new System.Collections.ArrayList();

        private bool CTSecUp = false;
        private bool CTSecDown = false;
        private bool CTMinUp = false;
        private bool CTMinDown = false;
        private bool CTHourUp = false;
        private bool CTHourDown = false;

        private System.Collections.ArrayList Translators = new System.Collections.ArrayList();
        private System.Collections.ArrayList Languages = new System.Collections.ArrayList();
        private IntPtr PtrAlwaysOne = IntPtr.Zero;

        private Microsoft.WindowsCE.Forms.HardwareButton[] hwb = new Microsoft.WindowsCE.Forms.HardwareButton[7];

        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SystemIdleTimerReset", SetLastError = true)]
        private extern static void SystemIdleTimerReset();

        #region Options

        private System.Collections.ArrayList BTAdresses = new System.Collections.ArrayList();

        #endregion

        #region Geocaching
        private System.Collections.ArrayList GCArrayList = new System.Collections.ArrayList();
        private System.Collections.ArrayList GCPureArrayList = new System.Collections.ArrayList();

        #endregion

        #region Variables

        private ACtrls.AButton btnGPS_on;
        private ACtrls.AButton btnGPS_off;
        private ACtrls.AButton btnGPS_search;

        private ACtrls.AButton btnGCGPS_on;
        private ACtrls.AButton btnGCGPS_off;
        private ACtrls.AButton btnGCGPS_search;

        private ACtrls.AButton btnCSV;
        private ACtrls.AButton btnKML;
        private ACtrls.AButton btnDelete;
        private ACtrls.AButton btnGPX;

        private ACtrls.ASubPage sSWOverview;
        private ACtrls.ASubPage sCTOverview;
        private ACtrls.ASubPage sStopWatch;
        private ACtrls.ASubPage sCountDown;
        private ACtrls.ASubPage sGeocaching;

        private ACtrls.ALabel lblActiveStopwatch;
        private ACtrls.ALabel lblTime;
        private ACtrls.ALabel lblActiveCT;
        private ACtrls.ALabel lblCTTime;

        private ACtrls.ALabel lblSpeed;
        private ACtrls.ALabel lblAltitude;
        private ACtrls.ALabel lblAlt;
        private ACtrls.ALabel lblDistance;

        private ACtrls.ALabel lblHWBacklightA;
        private ACtrls.ALabel lblHWStartA;
        private ACtrls.ALabel lblHWSplitA;
        private ACtrls.ALabel lblSessRename;
        private ACtrls.ALabel lblExport;

        private ACtrls.ATxtBox txtSessRename;

        private ACtrls.AButton btnSessRenameCancel;
        private ACtrls.AButton btnSessRenameOK;
        private ACtrls.AButton btnSessionCancel;
        private ACtrls.AButton btnSessionOK;


        #endregion

        #region Language

        private ACtrls.ACmbBox cmbAutoSplit;
        private ACtrls.ALabel lblTranslator;
        private ACtrls.ACmbBox cmbCOM;
        private ACtrls.ACmbBox cmbBaud;
        private ACtrls.ACmbBox cmbGPSOptions;
        private ACtrls.ACmbBox cmbBTDevices;
        private ACtrls.ACmbBox cmbLanguage;
        private ACtrls.ACmbBox cmbMonth;
        private ACtrls.ACmbBox cmbYear;
        private ACtrls.ACmbBox cmbSessions;

        private ACtrls.ANumeric nmrAutoSplit;

        private ACtrls.ALabel lblCTSoundfile;
        private ACtrls.ALabel lblCOM;
        private ACtrls.ALabel lblBaud;
        private ACtrls.ALabel lblBTRefresh;

        private ACtrls.AChkBox chkAnimations;
        private ACtrls.AChkBox chkGCSave;
        private ACtrls.AChkBox chkHWBacklight;
        private ACtrls.AChkBox chkBacklight;
        private ACtrls.AChkBox chkHaptic;
        private ACtrls.AChkBox chkGPS;
        private ACtrls.AChkBox chkCTVibrate;
        private ACtrls.AChkBox chkLaptime;
        private ACtrls.AChkBox chkMetric;
        private ACtrls.AChkBox chkCTSoundPlay;

        private ACtrls.ACmbBox cmbGCCoors;
        private ACtrls.ALabel lblGCEnter;
        private ACtrls.ALabel lblGCEnterTitle;
        private ACtrls.ALabel lblGCEnterLong;
        private ACtrls.ALabel lblGCEnterLat;
        private ACtrls.ALabel lblGCDistance;
        private ACtrls.ALabel lblGCSpeed;
        private ACtrls.ALabel lblGCCurPos;
        private ACtrls.ALabel lblGCAlt;
        private ACtrls.ATxtBox txtGCLong;
        private ACtrls.ATxtBox txtGCLat;
        private ACtrls.ATxtBox txtGCTitle;
        private ACtrls.AButton btnGCOK;
        private ACtrls.AButton btnGCCancel;
        private ACtrls.AButton btnGCDelete;
        private ACompass cmpGC;
        private ACtrls.ALabel lblGPSstatus;

        #endregion

        private ACtrls.AControl FocusedControl = null;

        #region GPS
        private ACtrls.ALabel lblLongitude;
        private ACtrls.ALabel lblLatitude;
        private ACtrls.ALabel lblValidSats;
        private ACtrls.ALabel lblHDOP;
        private ACtrls.ALabel lblVDOP;
        private ACtrls.ALabel lblPDOP;
        #endregion

        #region Stopwatch
        private ACtrls.APage pMenu;
        private AStartStop btnCTStart;
        private AStartStop btnCTStop;
        private AStartStop btnSplit;
        private AStartStop btnStart;
        private AStartStop btnStop;
        private AStartStop btnResume;
        private AStartStop btnReset;
        #endregion

        #region Maethoden

        public frmMain()
        {
            m_Splash = new frmSplash();
            m_Splash.Owner = this;
            m_Splash.Show();

            // Pumps messages so the splash screen can paint before the slow option and skin
            // loading starts.
            Application.DoEvents();

            StopWatch.HighPerformance = new HiPerfTimer();
            Functions.LoadOptions();
            // The zero check stops a second backlight power requirement from being registered, so
            // only one handle is ever held in PtrAlwaysOne. "BKL1:" is held at D0 (full power) for
            // as long as that handle is kept.
            if (Variables.AlwaysOn && PtrAlwaysOne == IntPtr.Zero) { PtrAlwaysOne = Functions.SetPowerRequirement("BKL1:", Functions.CEDevicePowerState.D0, Functions.POWER_NAME, IntPtr.Zero, 0); }

            // A missing sound file is reported but is not fatal. The player is simply left without
            // that song.
            if (System.IO.File.Exists(Variables.CSound))
                Variables.SndPlayer.AddSong(Variables.CSound);
            else
                MessageBox.Show(String.Format("Can't find sound file: {0}", Variables.CSound), "G-Watch");

            // Volume is forced to 100 whether or not a song was added.
            Variables.SndPlayer.NewVolume(100);

            pwClass = new PowerClass();
            pwClass.OnPowerChange += new PowerClass.PowerChangeDelegate(pwClass_OnPowerChange);

            // The hardware buttons are bound to this form before InitializeComponent runs. Any
            // failure during binding is swallowed inside HBConfig.
            HBConfig();
            InitializeComponent();
            // txtInput sits off-screen at y = -100 and only exists to take keyboard input. It gets
            // focus so key events reach its handlers.
            txtInput.Focus();

            // The wallpaper path is built from StartupPath, so Functions.StartupPath must be valid
            // before this line. The skin scale ratio is set right after loading the wallpaper.
            Wallpaper = ACtrls.ASkin.InitWallpaper(Functions.StartupPath + @"\skins\default\wallpaper.jpg");
            ACtrls.AScale.SetRatio();
            ACtrls.ASkin.Skin = "default";
            ACtrls.ASkin.StartupPath = Functions.StartupPath;
            // frmM must exist before any Init method or PageID call below, because they all work
            // on it.
            frmM = new ACtrls.AForm();
            String start = "Stopwatch";
            // If the registry key is missing, start stays "Stopwatch". If the stored value matches
            // none of the three names below, no page is initialised and CurPage keeps the AForm
            // default.
            Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch", false);
            if (regkey != null)
            {
                start = (String) regkey.GetValue("LastScreen", "Stopwatch");
                regkey.Close();
            }
            if (start == "Stopwatch")
            {
                InitStopwatch();
                frmM.CurPage = frmM.PageID("pStopWatch");
            }
            else if (start == "Countdown")
            {
                InitCountdown();
                frmM.CurPage = frmM.PageID("pCountDown");
            }
            else if (start == "Geocaching")
            {
                InitGeocaching();
                frmM.CurPage = frmM.PageID("pGeocaching");
            }
            // Whichever page was picked, it always opens on its first subpage.
            frmM.CurrentPage.CurSPage = 0;

            // Seeds the repaint area from the subpage just chosen, so this must run after CurPage
            // and CurSPage are set.
            ToPaint = frmM.CurrentSubpage.MovableRect;

            // Replaces the 60 ms interval set in InitializeComponent with the configured refresh
            // rate. It is applied before the timer is enabled.
            tmrInvalidate.Interval = Variables.RefreshRate;
            tmrInvalidate.Enabled = true;
            tmrUpdate.Enabled = true;
            // tmrSystemIdleTimer is already enabled by InitializeComponent. These three timers
            // start only now, once the start page exists.
            tmrCountdown.Enabled = true;

            if (m_Splash != null)
            {
                this.Enabled = true;
                this.Visible = true;
                m_Splash.Close();
            }

            // Lets the main form paint after the splash closes, before the preload thread starts
            // competing for time.
            Application.DoEvents();
            // PreloadMenu runs on a separate thread so the menu is built after the first screen is
            // already usable.
            preThr = new System.Threading.Thread(new System.Threading.ThreadStart(PreloadMenu));
            preThr.Start();
        }

        private void pwClass_OnPowerChange(PowerClass.PowerMode newMode)
        {
            // When AlwaysOn is set, the display is always treated as on and the incoming mode is
            // ignored.
            if (Variables.AlwaysOn) { Variables.IsDisplayOff = false; return; }
            // Only the power-off, idle and backlight-idle-off modes mark the display as off. Any
            // other mode leaves the flag as it was.
            if ((newMode == PowerClass.PowerMode.PowerOff) || (newMode == PowerClass.PowerMode.PowerIdle) || (newMode == PowerClass.PowerMode.PowerBacklightIdleOff)) Variables.IsDisplayOff = true;
            // The flag is cleared only by PowerOn or PowerButtonOn, and only if it was already
            // set. Modes outside both lists never change it.
            if (Variables.IsDisplayOff) if ((newMode == PowerClass.PowerMode.PowerOn) || (newMode == PowerClass.PowerMode.PowerButtonOn)) Variables.IsDisplayOff = false;
        }

        private void HBConfig()
        {
            // A failure on any button is swallowed by the empty catch. Every button after the
            // failing one stays null, and startup carries on.
            try
            {
                // Slot 0 of the seven-entry hwb array is never filled, so only indexes 1 to 6 hold
                // buttons.
                hwb[1] = new Microsoft.WindowsCE.Forms.HardwareButton();
                hwb[1].AssociatedControl = this;
                hwb[1].HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey1;

                hwb[2] = new Microsoft.WindowsCE.Forms.HardwareButton();
                hwb[2].AssociatedControl = this;
                hwb[2].HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey2;

                hwb[3] = new Microsoft.WindowsCE.Forms.HardwareButton();
                hwb[3].AssociatedControl = this;
                hwb[3].HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey3;

                hwb[4] = new Microsoft.WindowsCE.Forms.HardwareButton();
                hwb[4].AssociatedControl = this;
                hwb[4].HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey4;

                hwb[5] = new Microsoft.WindowsCE.Forms.HardwareButton();
                hwb[5].AssociatedControl = this;
                hwb[5].HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey5;

                hwb[6] = new Microsoft.WindowsCE.Forms.HardwareButton();
                hwb[6].AssociatedControl = this;
                hwb[6].HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey6;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the first checked entry is used, and only when Save is true. An empty list or Save
        /// = false leaves the label unchanged, but the form still repaints.
        /// </summary>
        public void OpenReturn(System.Collections.ArrayList Checked, bool Save)
        {
            if (Checked.Count > 0) { if (Save) lblCTSoundfile.Text = (string)Checked[0]; };
            this.Invalidate();
        }

        #endregion
    }
}
