/*
 * Checks that a shown favorites panel notices a page tracked from outside it. The panel must write
 * both the page's URL and its redirect target into the synthetic feeds file. PumpUntil, also used
 * by the synchronizer tests, runs the message loop until a condition holds or fifteen seconds
 * pass. It leaves the final judgment to the caller's asserts.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FavCommonData;
using FavUIControl;
using Xunit;

namespace Norvevo.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// Returns without failing at the timeout. The condition is tested before each pass, and
        /// the 50 ms sleep keeps the loop from spinning.
        /// </summary>
        internal static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void PanelPublishesTrackedPagesAndTheirRedirects()
        {
            string favorites = TestData.Root + "PanelFavorites";
            Directory.CreateDirectory(favorites + "/Sites");
            File.WriteAllText(favorites + "/Sites/Tracked.url", "[InternetShortcut]\r\nURL=http://tracked.example/\r\n");
            File.WriteAllText(favorites + "/Sites/Other.url", "[InternetShortcut]\r\nURL=http://other.example/\r\n");
            SystemData.FavoritesPath = favorites;
            // The feeds file is deleted so that its appearance marks the panel's reaction to the
            // save below.
            File.Delete(TestData.Root + "SyntheticFeeds.dat");
            InternetShortcutData tracked = new InternetShortcutData();
            // A first save with default values before the panel is shown; tracking arrives only
            // with the second save.
            tracked.Save("Sites\\Tracked");

            Form host = new Form();
            FavUiCtrl panel = new FavUiCtrl();
            panel.Dock = DockStyle.Fill;
            host.Controls.Add(panel);
            host.Show();
            try
            {
                // The page is tracked from outside the panel, as the browser plug-in would.
                tracked.AutoWatch = true;
                tracked.RedirectedURL = "http://tracked.example/home";
                tracked.Save("Sites\\Tracked");

                PumpUntil(() => File.Exists(TestData.Root + "SyntheticFeeds.dat"));
                SyntheticFeedsList.Load();
                // Two entries, one per URL: the original and the redirect both map to the
                // shortcut's relative name, and the untracked Other has none.
                Assert.Equal(2, SyntheticFeedsList.SyntheticFeeds.Count);
                Assert.Equal("Sites\\Tracked", SyntheticFeedsList.SyntheticFeeds["http://tracked.example/"]);
                Assert.Equal("Sites\\Tracked", SyntheticFeedsList.SyntheticFeeds["http://tracked.example/home"]);
            }
            finally
            {
                host.Close();
                host.Dispose();
            }
        }
    }
}
