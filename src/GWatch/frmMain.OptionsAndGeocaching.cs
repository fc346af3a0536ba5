/*
 * Handles the options page and the geocaching page of the main form. The option handlers adjust
 * controls while the user edits. btnOptOK_MouseUp then copies every control value into the shared
 * Variables settings, restarts the GPS only when a GPS-related value changed, reloads language
 * text if needed, saves the options and fades back to the page named "pMenu". Geocaching keeps
 * three parallel lists in step: GCArrayList holds converted "lat|lon" strings, GCPureArrayList
 * holds the text as typed, and cmbGCCoors holds the names. Combo entry 0 is a placeholder, so
 * combo entry i matches list index i - 1. InitGeocaching builds the page once and then calls
 * LoadGCPositions, and each add, edit or delete writes the lists back through SaveGCPositions;
 * every page change is requested by setting PageAfterFade and SubPageAfterFade before calling
 * DoFadeOut.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ACtrls;

using Microsoft.WindowsMobile.SharedSource.Bluetooth;

namespace GWatch
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Rebuilds the list of paired Bluetooth devices. BTAdresses and cmbBTDevices are filled in
        /// the same order, so a combo index also indexes the address list, and btnOptOK_MouseUp
        /// relies on that. The method is also called directly from
        /// cmbGPSOptions_SelectedIndexChanged when the Bluetooth driver is chosen.
        /// </summary>
        private void lblBTRefresh_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            cmbBTDevices.Items.Clear();
            BTAdresses.Clear();

            if (Variables.BT == null)
            {
                // The radio object is created only on first use and then kept in Variables.BT,
                // where btnOptOK_MouseUp checks for it before creating one itself.
                Variables.BT = new BluetoothRadio();
            }

            if (Variables.BT.BluetoothRadioMode == BluetoothRadioMode.Off)
            {
                // Only a radio that was off is switched on, and DisableBTAfterExit records that
                // this code turned it on; a radio that was already on is left as it is.
                Variables.BT.BluetoothRadioMode = BluetoothRadioMode.On;
                Variables.DisableBTAfterExit = true;
            }

            int counter = 0;
            int selIndex = -1;
            
            foreach (BluetoothDevice btd in Variables.BT.PairedDevices)
            {
                counter++;
                // BitConverter.ToString writes the address bytes as hyphen-separated hex pairs, so
                // bytes {0x00, 0x1A} become "00-1A". Variables.BTAddress is stored in this same
                // form, which lets the plain string comparison below work.
                BTAdresses.Add(BitConverter.ToString(btd.Address));
                cmbBTDevices.Items.Add(btd.Name);

                // A saved device counts as found only when both address and name match. counter
                // has already been incremented, so counter - 1 is the zero-based index of this
                // device; with three devices and a match on the second, selIndex becomes 1.
                if (Variables.BTAddress == BitConverter.ToString(btd.Address) && Variables.BTName == btd.Name)
                {
                    selIndex = counter - 1;
                }
            }

            // When devices exist but none matches, the first one is selected; when the saved
            // device is found, it is selected. With no paired devices nothing is selected and only
            // a message is shown.
            if (counter > 0 && selIndex == -1)
            {
                cmbBTDevices.SelectedIndex = 0;
            }
            else if (counter > 0 && selIndex > -1)
            {
                cmbBTDevices.SelectedIndex = selIndex;
            }
            else if (counter < 1)
            {
                MessageBox.Show(Variables.Languages[76], "G-Watch");
            }
        }

        /// <summary>
        /// When the unit at index 6 is chosen, the interval is capped at 1. A larger value such as
        /// 5 is lowered to 1, and a value of 1 or less is kept.
        /// </summary>
        private void cmbAutoSplit_SelectedIndexChanged(object sender)
        {
            if (cmbAutoSplit.SelectedIndex == 6)
            {
                if (nmrAutoSplit.Value > 1)
                {
                    nmrAutoSplit.Value = 1;
                }
            }
        }

        private void cmbLanguage_SelectedIndexChanged(object sender)
        {
            // Translators is read with the language combo's index, so its order must match
            // cmbLanguage's items and the Languages list used by btnOptOK_MouseUp.
            lblTranslator.Text = (string)Translators[cmbLanguage.SelectedIndex];
            try
            {
                // Only the translator label's area is redrawn. Its top is shifted by
                // AForm.MouseMoveTop before invalidating, and any exception from the redraw
                // request is ignored.
                this.Invalidate(new Rectangle(lblTranslator.Left, lblTranslator.Top + AForm.MouseMoveTop, lblTranslator.Width, lblTranslator.Height));
            }
            catch { }
        }

        private void lblHWStartA_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Toggles the assignment mode. While AssignStartStop is true the label shows
            // Languages[58], otherwise Languages[24]. btnOptOK_MouseUp saves both of these texts
            // as an empty button, so only a different label text is stored as the assigned key.
            if (AssignStartStop == true)
            {
                lblHWStartA.Text = Variables.Languages[24];
                AssignStartStop = false;
            }
            else
            {
                lblHWStartA.Text = Variables.Languages[58];
                AssignStartStop = true;
            }
        }

        private void lblHWBacklightA_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Same toggle as the start/stop label, but driven by AssignBacklight; either
            // placeholder text is saved as no backlight button.
            if (AssignBacklight == true)
            {
                lblHWBacklightA.Text = Variables.Languages[24];
                AssignBacklight = false;
            }
            else
            {
                lblHWBacklightA.Text = Variables.Languages[58];
                AssignBacklight = true;
            }
        }

        private void lblHWSplitA_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Same toggle again, driven by AssignSplit; either placeholder text is saved as no
            // split button.
            if (AssignSplit == true)
            {
                lblHWSplitA.Text = Variables.Languages[24];
                AssignSplit = false;
            }
            else
            {
                lblHWSplitA.Text = Variables.Languages[58];
                AssignSplit = true;
            }
        }

        private void lblCTSoundfile_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Opens the file picker restricted to the four audio extensions. It is shown without
            // blocking, with this form as owner, so nothing is read back here; btnOptOK_MouseUp
            // later takes the path from lblCTSoundfile.Text.
            frmOpen sform = new frmOpen();
            
            sform.MyMother(this, new string[] {"mp3", "wma", "wav", "ogg"}, false, false, false);
            sform.Owner = this;
            sform.Show();
        }

        private void lblAboutURL_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
            // Shell execution is requested so the opener program is found through the system
            // rather than by a full path.
            psi.UseShellExecute = true;

            // Mono's shell execute does not hand a URL on to the desktop, so its opener is started
            // with the address.
            psi.FileName = "xdg-open";
            psi.Arguments = "http://www.syvarel.de";
            System.Diagnostics.Process.Start(psi);
        }

        private void cmbGPSOptions_SelectedIndexChanged(object sender)
        {
            // Index 0 hides all connection controls. Indexes 1 and 2 both show the serial port and
            // baud choices. Index 3 shows the Bluetooth device list, and btnOptOK_MouseUp treats
            // that same index as the Bluetooth driver.
            if (cmbGPSOptions.SelectedIndex == 0)
            {
                lblCOM.Visible = false;
                lblBaud.Visible = false;
                cmbBaud.Visible = false;
                cmbCOM.Visible = false;
                lblBTRefresh.Visible = false;
                cmbBTDevices.Visible = false;
            }
            else if (cmbGPSOptions.SelectedIndex == 1)
            {
                lblCOM.Visible = true;
                lblBaud.Visible = true;
                cmbBaud.Visible = true;
                cmbCOM.Visible = true;
                lblBTRefresh.Visible = false;
                cmbBTDevices.Visible = false;
            }
            else if (cmbGPSOptions.SelectedIndex == 2)
            {
                lblCOM.Visible = true;
                lblBaud.Visible = true;
                cmbBaud.Visible = true;
                cmbCOM.Visible = true;
                lblBTRefresh.Visible = false;
                cmbBTDevices.Visible = false;
            }
            else if (cmbGPSOptions.SelectedIndex == 3)
            {
                lblCOM.Visible = false;
                lblBaud.Visible = false;
                cmbBaud.Visible = false;
                cmbCOM.Visible = false;
                lblBTRefresh.Visible = true;
                cmbBTDevices.Visible = true;
                // Fills the device list as soon as Bluetooth is chosen. The sender and mouse
                // arguments are placeholders, because the refresh handler does not read them.
                lblBTRefresh_MouseUp(new Object(), new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0), true);
            }
        }

        private void btnOptRight_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Moves to the next sub page of the current page and wraps from the last to the first:
            // with three sub pages, sub page 2 goes to 0. The fade is limited to the movable
            // rectangle of sub page 0.
            PageAfterFade = frmM.CurPage;
            APage actPage = (APage)frmM.Pages[frmM.CurPage];
            SubPageAfterFade = actPage.CurSPage + 1;
            if (SubPageAfterFade > actPage.SubPages.Count - 1)
            {
                SubPageAfterFade = 0;
            }
            DoFadeOut(AFadeDirection.RightToLeft, ((ASubPage)actPage.SubPages[0]).MovableRect);
        }

        private void btnOptOK_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Save options

            Variables.Animations = chkAnimations.Checked;
            Variables.BacklightOffAfterKeyPress = chkHWBacklight.Checked;

            Variables.ButtonBacklight = lblHWBacklightA.Text;
            // A label that still shows either placeholder text means no button is assigned, and
            // this is stored as an empty string. The same rule applies to the split and start/stop
            // labels below.
            if (Variables.ButtonBacklight == Variables.Languages[24] || Variables.ButtonBacklight == Variables.Languages[58])
            {
                Variables.ButtonBacklight = "";
            }

            Variables.ButtonSplit = lblHWSplitA.Text;
            if (Variables.ButtonSplit == Variables.Languages[24] || Variables.ButtonSplit == Variables.Languages[58])
            {
                Variables.ButtonSplit = "";
            }

            Variables.ButtonStartStop = lblHWStartA.Text;
            if (Variables.ButtonStartStop == Variables.Languages[24] || Variables.ButtonStartStop == Variables.Languages[58])
            {
                Variables.ButtonStartStop = "";
            }

            Variables.HapticFeedback = chkHaptic.Checked;
            // The haptic switch takes effect at once, not only after the next start.
            AHaptic.Enabled = Variables.HapticFeedback;
            Variables.LapTime = chkLaptime.Checked;
            Variables.AlwaysOn = chkBacklight.Checked;

            // PtrAlwaysOne holds the power requirement handle, and IntPtr.Zero means none is held.
            // A requirement for full power (D0) on the device "BKL1:" is requested only when none
            // is held, and released only when one is held, so at most one is held at a time.
            if (Variables.AlwaysOn == true && PtrAlwaysOne == IntPtr.Zero)
            {
                PtrAlwaysOne = Functions.SetPowerRequirement("BKL1:", Functions.CEDevicePowerState.D0, Functions.POWER_NAME, IntPtr.Zero, 0);
            }
            else if (Variables.AlwaysOn == false && PtrAlwaysOne != IntPtr.Zero)
            {
                Functions.ReleasePowerRequirement(PtrAlwaysOne);
                PtrAlwaysOne = IntPtr.Zero;
            }

            Variables.CSound = lblCTSoundfile.Text;
            // The player list is cleared and then gets the chosen file only if it exists. A
            // missing file leaves the list empty and shows a message, but the path is still kept
            // in Variables.CSound.
            Variables.SndPlayer.ClearList();
            if (System.IO.File.Exists(Variables.CSound))
            {
                Variables.SndPlayer.AddSong(Variables.CSound);
            }
            else
            {
                MessageBox.Show(String.Format("Can't find sound file: {0}", Variables.CSound), "G-Watch");
            }
            // The volume is reset to 100 on every save.
            Variables.SndPlayer.NewVolume(100);

            Variables.CSoundPlay = chkCTSoundPlay.Checked;
            Variables.CVibrate = chkCTVibrate.Checked;
            Variables.AutoSplitInt = nmrAutoSplit.Value;
            Variables.AutoSplitUnit = cmbAutoSplit.SelectedIndex;
            Variables.MetricUnits = chkMetric.Checked;
            // SaveGCPositions runs only when the flag changes. When the flag is turned off,
            // SaveGCPositions deletes all stored values and writes none, so the saved targets are
            // cleared.
            if (Variables.GCSave != chkGCSave.Checked)
            {
                Variables.GCSave = chkGCSave.Checked;
                SaveGCPositions();
            }
            
            bool GPSChanged = false;
            
            // GPSChanged must be computed before the new values are written below; a comparison
            // made afterwards would always find them equal.
            if (Variables.Baudrate != Convert.ToInt32((string)cmbBaud.Items[cmbBaud.SelectedIndex]) || Variables.COMPort != (string)cmbCOM.Items[cmbCOM.SelectedIndex] || Variables.GPSOn != chkGPS.Checked || Variables.GPSDriver != cmbGPSOptions.SelectedIndex)
            {
                GPSChanged = true;
            }
            
            Variables.Baudrate = Convert.ToInt32((string)cmbBaud.Items[cmbBaud.SelectedIndex]);
            Variables.COMPort = (string)cmbCOM.Items[cmbCOM.SelectedIndex];
            Variables.GPSOn = chkGPS.Checked;
            Variables.GPSDriver = cmbGPSOptions.SelectedIndex;
            // If Bluetooth is chosen but no paired device was listed, the settings and controls
            // fall back to driver 0 with the GPS off. GPSChanged is forced so that a running GPS
            // is still disposed.
            if (Variables.GPSDriver == 3 && BTAdresses.Count < 1)
            {
                Variables.GPSOn = false;
                Variables.GPSDriver = 0;
                chkGPS.Checked = false;
                cmbGPSOptions.SelectedIndex = 0;
                GPSChanged = true;
            }
            else if (Variables.GPSDriver == 3)
            {
                // Another paired device needs the running GPS restarted as well.
                if (Variables.BTAddress != (string)BTAdresses[cmbBTDevices.SelectedIndex])
                    GPSChanged = true;
                // Address and name are taken with the same combo index, which works because
                // lblBTRefresh_MouseUp fills both lists in the same order.
                Variables.BTAddress = (string)BTAdresses[cmbBTDevices.SelectedIndex];
                Variables.BTName = (string)cmbBTDevices.Items[cmbBTDevices.SelectedIndex];
            }
            
            if (GPSChanged)
            {
                // On any GPS change the old instance is disposed first. With the GPS turned off,
                // that is the only step, so the GPS just stops.
                if (Variables.gps != null)
                {
                    Variables.gps.Dispose();
                    Variables.gps = null;
                }

                // The radio is created here only if the device list was never refreshed. As in
                // lblBTRefresh_MouseUp, switching it on is recorded in DisableBTAfterExit.
                if (Variables.GPSOn && Variables.GPSDriver == 3 && Variables.BT == null)
                {
                    Variables.BT = new BluetoothRadio();
                    if(Variables.BT.BluetoothRadioMode == BluetoothRadioMode.Off)
                    {
                        Variables.BT.BluetoothRadioMode = BluetoothRadioMode.On;
                        Variables.DisableBTAfterExit = true;
                    }
                }

                if (Variables.GPSOn)
                {
                    Variables.gps = new MyGPS();
                    // The baud rate is passed in two forms: the value returned by
                    // Functions.FormatBaudrates and the plain integer.
                    Variables.gps.BaudRate = Functions.FormatBaudrates(Variables.Baudrate);
                    Variables.gps.BaudRateInt = Variables.Baudrate;
                    Variables.gps.ComPort = Variables.COMPort;
                    Variables.gps.BTAddress = Variables.BTAddress;
                    Variables.gps.BTName = Variables.BTName;
                    // Start is called only after the port, baud rate and Bluetooth fields are all
                    // assigned.
                    Variables.gps.Start();
                }
            }
            
            // Languages is a list of this form that runs parallel to cmbLanguage. The language
            // file is reloaded only on a change, and UpdateLanguage runs after LoadLanguage so the
            // controls pick up the new texts.
            if (Variables.Language != (string)Languages[cmbLanguage.SelectedIndex])
            {
                Variables.Language = (string)Languages[cmbLanguage.SelectedIndex];
                Functions.LoadLanguage(Variables.Language);
                UpdateLanguage();
            }

            // SaveOptions runs after every Variables field above has been set.
            Functions.SaveOptions();

            SubPageAfterFade = 0;
            int Counter = 0;
            // Looks for the index of the page named "pMenu" in frmM.Pages. If no page has that
            // name, PageAfterFade keeps its previous value.
            foreach (APage Page in frmM.Pages)
            {
                if (Page.Name == "pMenu")
                {
                    PageAfterFade = Counter;
                    break;
                }
                Counter++; 
            }
            DoFadeOut(AFadeDirection.BottomToTop);
        }

        private void btnOptCancel_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Returns to the menu page without copying any control value into Variables. The
            // edited controls keep their values; nothing resets them here.
            SubPageAfterFade = 0;
            int Counter = 0;
            foreach (APage Page in frmM.Pages)
            {
                if (Page.Name == "pMenu")
                {
                    PageAfterFade = Counter;
                    break;
                }
                Counter++;
            }
            DoFadeOut(AFadeDirection.BottomToTop);
        }

        private void btnOptLeft_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Moves to the previous sub page and wraps from the first to the last: with three sub
            // pages, sub page 0 goes to 2.
            PageAfterFade = frmM.CurPage;
            APage actPage = (APage)frmM.Pages[frmM.CurPage];
            SubPageAfterFade = actPage.CurSPage - 1;
            if (SubPageAfterFade < 0)
            {
                SubPageAfterFade = actPage.SubPages.Count - 1;
            }
            DoFadeOut(AFadeDirection.LeftToRight, ((ASubPage)actPage.SubPages[0]).MovableRect);
        }

        #region Geocaching functions

        private void SaveGCPositions()
        {
            // Opens the Main key and creates/opens a sub key
            Microsoft.Win32.RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch\gc", true);

            if (myKey == null)
            {
                myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch", true);

                if (myKey != null)
                {
                    // The key returned by CreateSubKey is closed at once; the new key is opened
                    // again for writing below.
                    myKey.CreateSubKey("gc").Close();
                    myKey.Flush();
                    myKey.Close();
                }

                myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch\gc", true);
            }

            if (myKey != null)
            {
                // Save GC Coors to registry
                foreach (string sValueName in myKey.GetValueNames())
                {
                    // Passing false means a value that is already missing does not throw.
                    myKey.DeleteValue(sValueName, false);
                }

                myKey.Flush();

                // Values are written only when saving is on and at least one real entry exists
                // beyond the placeholder; otherwise the key stays empty.
                if (Variables.GCSave == true && cmbGCCoors.Items.Count > 1)
                {
                    // Value names use the 1-based combo index. Combo entry 2 maps to list index 1
                    // and is written as cor_2, pure_2 and name_2.
                    for (int i = 1; i < cmbGCCoors.Items.Count; i++)
                    {
                        myKey.SetValue(String.Format("cor_{0}", i.ToString()), (string)GCArrayList[i - 1]);
                        myKey.SetValue(String.Format("pure_{0}", i.ToString()), (string)GCPureArrayList[i - 1]);
                        myKey.SetValue(String.Format("name_{0}", i.ToString()), (string)cmbGCCoors.Items[i]);
                    }
                    myKey.Flush();
                }

                myKey.Close();
            }
        }


        private void LoadGCPositions() 
        {
            // Nothing is loaded when saving is off, and the lists then keep what they hold. When
            // the combo does not exist yet, the load is skipped as well.
            if (Variables.GCSave == false)
            {
                return;
            }

            if (cmbGCCoors != null)
            {
                // Resets the combo to just the placeholder and empties both lists before reading,
                // so loading twice does not duplicate entries.
                cmbGCCoors.Items.Clear();
                cmbGCCoors.Items.Add(Variables.Languages[71]);
                GCArrayList.Clear();
                GCPureArrayList.Clear();

                Microsoft.Win32.RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch\gc", false);

                if (myKey != null)
                {
                    // The first pass finds the highest cor_ number to size the lists, and the
                    // second pass fills slots by number. With cor_1 and cor_3 stored, three slots
                    // are made and slot 2 stays empty.
                    int Counter = 0; 
                    // Find number of GC coordinates
                    foreach (string sValueName in myKey.GetValueNames())
                    {
                        if (sValueName.StartsWith("cor_"))
                        {
                            // The part of the name after the prefix must be an integer for
                            // Convert.ToInt32.
                            int x = Convert.ToInt32(sValueName.Replace("cor_", ""));
                            if (x > Counter)
                            {
                                Counter = x;
                            }
                        }
                    }
                    // Initialize ComboBox
                    for (int i = 1; i <= Counter; i++)
                    {
                        cmbGCCoors.Items.Add("");
                        GCArrayList.Add("");
                        GCPureArrayList.Add("");
                    }

                    // Load GC Coors from registry
                    foreach (string sValueName in myKey.GetValueNames())
                    {
                        int x = Counter;
                        if (sValueName.StartsWith("cor_"))
                        {
                            x = Convert.ToInt32(sValueName.Replace("cor_", ""));
                            // A value that is missing when read falls back to "0|0".
                            GCArrayList[x - 1] = (string)myKey.GetValue(sValueName, "0|0");
                        }
                        else if (sValueName.StartsWith("pure_"))
                        {
                            x = Convert.ToInt32(sValueName.Replace("pure_", ""));
                            GCPureArrayList[x - 1] = (string)myKey.GetValue(sValueName, "0|0");
                        }
                        else if (sValueName.StartsWith("name_"))
                        {
                            x = Convert.ToInt32(sValueName.Replace("name_", ""));
                            // Names go to combo index x directly because the placeholder sits at
                            // index 0, while the two lists use x - 1.
                            cmbGCCoors.Items[x] = (string)myKey.GetValue(sValueName, "Name");
                        }
                    }

                    myKey.Close();
                }
            }
        }


        private void InitGeocaching()
        {
            // GeocachingLoaded makes the build run once. The page "pGeocaching" gets two sub
            // pages: 0 is the target view and 1 is the entry form. The handlers below use these
            // numbers in SubPageAfterFade.
            if (GeocachingLoaded == true)
            {
                return;
            }

            APage NewPage = new APage();
            NewPage.Name = "pGeocaching";
            NewPage.AllowSlide = false;

            sGeocaching = new ASubPage();
            sGeocaching.Name = "sGeocaching";
            // The movable area stops 40 pixels short of the bottom, leaving room for the sticky
            // button row placed at FullHeight() - 40.
            sGeocaching.MovableRect = new Rectangle(0, 0, AScale.FullWidth(), AScale.FullHeight() - 40);

            cmbGCCoors = new ACmbBox();

            cmbGCCoors.Owner = this;
            // Entry 0 is the placeholder that every list index is offset against; LoadGCPositions
            // adds the same text again after clearing.
            cmbGCCoors.Items.Add(Variables.Languages[71]);
            cmbGCCoors.Top = 7;
            cmbGCCoors.SelectedIndex = 0;
            cmbGCCoors.TextClicked += new ACmbBox.TextClickedHandler(cmbGCCoors_TextClicked);
            cmbGCCoors.SelectedIndexChanged += new ACmbBox.SelectedIndexChangedHandler(cmbGCCoors_SelectedIndexChanged);
            
            sGeocaching.Movable.Add(cmbGCCoors);

            lblGCDistance = new ALabel();
            lblGCDistance.Owner = this;
            lblGCDistance.Name = "lblGCDistance";
            // Each label's top is sGeocaching.GetNextMovableY() divided by AScale.Ratio, so
            // positions depend on the order in which controls are added to Movable.
            lblGCDistance.Rectangle = new Rectangle(AScale.FullWidth() / 2 + 4, sGeocaching.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() / 2 - 8, 30);
            sGeocaching.Movable.Add(lblGCDistance);

            lblGCSpeed = new ALabel();
            lblGCSpeed.Owner = this;
            lblGCSpeed.Name = "lblGCSpeed";
            lblGCSpeed.Rectangle = new Rectangle(AScale.FullWidth() / 2 + 4, sGeocaching.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() / 2 - 8, 30);
            sGeocaching.Movable.Add(lblGCSpeed);

            lblGCAlt = new ALabel();
            lblGCAlt.Name = "lblGCAlt";
            lblGCAlt.Owner = this;
            lblGCAlt.Rectangle = new Rectangle(AScale.FullWidth() / 2 + 4, sGeocaching.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() / 2 - 8, 30);
            sGeocaching.Movable.Add(lblGCAlt);

            cmpGC = new ACompass();
            cmpGC.Owner = this;
            // The compass top is read back from the placed distance label, divided by
            // AScale.Ratio, plus 4.
            cmpGC.Top = lblGCDistance.Top / AScale.Ratio + 4;
            sGeocaching.Movable.Add(cmpGC);

            lblGCCurPos = new ALabel();
            lblGCCurPos.Owner = this;
            lblGCCurPos.Rectangle = new Rectangle(7, sGeocaching.GetNextMovableY() / AScale.Ratio + 5, AScale.FullWidth() - 14, 30);
            lblGCCurPos.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGeocaching.Movable.Add(lblGCCurPos);

            btnGCGPS_search = new AButton();
            btnGCGPS_search.Name = "btnGCGPS_search";
            btnGCGPS_search.Owner = this;
            // The three GPS buttons share one rectangle and one handler, btnGPS_MouseUp; which of
            // them is shown is not decided here.
            btnGCGPS_search.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnGCGPS_search.Image = ASkin.PNGFromFile("stopwatch\\gps_search");
            btnGCGPS_search.Image_p = ASkin.PNGFromFile("stopwatch\\gps_search_p");
            btnGCGPS_search.MouseUp += new AControl.MouseUpHandler(btnGPS_MouseUp);
            btnGCGPS_search.Cache(Wallpaper);
            sGeocaching.Sticky.Add(btnGCGPS_search);

            btnGCGPS_on = new AButton();
            btnGCGPS_on.Name = "btnGCGPS_on";
            btnGCGPS_on.Owner = this;
            btnGCGPS_on.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnGCGPS_on.Image = ASkin.PNGFromFile("stopwatch\\gps_on");
            btnGCGPS_on.Image_p = ASkin.PNGFromFile("stopwatch\\gps_on_p");
            btnGCGPS_on.MouseUp += new AControl.MouseUpHandler(btnGPS_MouseUp);
            btnGCGPS_on.Cache(Wallpaper);
            sGeocaching.Sticky.Add(btnGCGPS_on);

            btnGCGPS_off = new AButton();
            btnGCGPS_off.Name = "btnGCGPS_off";
            btnGCGPS_off.Owner = this;
            btnGCGPS_off.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnGCGPS_off.Image = ASkin.PNGFromFile("stopwatch\\gps_off");
            btnGCGPS_off.Image_p = ASkin.PNGFromFile("stopwatch\\gps_off_p");
            btnGCGPS_off.MouseUp += new AControl.MouseUpHandler(btnGPS_MouseUp);
            btnGCGPS_off.Cache(Wallpaper);
            sGeocaching.Sticky.Add(btnGCGPS_off);

            AButton btnGCGPSSpacer1 = new AButton();
            btnGCGPSSpacer1.Name = "btnGCSpacer1";
            // The bottom row has four quarter-width slots: GPS button, two spacers and the menu
            // button. Each slot's x is the right edge of the slot before it, divided by
            // AScale.Ratio.
            btnGCGPSSpacer1.Rectangle = new Rectangle((btnGCGPS_off.Left + btnGCGPS_off.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnGCGPSSpacer1.Image = ASkin.PNGFromFile("main\\spacer");
            btnGCGPSSpacer1.Owner = this;
            sGeocaching.Sticky.Add(btnGCGPSSpacer1);

            AButton btnGCGPSSpacer2 = new AButton();
            btnGCGPSSpacer2.Name = "btnGCSpacer2";
            btnGCGPSSpacer2.Rectangle = new Rectangle((btnGCGPSSpacer1.Left + btnGCGPSSpacer1.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnGCGPSSpacer2.Image = ASkin.PNGFromFile("main\\spacer");
            btnGCGPSSpacer2.Owner = this;
            sGeocaching.Sticky.Add(btnGCGPSSpacer2);

            AButton btnGCMenu = new AButton();
            btnGCMenu.Name = "btnGCMenu";
            btnGCMenu.Rectangle = new Rectangle((btnGCGPSSpacer2.Left + btnGCGPSSpacer2.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnGCMenu.Image = ASkin.PNGFromFile("main\\menu");
            btnGCMenu.Image_p = ASkin.PNGFromFile("main\\menu_p");
            btnGCMenu.MouseUp += new AControl.MouseUpHandler(btnMenu_MouseUp);
            btnGCMenu.Owner = this;
            sGeocaching.Sticky.Add(btnGCMenu);

            // Coordinate enter Page

            ASubPage sGCEnter = new ASubPage();
            // The entry form is the second sub page, so SubPageAfterFade = 1 shows it.
            sGCEnter.Name = "sAddCoor";
            sGCEnter.MovableRect = new Rectangle(0, 0, AScale.FullWidth(), AScale.FullHeight() - 40);

            lblGCEnter = new ALabel();
            lblGCEnter.Owner = this;
            lblGCEnter.Rectangle = new Rectangle(7, 7, AScale.FullWidth() - 42, 30);
            lblGCEnter.Text = Variables.Languages[68];
            // LangID records the same Languages index that supplies the text.
            lblGCEnter.LangID = 68;
            sGCEnter.Movable.Add(lblGCEnter);

            btnGCDelete = new AButton();
            btnGCDelete.Owner = this;
            // The small delete button sits at the top right, in the 35 pixels the title label
            // leaves free.
            btnGCDelete.Rectangle = new Rectangle(AScale.FullWidth() - 35, 0, 28, 43);
            btnGCDelete.Image = ASkin.PNGFromFile("main\\delete_sm");
            btnGCDelete.Image_p = ASkin.PNGFromFile("main\\delete_sm_p");
            btnGCDelete.MouseUp += new ACtrls.AControl.MouseUpHandler(btnGCDelete_MouseUp);
            sGCEnter.Movable.Add(btnGCDelete);

            lblGCEnterLat = new ALabel();
            lblGCEnterLat.Owner = this;
            lblGCEnterLat.Rectangle = new Rectangle(7, sGCEnter.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 26);
            lblGCEnterLat.Text = Variables.Languages[70];
            lblGCEnterLat.LangID = 70;
            sGCEnter.Movable.Add(lblGCEnterLat);

            txtGCLat = new ATxtBox();
            txtGCLat.Owner = this;
            txtGCLat.Rectangle = new Rectangle(7, sGCEnter.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 30);
            // All three text boxes share the same focus handlers.
            txtGCLat.GotFocus += new ATxtBox.GotFocusHandler(txtBox_GotFocus);
            txtGCLat.LostFocus += new ATxtBox.LostFocusHandler(txtBox_LostFocus);
            sGCEnter.Movable.Add(txtGCLat);

            lblGCEnterLong = new ALabel();
            lblGCEnterLong.Owner = this;
            lblGCEnterLong.Rectangle = new Rectangle(7, sGCEnter.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 26);
            lblGCEnterLong.Text = Variables.Languages[69];
            lblGCEnterLong.LangID = 69;
            sGCEnter.Movable.Add(lblGCEnterLong);

            txtGCLong = new ATxtBox();
            txtGCLong.Owner = this;
            txtGCLong.Rectangle = new Rectangle(7, sGCEnter.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 30);
            txtGCLong.GotFocus += new ATxtBox.GotFocusHandler(txtBox_GotFocus);
            txtGCLong.LostFocus += new ATxtBox.LostFocusHandler(txtBox_LostFocus);
            sGCEnter.Movable.Add(txtGCLong);

            lblGCEnterTitle = new ALabel();
            lblGCEnterTitle.Owner = this;
            lblGCEnterTitle.Text = Variables.Languages[72];
            lblGCEnterTitle.LangID = 72;
            lblGCEnterTitle.Rectangle = new Rectangle(7, sGCEnter.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 26);
            sGCEnter.Movable.Add(lblGCEnterTitle);

            txtGCTitle = new ATxtBox();
            txtGCTitle.Owner = this;
            txtGCTitle.Rectangle = new Rectangle(7, sGCEnter.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 30);
            txtGCTitle.GotFocus += new ATxtBox.GotFocusHandler(txtBox_GotFocus);
            txtGCTitle.LostFocus += new ATxtBox.LostFocusHandler(txtBox_LostFocus);
            sGCEnter.Movable.Add(txtGCTitle);
            
            btnGCCancel = new AButton();
            // Cancel and OK each take half of the bottom row.
            btnGCCancel.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            btnGCCancel.Image = ASkin.PNGFromFile("browser\\cancel");
            btnGCCancel.Image_p = ASkin.PNGFromFile("browser\\cancel_p");
            btnGCCancel.Owner = this;
            btnGCCancel.MouseUp += new ACtrls.AControl.MouseUpHandler(btnGCCancel_MouseUp);
            sGCEnter.Sticky.Add(btnGCCancel);

            btnGCOK = new AButton();
            btnGCOK.Rectangle = new Rectangle(AScale.FullWidth() / 2, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            btnGCOK.Image = ASkin.PNGFromFile("browser\\ok");
            btnGCOK.Image_p = ASkin.PNGFromFile("browser\\ok_p");
            btnGCOK.Owner = this;
            btnGCOK.MouseUp += new ACtrls.AControl.MouseUpHandler(btnGCOK_MouseUp);
            sGCEnter.Sticky.Add(btnGCOK);


            // The order of adding fixes the sub page numbers 0 and 1.
            NewPage.SubPages.Add(sGeocaching);
            NewPage.SubPages.Add(sGCEnter);
            frmM.Pages.Add(NewPage);
            // Loading happens after cmbGCCoors exists; LoadGCPositions skips its work while the
            // combo is null.
            LoadGCPositions();

            GeocachingLoaded = true;
        }

        private void btnGCDelete_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Delete selected entry 

            if (cmbGCCoors.SelectedIndex > 0)
            {
                GCArrayList.RemoveAt(cmbGCCoors.SelectedIndex - 1);
                GCPureArrayList.RemoveAt(cmbGCCoors.SelectedIndex - 1);
                cmbGCCoors.Items.RemoveAt(cmbGCCoors.SelectedIndex);

                cmbGCCoors.SelectedIndex = 0;
            }

            // Reuses the cancel handler to fade back to the target view.
            btnGCCancel_MouseUp(sender, e, Movable);

            // The rewrite numbers entries by their new combo positions, so entries after the
            // deleted one move down by one number in the registry.
            SaveGCPositions();
        }

        /// <summary>
        /// Opens the entry form for the selected target. Entry 0 is the placeholder, so the form
        /// starts empty for a new target; any other entry shows the text it was typed with.
        /// </summary>
        private void cmbGCCoors_TextClicked(object sender)
        {
            if (cmbGCCoors.SelectedIndex > 0)
            {
                // The typed text is kept as "lat|long", next to the converted "lat|lon" pair.
                string[] arrPure = ((string)GCPureArrayList[cmbGCCoors.SelectedIndex - 1]).Split('|');
                txtGCLat.Text = arrPure[0];
                // The longitude box is cleared first, so a stored text without "|" leaves it
                // empty.
                txtGCLong.Text = "";
                if (arrPure.Length > 1)
                {
                    txtGCLong.Text = arrPure[1];
                }
                // The title comes from the combo text, which is the same text saved as name_i.
                txtGCTitle.Text = (string)cmbGCCoors.Items[cmbGCCoors.SelectedIndex];
            }
            else
            {
                txtGCLat.Text = "";
                txtGCLong.Text = "";
                txtGCTitle.Text = "";
            }

            PageAfterFade = frmM.CurPage;
            // Sub page 1 is the entry form added second in InitGeocaching.
            SubPageAfterFade = 1;
            DoFadeOut(AFadeDirection.RightToLeft);
        }

        /// <summary>
        /// Takes each coordinate as decimal degrees ("50.12345") or as degrees and minutes ("N 50°
        /// 12.345"). Bad input shows a message and keeps the form open. Entry 0 adds a new target,
        /// any other entry is replaced.
        /// </summary>
        private void btnGCOK_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            double dLat = 0;
            double dLong = 0;

            // Each coordinate tries decimal degrees first and degrees with minutes second, and
            // fails only when both fail. "N 50° 12.345" fails the decimal parse, then gives 50 +
            // 12.345 / 60 = 50.20575.
            if ((!FormatDecimal(txtGCLat.Text, ref dLat) && !FormatMinDec(true, txtGCLat.Text, ref dLat)) ||
                (!FormatDecimal(txtGCLong.Text, ref dLong) && !FormatMinDec(false, txtGCLong.Text, ref dLong)))
            {
                MessageBox.Show(Variables.Languages[60], "G-Watch");
                return;
            }

            // Stored in decimal degrees with a point, whatever the device culture.
            string sCoor = dLat.ToString("0.##########", CultureInfo.InvariantCulture) + "|" + dLong.ToString("0.##########", CultureInfo.InvariantCulture);
            // The converted string keeps up to ten decimal places and drops trailing zeros, so
            // 50.2 is written as "50.2". The text as typed is kept separately so
            // cmbGCCoors_TextClicked can show it again.
            string sPure = txtGCLat.Text + "|" + txtGCLong.Text;

            if (cmbGCCoors.SelectedIndex > 0)
            {
                // Editing an existing entry replaces all three parallel values at that position.
                GCArrayList[cmbGCCoors.SelectedIndex - 1] = sCoor;
                GCPureArrayList[cmbGCCoors.SelectedIndex - 1] = sPure;
                cmbGCCoors.Items[cmbGCCoors.SelectedIndex] = txtGCTitle.Text;
            }
            else
            {
                GCArrayList.Add(sCoor);
                GCPureArrayList.Add(sPure);
                cmbGCCoors.Items.Add(txtGCTitle.Text);
                // A new entry is appended to all three lists and selected, so with the placeholder
                // and two targets it becomes entry 3.
                cmbGCCoors.SelectedIndex = cmbGCCoors.Items.Count - 1;
            }
            // A replaced entry keeps its index, so the target is taken over here.
            cmbGCCoors_SelectedIndexChanged(cmbGCCoors);

            // Every accepted entry is written to the registry at once.
            SaveGCPositions();

            PageAfterFade = frmM.CurPage;
            // Returns to the target view, sub page 0.
            SubPageAfterFade = 0;
            DoFadeOut(AFadeDirection.LeftToRight);
        }

        private void btnGCCancel_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            // Back to the geocaching view; the entry form's text is dropped.
            PageAfterFade = frmM.CurPage;
            // Sub page 0 is the target view; btnGCDelete_MouseUp also uses this handler to leave
            // the form.
            SubPageAfterFade = 0;
            DoFadeOut(AFadeDirection.LeftToRight);
        }

        /// <summary>
        /// Sets the target from the selected entry's "lat|lon" pair. Entry 0 means no target.
        /// </summary>
        private void cmbGCCoors_SelectedIndexChanged(object sender)
        {
            if (cmbGCCoors.SelectedIndex < 1)
            {
                // The placeholder and a missing selection both clear the target to a default
                // position.
                GCPosition = new MyGPSPosition();
                return;
            }

            try
            {
                // Parsing uses the invariant culture, matching the point written by
                // btnGCOK_MouseUp. A missing second part or an unparsable number goes to the
                // catch.
                string[] arrCoor = ((string)GCArrayList[cmbGCCoors.SelectedIndex - 1]).Split('|');
                MyGPSPosition pos = new MyGPSPosition();
                pos.Latitude = Convert.ToDecimal(arrCoor[0], CultureInfo.InvariantCulture);
                pos.Longitude = Convert.ToDecimal(arrCoor[1], CultureInfo.InvariantCulture);
                GCPosition = pos;
            }
            catch
            {
                // An empty slot left by LoadGCPositions holds no coordinates.
                GCPosition = new MyGPSPosition();
            }
        }

        private bool FormatDecimal(string t, ref double a)
        {
            // Format as dd.dddd       50.12345

            CultureInfo MyCulture = new CultureInfo("en-US");

            try
            {
                a = Convert.ToDouble(t.Replace(",", "."), MyCulture);
                return true;
            }
            catch
            {
                return false;
            }

        }

        private bool FormatMinDec(bool isLat, string t, ref double a)
        {
            // Format as dd° mm.mmm   N 50° 12.345

            CultureInfo MyCulture = new CultureInfo("en-US");

            try
            {
                string sCoor;
                int sm;

                if (isLat == true)
                {
                    // "s 33° 51,6" becomes "S33°51.6" and then gives -(33 + 51.6 / 60) = -33.86.
                    sCoor = t.Trim().Replace(" ", "").Replace(",", ".").ToUpper();

                    if (sCoor[0] != 'N' && sCoor[0] != 'S')
                    {
                        throw new Exception();
                    }

                    sm = 1;
                    if (sCoor[0] == 'S')
                    {
                        sm = -1;
                    }
                    sCoor = sCoor.Substring(1);

                    // The rest must split on the degree sign into exactly two parts. No degree
                    // sign, or two of them, fails; "N50°" leaves an empty minutes part, which
                    // fails to parse.
                    string[] arrT = sCoor.Split('°');
                    if (arrT.Length != 2)
                    {
                        throw new Exception();
                    }

                    double deg = Convert.ToDouble(arrT[0], MyCulture);
                    double min = Convert.ToDouble(arrT[1].Replace(",", "."), MyCulture);

                    // Minutes are divided by 60 and added to the degrees before the sign is
                    // applied to the sum.
                    a = (deg + min / 60) * sm;

                    return true;
                }
                else
                {
                    // The same steps as for latitude, but with E or W as the first letter; W makes
                    // the value negative.
                    sCoor = t.Trim().Replace(" ", "").Replace(",", ".").ToUpper();

                    if (sCoor[0] != 'W' && sCoor[0] != 'E')
                    {
                        throw new Exception();
                    }

                    sm = 1;
                    if (sCoor[0] == 'W')
                    {
                        sm = -1;
                    }
                    sCoor = sCoor.Substring(1);

                    string[] arrT = sCoor.Split('°');
                    if (arrT.Length != 2)
                    {
                        throw new Exception();
                    }

                    double deg = Convert.ToDouble(arrT[0], MyCulture);
                    double min = Convert.ToDouble(arrT[1].Replace(",", "."), MyCulture);

                    a = (deg + min / 60) * sm;

                    return true;
                }

            }
            catch
            {
                return false;
            }

        }

        #endregion
    }
}
