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
        void ShowBrowserBar(ref object pvaClsid, ref object pvarShow, ref object pvarSize);
        void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
        event DWebBrowserEvents2_ProgressChangeEventHandler ProgressChange;
        event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
    }
}
