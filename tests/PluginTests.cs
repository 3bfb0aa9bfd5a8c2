/*
 * Exercises the browser plug-ins: the helper object's changed-page test, the bar's view switching
 * on registered window messages, and its navigation in the host browser. It also covers the
 * toolbar's commands and each component's registry registration. Tests drive the controls
 * directly, calling the protected WndProc through reflection and clicking tool strip items by
 * name. They give the components SHDocVw browser objects as their site, whose recorded navigations
 * and bar requests the asserts read.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FavCommonData;
using FavNativeCallsHelper;
using Microsoft.Win32;
using Xunit;

namespace Norvevo.Tests
{
    public class PluginTests
    {
        [Fact]
        public void HelperObjectSeesChangesMadeAfterTheLatestVisit()
        {
            // The cases below pin WasChanged down. It returns false with no recorded change and
            // true when the change is newer than every visit. It returns false again once a visit
            // under the redirect URL is newer.
            NorvevoBHO.NorvevoBHO bho = new NorvevoBHO.NorvevoBHO();
            InternetShortcutData data = new InternetShortcutData();
            data.RedirectedURL = "http://moved.example/";
            // HistoryList is static; clearing it makes the first checks see a page never visited.
            HistoryData.HistoryList.Clear();

            // No change was ever recorded.
            Assert.False(bho.WasChanged("http://page.example/", data));
            // A change on a page never visited.
            data.LastChange = DateTime.Now;
            Assert.True(bho.WasChanged("http://page.example/", data));

            // A visit two hours before the change leaves the page changed.
            HistoryData.HistoryList["http://page.example/"] = new HistoryData.VisitData(DateTime.Now.AddHours(-2), true);
            Assert.True(bho.WasChanged("http://page.example/", data));
            // A later visit through the redirect counts as the newest visit.
            HistoryData.HistoryList["http://moved.example/"] = new HistoryData.VisitData(DateTime.Now.AddHours(1), true);
            Assert.False(bho.WasChanged("http://page.example/", data));
        }

        /// <summary>
        /// RegisterWindowMessage returns the same number for the same name on every call, so this
        /// matches what the bar registered. The message goes straight to the protected WndProc
        /// through reflection, so it is handled before Send returns.
        /// </summary>
        private static void Send(Control target, string messageName)
        {
            Message message = Message.Create(target.Handle, (int)NativeCallsHelper.RegisterWindowMessage(messageName), IntPtr.Zero, IntPtr.Zero);
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { message });
        }

        [Fact]
        public void BarSwitchesItsViewOnTheToolbarsMessages()
        {
            SystemData.FavoritesPath = TestData.Root + "BarFavorites";
            NorvevoIEBar.NorvevoIEBar bar = new NorvevoIEBar.NorvevoIEBar();
            // SetSite gives the bar the browser it sits in, before the bar is shown.
            bar.SetSite(new SHDocVw.WebBrowserClass());
            Form host = new Form();
            bar.Dock = DockStyle.Fill;
            host.Controls.Add(bar);
            host.Show();
            try
            {
                // The bar holds the panel as its first child; the tree and alerts list are found
                // by control name.
                Control panel = bar.Controls[0];
                Control tree = panel.Controls["FavoritesTree"], alerts = panel.Controls["AlertsListView"];

                Send(bar, "Whatsnewer#AlertsBarMessage");
                Assert.True(alerts.Visible);
                Assert.False(tree.Visible);

                Send(bar, "Whatsnewer#FavoritesBarMessage");
                Assert.True(tree.Visible);
                Assert.False(alerts.Visible);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void BarOpensPagesInTheBrowserItSitsIn()
        {
            SHDocVw.WebBrowserClass browser = new SHDocVw.WebBrowserClass();
            using (NorvevoIEBar.NorvevoIEBar bar = new NorvevoIEBar.NorvevoIEBar())
            {
                bar.SetSite(browser);
                bar.RunInCurrentTab("http://here.example/");
                bar.RunInNewTab("http://there.example/");
            }
            // Each navigation is recorded with the flags passed. The current-tab call moves the
            // browser's own location, while the new-tab call leaves it.
            Assert.Equal(new[] { "http://here.example/ flags=0", "http://there.example/ flags=2048" }, browser.Navigations.ToArray());
            Assert.Equal("http://here.example/", browser.LocationURL);
        }

        [Fact]
        public void ToolbarAsksTheBrowserForTheBar()
        {
            SHDocVw.WebBrowserClass browser = new SHDocVw.WebBrowserClass();
            NorvevoDeskband.NorvevoBand toolbar = new NorvevoDeskband.NorvevoBand();
            toolbar.SetSite(browser);
            ((ToolStrip)toolbar.Controls["toolStrip1"]).Items["toolStripButton1"].PerformClick();
            // The button asks the site browser to show the bar registered under this class ID,
            // with show set to true.
            Assert.Equal(new[] { "{CE8B48CC-BFDC-4e2a-8A06-2E53F2D83407} show=True" }, browser.BrowserBars.ToArray());
        }

        /// <summary>
        /// The browser showing a document that is not HTML, such as a picture or a PDF file.
        /// </summary>
        private class NonHtmlBrowser : SHDocVw.WebBrowser
        {
            /// <summary>
            /// A plain object rather than an HTML document, while ReadyState reports complete.
            /// </summary>
            public object Document { get { return new object(); } }
            public SHDocVw.tagREADYSTATE ReadyState { get { return SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE; } }
            public int HWND { get { return 0; } }
            public string FullName { get { return "C:\\Program Files\\Internet Explorer\\iexplore.exe"; } }
            public string LocationURL { get { return "http://pictures.example/a.png"; } }
            public string LocationName { get { return LocationURL; } }
            /// <summary>
            /// The events accept handlers and drop them, so nothing is ever raised.
            /// </summary>
            public event SHDocVw.DWebBrowserEvents2_ProgressChangeEventHandler ProgressChange { add { } remove { } }
            public event SHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2 { add { } remove { } }
            public void ShowBrowserBar(ref object pvaClsid, ref object pvarShow, ref object pvarSize) { }
            public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers) { }
        }

        [Fact]
        public void ToolbarPageCommandsDoNothingOnAPageThatIsNotHtml()
        {
            NorvevoDeskband.NorvevoBand toolbar = new NorvevoDeskband.NorvevoBand();
            toolbar.SetSite(new NonHtmlBrowser());
            // Each command finds no page to relay it to and does nothing.
            ToolStrip strip = (ToolStrip)toolbar.Controls["toolStrip1"];
            // The test passes when no click throws; there is nothing else to assert.
            strip.Items["toolStripButton3"].PerformClick();
            ToolStripItemCollection filtering = ((ToolStripSplitButton)strip.Items["toolStripSplitButton1"]).DropDownItems;
            foreach (string item in new[] { "showFiltersToolStripMenuItem", "hideFiltersToolStripMenuItem", "clearAllFiltersToolStripMenuItem" })
                filtering[item].PerformClick();
        }

        [Fact]
        public void PluginsRegisterAndUnregisterThemselves()
        {
            string bhoKey = NorvevoBHO.NorvevoBHO.BHOKEYNAME + "\\{61796bcc-6158-4921-82bd-4ed2a22586d9}";
            NorvevoBHO.NorvevoBHO.RegisterBHO(typeof(NorvevoBHO.NorvevoBHO));
            // Again, as a repair or a reinstall over an existing install does.
            NorvevoBHO.NorvevoBHO.RegisterBHO(typeof(NorvevoBHO.NorvevoBHO));
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(bhoKey).GetValue("Alright"));
            NorvevoBHO.NorvevoBHO.UnregisterBHO(typeof(NorvevoBHO.NorvevoBHO));
            // Unregistering deletes the whole class key, not just its values.
            Assert.Null(Registry.LocalMachine.OpenSubKey(bhoKey));

            string bandKey = "CLSID\\{F286A58F-CB2A-4938-BFDD-3DCB238737A4}";
            NorvevoDeskband.NorvevoBand.Register(typeof(NorvevoDeskband.NorvevoBand));
            // The default value of the band's class key holds its name.
            Assert.Equal("WhatsNewerDeskband", Registry.ClassesRoot.OpenSubKey(bandKey).GetValue(null));
            // The band and the bar register under different category subkeys, each checked only
            // for presence.
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(bandKey + "\\Implemented Categories\\{00021494-0000-0000-C000-000000000046}"));
            NorvevoDeskband.NorvevoBand.Unregister(typeof(NorvevoDeskband.NorvevoBand));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(bandKey));

            string barKey = "CLSID\\{CE8B48CC-BFDC-4E2A-8A06-2E53F2D83407}";
            NorvevoIEBar.NorvevoIEBar.Register(typeof(NorvevoIEBar.NorvevoIEBar));
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(barKey + "\\Implemented Categories\\{00021493-0000-0000-C000-000000000046}"));
            NorvevoIEBar.NorvevoIEBar.Unregister(typeof(NorvevoIEBar.NorvevoIEBar));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(barKey));
        }
    }
}
