/*
 * Declares the Windows calls and COM interop types that the browser plug-ins and panels share:
 * user32 window and message calls, ShellExecute, the WinINet cache calls, and the interfaces a
 * desk band and an object with a site implement or call. The structs use sequential layout so
 * their fields sit in the order the native structures expect. The COM interfaces are imported by
 * GUID and list their methods in vtable order. BrowserServices ties them together, turning a site
 * handed to SetSite into the browser object.
 */
using System;
using System.Runtime.InteropServices;

namespace FavNativeCallsHelper
{
    /// <summary>
    /// Windows API calls shared by the tree, the panel, the watcher and the browser plug-ins.
    /// </summary>
    public class NativeCallsHelper
    {
        /// <summary>
        /// The class holds only static members and the private constructor stops it from being
        /// instantiated.
        /// </summary>
        private NativeCallsHelper()
        {
        }

        /// <summary>
        /// Right and bottom are edges, not sizes: a window at 10,20 that is 100 wide and 50 high
        /// gives right 110 and bottom 70.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// GetUrlCacheEntryInfo below takes a raw buffer, not this struct; the struct describes the
        /// start of that buffer. The file size is split across two fields: size = dwSizeHigh * 2^32
        /// + dwSizeLow, so high 1 and low 0 means 4294967296 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct INTERNET_CACHE_ENTRY_INFO
        {
            public uint dwStructSize;
            public string lpszSourceUrlName;
            public string lpszLocalFileName;
            public uint CacheEntryType;
            public uint dwUseCount;
            public uint dwHitRate;
            public uint dwSizeLow;
            public uint dwSizeHigh;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
            public IntPtr lpHeaderInfo;
            public uint dwHeaderInfoSize;
            public string lpszFileExtension;
            public uint dwExemptDelta;
        }

        /// <summary>
        /// SW_SHOWNORMAL is a show command for ShellExecute, GA_ROOT a flag for GetAncestor,
        /// GWL_STYLE an index for GetWindowLong.
        /// </summary>
        public const int SW_SHOWNORMAL = 1;
        public const uint GA_ROOT = 2;
        public const int GWL_STYLE = -16;

        /// <summary>
        /// Callers pass the rectangle by value; the API takes its address.
        /// </summary>
        public static bool ValidateRect(IntPtr hWnd, RECT lpRect)
        {
            // The by-value parameter is already a copy, and that copy is what gets passed by
            // reference, so the caller's RECT is never changed.
            return ValidateRect(hWnd, ref lpRect);
        }

        /// <summary>
        /// Private overload the public wrapper forwards to; ref makes the marshaler pass the RECT's
        /// address.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ValidateRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern bool ShowScrollBar(IntPtr hWnd, int wBar, bool bShow);

        [DllImport("user32.dll")]
        public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

        /// <summary>
        /// The same string gives the same message number in every process, so separate components
        /// can agree on a private message; zero means the call failed.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Queues the message and returns without waiting for it to be handled.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// With GA_ROOT this gives the top-level window that contains hWnd.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);

        /// <summary>
        /// Returned as uint so style bits such as WindowStyles.WS_VISIBLE can be tested with a
        /// bitwise and.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// By the Win32 convention a result greater than 32 means success and smaller values are
        /// error codes.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// With too small a buffer the call fails and writes the size it needs into
        /// lpdwCacheEntryInfoBufferSize, so callers usually call twice; SetLastError lets
        /// Marshal.GetLastWin32Error report why a call failed.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetUrlCacheEntryInfo(string lpszUrlName, IntPtr lpCacheEntryInfo, ref uint lpdwCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DeleteUrlCacheEntry(string lpszUrlName);
    }

    /// <summary>
    /// Only the message numbers used here.
    /// </summary>
    public enum WM : uint
    {
        KEYDOWN = 0x0100
    }

    public enum WND_Offset : int
    {
        GWL_STYLE = -16
    }

    [Flags]
    public enum WindowStyles : uint
    {
        WS_VISIBLE = 0x10000000
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public uint wParam;
        public uint lParam;
        public uint time;
        public System.Drawing.Point pt;
    }

    /// <summary>
    /// The host sets in dwMask the bits of the DESKBANDINFO members it asks GetBandInfo to fill.
    /// </summary>
    [Flags]
    public enum DBIM : uint
    {
        MINSIZE = 0x0001,
        MAXSIZE = 0x0002,
        INTEGRAL = 0x0004,
        ACTUAL = 0x0008,
        TITLE = 0x0010,
        MODEFLAGS = 0x0020,
        BKCOLOR = 0x0040
    }

    /// <summary>
    /// The title is an inline 255-character buffer, not a pointer; a longer string is cut to fit,
    /// leaving room for the terminating null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DESKBANDINFO
    {
        public DBIM dwMask;
        public System.Drawing.Point ptMinSize;
        public System.Drawing.Point ptMaxSize;
        public System.Drawing.Point ptIntegral;
        public System.Drawing.Point ptActual;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string wszTitle;
        public DBIM dwModeFlags;
        public int crBkgnd;
    }

    /// <summary>
    /// The browser hands every plug-in its site through this interface.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    public interface IObjectWithSite
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as an int instead of throwing, so the caller or
        /// implementer deals with failure codes itself.
        /// </summary>
        [PreserveSig]
        int SetSite([In, MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);
        [PreserveSig]
        int GetSite(ref Guid riid, out IntPtr ppvSite);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000114-0000-0000-C000-000000000046")]
    public interface IOleWindow
    {
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([In] bool fEnterMode);
    }

    /// <summary>
    /// Interop interfaces don't inherit vtables, so IOleWindow's two methods are declared again
    /// first, in the same order, before the docking-window methods.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("012DD920-7B26-11D0-8CA9-00A0C92DBFE8")]
    public interface IDockingWindow
    {
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([In] bool fEnterMode);
        void ShowDW([In] bool fShow);
        void CloseDW([In] uint dwReserved);
        void ResizeBorderDW(IntPtr prcBorder, [In, MarshalAs(UnmanagedType.IUnknown)] object punkToolbarSite, bool fReserved);
    }

    /// <summary>
    /// Declares the IDockingWindow methods again in order for the same reason, then adds
    /// GetBandInfo, which fills the DESKBANDINFO the host passes.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("EB0FE172-1A3A-11D0-89B3-00A0C90A90AC")]
    public interface IDeskBand
    {
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([In] bool fEnterMode);
        void ShowDW([In] bool fShow);
        void CloseDW([In] uint dwReserved);
        void ResizeBorderDW(IntPtr prcBorder, [In, MarshalAs(UnmanagedType.IUnknown)] object punkToolbarSite, bool fReserved);
        void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO pdbi);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("68284FAA-6A48-11D0-8C78-00C04FD918B4")]
    public interface IInputObject
    {
        /// <summary>
        /// Not PreserveSig, so a failing HRESULT surfaces as an exception, unlike the two methods
        /// below.
        /// </summary>
        void UIActivateIO(int fActivate, ref MSG msg);
        [PreserveSig]
        int HasFocusIO();
        [PreserveSig]
        int TranslateAcceleratorIO(ref MSG msg);
    }

    /// <summary>
    /// A bar's site gives the browser it sits in through this service interface.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    public interface IServiceProvider
    {
        /// <summary>
        /// Not PreserveSig, so a service the provider can't give ends in a COMException rather than
        /// a null object.
        /// </summary>
        void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);
    }

    public static class BrowserServices
    {
        /// <summary>
        /// Static fields rather than constants because QueryService takes both GUIDs by ref.
        /// </summary>
        private static Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        private static Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E");

        /// <summary>
        /// The browser a bar's site belongs to: the site itself when it is the browser, else the
        /// one its service provider gives.
        /// </summary>
        public static object GetBrowser(object Site)
        {
            // A site that doesn't implement IServiceProvider is taken to be the browser itself; a
            // null Site also reaches the return below, so the result can be null.
            IServiceProvider Provider = Site as IServiceProvider;
            if (Provider == null)
                return Site;
            object Browser;
            // The result is whatever the provider returns for the web browser service under the
            // IWebBrowser2 interface id.
            Provider.QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2, out Browser);
            return Browser;
        }
    }

    /// <summary>
    /// The input object calls OnFocusChangeIS on its site when it gains or loses focus; fSetFocus
    /// is nonzero for gaining focus.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("F1DB8392-7331-11D0-8C99-00A0C92DBFE8")]
    public interface IInputObjectSite
    {
        [PreserveSig]
        int OnFocusChangeIS([MarshalAs(UnmanagedType.IUnknown)] object punkObj, int fSetFocus);
    }
}
