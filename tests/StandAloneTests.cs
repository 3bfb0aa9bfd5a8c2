/*
 * Runs the stand-alone program twice. Once it starts through its real entry point for a new user,
 * and once as a main form whose tray menu pauses and resumes the service. NewUserWithFavorites
 * sets up a single favorites folder and removes the licence file and its registry copy, so the
 * start sees a first run. The entry point runs its own message loop and returns only when the main
 * form closes, so a timer started beforehand inspects and closes that form.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FavCommonData;
using Microsoft.Win32;
using NorvevoStandAlone;
using Xunit;

namespace Norvevo.Tests
{
    public class StandAloneTests
    {
        /// <summary>
        /// Pumps messages for the whole period with no early exit, giving the service a fixed time
        /// to change state.
        /// </summary>
        private static void PumpFor(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private static ToolStripItem PanelItem(Form main, string name)
        {
            // The panel is the form's first child, and the tool strip is found by name inside it.
            ToolStrip strip = (ToolStrip)main.Controls[0].Controls["toolStrip1"];
            return strip.Items[name];
        }

        private static void NewUserWithFavorites()
        {
            string favorites = TestData.Root + "StartFavorites";
            Directory.CreateDirectory(favorites + "/News");
            File.WriteAllText(favorites + "/News/Daily.url", "[InternetShortcut]\r\nURL=http://daily.example/\r\n");
            SystemData.FavoritesPath = favorites;
            File.Delete(TestData.Root + "norvevo.lic");
            Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer").DeleteValue("figyou", false);
        }

        [Fact]
        public void StartOpensTheServiceWindowWithTheTrialBanner()
        {
            NewUserWithFavorites();
            string title = null;
            bool banner = false;
            int nodes = 0;
            System.Windows.Forms.Timer look = new System.Windows.Forms.Timer();
            // Fires three seconds after the loop starts; the handler stops the timer first, so it
            // runs once.
            look.Interval = 3000;
            look.Tick += (s, e) =>
            {
                look.Stop();
                foreach (Form form in Application.OpenForms)
                {
                    if (form is NorvevoMainForm)
                    {
                        title = form.Text;
                        banner = PanelItem(form, "ActivateButton").Visible;
                        nodes = ((TreeView)form.Controls[0].Controls["FavoritesTree"]).Nodes.Count;
                        // Closing the main form ends the program's message loop, which lets the
                        // Invoke call below return.
                        form.Close();
                        break;
                    }
                }
            };
            look.Start();

            // Invoke with null arguments needs an entry point without parameters. The call blocks
            // until the program's loop ends.
            typeof(NorvevoMainForm).Assembly.EntryPoint.Invoke(null, null);

            Assert.Equal("What'sNewer 1.0", title);
            Assert.True(banner);
            // One root node: the News folder holding Daily.
            Assert.Equal(1, nodes);
            Assert.Equal("Version 1.0 Trial - 30 days left", SystemData.AboutVersionString);
        }

        [Fact]
        public void PausingRenamesTheServiceWindowAndResumingRestoresIt()
        {
            NewUserWithFavorites();
            NorvevoMainForm main = new NorvevoMainForm(false);
            main.Show();
            try
            {
                PumpFor(1000);
                Assert.True(SystemData.IsServiceActive());
                Assert.False(SystemData.IsServicePaused());

                // TrayMenu is a private field read through reflection; item 0 pauses and item 1
                // resumes.
                ContextMenuStrip trayMenu = (ContextMenuStrip)typeof(NorvevoMainForm)
                    .GetField("TrayMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                trayMenu.Items[0].PerformClick();
                PumpFor(2500);
                Assert.True(SystemData.IsServicePaused());
                Assert.False(SystemData.IsServiceActive());
                Assert.Equal("Service paused", PanelItem(main, "ServiceStatusLabel").Text);

                trayMenu.Items[1].PerformClick();
                PumpFor(2500);
                Assert.True(SystemData.IsServiceActive());
                Assert.False(SystemData.IsServicePaused());
                // After resuming, the status label is hidden rather than given another text.
                Assert.False(PanelItem(main, "ServiceStatusLabel").Visible);
            }
            finally
            {
                main.Close();
            }
        }
    }
}
