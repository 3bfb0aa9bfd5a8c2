using System;
using System.Windows.Forms;

namespace IEHost
{
    /// <summary>
    /// Does Internet Explorer's part for the three plug-ins, and no more: creates each one, hands
    /// it the browser (the stand-in from stubs/SHDocVw) as its site, and shows the toolbar and the
    /// explorer bar in a window. The stand-in prints each page it is asked to open.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            SHDocVw.WebBrowserClass Browser = new SHDocVw.WebBrowserClass();

            NorvevoBHO.NorvevoBHO HelperObject = new NorvevoBHO.NorvevoBHO();
            HelperObject.SetSite(Browser);

            NorvevoDeskband.NorvevoBand Toolbar = new NorvevoDeskband.NorvevoBand();
            Toolbar.SetSite(Browser);
            Toolbar.Dock = DockStyle.Top;

            NorvevoIEBar.NorvevoIEBar Bar = new NorvevoIEBar.NorvevoIEBar();
            Bar.SetSite(Browser);
            Bar.Dock = DockStyle.Left;

            Form Frame = new Form();
            Frame.Text = "Internet Explorer (plug-in host)";
            Frame.ClientSize = new System.Drawing.Size(800, 600);
            Frame.Controls.Add(Bar);
            Frame.Controls.Add(Toolbar);
            Toolbar.ShowDW(true);
            Bar.ShowDW(true);
            Application.Run(Frame);

            Bar.SetSite(null);
            Toolbar.SetSite(null);
            HelperObject.SetSite(null);
        }
    }
}
