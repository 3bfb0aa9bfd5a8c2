// Stand-in for Interop.SHDocVw, the interop assembly of the browser itself, which no registry
// serves: the browser's interface with only the members and events the plug-ins use.
namespace SHDocVw
{
    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED = 0,
        READYSTATE_LOADING = 1,
        READYSTATE_LOADED = 2,
        READYSTATE_INTERACTIVE = 3,
        READYSTATE_COMPLETE = 4
    }

    public enum BrowserNavConstants
    {
        navOpenInNewWindow = 0x1,
        navHyperlink = 0x40,
        navOpenInNewTab = 0x800
    }

    public delegate void DWebBrowserEvents2_ProgressChangeEventHandler(int Progress, int ProgressMax);

    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags,
        ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    public interface WebBrowser
    {
        object Document { get; }
        tagREADYSTATE ReadyState { get; }
        int HWND { get; }
        string FullName { get; }
        string LocationURL { get; }
        string LocationName { get; }
        void ShowBrowserBar(ref object pvaClsid, ref object pvarShow, ref object pvarSize);
        void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
        event DWebBrowserEvents2_ProgressChangeEventHandler ProgressChange;
        event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
    }

    /// <summary>
    /// The browser as the plug-ins' host example gives it to them: it loads no pages, so its page
    /// is an empty one (mshtml.HTMLDocumentClass), and it records every navigation it is asked
    /// for, with its flags, in Navigations, and every explorer bar it is asked to show or hide, by
    /// CLSID, in BrowserBars.
    /// </summary>
    public class WebBrowserClass : WebBrowser
    {
        public readonly System.Collections.Generic.List<string> Navigations = new System.Collections.Generic.List<string>();
        public readonly System.Collections.Generic.List<string> BrowserBars = new System.Collections.Generic.List<string>();
        private string m_LocationURL = "about:blank";
        private readonly mshtml.HTMLDocumentClass m_Document = new mshtml.HTMLDocumentClass();

        public object Document { get { return m_Document; } }
        public tagREADYSTATE ReadyState { get { return tagREADYSTATE.READYSTATE_COMPLETE; } }
        public int HWND { get { return 0; } }
        public string FullName { get { return "C:\\Program Files\\Internet Explorer\\iexplore.exe"; } }
        public string LocationURL { get { return m_LocationURL; } }
        public string LocationName { get { return m_LocationURL; } }

        public event DWebBrowserEvents2_ProgressChangeEventHandler ProgressChange;
        public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;

        public void ShowBrowserBar(ref object pvaClsid, ref object pvarShow, ref object pvarSize)
        {
            BrowserBars.Add(pvaClsid + " show=" + pvarShow);
            System.Console.WriteLine("ShowBrowserBar " + pvaClsid + " show=" + pvarShow);
        }

        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            bool Cancel = false;
            if (BeforeNavigate2 != null)
                BeforeNavigate2(this, ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref Cancel);
            if (Cancel)
                return;
            int NavigationFlags = (Flags == null) ? 0 : System.Convert.ToInt32(Flags);
            Navigations.Add(URL + " flags=" + NavigationFlags);
            System.Console.WriteLine("Navigate2 " + URL + " flags=" + NavigationFlags);
            if ((NavigationFlags & (int)BrowserNavConstants.navOpenInNewTab) == 0)
                m_LocationURL = URL.ToString();
        }
    }
}
