/*
 * Checks the state a freshly started app shows and the main menu it opens, driving the app through
 * AppDriver by control and page names.
 */
using System.Windows.Forms;
using ACtrls;
using Xunit;

namespace GWatch.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartsOnTheStopwatchPageAndTheMenuHasSevenEntries()
        {
            using (AppDriver app = new AppDriver())
            {
                Assert.Equal("sStopWatch", app.SubPage);
                Assert.Equal("00:00.000", app.Get<ALabel>("lblTime").Text);
                // The Text is read only when btnStart is an AStartStop; any other type yields
                // null, which fails the assert.
                Assert.Equal("Start", app.Find("btnStart").GetType() == typeof(AStartStop) ? ((AStartStop)app.Find("btnStart")).Text : null);
                Assert.Equal("Split", ((AStartStop)app.Find("btnSplit")).Text);
                app.Find("btnMenu");

                app.OpenMenu();
                Assert.Equal("pMenu", app.Page);
                int items = 0;
                // Menu entries are counted over the sticky controls of every subpage of the open
                // page.
                foreach (ASubPage sp in app.Pages.CurrentPage.SubPages)
                    foreach (AControl c in sp.Sticky)
                        if (c is AMenuItem) items++;
                Assert.Equal(7, items);
            }
        }
    }
}
