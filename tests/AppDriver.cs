using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GWatch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GWatch.Tests
{
    /// <summary>
    /// Starts the real frmMain on the headless screen as Program.Main does and drives it the way a
    /// user does: taps go through the form's own mouse events, keys through its key events.
    /// </summary>
    public class AppDriver : IDisposable
    {
        public static readonly string AppFolder = Path.GetDirectoryName(new Uri(typeof(frmMain).Assembly.CodeBase).LocalPath);
        public static readonly string SoundFile = Path.Combine(AppFolder, "alarm.wav");
        public frmMain Form;

        /// <summary>
        /// Clears the stored settings and the process-wide state a previous run left, so every
        /// start is a first start unless keepSettings is set.
        /// </summary>
        public AppDriver(bool keepSettings = false, Action beforeStart = null)
        {
            if (!keepSettings)
            {
                try { Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\syvarel"); } catch (ArgumentException) { }
            }
            {
                Variables.MetricUnits = true; Variables.AutoSplitInt = 0; Variables.AutoSplitUnit = 0;
                Variables.CVibrate = true; Variables.CSoundPlay = true; Variables.AlwaysOn = false;
                Variables.LapTime = false; Variables.HapticFeedback = true; Variables.Animations = true;
                Variables.ButtonStartStop = ""; Variables.ButtonSplit = ""; Variables.ButtonBacklight = "";
                Variables.BacklightOffAfterKeyPress = true; Variables.GCSave = true; Variables.Language = "english";
                Variables.GPSOn = false; Variables.GPSDriver = 0; Variables.COMPort = "COM1:"; Variables.Baudrate = 4800;
                Variables.LastFolder = "\\"; Variables.BTAddress = ""; Variables.BTName = "";
            }
            File.WriteAllBytes(SoundFile, new byte[44]);
            Variables.CSound = SoundFile;
            Variables.IsDisplayOff = false;
            Variables.gps = null;
            Variables.SndPlayer = new SoundPlayer();
            ACtrls.AForm.MouseMoveTop = 0;
            if (beforeStart != null) beforeStart();
            Form = new frmMain();
            Form.Show();
            Pump(300);
            WaitUntil(() => Get<bool>("MenuLoaded"));
        }

        public T Get<T>(string field)
        {
            return (T)typeof(frmMain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            typeof(frmMain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(Form, value);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(frmMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args);
        }

        public ACtrls.AForm Pages { get { return Get<ACtrls.AForm>("frmM"); } }
        public string Page { get { return Pages.CurrentPage.Name; } }
        public string SubPage { get { return Pages.CurrentSubpage.Name; } }

        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (DateTime.Now < end);
        }

        public static void WaitUntil(Func<bool> done, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>Waits for a page transition to finish.</summary>
        public void Settle()
        {
            Pump(50);
            WaitUntil(() => !Get<bool>("FadeOut"));
            Pump(50);
        }

        static void Raise(Control c, string name, EventArgs e)
        {
            typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>Taps the screen at (x, y) and waits for any transition it starts.</summary>
        public void Tap(int x, int y)
        {
            Press(x, y);
            Release(x, y);
        }

        public void Press(int x, int y)
        {
            Raise(Form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Pump(20);
        }

        public void Release(int x, int y)
        {
            Raise(Form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Settle();
        }

        /// <summary>Taps another form of the app, such as the file picker.</summary>
        public static void TapOn(Form form, int x, int y)
        {
            DragOn(form, x, y, y);
        }

        /// <summary>Presses another form of the app at (x, fromY), moves to toY and lifts there.</summary>
        public static void DragOn(Form form, int x, int fromY, int toY)
        {
            Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, fromY, 0));
            Pump(20);
            if (toY != fromY) Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, x, toY, 0));
            Raise(form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, toY, 0));
            Pump(100);
        }

        /// <summary>Swipes horizontally across the screen at height y.</summary>
        public void Swipe(int fromX, int toX, int y)
        {
            Raise(Form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, fromX, y, 0));
            Raise(Form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, toX, y, 0));
            Raise(Form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, toX, y, 0));
            Settle();
        }

        /// <summary>Taps the centre of the named control of the current subpage.</summary>
        public void Tap(string control)
        {
            Tap(Find(control));
        }

        /// <summary>
        /// Taps a control of the current subpage where it is on screen, at x offset dx from its
        /// left edge (its middle when dx is negative).
        /// </summary>
        public void Tap(ACtrls.AControl c, int dx = -1)
        {
            int top = Pages.CurrentSubpage.Movable.Contains(c) ? ACtrls.AForm.MouseMoveTop : 0;
            Tap(c.Left + (dx < 0 ? c.Width / 2 : dx), c.Top + top + c.Height / 2);
        }

        /// <summary>Steps a combo box with its right arrow until the item at index is selected.</summary>
        public void Select(string combo, int index)
        {
            ACtrls.ACmbBox c = (ACtrls.ACmbBox)Find(combo);
            for (int i = 0; i < c.Items.Count && c.SelectedIndex != index; i++)
                Tap(c.Left + c.Width - 4, c.Top + ACtrls.AForm.MouseMoveTop + c.Height / 2);
            Assert.Equal(index, c.SelectedIndex);
        }

        /// <summary>Removes the session and export files runs leave in the app folder.</summary>
        public static void ClearFiles()
        {
            foreach (string d in new[] { "sessions", "exports" })
                if (Directory.Exists(Path.Combine(AppFolder, d))) Directory.Delete(Path.Combine(AppFolder, d), true);
        }

        public ACtrls.AControl Find(string control)
        {
            foreach (ACtrls.AControl c in Pages.CurrentSubpage.Sticky)
                if (c.Name == control && c.Visible) return c;
            foreach (ACtrls.AControl c in Pages.CurrentSubpage.Movable)
                if (c.Name == control && c.Visible) return c;
            throw new Exception("no visible control " + control + " on " + SubPage);
        }

        /// <summary>A key pressed on the device keyboard, as it reaches the hidden txtInput.</summary>
        public void Key(Keys key)
        {
            TextBox input = Get<TextBox>("txtInput");
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(input, new object[] { new KeyEventArgs(key) });
            Pump(50);
        }

        /// <summary>Types text into the focused field through the hidden txtInput.</summary>
        public void Type(string text)
        {
            Get<TextBox>("txtInput").Text = text;
            Pump(50);
        }

        /// <summary>
        /// True when the screen already shows what a full repaint of the form draws, so nothing
        /// that changed was left unpainted.
        /// </summary>
        public bool ScreenIsCurrent()
        {
            Pump(200);
            byte[] shown = Shot();
            Form.Refresh();
            Pump(200);
            return System.Linq.Enumerable.SequenceEqual(shown, Shot());
        }

        byte[] Shot()
        {
            using (Bitmap b = new Bitmap(Form.ClientSize.Width, Form.ClientSize.Height))
            using (Graphics g = Graphics.FromImage(b))
            using (MemoryStream m = new MemoryStream())
            {
                g.CopyFromScreen(Form.PointToScreen(Point.Empty), Point.Empty, b.Size);
                b.Save(m, System.Drawing.Imaging.ImageFormat.Bmp);
                return m.ToArray();
            }
        }

        /// <summary>Opens the menu from the bottom bar of the current page.</summary>
        public void OpenMenu()
        {
            foreach (ACtrls.AControl c in Pages.CurrentSubpage.Sticky)
                if (c.Name != null && c.Name.EndsWith("Menu") && c.Visible) { Tap(c.Name); return; }
            throw new Exception("no menu button on " + SubPage);
        }

        /// <summary>Taps the menu entry with the given language text, paging with Next.</summary>
        public void Menu(int langId)
        {
            if (Page != "pMenu") OpenMenu();
            for (int i = 0; i < 3; i++)
            {
                foreach (ACtrls.AControl c in Pages.CurrentSubpage.Sticky)
                    if (c is AMenuItem && c.LangID == langId) { Tap(c.Left + 100, c.Top + c.Height / 2); return; }
                Tap(180, 300);
            }
            throw new Exception("no menu entry " + langId);
        }

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed)
            {
                Form.Close();
                Form.Dispose();
            }
            Pump(50);
        }
    }

    /// <summary>
    /// Closes every message box the app shows while it is alive (MessageBox.Show would block the
    /// test) and keeps their texts. It polls from a UI timer, which also ticks in the modal loop.
    /// </summary>
    public class MessageBoxCloser : IDisposable
    {
        public readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        Form seen;

        public MessageBoxCloser()
        {
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                {
                    if (!f.GetType().Name.Contains("MessageBox")) continue;
                    // Closed a tick after it is found, as a user would: closed at once, before Mono
                    // has taken its activation, the form behind it is not activated again.
                    if (f != seen) { seen = f; continue; }
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    Texts.Add(text != null ? (string)text.GetValue(f) : f.Text);
                    f.Close();
                }
            };
            timer.Start();
        }

        public void Dispose() { timer.Stop(); timer.Dispose(); }
    }

    /// <summary>
    /// The GPS receiver stand-in (stubs/gps/feeder.py) on COM1: in the app folder, playing a
    /// track of "lat;lon;alt" rows written to a temporary file.
    /// </summary>
    public class Feeder : IDisposable
    {
        public const double Lat = 50.110920, Lon = 8.682127, Alt = 112.4;
        readonly string track = Path.GetTempFileName();
        public readonly System.Diagnostics.Process Process;

        public Feeder(System.Collections.Generic.IEnumerable<string> rows, double interval)
        {
            File.WriteAllLines(track, rows);
            System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo("python3", string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "\"{0}\" --port COM1: --track \"{1}\" --dir \"{2}\" --interval {3}",
                Path.Combine(AppDriver.AppFolder, "..", "stubs", "gps", "feeder.py"), track, AppDriver.AppFolder, interval));
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            Process = System.Diagnostics.Process.Start(si);
            Process.StandardOutput.ReadLine(); // the link exists once it printed
        }

        /// <summary>A row at the given metres east and north of the start point.</summary>
        public static string At(double east, double north, double alt = Alt)
        {
            double lat = Lat + north / 111195.0;
            double lon = Lon + east / (111195.0 * Math.Cos(Lat * Math.PI / 180));
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000000};{1:0.0000000};{2:0.0}", lat, lon, alt);
        }

        public static System.Collections.Generic.IEnumerable<string> Repeat(string row, int n)
        {
            for (int i = 0; i < n; i++) yield return row;
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                // SIGTERM lets the feeder remove its link.
                System.Diagnostics.Process.Start("kill", "-TERM " + Process.Id).WaitForExit();
                Process.WaitForExit(5000);
            }
            Process.Dispose();
            File.Delete(track);
            string link = Path.Combine(AppDriver.AppFolder, "COM1:");
            try { File.Delete(link); } catch (IOException) { }
        }
    }
}
