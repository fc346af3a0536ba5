/*
 * Drives the app through AppDriver to check the menu and the options screens: paging and
 * wrap-around, saving options on OK to the current user's registry key, loading them at the next
 * start and dropping them on Cancel. It also checks the sound file picker, language files,
 * hardware key assignment, the backlight setting and the About link. A second AppDriver with
 * keepSettings: true keeps what the first one saved, the way a restart would. The picker is
 * reached through reflection on private fields such as frmM and RestoreMovable. Taps are given in
 * form pixels, offset by AForm.MouseMoveTop where a list scrolls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ACtrls;
using Microsoft.Win32;
using Xunit;

namespace GWatch.Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// Returns null while the settings key does not exist, which lasts until options are first
        /// saved with OK. Values come back with the type they were stored with, so MetricUnits is
        /// the string "False" and Baudrate an int.
        /// </summary>
        static object Stored(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Watch"))
                return k == null ? null : k.GetValue(name);
        }

        /// <summary>
        /// index must be a subpage of the current page; the right arrow wraps, so the loop reaches
        /// it from any starting subpage.
        /// </summary>
        static void OpenSubPage(AppDriver app, int index)
        {
            while (app.Pages.CurrentPage.CurSPage != index) app.Tap("btnOptRight");
        }

        [Fact]
        public void MenuPagesWrapBackReturnsAndTheLastScreenOpensNextTime()
        {
            using (AppDriver app = new AppDriver())
            {
                // Two taps at (180, 300) go from subpage 0 to 1 and wrap back to 0; the tap at
                // (60, 300) leaves the menu for the last screen, which is the stopwatch at first.
                app.OpenMenu();
                Assert.Equal(0, app.Pages.CurrentPage.CurSPage);
                app.Tap(180, 300);
                Assert.Equal(1, app.Pages.CurrentPage.CurSPage);
                app.Tap(180, 300);
                Assert.Equal(0, app.Pages.CurrentPage.CurSPage);
                app.Tap(60, 300);
                Assert.Equal("sStopWatch", app.SubPage);

                app.Menu(46);
                app.Tap("btnOptOK");           // the first save creates the settings key
                // Back on the menu after OK, the two taps page it round once before the countdown
                // is opened.
                app.Tap(180, 300);
                app.Tap(180, 300);
                app.Menu(44);
                Assert.Equal("sCountDown", app.SubPage);
                // Returning from the countdown through the menu stores it as LastScreen.
                app.OpenMenu();
                app.Tap(60, 300);
                Assert.Equal("Countdown", Stored("LastScreen"));
            }
            // A restart with the saved settings opens directly on the countdown.
            using (AppDriver app = new AppDriver(keepSettings: true))
            {
                Assert.Equal("sCountDown", app.SubPage);
            }
        }

        [Fact]
        public void OptionsAreSavedOnOkLoadedAtTheNextStartAndDroppedOnCancel()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(46);
                app.Tap("chkMetric");
                // Taps at fixed x positions change the controls: nmrAutoSplit at x 120 and
                // cmbAutoSplit at x 175 give an interval of 1 and unit 1 after the restart, and
                // cmbGPSOptions at x 175 gives driver 1.
                app.Tap(app.Get<ANumeric>("nmrAutoSplit"), 120);
                app.Tap(app.Get<ACmbBox>("cmbAutoSplit"), 175);
                app.Tap("chkLaptime");
                OpenSubPage(app, 1);
                app.Tap("chkCTVibrate");
                OpenSubPage(app, 2);
                app.Tap(app.Get<AChkBox>("chkGCSave"));
                OpenSubPage(app, 3);
                app.Tap(app.Get<ACmbBox>("cmbGPSOptions"), 175);
                // A tap near the right edge of cmbBaud steps it to the next baud rate, 9600.
                app.Tap(app.Get<ACmbBox>("cmbBaud"), app.Get<ACmbBox>("cmbBaud").Width - 5);
                OpenSubPage(app, 4);
                app.Tap("chkHWBacklight");
                OpenSubPage(app, 5);
                app.Tap("chkHaptic");
                app.Tap("chkAnimations");
                app.Tap("btnOptOK");
                Assert.Equal("pMenu", app.Page);
                // MetricUnits is stored as the text "False", Baudrate as the number 9600.
                Assert.Equal("False", Stored("MetricUnits"));
                Assert.Equal(9600, Stored("Baudrate"));
            }
            // Every changed option is read back after the restart; each checkbox tap has flipped
            // its setting.
            using (AppDriver app = new AppDriver(keepSettings: true))
            {
                Assert.False(Variables.MetricUnits);
                Assert.Equal(1, Variables.AutoSplitInt);
                Assert.Equal(1, Variables.AutoSplitUnit);
                Assert.True(Variables.LapTime);
                Assert.False(Variables.CVibrate);
                Assert.False(Variables.GCSave);
                Assert.Equal(1, Variables.GPSDriver);
                Assert.Equal(9600, Variables.Baudrate);
                Assert.False(Variables.BacklightOffAfterKeyPress);
                Assert.False(Variables.HapticFeedback);
                Assert.False(Variables.Animations);

                app.Menu(46);
                Assert.False(app.Get<AChkBox>("chkMetric").Checked);
                // The toggle is undone by Cancel: neither the variable nor the stored value
                // changes.
                app.Tap("chkMetric");
                app.Tap("btnOptCancel");
                Assert.Equal("pMenu", app.Page);
                Assert.False(Variables.MetricUnits);
                Assert.Equal("False", Stored("MetricUnits"));
            }
        }

        [Fact]
        public void OptionSubpagesAreBrowsedWithTheArrowsAndSwipes()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(46);
                int count = app.Pages.CurrentPage.SubPages.Count;
                // Left from the first subpage wraps to the last, and right from there wraps back
                // to 0.
                app.Tap("btnOptLeft");
                Assert.Equal(count - 1, app.Pages.CurrentPage.CurSPage);
                app.Tap("btnOptRight");
                Assert.Equal(0, app.Pages.CurrentPage.CurSPage);
                // A swipe from x 220 to x 20 moves to the next subpage, and the reverse swipe
                // moves back.
                app.Swipe(220, 20, 150);
                Assert.Equal(1, app.Pages.CurrentPage.CurSPage);
                app.Swipe(20, 220, 150);
                Assert.Equal(0, app.Pages.CurrentPage.CurSPage);
            }
        }

        [Fact]
        public void TheSoundFilePickerBrowsesFoldersAndReturnsTheTickedFile()
        {
            // A unique temp folder per run, deleted in finally, holds a subfolder, a text file,
            // two MP3s whose extensions differ in case, and four WAVs.
            string root = Path.Combine(Path.GetTempPath(), "gwatch-sounds-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "alarms"));
            File.WriteAllText(Path.Combine(root, "notes.txt"), "");
            File.WriteAllText(Path.Combine(root, "a.mp3"), "");
            File.WriteAllText(Path.Combine(root, "B.MP3"), "");
            for (int i = 1; i < 5; i++) File.WriteAllText(Path.Combine(root, "c" + i + ".wav"), "");
            File.WriteAllText(Path.Combine(root, "alarms", "bell.wav"), "");
            try
            {
                // LastFolder is given with backslashes, the separator the picker works with; the
                // later check on LastFolder converts them back.
                using (AppDriver app = new AppDriver(beforeStart: () => Variables.LastFolder = root.Replace('/', '\\')))
                {
                    app.Menu(46);
                    OpenSubPage(app, 1);
                    app.Tap("lblCTSoundfile");
                    frmOpen picker = null;
                    // The picker opens as a separate form; the wait ends once it is visible and
                    // its list has items.
                    AppDriver.WaitUntil(() => (picker = FindPicker()) != null && Items(picker).Length > 0);
                    // Only "..", folders and .mp3 or .wav files are listed, with the extension
                    // matched regardless of case, so notes.txt is left out; folders come before
                    // files.
                    Assert.Equal(new[] { "..", "alarms", "a.mp3", "B.MP3", "c1.wav", "c2.wav", "c3.wav", "c4.wav" }, Items(picker));
                    // Opening a folder lists its entries after "..".
                    TapItem(picker, "alarms");
                    Assert.Equal(new[] { "..", "bell.wav" }, Items(picker));
                    // Leaving and re-entering the folder, ticking bell.wav, then leaving and
                    // re-entering again checks that the tick survives a fresh listing of the
                    // folder.
                    TapItem(picker, "..");
                    TapItem(picker, "alarms");
                    TapItem(picker, "bell.wav");
                    TapItem(picker, "..");
                    TapItem(picker, "alarms");
                    Assert.True(Ticked(picker, "bell.wav"));
                    // The tap at (180, 300) on the picker confirms: the picker closes and puts the
                    // full path of the ticked file into lblCTSoundfile.
                    AppDriver.TapOn(picker, 180, 300);
                    AppDriver.WaitUntil(() => picker.IsDisposed || !picker.Visible);
                    string chosen = app.Get<ALabel>("lblCTSoundfile").Text;
                    Assert.True(File.Exists(chosen));
                    Assert.EndsWith("bell.wav", chosen);
                    // LastFolder now points at the chosen file's folder; both sides are turned
                    // into '/' full paths before the comparison.
                    Assert.Equal(Path.GetFullPath(Path.Combine(root, "alarms")), Path.GetFullPath(Variables.LastFolder.Replace('\\', '/')));

                    // The picker reopens in alarms, the saved LastFolder, so ".." is tapped to get
                    // back to the eight-item root list.
                    app.Tap("lblCTSoundfile");
                    AppDriver.WaitUntil(() => (picker = FindPicker()) != null && Items(picker).Length > 0);
                    TapItem(picker, "..");
                    // Dragged up past its end, the list eases back until its end meets the view's bottom.
                    AppDriver.DragOn(picker, 120, 200, 100);
                    // RestoreMovable is the picker's thread that eases the list back; joining it
                    // with a 3 s limit waits for the motion to end.
                    Assert.True(((System.Threading.Thread)typeof(frmOpen).GetField("RestoreMovable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(picker)).Join(3000));
                    ASubPage list = PickerPages(picker).CurrentSubpage;
                    // MouseMoveTop is the scroll offset, so the list's next free y plus that
                    // offset equals the view's bottom when the list sits flush.
                    Assert.Equal(list.MovableRect.Bottom, list.GetNextMovableY() + AForm.MouseMoveTop);
                    // A second tap takes the tick off again, so OK keeps the earlier file.
                    TapItem(picker, "a.mp3");
                    TapItem(picker, "a.mp3");
                    // Confirming with nothing ticked must leave the label unchanged.
                    AppDriver.TapOn(picker, 180, 300);
                    AppDriver.WaitUntil(() => picker.IsDisposed || !picker.Visible);
                    Assert.Equal(chosen, app.Get<ALabel>("lblCTSoundfile").Text);
                    Assert.Equal(0, AForm.MouseMoveTop);   // the options page is shown unscrolled again
                }
            }
            finally
            {
                // Deletes the temp folder with its contents, even after a failed assertion.
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Returns the first visible frmOpen among the application's open forms, or null while none
        /// is shown.
        /// </summary>
        static frmOpen FindPicker()
        {
            foreach (Form f in Application.OpenForms)
                if (f is frmOpen && f.Visible) return (frmOpen)f;
            return null;
        }

        static AForm PickerPages(frmOpen picker)
        {
            // frmM is the private AForm that holds the picker's pages and its list.
            return (AForm)typeof(frmOpen).GetField("frmM", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(picker);
        }

        /// <summary>
        /// The item names in list order, read through reflection from the public Text field of each
        /// movable control.
        /// </summary>
        static string[] Items(frmOpen picker)
        {
            System.Collections.ArrayList names = new System.Collections.ArrayList();
            foreach (AControl c in PickerPages(picker).CurrentSubpage.Movable)
                names.Add(c.GetType().GetField("Text").GetValue(c));
            return (string[])names.ToArray(typeof(string));
        }

        /// <summary>
        /// The first list control with exactly that name; throws if there is none, so a missing
        /// item fails the test at once.
        /// </summary>
        static AControl Item(frmOpen picker, string name)
        {
            foreach (AControl c in PickerPages(picker).CurrentSubpage.Movable)
                if ((string)c.GetType().GetField("Text").GetValue(c) == name) return c;
            throw new Exception("no item " + name);
        }

        /// <summary>
        /// Reads the Checked field of the named item.
        /// </summary>
        static bool Ticked(frmOpen picker, string name)
        {
            AControl c = Item(picker, name);
            return (bool)c.GetType().GetField("Checked").GetValue(c);
        }

        /// <summary>
        /// Taps 40 px in from the item's left edge at half its height; adding MouseMoveTop turns
        /// the item's list position into form pixels when the list is scrolled.
        /// </summary>
        static void TapItem(frmOpen picker, string name)
        {
            AControl c = Item(picker, name);
            AppDriver.TapOn(picker, c.Left + 40, c.Top + AForm.MouseMoveTop + c.Height / 2);
        }

        [Fact]
        public void ASecondLanguageIsListedWithItsTranslatorAndSwitchesTheTexts()
        {
            // Language files sit in the lang folder of AppFolder; the name without its extension,
            // testlang, becomes the Language setting.
            string file = Path.Combine(AppDriver.AppFolder, "lang", "testlang.txt");
            // Lines without a key before an '=', and a file with no extension, are passed over.
            File.WriteAllLines(file, new[] { "Creator=A. Tester", "LanguageLocalName=Testish", "43=Stoppuhr", "48=Los", "Creator", "=Los", "50" });
            string readme = Path.Combine(AppDriver.AppFolder, "lang", "README");
            // README has no extension and must not appear in cmbLanguage.
            File.WriteAllText(readme, "Creator\n");
            try
            {
                using (AppDriver app = new AppDriver())
                {
                    app.Menu(46);
                    OpenSubPage(app, 6);
                    ACmbBox cmb = app.Get<ACmbBox>("cmbLanguage");
                    // Two entries, the built-in english file and testlang; taps on the right edge
                    // then step the combo until the LanguageLocalName appears.
                    Assert.Equal(2, cmb.Items.Count);
                    while ((string)cmb.Items[cmb.SelectedIndex] != "Testish") app.Tap(cmb, cmb.Width - 5);
                    // The Creator line fills lblTranslator.
                    Assert.Equal("A. Tester", app.Get<ALabel>("lblTranslator").Text);
                    app.Tap("btnOptOK");
                    Assert.Equal("testlang", Variables.Language);
                    app.Tap(60, 300);
                    // Key 48 translates the start button; the split button has no key in the file
                    // and keeps its English text.
                    Assert.Equal("Los", ((AStartStop)app.Find("btnStart")).Text);
                    Assert.Equal("Split", ((AStartStop)app.Find("btnSplit")).Text);
                    app.OpenMenu();
                    bool found = false;
                    // Key 43 must appear among the menu's sticky items.
                    foreach (AControl c in app.Pages.CurrentSubpage.Sticky)
                        if (c is AMenuItem && ((AMenuItem)c).Text == "Stoppuhr") found = true;
                    Assert.True(found);
                }
            }
            finally
            {
                File.Delete(file);
                File.Delete(readme);
                // Reloads english so later tests in the same process see the usual texts.
                Functions.LoadLanguage("english");
            }
        }

        [Fact]
        public void AssignedKeysStartStopSplitAndToggleTheBacklight()
        {
            using (AppDriver app = new AppDriver())
            using (MessageBoxCloser messages = new MessageBoxCloser())
            {
                File.Delete(AppDriver.SoundFile);  // so Options OK shows a message box
                app.Menu(46);
                OpenSubPage(app, 4);
                // Tapping a key label waits for the next key and shows language text 58 meanwhile.
                app.Tap("lblHWStartA");
                Assert.Equal(Variables.Languages[58], app.Get<ALabel>("lblHWStartA").Text);
                app.Key(Keys.Up);
                app.Tap("lblHWSplitA");
                app.Key(Keys.Down);
                app.Tap("lblHWBacklightA");
                app.Key(Keys.Up);              // taken from start/stop, which falls back to none
                Assert.Equal(Variables.Languages[24], app.Get<ALabel>("lblHWStartA").Text);
                app.Tap("lblHWStartA");
                // Return is then assigned to start/stop.
                app.Key(Keys.Return);
                app.Tap("chkHWBacklight");     // keep the backlight on after a key press
                app.Tap("btnOptOK");
                // The only message box is the missing sound file one; MessageBoxCloser closes it
                // and records its text.
                Assert.Contains("Can't find sound file", Assert.Single(messages.Texts));
                // Keys are stored by name, and Return is stored as "Enter".
                Assert.Equal("Enter", Variables.ButtonStartStop);
                Assert.Equal("Down", Variables.ButtonSplit);
                Assert.Equal("Up", Variables.ButtonBacklight);
                app.Tap(60, 300);
                Assert.Equal("sStopWatch", app.SubPage);

                StopWatch sw = (StopWatch)app.Form.StopwatchArrayList[0];
                // After the message box the form has the focus again, so Enter sent to the focused
                // control reaches txtInput.
                SendKeys.SendWait("{ENTER}");
                // The pump lets the form handle the key before Running is read.
                AppDriver.Pump(50);
                Assert.True(sw.Running);
                // Down adds one split and Return stops the stopwatch, each key reaching it
                // directly.
                app.Key(Keys.Down);
                Assert.Single(sw.SplitTimes);
                app.Key(Keys.Return);
                Assert.False(sw.Running);
                // Up toggles the display: off on the first press, on again on the second.
                app.Key(Keys.Up);
                Assert.True(Variables.IsDisplayOff);
                app.Key(Keys.Up);
                Assert.False(Variables.IsDisplayOff);
            }
        }

        [Fact]
        public void BacklightAlwaysOnHoldsThePowerRequirementUntilCleared()
        {
            using (AppDriver app = new AppDriver())
            {
                app.Menu(46);
                OpenSubPage(app, 5);
                // Ticking chkBacklight and saving makes the form hold a non-zero PtrAlwaysOne
                // handle; unticking and saving sets it back to IntPtr.Zero.
                app.Tap("chkBacklight");
                app.Tap("btnOptOK");
                Assert.NotEqual(IntPtr.Zero, app.Get<IntPtr>("PtrAlwaysOne"));
                app.Menu(46);
                OpenSubPage(app, 5);
                app.Tap("chkBacklight");
                app.Tap("btnOptOK");
                Assert.Equal(IntPtr.Zero, app.Get<IntPtr>("PtrAlwaysOne"));
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensTheLink()
        {
            // A temp folder holds a shell script named xdg-open that writes its arguments to the
            // file "opened"; put first on PATH, it runs when the link is tapped.
            string bin = Path.Combine(Path.GetTempPath(), "gwatch-browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string log = Path.Combine(bin, "opened");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" > " + log + "\n");
            // chmod makes the script executable.
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // ':' separates PATH entries; the old value is restored in finally.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                using (AppDriver app = new AppDriver())
                {
                    app.Menu(47);
                    Assert.Equal("subAbout", app.SubPage);
                    ALabel version = null, link = null;
                    // The About subpage's version and link labels are found by how their texts
                    // begin.
                    foreach (AControl c in app.Pages.CurrentSubpage.Movable)
                    {
                        if (c is ALabel && ((ALabel)c).Text.StartsWith("G-Watch v")) version = (ALabel)c;
                        if (c is ALabel && ((ALabel)c).Text.StartsWith("www.")) link = (ALabel)c;
                    }
                    Assert.Equal("G-Watch v" + Variables.Version, version.Text);
                    app.Tap(link);
                    // File.Exists can turn true before echo has finished writing, so a short pump
                    // follows before the file is read.
                    AppDriver.WaitUntil(() => File.Exists(log));
                    AppDriver.Pump(100);
                    Assert.StartsWith("http://", File.ReadAllText(log).Trim());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }
    }
}
