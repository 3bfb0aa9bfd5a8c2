using System.Windows.Forms;

namespace NorvevoBHO
{
    /// <summary>
    /// A WebBrowser control that creates no browser of its own: it works over the browser that
    /// hosts the helper object, so Document is the page the user sees.
    /// </summary>
    public class ExtWebBrowser : WebBrowser
    {
        private object HostBrowser;

        public void AttachHost(object Host)
        {
            HostBrowser = Host;
            CreateControl();
        }

        protected override void AttachInterfaces(object nativeActiveXObject)
        {
            base.AttachInterfaces(HostBrowser != null ? HostBrowser : nativeActiveXObject);
        }
    }
}
