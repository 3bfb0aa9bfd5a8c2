/*
 * Hooks into each Internet Explorer window as a COM site object and reacts to its browser events
 * for pages whose URL is a key of SyntheticFeedsList.SyntheticFeeds. OnBeforeNavigate2 records per
 * URL whether the navigation counts as back/forward. OnProgressChange then decides between
 * ProcessPage, ProcessPageBack or nothing once the document is interactive or complete. A "please
 * wait" window runs on its own STA thread, parented to the visible tab's document view window and
 * moved through Invoke. Filters are stored per feed in filterlist.dat and drawn as translucent
 * green overlay divs, tracked in ShownFilters, and hidden command divs let clicks trigger those
 * actions. A polling thread watches move/resize timestamps shared under lock(this) and resets news
 * marks on the invoker form's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

using Microsoft.Win32;

using SHDocVw;
using mshtml;

using BelreRo;

using FavCommonData;
using FavNativeCallsHelper;

namespace NorvevoBHO
{
    /// <summary>
    /// NorvevoBHO is Browser Helper Object. It is loaded by every instance of IE that uses
    /// the MSHTML (WebBrowser) Control, unless you set the NoBHOs key to 0, in which 
    /// case BHOs won't be loaded into Windows Explorer
    /// </summary>
    [ClassInterface(ClassInterfaceType.None),
    ComVisible(true),
    Guid("61796BCC-6158-4921-82BD-4ED2A22586D9")]
    public partial class NorvevoBHO : IObjectWithSite
    {
        /// <summary>
        /// Browser site object. GetSite queries interfaces on it, OnProgressChange reads its
        /// ReadyState, and its HWND is the starting point for the window lookups.
        /// </summary>
        public SHDocVw.WebBrowser Explorer;

        /// <summary>
        /// Wrapper through which every handler reads the current document, its URL, its body and
        /// its elements.
        /// </summary>
        private ExtWebBrowser WebBrowserCtrl = new ExtWebBrowser();        
        /// <summary>
        /// Watcher whose change events reach OnSyntheticFeedsChanged, which reloads the feed list.
        /// </summary>
        private FileSystemWatcher SyntheticFeedsWatcher;

        /// <summary>
        /// Supplies sibling lookup, filtered-element lookup, the NewsMarkers collection and
        /// ResetNewsMarks to the filtering and news code below.
        /// </summary>
        private MelronoFeedAutoProcessor MelronoFeedAutoProc;
        /// <summary>
        /// Created and shown modally on ConfirmWindowThread, so calls from other threads go through
        /// InvokeRequired/Invoke; set back to null by CloseConfirmWindow.
        /// </summary>
        private ConfirmWindowForm ConfirmWindow;
        /// <summary>
        /// Offset copy of the confirmation window, drawn 8 pixels right and down; closed and nulled
        /// together with ConfirmWindow.
        /// </summary>
        private ConfirmWindowShadow ConfirmShadow;
        private Thread ConfirmWindowThread;
        /// <summary>
        /// Passed unsignalled to the ConfirmWindowForm constructor; the form is the only place here
        /// that receives it.
        /// </summary>
        private AutoResetEvent ConfirmWindowReady = new AutoResetEvent(false);
        /// <summary>
        /// Offset width and height of the page's root element. It is captured before the
        /// confirmation thread starts and again on window resize, and it is the only input to the
        /// window placement formulas.
        /// </summary>
        private Size  PageWindowSize = new Size(0, 0);
        /// <summary>
        /// Null while no locate window is open; OnLocateNews creates one only in that state and
        /// LocateNewsWindowClosed resets it.
        /// </summary>
        private LocateNewsForm LocateNewsWindow;
        /// <summary>
        /// Hidden div created by CreateDeskbandInterfaceElements and handed to each new
        /// LocateNewsForm.
        /// </summary>
        private HtmlElement NewsLocator;
        /// <summary>
        /// Overlays currently drawn on the page. A marker's MarkerID equals the list count when it
        /// was added, so after a full ShowFilters pass the IDs match the list indexes 0, 1, 2 and
        /// so on.
        /// </summary>
        private List<FilteringMarker> ShownFilters = new List<FilteringMarker>();

        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE where RegisterBHO and UnregisterBHO add or remove this
        /// class's GUID subkey.
        /// </summary>
        public static string BHOKEYNAME = "Software\\Microsoft\\Windows\\CurrentVersion\\" +
            "Explorer\\Browser Helper Objects";

        /// <summary>
        /// Start of the current burst of element move/resize events; NeverTime means no burst is
        /// pending.
        /// </summary>
        private DateTime FirstElementMoveResizeTime = InternetShortcutData.NeverTime;
        /// <summary>
        /// Time of the latest move/resize event. MarkNewsKeepProc only acts while this is not
        /// NeverTime.
        /// </summary>
        private DateTime LastElementMoveResizeTime = InternetShortcutData.NeverTime;

        /// <summary>
        /// Runs MarkNewsKeepProc in an endless loop; OnBeforePageUnload aborts it if it is still
        /// alive.
        /// </summary>
        private Thread MarkNewsKeepThread;
        /// <summary>
        /// Form used only for its Invoke, which moves the news-mark reset onto the form's thread.
        /// </summary>
        private ResetNewsMarksInvokerForm ResetNewsMarksInvoker;

        /// <summary>
        /// Maps a URL to true when the last OnBeforeNavigate2 for it took the back/forward branch.
        /// OnProgressChange consumes a true value once and sets it back to false.
        /// </summary>
        private Hashtable AddressNavigatedBackForward = new Hashtable();
        /// <summary>
        /// Maps a URL to whether its previous processing found changes. A back/forward return calls
        /// ProcessPageBack only when this holds true.
        /// </summary>
        private Hashtable LastProcessFoundChanges = new Hashtable();        

        [DllImport("kernel32.dll")]
        static extern bool SetProcessWorkingSetSize(IntPtr hProcess,
           int dwMinWorkingSetSize, int dwMaxWorkingSetSize);

        #region IObjectWithSite Members

        /// <summary>
        /// Returns the HRESULT of QueryInterface on Explorer's IUnknown for the requested
        /// interface. The temporary IUnknown reference is released at once, while ppvSite keeps the
        /// reference that a successful QueryInterface adds for the caller.
        /// </summary>
        public int GetSite(ref Guid guid, out IntPtr ppvSite)
        {
            IntPtr punk = Marshal.GetIUnknownForObject(Explorer);
            int hr = Marshal.QueryInterface(punk, ref guid, out ppvSite);
            Marshal.Release(punk);

            return hr;
        }
        #endregion

        private void OnSyntheticFeedsChanged(Object sender,
            FileSystemEventArgs e)
        {
            // Reloads the whole list on any change reported by the watcher, so later lookups by
            // page URL see added or removed feeds.
            SyntheticFeedsList.Load();
        }

        private void OnProgressChange(int Progress, int ProgressMax)
        {
            //Don't go on if the service is not active

            if (!SystemData.IsServiceActive())
                return;

            //If this is a main page in Digg-type service, it may have no items on it.
            //(In that case it should be processed as a feed but it is not, 
            //but this is not correct anyway)
            if (!SyntheticFeedsList.SyntheticFeeds.Contains(
                WebBrowserCtrl.Document.Url.AbsoluteUri))
                return;

            //Document is ready for manipulation
            if (Explorer.ReadyState != tagREADYSTATE.READYSTATE_INTERACTIVE &&
                Explorer.ReadyState != tagREADYSTATE.READYSTATE_COMPLETE)
                return;

            // The document's DOM is cast to IHTMLDocument3 to reach documentElement as
            // IHTMLElement2, which is needed for doScroll.
            IHTMLDocument3 docIHTML = WebBrowserCtrl.Document.DomDocument
                as IHTMLDocument3;
            IHTMLElement2 eIHTML = docIHTML.documentElement as IHTMLElement2;

            try
            {
                // This call sits inside the try. If it throws, the lookup and processing below are
                // skipped for this event and the next progress event tries again.
                eIHTML.doScroll("up");
                //If ID exists the document is not ready for processing yet
                //(because the page in IE is partially reloaded)
                HtmlElement element =
                    WebBrowserCtrl.Document.GetElementById("NorvevoBHO_PAGEPROCESSED");
                // A page that already carries the marker element is left alone on every later
                // progress event, so each load is processed at most once.
                if (element == null)
                {
                    //The element doesn't exist
                    //the document is ready to be processedd

                    if (AddressNavigatedBackForward.ContainsKey(WebBrowserCtrl.Document.Url.AbsoluteUri))
                    {
                        // A true value here means the latest navigation to this URL was classified
                        // as back/forward by OnBeforeNavigate2.
                        bool NavidatedBackForward = (bool)
                            AddressNavigatedBackForward[WebBrowserCtrl.Document.Url.AbsoluteUri];
                        if (NavidatedBackForward)
                        {
                            // Cleared before anything else, so the next progress event for the
                            // same page falls through to ProcessPage if the marker element is
                            // still absent.
                            AddressNavigatedBackForward[WebBrowserCtrl.Document.Url.AbsoluteUri] = false;
                            // With no recorded result from a previous pass there is nothing to
                            // restore, so the back/forward case ends without processing.
                            if (!LastProcessFoundChanges.ContainsKey(WebBrowserCtrl.Document.Url.AbsoluteUri))
                                return;

                            bool FoundChanges = (bool)
                                LastProcessFoundChanges[WebBrowserCtrl.Document.Url.AbsoluteUri];
                            // Example: the first visit found changes, so LastProcessFoundChanges
                            // holds true. Returning with Back then calls ProcessPageBack instead
                            // of a full ProcessPage.
                            if (FoundChanges)
                                ProcessPageBack();

                            return;
                        }
                    }
                    // Reached for a first visit, a link or same-address navigation, or a URL never
                    // seen by OnBeforeNavigate2.
                    ProcessPage();
                }
            }
            catch (Exception) { }
        }

        private void OnBeforePageUnload(IHTMLEventObj pEvtObj)
        {            
            // Closes the page-bound UI and stops the polling thread before the document goes away,
            // since all of them refer to the current page's elements.
            CloseConfirmWindow();
            if (LocateNewsWindow != null)
                LocateNewsWindow.Close();
            if (MarkNewsKeepThread != null && MarkNewsKeepThread.IsAlive)
                MarkNewsKeepThread.Abort();
        }

        private void OnBeforeNavigate2(object pDisp, ref object URL, ref object Flags,
            ref object TargetFrameName,
            ref object PostData, ref object Headers, ref bool Cancel)
        {            
            // Only the navHyperlink flag value is split further by focus and URL. Any other flags
            // value stores false for the URL, so that navigation is processed normally.
            int Navigated = (int)Flags;            

            //It is back or forward navigation:
            if (Navigated == (int)BrowserNavConstants.navHyperlink)
            {
                //We need to check if the user come to this place by typing the new address.
                //If he did we need to find changes:                
                HTMLDocument doc = Explorer.Document as HTMLDocument;
                // The focused element's runtime class name identifies a link click. That case
                // stores false, so the target page gets full processing.
                if (doc.activeElement.GetType().Name == "HTMLAnchorElementClass")
                {
                    if (AddressNavigatedBackForward.ContainsKey(URL))
                        AddressNavigatedBackForward[URL] = false;
                    else
                        AddressNavigatedBackForward.Add(URL, false);
                }
                else
                {                    
                    // Navigating to the address already shown, such as a reload, also stores
                    // false.
                    if (URL.ToString() == WebBrowserCtrl.Document.Url.AbsoluteUri)
                    {
                        if (AddressNavigatedBackForward.ContainsKey(URL))
                            AddressNavigatedBackForward[URL] = false;
                        else
                            AddressNavigatedBackForward.Add(URL, false);
                    }
                    else
                    {
                        // Every remaining navHyperlink case is recorded as back/forward, so the
                        // next progress event for this URL goes through the ProcessPageBack path.
                        if (AddressNavigatedBackForward.ContainsKey(URL))
                            AddressNavigatedBackForward[URL] = true;
                        else
                            AddressNavigatedBackForward.Add(URL, true);
                    }
                }
            }
            else
            {                
                //It is not a back or forward navigation:
                if (AddressNavigatedBackForward.ContainsKey(URL))
                        AddressNavigatedBackForward[URL] = false;
                    else
                        AddressNavigatedBackForward.Add(URL, false);
            }            
        }

        //Returns false if data haven't changed since last visit
        public bool WasChanged(string URL, InternetShortcutData FavSpecData)
        {            
            // A shortcut whose LastChange was never set has no change to report, so false is
            // returned before history is consulted.
            if (FavSpecData.LastChange == InternetShortcutData.NeverTime)
                return false;
            
            // If neither the URL nor its redirect target is in history, the page counts as
            // unvisited and the final line returns true.
            if (HistoryData.HistoryList.Contains(URL) || 
                HistoryData.HistoryList.Contains(FavSpecData.RedirectedURL))
            {                
                // NeverTime only serves as a floor. It stands in when one of the two
                // addresses has no history entry, so the other address's visit time wins the
                // comparison below.
                DateTime LocalVisitTime = InternetShortcutData.NeverTime;
                // The direct URL's visit time is used when history has it; otherwise the NeverTime
                // floor stays.
                if (HistoryData.HistoryList.Contains(URL))
                {
                    HistoryData.VisitData hdata = 
                        HistoryData.HistoryList[URL] as HistoryData.VisitData;
                    LocalVisitTime = hdata.VisitDateTime;
                }

                DateTime RedirectedVisitTime = InternetShortcutData.NeverTime;
                // An empty RedirectedURL is skipped explicitly instead of being looked up.
                if (FavSpecData.RedirectedURL != "" && 
                    HistoryData.HistoryList.Contains(FavSpecData.RedirectedURL))
                {
                    HistoryData.VisitData hdata = 
                        HistoryData.HistoryList[FavSpecData.RedirectedURL] as HistoryData.VisitData;
                    RedirectedVisitTime = hdata.VisitDateTime;
                }

                // The later of the two visit times wins. Example: local visit 09:00, redirected
                // visit 11:00, LastChange 10:00 gives VisitTime 11:00, so false is returned.
                DateTime VisitTime = LocalVisitTime;
                if (RedirectedVisitTime > VisitTime)
                    VisitTime = RedirectedVisitTime;

                // The comparison is strict, so a change stamped exactly at the visit time counts
                // as seen.
                if (FavSpecData.LastChange > VisitTime)
                    return true;
                else
                    return false;
            }

            //If nothing changed since the page was last visited the
            //URL will be in the history list, so else means changes were made
            return true;
        }

        #region Confirmation Form Processing

        /// <summary>
        /// The page size is recomputed only while the confirmation window is visible, because
        /// MoveConfirmWindow dereferences both ConfirmWindow and ConfirmShadow.
        /// </summary>
        private void OnWindowResize(object sender, HtmlElementEventArgs e)
        {
            if (ConfirmWindow != null && ConfirmWindow.Visible)
            {
                IHTMLElement ie = WebBrowserCtrl.Document.Body.Parent.DomElement 
                    as IHTMLElement;
                PageWindowSize = new Size(ie.offsetWidth, ie.offsetHeight);

                MoveConfirmWindow();
            }
        }

        /// <summary>
        /// Matches OnResetNewsMarksEvent so it can be passed to ResetNewsMarksInvoker.Invoke.
        /// </summary>
        private delegate void ResetNewsMarksHandler();        

        /// <summary>
        /// The first timestamp is set only when a burst starts, while the last timestamp moves on
        /// every event. MarkNewsKeepProc needs both to tell a long burst from a quiet gap.
        /// </summary>
        private void OnElementMoveOrResize()
        {
            // Locked against MarkNewsKeepProc clearing both times on its own thread.
            lock (this)
            {
                if (FirstElementMoveResizeTime == InternetShortcutData.NeverTime)
                    FirstElementMoveResizeTime = DateTime.Now;
                LastElementMoveResizeTime = DateTime.Now;
            }
        }

        private void OnElementClick(object sender, HtmlElementEventArgs e)
        {
            // Both set and remove are triggered by one-shot attributes on the clicked element.
            // After handling, the attribute is set to "no", so the next plain click passes
            // through.
            HtmlElement SrcElem = sender as HtmlElement;
            
            if (SrcElem.GetAttribute("NorvevoSetFilter") == "yes")
            {
                SetFilter(SrcElem);
                SrcElem.SetAttribute("NorvevoSetFilter", "no");
                // A false ReturnValue cancels the element's default click action, such as
                // following a link, after the filter command ran.
                e.ReturnValue = false;
            }            
            else if (SrcElem.GetAttribute("NorvevoRemoveFilter") == "yes")
            {
                RemoveFilter(SrcElem);
                SrcElem.SetAttribute("NorvevoRemoveFilter", "no");
                e.ReturnValue = false;
            }
            else
                e.ReturnValue = true;            
        }

        /// <summary>
        /// Polls every 100 ms. A burst is handled once more than 3 seconds passed since its first
        /// event or more than 250 ms passed since its last. Example: events at 0, 100 and 200 ms
        /// trigger a reset at the first poll after 450 ms, while events every 100 ms trigger one
        /// after about 3 seconds. The loop never exits by itself.
        /// </summary>
        private void MarkNewsKeepProc()
        {
            while (true)
            {
                if (LastElementMoveResizeTime != InternetShortcutData.NeverTime)
                {
                    TimeSpan dif = DateTime.Now - FirstElementMoveResizeTime;
                    TimeSpan dif2 = DateTime.Now - LastElementMoveResizeTime;
                    if (dif.TotalSeconds > 3 || dif2.TotalMilliseconds > 250)
                    {
                        // Both times are cleared under the same lock OnElementMoveOrResize uses,
                        // so a new burst starts fresh after this reset.
                        lock (this)
                        {
                            FirstElementMoveResizeTime = InternetShortcutData.NeverTime;
                            LastElementMoveResizeTime = InternetShortcutData.NeverTime;
                        }
                        ResetNewsMarksHandler del = new ResetNewsMarksHandler(
                            OnResetNewsMarksEvent);
                        // Invoke blocks this thread until the reset has run on the invoker form's
                        // thread, which owns the page and overlay work.
                        ResetNewsMarksInvoker.Invoke(del);
                    }

                }
                Thread.Sleep(100);
            }
        }

        private void OnResetNewsMarksEvent()
        {
            // After the marks are reset, overlays that are currently shown are redrawn from the
            // saved list so they follow the new layout. OnShowFilters ignores its null sender and
            // args.
            MelronoFeedAutoProc.ResetNewsMarks();
            if (ShownFilters.Count > 0)
                OnShowFilters(null, null);
        }

        private void ShowConfirmationForm()
        {
            // The size is read here, on the calling thread, before the new thread starts and uses
            // PageWindowSize for placement.
            IHTMLElement ie = WebBrowserCtrl.Document.Body.Parent.DomElement as IHTMLElement;
            PageWindowSize = new Size(ie.offsetWidth, ie.offsetHeight);

            ConfirmWindowThread = new Thread(ConfirmWindowThreadProc);
            // Windows Forms windows need a single-threaded apartment, so the thread is marked STA
            // before Start.
            ConfirmWindowThread.SetApartmentState(ApartmentState.STA);
            ConfirmWindowThread.Start();
        }

        /// <summary>
        /// Builds the shadow and then the modal window on this thread. ShowDialog runs this
        /// thread's message loop until the window closes, which ends the thread.
        /// </summary>
        private void ConfirmWindowThreadProc()
        {            
            IntPtr Parent = GetConfirmationParentHandle();
            // For an unsupported browser version or a missing tab window, no confirmation window
            // is shown at all.
            if (Parent == IntPtr.Zero)
                return;

            ConfirmShadow = new ConfirmWindowShadow(Parent);
            // Example: a 1000x700 page with a 400x60 shadow gives (300+8, 700-60-35+8) = (308,
            // 613), offset 8 pixels from the window itself.
            ConfirmShadow.Location = new Point(
                (PageWindowSize.Width - ConfirmShadow.Width) / 2 + 8,
                PageWindowSize.Height - ConfirmShadow.Height - 35 + 8);
            ConfirmShadow.Show();

            ConfirmWindow = new ConfirmWindowForm(Parent, ConfirmWindowReady, ConfirmShadow);            
            // Same example for a 400x60 window: x = (1000-400)/2 = 300 and y = 700-60-35 = 605, so
            // the window is centered and sits 35 pixels above the bottom.
            ConfirmWindow.Location = new Point( 
                (PageWindowSize.Width - ConfirmWindow.Width) / 2, 
                PageWindowSize.Height - ConfirmWindow.Height - 35);
            ConfirmWindow.ConfirmLabel.Text = "What'sNewer processing the page. Please wait...";
            ConfirmWindow.ShowDialog();
        }

        private IntPtr GetConfirmationParentHandle()
        {
            // Only major versions 7 and 8 have a known window layout; any other version yields
            // IntPtr.Zero.
            switch (GetIEVersion())
            {
                case 7: return GetConfirmationParentHandleIE7();
                case 8: return GetConfirmationParentHandleIE8();
                default: return IntPtr.Zero;
            }                        
        }

        private IntPtr GetConfirmationParentHandleIE7()
        {
            // GA_ROOT walks from the browser's HWND up to the top-level frame window, which holds
            // the tab windows.
            uint uFlags = NativeCallsHelper.GA_ROOT;

            IntPtr ieParentWindow = new IntPtr(Explorer.HWND);
            IntPtr WindowParent = NativeCallsHelper.GetAncestor(ieParentWindow, uFlags);
            IntPtr ChildWindow = IntPtr.Zero;

            // Tabs are enumerated by passing the previous match as the child-after argument. The
            // first visible tab decides the result, even when its document view is missing.
            do
            {
                ChildWindow = NativeCallsHelper.FindWindowEx(
                    WindowParent,
                    ChildWindow, "TabWindowClass", null);

                // Background tabs are skipped by the style test, so the window found belongs to
                // the tab that is showing.
                if (ChildWindow != IntPtr.Zero && IsWindowVisible(ChildWindow))
                {
                    IntPtr WindowHandle = NativeCallsHelper.FindWindowEx(
                        ChildWindow, IntPtr.Zero, "Shell DocObject View", null);
                    if (WindowHandle != IntPtr.Zero)
                        return WindowHandle;
                    else
                        return IntPtr.Zero;
                }
            }
            while (ChildWindow != IntPtr.Zero);

            return IntPtr.Zero;
        }

        private IntPtr GetConfirmationParentHandleIE8()
        {
            uint uFlags = NativeCallsHelper.GA_ROOT;

            IntPtr ieParentWindow = new IntPtr(Explorer.HWND);
            IntPtr WindowParent = NativeCallsHelper.GetAncestor(ieParentWindow, uFlags);
            IntPtr ChildWindow1 = IntPtr.Zero;            

            // This layout has one more level: a "Frame Tab" window holding the "TabWindowClass"
            // window, which holds the document view.
            do
            {
                ChildWindow1 = NativeCallsHelper.FindWindowEx(WindowParent,
                    ChildWindow1,
                    "Frame Tab", null);
                // Only visible "Frame Tab" windows are searched further. A visible one without a
                // "TabWindowClass" child lets the loop continue with the next one.
                if (ChildWindow1 != IntPtr.Zero && IsWindowVisible(ChildWindow1))
                {
                    IntPtr ChildWindow2 = NativeCallsHelper.FindWindowEx(ChildWindow1,
                        IntPtr.Zero,
                        "TabWindowClass", null);
                    if (ChildWindow2 != IntPtr.Zero)
                    {
                        IntPtr WindowHandle = NativeCallsHelper.FindWindowEx(ChildWindow2,
                            IntPtr.Zero,
                            "Shell DocObject View", null);
                        if (WindowHandle != IntPtr.Zero)
                            return WindowHandle;
                        else
                            return IntPtr.Zero;                        
                    }
                }
            }
            while (ChildWindow1 != IntPtr.Zero);

            return IntPtr.Zero;
        }

        private int GetIEVersion()
        {
            // The Version value of the Internet Explorer key is read, falling back to "7" when the
            // value is absent. Only the part before the first dot is kept, so "8.0.6001.18702"
            // gives 8.
            String IEVersion = (String)Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer", "Version", "7");
            String[] VersionParts = IEVersion.Split(new char[] { '.' });

            return Convert.ToInt32(VersionParts[0]);
        }

        private bool IsWindowVisible(IntPtr hWnd)
        {
            // Reads the window's style bits with GWL_STYLE.
            uint dwStyle = NativeCallsHelper.GetWindowLong(hWnd, NativeCallsHelper.GWL_STYLE);
            // The WS_VISIBLE style bit is tested alone, without regard to whether the parent
            // windows are visible.
            uint flag = (uint)WindowStyles.WS_VISIBLE;
            if ((dwStyle & flag) == flag)
                return true;
            else
                return false;
        }

        private delegate void CloseConfirmWindowCallback();

        private void CloseConfirmWindow()
        {
            if (ConfirmWindow == null)
                return;
            if (!ConfirmWindow.Visible)
                return;
            // Calls from other threads re-enter this method through Invoke on the form's thread,
            // because the form must be closed on the thread that created it.
            if (ConfirmWindow.InvokeRequired)
            {
                CloseConfirmWindowCallback d = new CloseConfirmWindowCallback(CloseConfirmWindow);
                ConfirmWindow.Invoke(d);
            }
            else
            {
                // The shadow is closed first and both fields are nulled, so later calls return at
                // the null check. Closing the window ends ShowDialog on its thread.
                ConfirmShadow.Close();
                ConfirmWindow.Close();
                ConfirmShadow = null;
                ConfirmWindow = null;
            }
        }

        private delegate void ConfirmNoChangesFoundCallback();

        private void ConfirmNoChangesFound()
        {
            // Either control needing Invoke sends the whole method to the form's thread through
            // the close button.
            if (ConfirmWindow.ConfirmLabel.InvokeRequired ||
                ConfirmWindow.CloseButton.InvokeRequired)
            {
                ConfirmNoChangesFoundCallback d = new ConfirmNoChangesFoundCallback(
                    ConfirmNoChangesFound);
                ConfirmWindow.CloseButton.Invoke(d);
            }
            else
            {
                ConfirmWindow.ConfirmLabel.Text = "No changes on this page since your last visit.";
                // The label is re-centered after its text changes length. Example: client width
                // 400 and label width 300 give Left = 50.
                ConfirmWindow.ConfirmLabel.Left = (ConfirmWindow.ClientRectangle.Width -
                    ConfirmWindow.ConfirmLabel.Width) / 2;
                // The animation is hidden and the close button is shown, so the user dismisses the
                // window by hand in this case.
                ConfirmWindow.ProgressAnimation.Visible = false;
                ConfirmWindow.CloseButton.Visible = true;
            }
        }

        private delegate void MoveConfirmWindowCallback();
        /// <summary>
        /// Uses the same formulas as ConfirmWindowThreadProc with the latest PageWindowSize, so the
        /// window and shadow keep their 8-pixel offset. Calls from other threads go through Invoke.
        /// </summary>
        private void MoveConfirmWindow()
        {
            if (ConfirmWindow.InvokeRequired)
            {
                MoveConfirmWindowCallback d = new MoveConfirmWindowCallback(MoveConfirmWindow);
                ConfirmWindow.Invoke(d);
            }
            else
            {
                ConfirmWindow.Location = new Point(
                    (PageWindowSize.Width - ConfirmWindow.Width) / 2,
                    PageWindowSize.Height - ConfirmWindow.Height - 35);
                ConfirmShadow.Location = new Point(
                    (PageWindowSize.Width - ConfirmShadow.Width) / 2 + 8,
                    PageWindowSize.Height - ConfirmShadow.Height - 35 + 8);
            }
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Pairs an overlay div with the page element it covers. MarkerID is written to the
        /// overlay's FilterMarkerID attribute so a click on the overlay can be mapped back.
        /// </summary>
        private class FilteringMarker
        {
            public int MarkerID;
            public HtmlElement Marker;
            public HtmlElement ElementBehind;
        }

        private void SetFilter(HtmlElement SrcElem)
        {
            //First, check if this element was already filtered and don't set filter
            //on it in that case (its parent will be shown as a filtered element).
            //This situation will take place in small number of actual cases but
            //will avoid problems with removing filter later:
            String filterMarkerID = SrcElem.GetAttribute("FilterMarkerID");
            // Only overlay markers get a FilterMarkerID attribute in this class, so a non-empty
            // value means the click landed on an existing filter overlay.
            if (filterMarkerID != "")
            {
                MessageBox.Show("Choosen element was already filtered!", "What'sNewer Set Filter",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            //Get information needed to create FilterItem:
            String TagName = SrcElem.TagName.ToLower();
            String TagIndex = SrcElem.GetAttribute("TagIndex");
            String OutPattern = SrcElem.GetAttribute("OutPattern");
            // TagIndex and OutPattern are the attributes the filter items are built from. A
            // missing attribute reads as empty; every mapped element has a TagIndex, while an
            // element right under body has an empty OutPattern. The element is rejected without
            // a TagIndex.
            if (String.IsNullOrEmpty(TagIndex) || (OutPattern == null))
            {
                MessageBox.Show("Please chose an element you want What'sNewer to filter",
                    "Incorrect Element", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }            
            // An empty Repeatable attribute selects a single-element filter; any other value
            // selects the sibling-group filter.
            String Repeatable = SrcElem.GetAttribute("Repeatable");
            if (Repeatable.Length == 0)
                SetFilterStandAlone(SrcElem, TagName, TagIndex, OutPattern);
            else
                SetFilterRepeatable(SrcElem, TagName, TagIndex, OutPattern);

            //Finally, show applyed filtration to the user
            String FullURL = SyntheticFeedsList.SyntheticFeeds[
                WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
            String SyntheticFeedDir = SystemData.ApplicationDataPath +
                FileameProcessor.GetItemDirName(FullURL, false);
            String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";
            
            FilteringList FList = new FilteringList();
            FList.Load(FilterListPath);

            ShowFilters(FList);            
        }        

        /// <summary>
        /// Shows a highlight over the element, asks for confirmation, and saves a non-repeatable
        /// FilteringItem when the user presses OK. The highlight is removed whichever button is
        /// pressed.
        /// </summary>
        private void SetFilterStandAlone(HtmlElement SrcElem, 
            String TagName, String TagIndex, String OutPattern)
        {
            //Compute element absolute location:
            Rectangle ElementRectangle = SrcElem.OffsetRectangle;
            // OffsetRectangle is relative to the offset parent, so each ancestor's offset is
            // added. Example: (10,20) inside a parent at (100,50) inside body at (0,0) ends at
            // (110,70).
            for (HtmlElement CurrentParent = SrcElem.OffsetParent;
                CurrentParent != null;
                CurrentParent = CurrentParent.OffsetParent)
            {
                ElementRectangle.Offset(CurrentParent.OffsetRectangle.Left,
                    CurrentParent.OffsetRectangle.Top);
            }

            //Create and show selection element:
            HtmlElement SelectionElement = SrcElem.Document.CreateElement("div");
            // Absolute position, z-index 2000 and 25% alpha put a see-through green box over the
            // element without changing the page layout.
            SelectionElement.Style =
                "background-color:#00ff41; font-size:1px; position:absolute;" +
                " filter:progid:DXImageTransform.Microsoft.Alpha(opacity=25); left:" +
                ElementRectangle.Left.ToString() + "px; top:" +
                ElementRectangle.Top.ToString() + "px; width:" +
                ElementRectangle.Width.ToString() + "px; height:" +
                ElementRectangle.Height.ToString() + "px; z-index:2000";
            SrcElem.Document.Body.AppendChild(SelectionElement);

            //Ask user for confirmation, then add FilterItem and save it if user agrees:
            if (MessageBox.Show("Choosen element will be filtered and" +
                " What'sNewer will ignore the changes in it.",
                "What'sNewer Set Filter",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) ==
                DialogResult.OK)
            {
                String FullURL = SyntheticFeedsList.SyntheticFeeds[
                    WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
                String SyntheticFeedDir = SystemData.ApplicationDataPath +
                    FileameProcessor.GetItemDirName(FullURL, false);
                String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";

                FilteringList FList = new FilteringList();
                FList.Load(FilterListPath);

                FilteringItem FItem = new FilteringItem(false, TagName, TagIndex, OutPattern);
                // AddItem returning false is treated as a duplicate, and the file is left
                // unchanged.
                if (FList.AddItem(FItem))
                    FList.Save(FilterListPath);
                else
                    MessageBox.Show("Choosen element was already filtered!", "What'sNewer Set Filter",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            //Delete the selection element:
            IHTMLDOMNode dom = SrcElem.Document.Body.DomElement as IHTMLDOMNode;
            IHTMLDOMNode selelem = SelectionElement.DomElement as IHTMLDOMNode;
            dom.removeChild(selelem);
        }

        /// <summary>
        /// Highlights every sibling returned by GetFilteringSiblings, asks once, and saves a single
        /// repeatable FilteringItem covering the group.
        /// </summary>
        private void SetFilterRepeatable(HtmlElement SrcElem,
            String TagName, String TagIndex, String OutPattern)
        {
            //Find all elements having the same parent and confirming to the specified pattern
            List<HtmlElement> FilteredElementList = MelronoFeedAutoProc.GetFilteringSiblings(SrcElem);
            List<HtmlElement> SelectionElementList = new List<HtmlElement>();
            foreach (HtmlElement Element in FilteredElementList)
            {
                //Compute element absolute location:
                Rectangle ElementRectangle = Element.OffsetRectangle;
                for (HtmlElement CurrentParent = Element.OffsetParent;
                CurrentParent != null;
                    CurrentParent = CurrentParent.OffsetParent)
                {
                    ElementRectangle.Offset(CurrentParent.OffsetRectangle.Left,
                        CurrentParent.OffsetRectangle.Top);
                }

                //Create and show selection element:
                HtmlElement SelectionElement = SrcElem.Document.CreateElement("div");
                SelectionElement.Style =
                    "background-color:#00ff41; font-size:1px; position:absolute;" +
                    " filter:progid:DXImageTransform.Microsoft.Alpha(opacity=25); left:" +
                    ElementRectangle.Left.ToString() + "px; top:" +
                    ElementRectangle.Top.ToString() + "px; width:" +
                    ElementRectangle.Width.ToString() + "px; height:" +
                    ElementRectangle.Height.ToString() + "px; z-index:2000";
                SrcElem.Document.Body.AppendChild(SelectionElement);
                SelectionElementList.Add(SelectionElement);
            }

            //Ask user for confirmation, then add FilterItem and save it if user agrees:
            if (MessageBox.Show("Choosen group of elements will be filtered and" +
                " What'sNewer will ignore the changes in them.",
                "What'sNewer Set Filter",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) ==
                DialogResult.OK)
            {
                String FullURL = SyntheticFeedsList.SyntheticFeeds[
                    WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
                String SyntheticFeedDir = SystemData.ApplicationDataPath +
                    FileameProcessor.GetItemDirName(FullURL, false);
                String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";

                FilteringList FList = new FilteringList();
                FList.Load(FilterListPath);

                // The stored pattern comes from the first sibling in the list, not from the
                // clicked element, while TagName and TagIndex come from the clicked element.
                String FPattern = FilteredElementList[0].GetAttribute("OutPattern");
                FilteringItem FItem = new FilteringItem(true, TagName, TagIndex, FPattern);
                if (FList.AddItem(FItem))
                    FList.Save(FilterListPath);
                else
                    MessageBox.Show("Choosen element was already filtered!", "What'sNewer Set Filter",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            //Delete the selection elements:
            foreach (HtmlElement SelectionElement in SelectionElementList)
            {
                IHTMLDOMNode dom = SrcElem.Document.Body.DomElement as IHTMLDOMNode;
                IHTMLDOMNode selelem = SelectionElement.DomElement as IHTMLDOMNode;
                dom.removeChild(selelem);
            }
        }

        private void RemoveFilter(HtmlElement SrcElem)
        {
            // A click on an overlay is redirected to the page element behind it by matching
            // MarkerID as a string. Without a match, the overlay itself is examined and, having no
            // TagIndex, fails the check below.
            String filterMarkerID = SrcElem.GetAttribute("FilterMarkerID");
            if (filterMarkerID != "")
            {
                foreach (FilteringMarker FMarker in ShownFilters)
                {
                    if (FMarker.MarkerID.ToString() == filterMarkerID)
                    {
                        SrcElem = FMarker.ElementBehind;
                        break;
                    }
                }
            }

            //Get information needed to create FilterItem:
            String TagName = SrcElem.TagName.ToLower();
            String TagIndex = SrcElem.GetAttribute("TagIndex");
            String OutPattern = SrcElem.GetAttribute("OutPattern");
            if (String.IsNullOrEmpty(TagIndex) || (OutPattern == null))
            {
                MessageBox.Show("Please chose a filtered element you want to remove filter from",
                    "Incorrect Element", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            

            String Repeatable = SrcElem.GetAttribute("Repeatable");            
            // The repeatable path gets only the tag name, because it reads TagIndex and OutPattern
            // from each sibling itself.
            if (Repeatable.Length == 0)
                RemoveFilterStandAlone(SrcElem, TagName, TagIndex, OutPattern);
            else
                RemoveFilterRepeatable(SrcElem, TagName);

            //Finally, show applyed filtration to the user
            String FullURL = SyntheticFeedsList.SyntheticFeeds[
                WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
            String SyntheticFeedDir = SystemData.ApplicationDataPath +
                FileameProcessor.GetItemDirName(FullURL, false);
            String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";
            FilteringList FList = new FilteringList();
            FList.Load(FilterListPath);
            
            ShowFilters(FList);
        }

        /// <summary>
        /// The item to remove is rebuilt from the element's attributes. Only an item that
        /// ContainsItem reports as present can be removed after confirmation; otherwise the user is
        /// told it was not filtered.
        /// </summary>
        private void RemoveFilterStandAlone(HtmlElement SrcElem,
            String TagName, String TagIndex, String OutPattern)
        {            
            String FullURL = SyntheticFeedsList.SyntheticFeeds[
                WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
            String SyntheticFeedDir = SystemData.ApplicationDataPath +
                FileameProcessor.GetItemDirName(FullURL, false);
            String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";

            FilteringList FList = new FilteringList();
            FList.Load(FilterListPath);

            //Compute element absolute location:
            Rectangle ElementRectangle = SrcElem.OffsetRectangle;
            for (HtmlElement CurrentParent = SrcElem.OffsetParent;
                CurrentParent != null;
                CurrentParent = CurrentParent.OffsetParent)
            {
                ElementRectangle.Offset(CurrentParent.OffsetRectangle.Left,
                    CurrentParent.OffsetRectangle.Top);
            }

            //Create and show selection element:
            HtmlElement SelectionElement = SrcElem.Document.CreateElement("div");
            SelectionElement.Style =
                "background-color:#00ff41; font-size:1px; position:absolute;" +
                " filter:progid:DXImageTransform.Microsoft.Alpha(opacity=25); left:" +
                ElementRectangle.Left.ToString() + "px; top:" +
                ElementRectangle.Top.ToString() + "px; width:" +
                ElementRectangle.Width.ToString() + "px; height:" +
                ElementRectangle.Height.ToString() + "px; z-index:2000";
            SrcElem.Document.Body.AppendChild(SelectionElement);

            //Ask user for confirmation, then add FilterItem and save it if user agrees:                        
            FilteringItem FItem = new FilteringItem(false, TagName, TagIndex, OutPattern);
            // The check runs before the confirmation, so an unfiltered element never gets the
            // OK/Cancel prompt.
            if (FList.ContainsItem(FItem))
            {
                if (MessageBox.Show("Choosen element filtering will be removed.",
                    "What'sNewer Remove Filter",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) ==
                    DialogResult.OK)
                {
                    FList.RemoveItem(FItem);
                    FList.Save(FilterListPath);
                }
            }
            else
            {
                MessageBox.Show("Choosen element was not filtered!", "What'sNewer Remove Filter",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            //Delete the selection element:
            IHTMLDOMNode dom = SrcElem.Document.Body.DomElement as IHTMLDOMNode;
            IHTMLDOMNode selelem = SelectionElement.DomElement as IHTMLDOMNode;
            dom.removeChild(selelem);
        }

        /// <summary>
        /// Since a repeatable filter was saved with one sibling's attributes, every sibling's
        /// TagIndex and OutPattern is tried, and the first one matching a saved repeatable item is
        /// removed.
        /// </summary>
        private void RemoveFilterRepeatable(HtmlElement SrcElem, String TagName)
        {
            String FullURL = SyntheticFeedsList.SyntheticFeeds[
                WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
            String SyntheticFeedDir = SystemData.ApplicationDataPath +
                FileameProcessor.GetItemDirName(FullURL, false);
            String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";

            FilteringList FList = new FilteringList();
            FList.Load(FilterListPath);

            List<HtmlElement> FilteredElementList =
                MelronoFeedAutoProc.GetFilteringSiblings(SrcElem);
            List<HtmlElement> SelectionElementList = new List<HtmlElement>();
            foreach (HtmlElement Element in FilteredElementList)
            {
                //Compute element absolute location:
                Rectangle ElementRectangle = Element.OffsetRectangle;
                for (HtmlElement CurrentParent = Element.OffsetParent;
                    CurrentParent != null;
                    CurrentParent = CurrentParent.OffsetParent)
                {
                    ElementRectangle.Offset(CurrentParent.OffsetRectangle.Left,
                        CurrentParent.OffsetRectangle.Top);
                }

                //Create and show selection element:
                HtmlElement SelectionElement = SrcElem.Document.CreateElement("div");
                SelectionElement.Style =
                    "background-color:#00ff41; font-size:1px; position:absolute;" +
                    " filter:progid:DXImageTransform.Microsoft.Alpha(opacity=25); left:" +
                    ElementRectangle.Left.ToString() + "px; top:" +
                    ElementRectangle.Top.ToString() + "px; width:" +
                    ElementRectangle.Width.ToString() + "px; height:" +
                    ElementRectangle.Height.ToString() + "px; z-index:2000";
                SrcElem.Document.Body.AppendChild(SelectionElement);
                SelectionElementList.Add(SelectionElement);
            }

            //Ask user for confirmation, then add FilterItem and save it if user agrees:
            FilteringItem FItem = null;
            String TagIndex;
            String OutPattern;
            foreach (HtmlElement Element in FilteredElementList)
            {
                TagIndex = Element.GetAttribute("TagIndex");
                OutPattern = Element.GetAttribute("OutPattern");

                // The loop stops at the first match, so at most one stored item is removed per
                // click even when several siblings match.
                if (FList.ContainsItem(true, TagName, TagIndex, OutPattern))
                {
                    FItem = new FilteringItem(true, TagName, TagIndex, OutPattern);
                    break;
                }
            }

            // A null FItem means no sibling matched a saved repeatable filter.
            if(FItem != null)
            {                
                if (MessageBox.Show("Choosen element filtering will be removed.",
                    "What'sNewer Remove Filter",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) ==
                    DialogResult.OK)
                {
                    FList.RemoveItem(FItem);
                    FList.Save(FilterListPath);
                }
            }
            else
            {
                MessageBox.Show("Choosen element was not filtered!",
                    "What'sNewer Remove Filter",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            //Delete the selection elements:
            foreach (HtmlElement SelectionElement in SelectionElementList)
            {
                // The highlight divs are removed one by one after the dialog, whatever the result.
                IHTMLDOMNode dom = SrcElem.Document.Body.DomElement as IHTMLDOMNode;
                IHTMLDOMNode selelem = SelectionElement.DomElement as IHTMLDOMNode;
                dom.removeChild(selelem);
            }
        }

        
        /// <summary>
        /// Loads the current feed's filter list. An empty list only shows a message; otherwise it
        /// is drawn.
        /// </summary>
        private void OnShowFilters(Object sender, HtmlElementEventArgs e)
        {
            String FullURL = SyntheticFeedsList.SyntheticFeeds[
                WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
            String SyntheticFeedDir = SystemData.ApplicationDataPath +
                FileameProcessor.GetItemDirName(FullURL, false);
            String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";
            FilteringList FList = new FilteringList();
            FList.Load(FilterListPath);

            if (FList.Items.Count == 0)
            {
                MessageBox.Show("No filter is defined for this page",
                    "What'sNewer Filtering", 
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            ShowFilters(FList);
        }

        /// <summary>
        /// Removes every overlay div from the body and forgets them, which leaves the saved filters
        /// untouched.
        /// </summary>
        private void OnHideFilters(Object sender, HtmlElementEventArgs e)
        {
            IHTMLDOMNode dom = WebBrowserCtrl.Document.Body.DomElement as IHTMLDOMNode;
            foreach (FilteringMarker FMarker in ShownFilters)
            {
                IHTMLDOMNode selelem = FMarker.Marker.DomElement as IHTMLDOMNode;
                dom.removeChild(selelem);
            }

            ShownFilters.Clear();
        }

        /// <summary>
        /// After confirmation, every saved filter for this page is removed from the file.
        /// </summary>
        private void OnClearFilters(Object sender, HtmlElementEventArgs e)
        {
            String FullURL = SyntheticFeedsList.SyntheticFeeds[
                WebBrowserCtrl.Document.Url.AbsoluteUri] as String;
            String SyntheticFeedDir = SystemData.ApplicationDataPath +
                FileameProcessor.GetItemDirName(FullURL, false);
            String FilterListPath = SyntheticFeedDir + @"\filterlist.dat";
            FilteringList FList = new FilteringList();
            FList.Load(FilterListPath);

            if (FList.Items.Count == 0)
            {
                MessageBox.Show("No filter was defined for this page",
                    "What'sNewer Filtering",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (MessageBox.Show("All filter on this page will be removed!",
                    "What'sNewer Filtering",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) ==
                    DialogResult.OK)
            {
                FList.Items.Clear();                
                FList.Save(FilterListPath);
                // Redrawing with the now empty list removes any overlays still shown.
                ShowFilters(FList);
            }
        }

        /// <summary>
        /// Old overlays are removed and the list cleared first, so MarkerIDs restart at 0 and match
        /// positions in ShownFilters.
        /// </summary>
        private void ShowFilters(FilteringList FList)
        {
            IHTMLDOMNode dom = WebBrowserCtrl.Document.Body.DomElement as IHTMLDOMNode;
            foreach (FilteringMarker FMarker in ShownFilters)
            {
                IHTMLDOMNode selelem = FMarker.Marker.DomElement as IHTMLDOMNode;
                dom.removeChild(selelem);
            }

            ShownFilters.Clear();
            foreach(FilteringItem FItem in FList.Items)
            {
                if (FItem.Repeatable)
                    ShowRepeatableFilter(FItem);
                else
                    ShowStandAloneFilter(FItem);
            }
        }

        /// <summary>
        /// Draws one overlay for the element FindStandAloneFiltered returns; when it returns null,
        /// nothing is drawn.
        /// </summary>
        private void ShowStandAloneFilter(FilteringItem FItem)
        {
            HtmlElement StandAloneFilter = MelronoFeedAutoProc.FindStandAloneFiltered(FItem);
            if (StandAloneFilter == null)
                return;

            //Compute element absolute location:
            Rectangle ElementRectangle = StandAloneFilter.OffsetRectangle;
            for (HtmlElement CurrentParent = StandAloneFilter.OffsetParent;
                CurrentParent != null;
                CurrentParent = CurrentParent.OffsetParent)
            {
                ElementRectangle.Offset(CurrentParent.OffsetRectangle.Left,
                    CurrentParent.OffsetRectangle.Top);
            }

            //Create and show selection element:
            FilteringMarker FMarker = new FilteringMarker();
            // The ID is the current count, which becomes this marker's index once it is added at
            // the end of the method.
            FMarker.MarkerID = ShownFilters.Count;
            FMarker.ElementBehind = StandAloneFilter;
            FMarker.Marker = StandAloneFilter.Document.CreateElement("div");
            FMarker.Marker.Style = 
                "background-color:#00ff41; font-size:1px; position:absolute;" +
                " filter:progid:DXImageTransform.Microsoft.Alpha(opacity=25); left:" +
                ElementRectangle.Left.ToString() + "px; top:" +
                ElementRectangle.Top.ToString() + "px; width:" +
                ElementRectangle.Width.ToString() + "px; height:" +
                ElementRectangle.Height.ToString() + "px; z-index:2000";
            FMarker.Marker.SetAttribute("FilterMarkerID", FMarker.MarkerID.ToString());
            StandAloneFilter.Document.Body.AppendChild(FMarker.Marker);

            // The overlay gets the same click handler as page elements, so set and remove commands
            // can target the overlay and RemoveFilter maps it back through FilterMarkerID.
            FMarker.Marker.Click +=
                new HtmlElementEventHandler(OnElementClick);

            ShownFilters.Add(FMarker);
        }

        /// <summary>
        /// Draws one overlay, with its own MarkerID, for each element FindRepeatableFiltered
        /// returns. An empty result draws nothing.
        /// </summary>
        private void ShowRepeatableFilter(FilteringItem FItem)
        {
            List<HtmlElement> RepeatableFilter =
                MelronoFeedAutoProc.FindRepeatableFiltered(FItem);

            foreach (HtmlElement Filter in RepeatableFilter)
            {
                //Compute element absolute location:
                Rectangle ElementRectangle = Filter.OffsetRectangle;
                for (HtmlElement CurrentParent = Filter.OffsetParent;
                    CurrentParent != null;
                    CurrentParent = CurrentParent.OffsetParent)
                {
                    ElementRectangle.Offset(CurrentParent.OffsetRectangle.Left,
                        CurrentParent.OffsetRectangle.Top);
                }

                //Create and show selection element:
                FilteringMarker FMarker = new FilteringMarker();                
                FMarker.MarkerID = ShownFilters.Count;
                FMarker.ElementBehind = Filter;
                FMarker.Marker = Filter.Document.CreateElement("div");
                FMarker.Marker.Style = 
                    "background-color:#00ff41; font-size:1px; position:absolute;" +
                    " filter:progid:DXImageTransform.Microsoft.Alpha(opacity=25); left:" +
                    ElementRectangle.Left.ToString() + "px; top:" +
                    ElementRectangle.Top.ToString() + "px; width:" +
                    ElementRectangle.Width.ToString() + "px; height:" +
                    ElementRectangle.Height.ToString() + "px; z-index:2000";
                FMarker.Marker.SetAttribute("FilterMarkerID", FMarker.MarkerID.ToString());
                Filter.Document.Body.AppendChild(FMarker.Marker);

                FMarker.Marker.Click +=
                    new HtmlElementEventHandler(OnElementClick);

                ShownFilters.Add(FMarker);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing when there are no news markers or a locate window is already open, so at
        /// most one locate window exists at a time.
        /// </summary>
        private void OnLocateNews(Object sender, HtmlElementEventArgs e)
        {
            //If no news markers do nothing:
            if (MelronoFeedAutoProc.NewsMarkers.Count == 0)
                return;

            //Checking if the location window is closed:
            if (LocateNewsWindow == null)
            {                               
                //Create and show the location window:                    
                LocateNewsWindow = new LocateNewsForm(
                    WebBrowserCtrl.Document.Body, NewsLocator, MelronoFeedAutoProc);
                // The close handler clears LocateNewsWindow, which lets the next OnLocateNews
                // create a new window.
                LocateNewsWindow.FormClosed += 
                    new FormClosedEventHandler(LocateNewsWindowClosed);

                IntPtr Parent = GetConfirmationParentHandle();
                NativeCallsHelper.RECT rect = new NativeCallsHelper.RECT();
                NativeCallsHelper.GetWindowRect(Parent, ref rect);

                // Centered on the document view window and placed 5 pixels above its top edge.
                // Example: rect left 0, right 1000, top 100 and a 300x50 form give (350, 45).
                LocateNewsWindow.Location = new Point(
                    rect.left + (rect.right - rect.left - LocateNewsWindow.Width) / 2,
                    rect.top - LocateNewsWindow.Height - 5);
                LocateNewsWindow.Show();
            }
        }

        private void LocateNewsWindowClosed(Object sender, FormClosedEventArgs e)
        {
            // Reset so the null check in OnLocateNews lets a new window be created.
            LocateNewsWindow = null;
        }

        private void CreateDeskbandInterfaceElements()
        {
            // Each command is a div with a fixed ID whose click runs one handler, so anything that
            // can find the div by ID and click it can trigger show, hide, clear or locate.
            HtmlElement showfilters = WebBrowserCtrl.Document.CreateElement("div");
            showfilters.Id = "NorvevoBHOCommand_ShowFilters";            
            showfilters.Style = "visible:false";
            WebBrowserCtrl.Document.Body.AppendChild(showfilters);
            showfilters.Click += new HtmlElementEventHandler(OnShowFilters);

            HtmlElement hidefilters = WebBrowserCtrl.Document.CreateElement("div");
            hidefilters.Id = "NorvevoBHOCommand_HideFilters";            
            hidefilters.Style = "visible:false";
            WebBrowserCtrl.Document.Body.AppendChild(hidefilters);
            hidefilters.Click += new HtmlElementEventHandler(OnHideFilters);

            HtmlElement clearfilters = WebBrowserCtrl.Document.CreateElement("div");
            clearfilters.Id = "NorvevoBHOCommand_ClearFilters";            
            clearfilters.Style = "visible:false";
            WebBrowserCtrl.Document.Body.AppendChild(clearfilters);
            clearfilters.Click += new HtmlElementEventHandler(OnClearFilters);

            HtmlElement LocateNews = WebBrowserCtrl.Document.CreateElement("div");
            LocateNews.Id = "NorvevoBHOCommand_LocateNews";
            LocateNews.Style = "visible:false";
            WebBrowserCtrl.Document.Body.AppendChild(LocateNews);
            LocateNews.Click += new HtmlElementEventHandler(OnLocateNews);

            // The locator starts hidden; its z-index of 3000 places it above the filter overlays
            // at 2000.
            NewsLocator = WebBrowserCtrl.Document.CreateElement("div");
            NewsLocator.Style = "display : none; border: thin ridge; padding-top: 4px; background-color: red; color: white; font-family: Tahoma; font-size: 14px; text-align: center; position: absolute; width: 100px; height: 30px; z-index: 3000";
            WebBrowserCtrl.Document.Body.AppendChild(NewsLocator);
        }

        /// <summary>
        /// Registers this BHO with IE
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterBHO(Type type)
        {
            // Opens the BHO key for writing, creating it when absent, then opens or creates a
            // subkey named by the class GUID in braces ("B" format). A DWORD value of 1 is written
            // under the name as it stands before both keys are closed.
            RegistryKey registryKey =
                Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);

            if (registryKey == null)
                registryKey = Registry.LocalMachine.CreateSubKey(BHOKEYNAME);

            string guid = type.GUID.ToString("B");

            RegistryKey key = registryKey.OpenSubKey(guid, true);
            if (key == null)
                key = registryKey.CreateSubKey(guid);
            key.SetValue("Alright", 1);
            registryKey.Close();
            key.Close();
        }

        /// <summary>
        /// Removes this BHO from IE
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterBHO(Type type)
        {
            // Deletes the GUID subkey. The false argument suppresses the error when the subkey
            // does not exist, and nothing is done when the BHO key itself is missing.
            RegistryKey registryKey =
                Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);
            string guid = type.GUID.ToString("B");
            if (registryKey != null)
            {
                registryKey.DeleteSubKey(guid, false);
                registryKey.Close();
            }
        }
    }
}
