/*
 * Builds the main menu and the countdown screen, and handles the taps that move between screens.
 * InitMenu lays out the menu items over as many sub pages as the screen height allows. PreloadMenu
 * pre-renders those sub pages into bitmaps. Each menu handler builds its target screen on first
 * use, looks up that page's index in frmM.Pages by name, and stores it in PageAfterFade and
 * SubPageAfterFade before calling DoFadeOut. Several handlers also record the chosen screen as
 * LastScreen in the application's key under HKEY_CURRENT_USER. InitCountdown builds the countdown
 * page with two sub pages: an editor for the current countdown and an overview of all countdowns,
 * which ResetCountdowns and the overview buttons keep in step with CountdownArrayList.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;

using ACtrls;
using ABmp;

namespace GWatch
{
    public partial class frmMain : Form
    {
        #region Menu
        /// <summary>
        /// Builds the menu page once and adds it to frmM.Pages. Each item is a full-width row 63
        /// units tall. The items are spread over sub pages, and every sub page gets the same Back
        /// and Next buttons as sticky controls.
        /// </summary>
        private void InitMenu()
        {
            // MenuLoaded guards against adding a second menu page to frmM.Pages when both
            // PreloadMenu and a later call reach this method.
            if (MenuLoaded) return;
            
            // The order in which items are added here is the order of the menu rows and the order
            // of the pages.
            ArrayList MenuItems = new ArrayList();
            // Rows per sub page come from the working-area height, minus the 40-unit button bar,
            // divided by the row height, both scaled. Example at scale 1 with a 268-pixel working
            // area: (268 - 40) / 63 = 3 rows.
            int rowsPerPage = (Screen.PrimaryScreen.WorkingArea.Height - AScale.Scale(40)) / AScale.Scale(63);

            // A single select image is loaded once and shared as the background of every menu
            // item.
            IImage iImgSelect = ASkin.PNGFromFile("menu\\select");

            AMenuItem Exit = new AMenuItem();
            Exit.Text = Variables.Languages[42];
            Exit.LangID = 42;
            Exit.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 63);
            Exit.Background = iImgSelect;
            Exit.Icon = ASkin.PNGFromFile("menu\\exit");
            Exit.Owner = this;
            // Exit is wired to MouseDown rather than MouseUp, so it fires when the row is pressed.
            Exit.MouseDown += new AControl.MouseDownHandler(mnuExit_MouseUp);
            MenuItems.Add(Exit);

            AMenuItem StopWatch = new AMenuItem();
            StopWatch.Text = Variables.Languages[43];
            StopWatch.LangID = 43;
            StopWatch.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 63);
            StopWatch.Background = iImgSelect;
            StopWatch.Icon = ASkin.PNGFromFile("menu\\stopwatch");
            StopWatch.Owner = this;
            StopWatch.MouseUp += new AControl.MouseUpHandler(mnuStopWatch_MouseUp);
            MenuItems.Add(StopWatch);

            AMenuItem CountDown = new AMenuItem();
            CountDown.Text = Variables.Languages[44];
            CountDown.LangID = 44;
            CountDown.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 63);
            CountDown.Background = iImgSelect;
            CountDown.Icon = ASkin.PNGFromFile("menu\\countdown");
            CountDown.Owner = this;
            CountDown.MouseUp += new AControl.MouseUpHandler(mnuCountDown_MouseUp);
            MenuItems.Add(CountDown);

            AMenuItem Geocaching = new AMenuItem();
            Geocaching.Text = Variables.Languages[65];
            Geocaching.LangID = 65;
            Geocaching.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 63);
            Geocaching.Background = iImgSelect;
            Geocaching.Icon = ASkin.PNGFromFile("menu\\geocaching");
            Geocaching.Owner = this;
            Geocaching.MouseUp += new AControl.MouseUpHandler(mnuGeocaching_MouseUp);
            MenuItems.Add(Geocaching);


            AMenuItem Sessions = new AMenuItem();
            Sessions.Text = Variables.Languages[45];
            Sessions.LangID = 45;
            Sessions.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 63);
            Sessions.Background = iImgSelect;
            Sessions.Icon = ASkin.PNGFromFile("menu\\sessions");
            Sessions.Owner = this;
            Sessions.MouseUp += new AControl.MouseUpHandler(mnuSessions_MouseUp);
            MenuItems.Add(Sessions);

            AMenuItem Options = new AMenuItem();
            Options.Text = Variables.Languages[46];
            Options.LangID = 46;
            Options.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 63);
            Options.Background = iImgSelect;
            Options.Icon = ASkin.PNGFromFile("menu\\options");
            Options.Owner = this;
            Options.MouseUp += new AControl.MouseUpHandler(mnuOptions_MouseUp);
            MenuItems.Add(Options);

            AMenuItem About = new AMenuItem();
            About.Text = Variables.Languages[47];
            About.LangID = 47;
            About.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 63);
            About.Background = iImgSelect;
            About.Icon = ASkin.PNGFromFile("menu\\about");
            About.Owner = this;
            About.MouseUp += new AControl.MouseUpHandler(mnuAbout_MouseUp);
            MenuItems.Add(About);

            // c counts the rows on the current sub page, from 1. p is the index of the sub page
            // being filled.
            int c = 0;
            int p = 0;

            pMenu = new APage();
            pMenu.Name = "pMenu";
            // Backbutton
            AButton Back = new AButton();
            Back.Image = ASkin.PNGFromFile("menu\\back");
            Back.Image_p = ASkin.PNGFromFile("menu\\back_p");
            Back.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            Back.MouseUp += new AControl.MouseUpHandler(mnuBack_MouseUp);
            Back.Owner = this;
            // NextButton
            AButton Next = new AButton();
            Next.Image = ASkin.PNGFromFile("menu\\next");
            Next.Image_p = ASkin.PNGFromFile("menu\\next_p");
            Next.Rectangle = new Rectangle(AScale.FullWidth() / 2, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            Next.MouseUp += new AControl.MouseUpHandler(mnuNextPage_MouseUp);
            Next.Owner = this;

            // The array has a fixed size of 255 sub pages. Only the slots filled in the loop below
            // are non-null, and the copy loop stops at the first null one.
            ASubPage[] SubPages = new ASubPage[255];
            SubPages[0] = new ASubPage();
            SubPages[0].Sticky.Add(Back);
            SubPages[0].Sticky.Add(Next);

            // Create SubPages
            foreach (AMenuItem i in MenuItems)
            {
                // c is incremented before Top is computed, so the first row on each page gets Top
                // 0.
                c++;
                // When c reaches a multiple of rowsPerPage, this item is the last row on the current
                // sub page and a new sub page is opened, but only if more items follow. Without the
                // Count check a trailing empty sub page would be created. Example with rowsPerPage =
                // 4 and seven items: items 1 to 4 go on sub page 0, items 5 to 7 on sub page 1.
                if (c % rowsPerPage == 0 && MenuItems.Count > c)
                {
                    // Top is taken from c before c is reset, so the last item on a page lands at
                    // row rowsPerPage - 1 and the next page starts again at row 0.
                    i.Top = (c - 1) * 63;
                    SubPages[p].Sticky.Add(i);

                    p++;
                    SubPages[p] = new ASubPage();
                    SubPages[p].Sticky.Add(Back);
                    SubPages[p].Sticky.Add(Next);
                    c = 0;
                }
                else
                {
                    // This is an ordinary row, placed (c - 1) rows below the top of the current
                    // sub page.
                    i.Top = (c - 1) * 63;
                    SubPages[p].Sticky.Add(i);
                }
            }

            // Copies the filled sub pages into pMenu in order. The break on the first null slot
            // ends the copy.
            for (int i = 0; i < SubPages.Length; i++)
            {
                if (SubPages[i] == null) break;
                pMenu.SubPages.Add(SubPages[i]);
            }
            frmM.Pages.Add(pMenu);

            MenuLoaded = true;
        }

        /// <summary>
        /// Opens the geocaching page, building it on first use behind a wait cursor, then saves
        /// "Geocaching" as LastScreen.
        /// </summary>
        private void mnuGeocaching_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!GeocachingLoaded)
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                InitGeocaching();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            // The target page always opens on its first sub page.
            SubPageAfterFade = 0;
            int i = 0;
            // The page index is found by name, because pages are appended to frmM.Pages as they
            // are first built, so their positions are not fixed. If no page matches, PageAfterFade
            // keeps its previous value.
            foreach (APage P in frmM.Pages)
            {
                if (P.Name == "pGeocaching")
                {
                    PageAfterFade = i;
                    break;
                }
                i++;
            }
            DoFadeOut(AFadeDirection.TopToBottom);
            // The key is opened writable and may not exist. A null result skips the save, and the
            // screen change still happens.
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Watch", true);
            if (rk != null)
            {
                rk.SetValue("LastScreen", "Geocaching");
                // Flush writes the value at once instead of waiting for the key to be closed.
                rk.Flush();
                rk.Close();
            }
        }

        /// <summary>
        /// Opens the sessions page. Unlike the other screens, it does not write LastScreen.
        /// </summary>
        private void mnuSessions_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!SessionsLoaded)
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                InitSessions();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            // Calls the month-selection handler directly, with a dummy sender, so the session list
            // is refreshed before the page fades in.
            cmbMonth_SelectedIndexChanged(new object());
            SubPageAfterFade = 0;
            int i = 0;
            foreach (APage P in frmM.Pages)
            {
                if (P.Name == "pSessions")
                {
                    PageAfterFade = i;
                    break;
                }
                i++;
            }
            DoFadeOut(AFadeDirection.TopToBottom);
        }

        /// <summary>
        /// Opens the countdown page, building it with InitCountdown on first use, and saves
        /// "Countdown" as LastScreen.
        /// </summary>
        private void mnuCountDown_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!CountdownLoaded)
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                InitCountdown();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            SubPageAfterFade = 0;
            int i = 0;
            foreach (APage P in frmM.Pages)
            {
                if (P.Name == "pCountDown")
                {
                    PageAfterFade = i;
                    break;
                }
                i++;
            }
            DoFadeOut(AFadeDirection.TopToBottom);

            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Watch", true);
            if (rk != null)
            {
                rk.SetValue("LastScreen", "Countdown");
                rk.Flush();
                rk.Close();
            }

        }

        /// <summary>
        /// About is a sub page of the options page, so this handler builds the options page if
        /// needed and finds both the page index and the index of the "subAbout" sub page.
        /// </summary>
        private void mnuAbout_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!OptionsLoaded)
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                InitOptions();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            SubPageAfterFade = 0;
            int i = 0;
            int j = 0;
            foreach (APage P in frmM.Pages)
            {
                if (P.Name == "pOptions")
                {
                    PageAfterFade = i;
                    // j counts sub pages only within pOptions. If "subAbout" is not found,
                    // SubPageAfterFade stays at the 0 set above.
                    foreach (ASubPage SP in P.SubPages)
                    {
                        if (SP.Name == "subAbout")
                        {
                            SubPageAfterFade = j;
                            break;
                        }
                        j++;
                    }
                    break;
                }
                i++;
            }
            DoFadeOut(AFadeDirection.TopToBottom);
        }

        /// <summary>
        /// Opens the options page on its first sub page. It then triggers the GPS options combo
        /// handler so the controls that depend on that combo match its current selection.
        /// </summary>
        private void mnuOptions_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!OptionsLoaded)
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                InitOptions();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            SubPageAfterFade = 0;
            int i = 0;
            foreach (APage P in frmM.Pages)
            {
                if (P.Name == "pOptions")
                {
                    PageAfterFade = i;
                    break;
                }
                i++;
            }
            DoFadeOut(AFadeDirection.TopToBottom);

            // Reads the page back through PageAfterFade, so it relies on the lookup above having
            // found pOptions. This runs after DoFadeOut has been called.
            APage P2 = (APage)frmM.Pages[PageAfterFade];
            foreach (ASubPage SP in P2.SubPages)
            {
                if (SP.Name == "subGPSOptions")
                {
                    // Searches only the movable controls of "subGPSOptions" for "cmbGPSOptions"
                    // and passes that control to the handler as its sender.
                    foreach (AControl C in SP.Movable)
                    {
                        if (C.Name == "cmbGPSOptions")
                        {
                            this.cmbGPSOptions_SelectedIndexChanged(C);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the menu and pre-renders it so the first menu fade does not have to paint from
        /// scratch.
        /// </summary>
        private void PreloadMenu()
        {
            // Sleep(0) gives up the rest of the current time slice to other ready threads before
            // the menu is built.
            Thread.Sleep(0);
            InitMenu();
            foreach (ASubPage SP in pMenu.SubPages)
            {
                // Each sub page gets a bitmap the size of the working area. DoOnPaint draws that
                // sub page into it, and the result is kept in CachedBmp.
                SP.CachedBmp = ABitmap.Bmp(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
                using (Graphics g = Graphics.FromImage(SP.CachedBmp))
                {
                    DoOnPaint(g, new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height), SP);
                }
                // Cache Sticky too....
                foreach (AControl C in SP.Sticky)
                {
                    // Only menu items are cached against the wallpaper. The Back and Next buttons
                    // in the same Sticky list are skipped.
                    if (C is AMenuItem)
                    {
                        ((AMenuItem)C).Cache(Wallpaper);
                    }
                }
            }


        }

        /// <summary>
        /// Opens the stopwatch page, building it on first use, and saves "Stopwatch" as LastScreen.
        /// </summary>
        private void mnuStopWatch_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!StopwatchLoaded)
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                InitStopwatch();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            SubPageAfterFade = 0;
            int i = 0;
            foreach (APage P in frmM.Pages)
            {
                if (P.Name == "pStopWatch")
                {
                    PageAfterFade = i;
                    break;
                }
                i++;
            }
            DoFadeOut(AFadeDirection.TopToBottom);

            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Watch", true);
            if (rk != null)
            {
                rk.SetValue("LastScreen", "Stopwatch");
                rk.Flush();
                rk.Close();
            }
        }

        /// <summary>
        /// Closes the form and then ends the message loop through Application.Exit.
        /// </summary>
        private void mnuExit_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            this.Close();
            Application.Exit();
        }

        /// <summary>
        /// Moves to the next menu sub page while staying on the current page, and wraps to the
        /// first sub page after the last one.
        /// </summary>
        private void mnuNextPage_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            PageAfterFade = frmM.CurPage;
            foreach (APage P in frmM.Pages)
            {
                if (P.Name == "pMenu")
                {
                    // Example with two sub pages: from sub page 1 the next index is 2, which is
                    // not below Count 2, so it wraps to 0.
                    SubPageAfterFade = P.CurSPage + 1;
                    if (SubPageAfterFade >= P.SubPages.Count)
                    {
                        SubPageAfterFade = 0;
                    }
                    break;
                }
            }
            // The fade area is the working area minus the height of the tapped button. The bottom
            // button bar is therefore left out of the animation.
            DoFadeOut(AFadeDirection.RightToLeft, new Rectangle(0, 0, Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height - ((AControl)sender).Height));
        }


        /// <summary>
        /// Leaves the menu for the page and sub page saved in PageAfterMenu and SubPageAfterMenu.
        /// </summary>
        private void mnuBack_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            PageAfterFade = PageAfterMenu;
            SubPageAfterFade = SubPageAfterMenu;

            // PageID maps a page name to its index. LastScreen is rewritten only when returning to
            // the stopwatch, countdown or geocaching page. For any other page the stored value is
            // left as it was.
            if (frmM.PageID("pStopWatch") == PageAfterMenu)
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Watch", true);
                if (rk != null)
                {
                    rk.SetValue("LastScreen", "Stopwatch");
                    rk.Flush();
                    rk.Close();
                }
            }
            else if (frmM.PageID("pCountDown") == PageAfterMenu)
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Watch", true);
                if (rk != null)
                {
                    rk.SetValue("LastScreen", "Countdown");
                    rk.Flush();
                    rk.Close();
                }

            }
            else if (frmM.PageID("pGeocaching") == PageAfterMenu)
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Watch", true);
                if (rk != null)
                {
                    rk.SetValue("LastScreen", "Geocaching");
                    rk.Flush();
                    rk.Close();
                }
            }
            // The fade direction is the same TopToBottom used when opening screens from the menu.
            DoFadeOut(AFadeDirection.TopToBottom);
        }
        #endregion

        #region Countdown
        /// <summary>
        /// Builds the countdown page once. Sub page 0 shows and edits the current countdown. Sub
        /// page 1 lists all countdowns. The labels and start/stop buttons are kept in fields so
        /// ResetCountdowns can update them later.
        /// </summary>
        private void InitCountdown()
        {
            if (CountdownLoaded) return;
            APage P = new APage();
            P.Name = "pCountDown";

            sCountDown = new ASubPage();
            sCountDown.Name = "sCountDown";

            // Shows the position of the current countdown as "current/total". Tapping it runs the
            // same handler as the add button, which opens the overview.
            lblActiveCT = new ALabel();
            lblActiveCT.Name = "lblActiveCT";
            lblActiveCT.Owner = this;
            lblActiveCT.col = Variables.FGColor;
            lblActiveCT.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            lblActiveCT.Rectangle = new Rectangle(0, 0, 50, 32);
            lblActiveCT.VAlign = TextVAlignment.Middle;
            lblActiveCT.HAlign = TextHAlignment.Center;
            lblActiveCT.Text = "1/1";
            lblActiveCT.MouseUp += new AControl.MouseUpHandler(btnCTAdd_MouseUp);
            sCountDown.Sticky.Add(lblActiveCT);

            // Shows the remaining time, centered between the 50-unit counter label and a matching
            // 50-unit margin on the right.
            lblCTTime = new ALabel();
            lblCTTime.Name = "lblCTTime";
            lblCTTime.Owner = this;
            lblCTTime.col = Variables.FGColor;
            lblCTTime.Text = "--:--:--";
            lblCTTime.fnt = new Font("Tahoma", 18, FontStyle.Bold);
            lblCTTime.Rectangle = new Rectangle(50, 0, AScale.FullWidth() - 100, 32);
            lblCTTime.HAlign = TextHAlignment.Center;
            lblCTTime.VAlign = TextVAlignment.Middle;
            sCountDown.Sticky.Add(lblCTTime);

            // Start and Stop share one rectangle. Only one of them is visible at a time, so both
            // route to the same MouseDown handler.
            btnCTStart = new AStartStop();
            btnCTStart.Name = "btnCTStart";
            btnCTStart.Rectangle = new Rectangle(AScale.FullWidth() / 4, 50, AScale.FullWidth() / 2, 43);
            btnCTStart.Image = ASkin.PNGFromFile("main\\start");
            btnCTStart.Image_p = ASkin.PNGFromFile("main\\start_p");
            btnCTStart.MouseDown += new AControl.MouseDownHandler(btnCTStart_MouseDown);
            btnCTStart.Owner = this;
            btnCTStart.Font = new Font("Tahoma", 14, FontStyle.Bold);
            btnCTStart.Text = Variables.Languages[48];
            btnCTStart.LangID = 48;

            btnCTStop = new AStartStop();
            btnCTStop.Name = "btnCTStop";
            btnCTStop.Rectangle = new Rectangle(AScale.FullWidth() / 4, 50, AScale.FullWidth() / 2, 43);
            btnCTStop.Image = ASkin.PNGFromFile("main\\stop");
            btnCTStop.Image_p = ASkin.PNGFromFile("main\\stop_p");
            btnCTStop.MouseDown += new AControl.MouseDownHandler(btnCTStart_MouseDown);
            btnCTStop.Visible = false;
            btnCTStop.Owner = this;
            btnCTStop.Font = new Font("Tahoma", 14, FontStyle.Bold);
            btnCTStop.Text = Variables.Languages[49];
            btnCTStop.LangID = 49;

            sCountDown.Sticky.Add(btnCTStart);
            sCountDown.Sticky.Add(btnCTStop);

            // The bottom bar is split into four equal quarters. Each later button takes its left
            // edge from the previous button's right edge.
            AButton btnCTAdd = new AButton();
            btnCTAdd.Name = "btnCTAdd";
            btnCTAdd.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnCTAdd.Image = ASkin.PNGFromFile("countdown\\add");
            btnCTAdd.Image_p = ASkin.PNGFromFile("countdown\\add_p");
            btnCTAdd.Owner = this;
            btnCTAdd.MouseUp += new AControl.MouseUpHandler(btnCTAdd_MouseUp);
            sCountDown.Sticky.Add(btnCTAdd);

            AButton btnCTLight = new AButton();
            btnCTLight.Name = "btnCTLight";
            // Left and Width come back in scaled pixels, so the sum is divided by AScale.Ratio to
            // return to the units this Rectangle takes. Example at ratio 2 with a width of 240:
            // Add spans 0 to 120 pixels, and 120 / 2 = 60, the second quarter.
            btnCTLight.Rectangle = new Rectangle((btnCTAdd.Left + btnCTAdd.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            // Light and ACDC show only a spacer image, have no pressed image and no handler, and
            // act as fillers in the bar.
            btnCTLight.Image = ASkin.PNGFromFile("main\\spacer");
            btnCTLight.Owner = this;
            sCountDown.Sticky.Add(btnCTLight);

            AButton btnCTACDC = new AButton();
            btnCTACDC.Name = "btnCTACDC";
            btnCTACDC.Rectangle = new Rectangle((btnCTLight.Left + btnCTLight.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnCTACDC.Image = ASkin.PNGFromFile("main\\spacer");
            btnCTACDC.Owner = this;
            sCountDown.Sticky.Add(btnCTACDC);

            AButton btnMenu = new AButton();
            btnMenu.Name = "btnCTMenu";
            btnMenu.Rectangle = new Rectangle((btnCTACDC.Left + btnCTACDC.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnMenu.Image = ASkin.PNGFromFile("main\\menu");
            btnMenu.Image_p = ASkin.PNGFromFile("main\\menu_p");
            btnMenu.MouseUp += new AControl.MouseUpHandler(btnMenu_MouseUp);
            btnMenu.Owner = this;
            sCountDown.Sticky.Add(btnMenu);

            // The scrolling area starts 10 units below the start/stop button and is as tall as the
            // full height minus that button's bottom edge and the menu bar height.
            sCountDown.MovableRect = new Rectangle(0, (btnCTStart.Top + btnCTStart.Height) / AScale.Ratio + 10, AScale.FullWidth(), AScale.FullHeight() - ((btnCTStart.Top + btnCTStart.Height + btnMenu.Height) / AScale.Ratio));

            AUpDown udHour = new AUpDown();
            udHour.Owner = this;
            udHour.Name = "udHour";
            udHour.Left = 0;
            udHour.Width = AScale.FullWidth();
            // GetNextMovableY gives the next free y in the movable list. This control is added to
            // Movable only after its Top is set, so hours, minutes and seconds stack one below
            // another.
            udHour.Top = (sCountDown.GetNextMovableY() / AScale.Ratio);
            udHour.MouseDown += new AControl.MouseDownHandler(ud_MouseDown);
            udHour.MouseUp += new AControl.MouseUpHandler(ud_MouseUp);

            ALabel lblHour = new ALabel();
            lblHour.Owner = this;
            // The caption sits over the same rectangle as its up/down control and is centered in
            // it.
            lblHour.Rectangle = new Rectangle(0, (udHour.Top) / AScale.Ratio, AScale.FullWidth(), udHour.Height / AScale.Ratio);
            lblHour.Text = Variables.Languages[53];
            lblHour.LangID = 53;
            lblHour.VAlign = TextVAlignment.Middle;
            lblHour.HAlign = TextHAlignment.Center;

            sCountDown.Movable.Add(udHour);
            sCountDown.Movable.Add(lblHour);

            AUpDown udMinute = new AUpDown();
            udMinute.Owner = this;
            udMinute.Name = "udMinute";
            udMinute.Left = 0;
            udMinute.Width = AScale.FullWidth();
            udMinute.Top = (sCountDown.GetNextMovableY() / AScale.Ratio);
            udMinute.MouseDown += new AControl.MouseDownHandler(ud_MouseDown);
            udMinute.MouseUp += new AControl.MouseUpHandler(ud_MouseUp);

            ALabel lblMinute = new ALabel();
            lblMinute.Owner = this;
            lblMinute.Rectangle = new Rectangle(0, (udMinute.Top) / AScale.Ratio, AScale.FullWidth(), udMinute.Height / AScale.Ratio);
            lblMinute.Text = Variables.Languages[54];
            lblMinute.LangID = 54;
            lblMinute.VAlign = TextVAlignment.Middle;
            lblMinute.HAlign = TextHAlignment.Center;

            sCountDown.Movable.Add(udMinute);
            sCountDown.Movable.Add(lblMinute);

            AUpDown udSecond = new AUpDown();
            udSecond.Owner = this;
            udSecond.Name = "udSecond";
            udSecond.Left = 0;
            udSecond.Width = AScale.FullWidth();
            udSecond.Top = (sCountDown.GetNextMovableY() / AScale.Ratio);
            udSecond.MouseDown += new AControl.MouseDownHandler(ud_MouseDown);
            udSecond.MouseUp += new AControl.MouseUpHandler(ud_MouseUp);

            ALabel lblSecond = new ALabel();
            lblSecond.Owner = this;
            lblSecond.Rectangle = new Rectangle(0, (udSecond.Top) / AScale.Ratio, AScale.FullWidth(), udSecond.Height / AScale.Ratio);
            lblSecond.Text = Variables.Languages[55];
            lblSecond.LangID = 55;
            lblSecond.HAlign = TextHAlignment.Center;
            lblSecond.VAlign = TextVAlignment.Middle;

            sCountDown.Movable.Add(udSecond);
            sCountDown.Movable.Add(lblSecond);

            P.SubPages.Add(sCountDown);

            sCTOverview = new ASubPage();
            sCTOverview.Name = "sCTOverview";
            // The overview scrolls over everything except the 40-unit button bar.
            sCTOverview.MovableRect = new Rectangle(0, 0, AScale.FullWidth(), AScale.FullHeight() - 40);

            AButton btnCTAddAdd = new AButton();
            btnCTAddAdd.Name = "btnCTAddAdd";
            btnCTAddAdd.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnCTAddAdd.Image = ASkin.PNGFromFile("countdown\\add_add");
            btnCTAddAdd.Image_p = ASkin.PNGFromFile("countdown\\add_add_p");
            btnCTAddAdd.MouseUp += new AControl.MouseUpHandler(btnCTAddAdd_MouseUp);
            btnCTAddAdd.Owner = this;
            // The overview buttons are pre-rendered against the wallpaper when they are built,
            // because this sub page is not covered by PreloadMenu.
            btnCTAddAdd.Cache(Wallpaper);
            sCTOverview.Sticky.Add(btnCTAddAdd);

            AButton btnCTAddStart = new AButton();
            btnCTAddStart.Name = "btnCTAddStart";
            // The left edge comes from btnCTAdd on the other sub page. Both bars use the same
            // quarters, so this is the second quarter.
            btnCTAddStart.Rectangle = new Rectangle((btnCTAdd.Left + btnCTAdd.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnCTAddStart.Image = ASkin.PNGFromFile("countdown\\add_start_all");
            btnCTAddStart.Image_p = ASkin.PNGFromFile("countdown\\add_start_all_p");
            btnCTAddStart.Owner = this;
            btnCTAddStart.MouseDown += new AControl.MouseDownHandler(btnCTAddStart_MouseDown);
            btnCTAddStart.Cache(Wallpaper);
            sCTOverview.Sticky.Add(btnCTAddStart);

            AButton btnCTAddStop = new AButton();
            btnCTAddStop.Name = "btnCTAddStop";
            btnCTAddStop.Rectangle = new Rectangle((btnCTAddStart.Left + btnCTAddStart.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnCTAddStop.Image = ASkin.PNGFromFile("countdown\\add_stop_all");
            btnCTAddStop.Image_p = ASkin.PNGFromFile("countdown\\add_stop_all_p");
            btnCTAddStop.Owner = this;
            btnCTAddStop.MouseDown += new AControl.MouseDownHandler(btnCTAddStop_MouseDown);
            btnCTAddStop.Cache(Wallpaper);
            sCTOverview.Sticky.Add(btnCTAddStop);

            AButton btnCTAddBack = new AButton();
            btnCTAddBack.Name = "btnCTAddBack";
            btnCTAddBack.Rectangle = new Rectangle((btnCTAddStop.Left + btnCTAddStop.Width) / AScale.Ratio, AScale.FullHeight() - 40, AScale.FullWidth() / 4, 40);
            btnCTAddBack.Image = ASkin.PNGFromFile("main\\add_back");
            btnCTAddBack.Image_p = ASkin.PNGFromFile("main\\add_back_p");
            btnCTAddBack.Owner = this;
            btnCTAddBack.MouseUp += new AControl.MouseUpHandler(btnCTAddBack_MouseUp);
            btnCTAddBack.Cache(Wallpaper);
            sCTOverview.Sticky.Add(btnCTAddBack);

            CountDown CT = new CountDown();
            CT.TimeOver += new CountDown.TimeOverHandler(CountDown_TimeOver);
            // The first countdown's ID is its index in CountdownArrayList, so later countdowns can
            // be looked up by ID.
            CT.ID = CountdownArrayList.Count;
            CountdownArrayList.Add(CT);

            AOverviewItem AOi = new AOverviewItem();
            AOi.isCountdown = true;
            // The overview item is tied to countdown index 0, the one created just above.
            AOi.ID = 0;
            AOi.Owner = this;
            AOi.Cache();
            AOi.MouseDown += new AControl.MouseDownHandler(aoItem_MouseDown);
            AOi.MouseUp += new AControl.MouseUpHandler(aoItem_MouseUp);
            sCTOverview.Movable.Add(AOi);

            P.SubPages.Add(sCTOverview);
            frmM.Pages.Add(P);
            CountdownLoaded = true;
        }
        #region countdown overview
        /// <summary>
        /// Makes sure CountdownCurrent points to a countdown that has not been deleted, then brings
        /// the label, time and start/stop buttons of the editor sub page in line with it.
        /// </summary>
        private void ResetCountdowns()
        {
            int i = 0;
            // The loop stops at index CountdownCurrent. If that countdown is marked Deleted,
            // FindValidCT picks another index. If CountdownCurrent is past the end of the list,
            // the loop makes no change.
            foreach (CountDown Cd in CountdownArrayList)
            {
                if (i == CountdownCurrent && Cd.Deleted)
                {
                    CountdownCurrent = FindValidCT();
                    break;
                }
                else if (i == CountdownCurrent && !Cd.Deleted)
                {
                    break;
                }
                i++;
            }
            CountDown C = (CountDown)CountdownArrayList[CountdownCurrent];
            // The index is shown one-based. Example: CountdownCurrent 1 with three countdowns
            // gives "2/3".
            lblActiveCT.Text = String.Format("{0}/{1}", (CountdownCurrent + 1).ToString(), CountdownArrayList.Count.ToString());
            lblCTTime.Text = Functions.FormatCountdownTime(C.Time);
            // Both buttons are hidden first, so exactly one of them ends up visible.
            btnCTStart.Visible = false;
            btnCTStop.Visible = false;
            if (C.Running)
            {
                btnCTStop.Visible = true;
            }
            else
            {
                if (C.Time == 0)
                {
                    // A finished countdown whose alarm sound or vibration pattern is still active
                    // shows Stop rather than Start. The same button then serves to end the alarm.
                    if (Variables.SndPlayer.Playing() || AHaptic.PatternActive)
                    {
                        btnCTStop.Visible = true;
                    }
                    else
                    {
                        btnCTStart.Visible = true;   
                    }
                }
                else
                {
                    btnCTStart.Visible = true;   
                }
            }
        }
        /// <summary>
        /// Returns from the overview to sub page 0 of the countdown page after refreshing the
        /// editor, in case the current countdown was deleted or changed.
        /// </summary>
        private void btnCTAddBack_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            PageAfterFade = frmM.CurPage;
            SubPageAfterFade = 0;
            ResetCountdowns();
            DoFadeOut(AFadeDirection.LeftToRight);
        }

        /// <summary>
        /// Stops every running countdown, then repaints only the overview list.
        /// </summary>
        private void btnCTAddStop_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            foreach (CountDown Cd in CountdownArrayList)
            {
                if (Cd.Running)
                {
                    Cd.Stop();
                }
            }
            Invalidate(sCTOverview.MovableRect);
        }

        /// <summary>
        /// Starts every countdown that is not running, then repaints the overview list so the items
        /// show their new state.
        /// </summary>
        private void btnCTAddStart_MouseDown(object sender, MouseEventArgs e, bool Movable)
        {
            foreach (CountDown Cd in CountdownArrayList)
            {
                if (!Cd.Running)
                {
                    Cd.Start();
                }
            }
            Invalidate(sCTOverview.MovableRect);
        }
        #endregion
        #endregion
    }
}
