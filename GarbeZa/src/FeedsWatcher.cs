/*
 * Watches the favorites tree for changed web pages. It collects every HTTP shortcut marked for
 * auto-watching, gives each one a due time from its schedule, and keeps them sorted. A background
 * loop then loads the first due page in a hidden WebBrowser. That browser lives on its own STA
 * thread with its own message loop. The loop thread starts each navigation, then blocks on an
 * AutoResetEvent until the browser thread's progress handler reports the page. Any work that reads
 * the loaded page is sent to the browser thread with Invoke. A page seen for the first time is
 * saved as an image. Later loads of that page are passed with that image to the change finder, and
 * toasts are queued when it reports changes. WatchTree must be called first: it builds the list
 * and waits for the browser before it starts the loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using mshtml;

using FavDataSyncronizer;
using FavCommonData;
using FavNativeCallsHelper;
using BelreRo;

namespace GarbeZa
{
    /// <summary>
    /// One page to be watched and its schedule; the constructor works out the first CheckTime from
    /// the node's scheduling settings and its last check time.
    /// </summary>
    public class WatchingItem
    {
        public TreeNode Node;
        public DateTime CheckTime;
        public TimeSpan CheckInterval;
        public int RetryCount;
        public DateTime LastWatchTime;
        public bool OnceChecked;
        public bool ChangesFound;

        public WatchingItem( TreeNode WatchNode )
        {
            Node = WatchNode;
            FavTreeNodeData ND = Node.Tag as FavTreeNodeData;
            InternetShortcutData ISD = ND.SpecificData as InternetShortcutData;
            LastWatchTime = ISD.LastCheck;

            // A scheduling type not matched below leaves CheckTime and CheckInterval at their
            // defaults, DateTime.MinValue and zero, unless the never-checked rule at the end
            // resets CheckTime.
            switch( ISD.Scheduling.WatchSchedulingType )
            {
                case WatchSchedulingTypes.Weekly:
                    // Starts at 08:00 today and moves forward one day at a time until the
                    // configured weekday, so at most six steps. WeeklyDays starts at Monday and
                    // DayOfWeek at Sunday, so the value is shifted by one.
                    CheckTime = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0 );
                    while( CheckTime.DayOfWeek != ( DayOfWeek )( ( ( int )ISD.Scheduling.WeeklyDay + 1 ) % 7 ) )
                    {
                        CheckTime = CheckTime.AddDays( 1 );
                    }
                    CheckInterval = new TimeSpan( 7, 0, 0, 0 );
                    // Example: the weekday is today and it is 10:00, so CheckTime is 08:00 today,
                    // already due. If the page was already watched after 08:00 today, the check
                    // moves to next week instead.
                    if( LastWatchTime > CheckTime )
                    {
                        CheckTime += CheckInterval;
                    }
                    break;

                case WatchSchedulingTypes.Daily:
                    CheckTime = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0 );
                    // Each step of DailyTime adds half an hour, so a value of 17 gives 08:30
                    // today; it moves to tomorrow if the page was watched after that time.
                    CheckTime = CheckTime.AddMinutes( 30 * ( int )ISD.Scheduling.DailyTime );
                    CheckInterval = new TimeSpan( 1, 0, 0, 0 );
                    if( LastWatchTime > CheckTime )
                    {
                        CheckTime += CheckInterval;
                    }
                    break;

                case WatchSchedulingTypes.Periodically:
                    switch( ISD.Scheduling.PeriodicallyPeriod )
                    {
                        case PeriodicallyPeriods._5_min:
                            CheckInterval = new TimeSpan( 0, 5, 0 );
                            break;

                        case PeriodicallyPeriods._15_min:
                            CheckInterval = new TimeSpan( 0, 15, 0 );
                            break;

                        case PeriodicallyPeriods._30_min:
                            CheckInterval = new TimeSpan( 0, 30, 0 );
                            break;

                        default:
                            // Other periods are read from the enum member's name: the first
                            // non-empty piece between underscores is parsed as a number of hours,
                            // and Convert.ToInt32 throws if that piece is not digits.
                            String[] Temp = ISD.Scheduling.PeriodicallyPeriod.ToString().Split( new Char[] { '_' }, StringSplitOptions.RemoveEmptyEntries );
                            int NumHours = Convert.ToInt32( Temp[ 0 ] );
                            CheckInterval = new TimeSpan( NumHours, 0, 0 );
                            break;
                    }

                    // Example with a 15-minute interval and a last watch at 10:00: at 10:05
                    // CheckTime is 10:15; at 10:20 the gap exceeds the interval and the item is
                    // due now.
                    TimeSpan TimeDiff = DateTime.Now - LastWatchTime;
                    if( TimeDiff > CheckInterval )
                    {
                        CheckTime = DateTime.Now;
                    }
                    else
                    {
                        CheckTime = LastWatchTime + CheckInterval;
                    }
                    break;
            }

            // A page that was never checked is due at once, whatever its schedule says.
            if( ISD.LastCheck == InternetShortcutData.NeverTime )
            {
                CheckTime = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Orders the watch list so that index 0 is the next page to check. Items with changes go after
    /// items without them, and earlier CheckTime comes first. On a tie, the item whose due time
    /// lies more intervals past its last watch comes first.
    /// </summary>
    public class WatchingItemsComparer : IComparer<WatchingItem>
    {
        public int Compare( WatchingItem x, WatchingItem y )
        {
            // In SpecificPage mode the named page always sorts first and is made due now.
            // This comparer writes CheckTime, so sorting changes the items.
            if( SpecialDebugSettings.GetInstance().ServiceMode == SpecialDebugSettings.StandAloneServiceMode.SpecificPage )
            {
                String sSpecificPage = SpecialDebugSettings.GetInstance().SpecificPage;
                if( x.Node.Text == sSpecificPage && y.Node.Text == sSpecificPage )
                {
                    x.CheckTime = DateTime.Now;
                    y.CheckTime = DateTime.Now;
                    return 0;
                }
                else if( x.Node.Text == sSpecificPage )
                {
                    x.CheckTime = DateTime.Now;
                    return -1;
                }
                else if( y.Node.Text == sSpecificPage )
                {
                    y.CheckTime = DateTime.Now;
                    return 1;
                }
            }

            // Items with ChangesFound sink to the end, and the main loop skips item 0 when it has
            // changes, so once every item has changes nothing is checked.
            if( x.ChangesFound != y.ChangesFound )
            {
                if( x.ChangesFound == true )
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else if( x.CheckTime < y.CheckTime )
            {
                return -1;
            }
            else if( x.CheckTime > y.CheckTime )
            {
                return 1;
            }

            // Tie-break example: both items are due at 12:00. X has a 1-hour interval and was last
            // watched at 09:00, so its level is 3. Y has a 1-day interval and was last watched at
            // 00:00, so its level is 0.5. X sorts first.
            TimeSpan SpanX = x.CheckTime - x.LastWatchTime;
            double CheckingLevelX = SpanX.TotalSeconds / x.CheckInterval.TotalSeconds;
            TimeSpan SpanY = y.CheckTime - y.LastWatchTime;
            double CheckingLevelY = SpanY.TotalSeconds / y.CheckInterval.TotalSeconds;

            if( CheckingLevelX < CheckingLevelY )
            {
                return 1;
            }
            else if( CheckingLevelX > CheckingLevelY )
            {
                return -1;
            }
            return 0;
        }
    }

    public class FeedsWatcher
    {
        private TreeView m_Tree = null;
        private FavTreeDataSyncronizer m_FavoriteSyncronizer = null;

        /// <summary>
        /// Rebuilt and re-sorted only on the main loop thread; index 0 is the only item the loop
        /// considers on each pass.
        /// </summary>
        private List<WatchingItem> WatchingList = new List<WatchingItem>();
        /// <summary>
        /// Set by ReloadList from any thread; the main loop rebuilds the list at the start of its
        /// next active pass.
        /// </summary>
        private Boolean bReloadList = false;

        private Thread MainLoopThread = null;

        /// <summary>
        /// Owns HolderForm and WatchBrowser; every call that touches the browser's document must
        /// run on this thread.
        /// </summary>
        private Thread BrowsersHolderTread = null;
        private BrowsersHolderForm HolderForm = null;
        private WebBrowser WatchBrowser = null;
        /// <summary>
        /// Signalled once the browser control exists, so callers that start the browser thread can
        /// wait before using WatchBrowser.
        /// </summary>
        private AutoResetEvent WatchBrowserInitEvent = new AutoResetEvent( false );
        /// <summary>
        /// Set by the progress handler when the requested page, or about:blank, is ready; it is
        /// Reset before each Navigate so a signal left by an earlier load does not end the next
        /// wait early.
        /// </summary>
        private AutoResetEvent WatchDocCompleteEvent = new AutoResetEvent( false );
        /// <summary>
        /// Set at the end of LookForNews; because Invoke returns only after the delegate has run,
        /// the wait after it returns straight away.
        /// </summary>
        private AutoResetEvent NewsCheckedEvent = new AutoResetEvent( false );
        private AutoResetEvent SaveVisitEvent = new AutoResetEvent( false );
        /// <summary>
        /// Set by the progress handler on the browser thread and read by the main loop after
        /// WatchDocCompleteEvent. Cleared before each load.
        /// </summary>
        private Boolean WatchLoadResult = false;
        /// <summary>
        /// Set once the current load has postponed its item, so its later progress events do not
        /// postpone it again.
        /// </summary>
        private Boolean WatchLoadPostponed = false;
        /// <summary>
        /// The item currently being checked; the progress handler and the Invoke'd methods on the
        /// browser thread read it.
        /// </summary>
        private WatchingItem m_HotItem;

        /// <summary>
        /// Read by the main loop at the start of each pass; a check that is already running
        /// finishes first.
        /// </summary>
        private Boolean Paused = false;

        /// <summary>
        /// Tells the progress handler to compare the loaded address with UnprocessedPagesURL
        /// instead of the hot item's addresses.
        /// </summary>
        private Boolean InsideImageUnprocessedPagesLoop = false;
        private String  UnprocessedPagesURL = "";

        /// <summary>
        /// Count of full watching cycles, shown only in ConfirmCycle mode.
        /// </summary>
        int NumCycles = 0;

        public FeedsWatcher()
        {

        }

        /// <summary>
        /// Closing the form ends its message loop, which lets the browser thread return.
        /// </summary>
        public void Dispose()
        {
            // Abort raises ThreadAbortException in the loop thread wherever it is, including
            // inside a wait or a sleep.
            if( ( MainLoopThread != null ) && ( MainLoopThread.IsAlive ) )
            {
                MainLoopThread.Abort();
            }

            if( HolderForm != null )
            {
                CloseHolderForm();
            }
        }

        private delegate void CloseHolderFormCallback();

        /// <summary>
        /// HolderForm and WatchBrowser were created on the same thread, so calling Invoke through
        /// the browser runs the close on the form's thread.
        /// </summary>
        private void CloseHolderForm()
        {
            if( HolderForm.InvokeRequired )
            {
                CloseHolderFormCallback Callback = new CloseHolderFormCallback( CloseHolderForm );
                WatchBrowser.Invoke( Callback, null );
            }
            else
            {
                HolderForm.Close();
            }
        }

        /// <summary>
        /// Steps run in order: build the list, start the browser thread, wait until WatchBrowser
        /// exists, then start the loop that uses it.
        /// </summary>
        public void WatchTree( TreeView Tree, FavTreeDataSyncronizer Syncronizer )
        {
            m_Tree = Tree;
            m_FavoriteSyncronizer = Syncronizer;

            BuildWatchingList();

            BrowsersHolderTread = new Thread( BrowsersHolderThreadProc );
            BrowsersHolderTread.Name = "BrowsersHolderTread";
            BrowsersHolderTread.SetApartmentState( ApartmentState.STA );
            BrowsersHolderTread.Start();

            WatchBrowserInitEvent.WaitOne();

            MainLoopThread = new Thread( MainLoopProc );
            MainLoopThread.Name = "MainLoopThread";
            MainLoopThread.Start();
        }

        /// <summary>
        /// Changes flags are filled in before sorting because the comparer orders by them.
        /// </summary>
        private void BuildWatchingList()
        {
            WatchingList.Clear();

            foreach( TreeNode Node in m_Tree.Nodes )
            {
                BuildWatchingListLevel( Node );
            }

            UpdateChangesFound();

            WatchingList.Sort( new WatchingItemsComparer() );
        }

        /// <summary>
        /// Walks the subtree depth first and adds only HTTP shortcuts whose AutoWatch is set;
        /// folders and other nodes are only descended into.
        /// </summary>
        private void BuildWatchingListLevel( TreeNode Node )
        {
            FavTreeNodeData ND = Node.Tag as FavTreeNodeData;
            if( ND.NodeType == FavNodeType.InternetShortcutHttp )
            {
                InternetShortcutData ISD = ND.SpecificData as InternetShortcutData;
                if( ISD.AutoWatch )
                {
                    WatchingItem WI = new WatchingItem( Node );
                    WatchingList.Add( WI );
                }
            }

            foreach( TreeNode NodeChild in Node.Nodes )
            {
                BuildWatchingListLevel( NodeChild );
            }
        }

        /// <summary>
        /// Only sets a flag; the list is rebuilt on the loop thread, so items read by a running
        /// check are not replaced under it.
        /// </summary>
        public void ReloadList()
        {
            lock( this )
            {
                bReloadList = true;
            }
        }

        /// <summary>
        /// Windows' working-set call; passing -1 for both sizes asks the system to trim as many
        /// pages as it can from the process.
        /// </summary>
        [DllImport( "kernel32.dll" )]
        private static extern bool SetProcessWorkingSetSize( IntPtr hProcess, Int32 dwMinWorkingSetSize, Int32 dwMaxWorkingSetSize );

        /// <summary>
        /// The form is placed 10 pixels past the right edge of the primary screen's working area.
        /// This keeps the 1024x768 browser rendering pages while it stays off the primary screen.
        /// </summary>
        private void BrowsersHolderThreadProc()
        {
            HolderForm = new BrowsersHolderForm();
            HolderForm.Location = new Point( Screen.PrimaryScreen.WorkingArea.Width + 10, 0 );

            WatchBrowser = new WebBrowser();
            WatchBrowser.Visible = true;
            WatchBrowser.Location = new Point( 0, 0 );
            WatchBrowser.Size = new Size( 1024, 768 );
            WatchBrowser.ScriptErrorsSuppressed = true;

            HolderForm.Controls.Add( WatchBrowser );

            WatchBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler( OnWatchProgressChanged );
            WatchBrowser.NewWindow += new CancelEventHandler( OnWatchBrowserNewWindow );

            // Must come before Application.Run, which blocks this thread until the form closes.
            WatchBrowserInitEvent.Set();

            // Runs this thread's message loop. Browser events and Invoke calls are served here
            // until the form closes. Not as a modal dialog, which would block input to the
            // program's other windows where the window system keeps one modal state for all threads.
            Application.Run( HolderForm );
        }

        /// <summary>
        /// Closing the form ends the old thread's message loop. The old thread gets up to 10
        /// seconds to finish. Reset clears any leftover init signal, so the WaitOne below waits for
        /// the new thread's browser.
        /// </summary>
        private void RecreateBrowsersHolder()
        {
            CloseBrowserHolder();
            BrowsersHolderTread.Join( 10000 );
            WatchBrowserInitEvent.Reset();

            BrowsersHolderTread = new Thread( BrowsersHolderThreadProc );
            BrowsersHolderTread.SetApartmentState( ApartmentState.STA );
            BrowsersHolderTread.Start();

            WatchBrowserInitEvent.WaitOne();
        }

        private delegate void CloseBrowserHolderCallback();

        /// <summary>
        /// Same marshalling as CloseHolderForm, but through the form's own Invoke.
        /// </summary>
        private void CloseBrowserHolder()
        {
            if( HolderForm.InvokeRequired )
            {
                CloseBrowserHolderCallback Callback = new CloseBrowserHolderCallback( CloseBrowserHolder );
                HolderForm.Invoke( Callback, null );
            }
            else
            {
                HolderForm.Close();
            }
        }

        /// <summary>
        /// Runs until aborted. Each active pass does five things. It rebuilds the list if asked,
        /// then images history pages that are not yet processed. Next it checks item 0 if that item
        /// is due and has no changes. It then updates the changes flags and re-sorts. Finally it
        /// reloads about:blank and frees memory.
        /// </summary>
        private void MainLoopProc()
        {
            while( true )
            {
                // While paused or in Suspended mode, the loop only sleeps one second
                // per pass.
                if( ( Paused == false ) && ( ( SpecialDebugSettings.GetInstance().ServiceMode != SpecialDebugSettings.StandAloneServiceMode.Suspended ) ) )
                {
                    if( bReloadList == true )
                    {
                        lock( this )
                        {
                            BuildWatchingList();
                            bReloadList = false;
                        }
                    }

                    InsideImageUnprocessedPagesLoop = true;
                    ImageUnprocessedPagesLoop();
                    InsideImageUnprocessedPagesLoop = false;

                    // Because items with changes sort last, item 0 having changes means every item
                    // has changes.
                    if( (WatchingList.Count > 0) && ( WatchingList[ 0 ].ChangesFound == false ) )
                    {
                        if( WatchingList[ 0 ].CheckTime < DateTime.Now )
                        {
                            ProcessChecking( WatchingList[ 0 ] );

                            // Set even when the check returned early after a failed load, and the
                            // comparer's tie-break uses it.
                            WatchingList[ 0 ].LastWatchTime = DateTime.Now;

                            if( SpecialDebugSettings.GetInstance().ServiceMode == SpecialDebugSettings.StandAloneServiceMode.SpecificPage )
                            {
                                MessageBox.Show( "Specific Page [" + WatchingList[ 0 ].Node.Text + "] check complete.", "Specail Debug Message", MessageBoxButtons.OK, MessageBoxIcon.Information );
                            }

                            WatchingList[ 0 ].OnceChecked = true;

                            // A cycle ends when every item without changes has been checked once;
                            // the flags are then cleared so the next cycle starts fresh.
                            if( IsCycleComplete() == true )
                            {
                                for( int i = 0; i < WatchingList.Count; i++ )
                                {
                                    WatchingList[ i ].OnceChecked = false;
                                }
                                NumCycles++;

                                if( SpecialDebugSettings.GetInstance().ServiceMode == SpecialDebugSettings.StandAloneServiceMode.ConfirmCycle )
                                {
                                    MessageBox.Show( "Watching Cycle #" + NumCycles.ToString() + " complete.", "Specail Debug Message", MessageBoxButtons.OK, MessageBoxIcon.Information );
                                }
                            }

                            UpdateChangesFound();

                            WatchingList.Sort( new WatchingItemsComparer() );

                            // Leaves the browser on an empty page so the next load starts clean
                            // and the old document can be released.
                            LoadBlank();

                            GC.Collect();
                            GC.WaitForPendingFinalizers();

                            SetProcessWorkingSetSize( Process.GetCurrentProcess().Handle, -1, -1 );
                        }
                    }
                }
                Thread.Sleep( 1000 );
            }
        }

        /// <summary>
        /// Checks one page. It clears cached copies so the page is fetched fresh, loads it, and
        /// waits up to 60 seconds for the progress handler. It then compares the page or saves its
        /// first image, and finally records the check and moves CheckTime on.
        /// </summary>
        private void ProcessChecking( WatchingItem HotItem )
        {
            m_HotItem = HotItem;
            FavTreeNodeData ND = HotItem.Node.Tag as FavTreeNodeData;
            InternetShortcutData ISD = ND.SpecificData as InternetShortcutData;

            ClearUrlCache( ND.URL );
            if( ISD.RedirectedURL != "" )
            {
                ClearUrlCache( ISD.RedirectedURL );
            }

            WatchDocCompleteEvent.Reset();
            // Cleared for this load, so a load that never reports leaves no earlier result.
            WatchLoadResult = false;
            WatchLoadPostponed = false;
            try
            {
                WatchBrowser.Navigate( ND.URL );
            }
            catch( Exception e )
            {
                // The browser is rebuilt and the item is left as it was, so it stays due and is
                // tried again on a later pass.
                RecreateBrowsersHolder();
                return;
            }
            WatchDocCompleteEvent.WaitOne( 60000 );

            // A wrong page has already been postponed by the progress handler. A timeout with no
            // qualifying report leaves CheckTime unchanged, so the item stays due.
            if( WatchLoadResult == false )
            {
                return;
            }

            // A saved image means the page was seen before, so this load is compared with it;
            // without one, this load becomes the first saved image.
            String sImageFile = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName( m_HotItem.Node.FullPath, false ) + @"\visit.img";
            if( File.Exists( sImageFile ) == true )
            {
                NewsCheckedEvent.Reset();
                LookForNews();
                NewsCheckedEvent.WaitOne();
            }
            else
            {
                SaveVisitEvent.Reset();
                SaveVisit();
                SaveVisitEvent.WaitOne();
            }

            // The change is made between BeginChangeProperties and EndChangeProperties on the
            // syncronizer.
            m_FavoriteSyncronizer.BeginChangeProperties();
            ISD.LastCheck = DateTime.Now;
            ISD.Save( HotItem.Node.FullPath );
            m_FavoriteSyncronizer.EndChangeProperties();

            m_HotItem.RetryCount = 0;
            // Added to the scheduled time, not to now. Example: CheckTime 10:00 with a 15-minute
            // interval, checked at 10:40, gives 10:15, which is still before now.
            m_HotItem.CheckTime += m_HotItem.CheckInterval;

            ClearUrlCache( ND.URL );
            if( ISD.RedirectedURL != "" )
            {
                ClearUrlCache( ISD.RedirectedURL );
            }
        }

        private delegate void LookForNewsCallback();

        /// <summary>
        /// Runs on the browser thread via Invoke and passes the loaded browser, the saved image and
        /// the filter list file to FindChanges.
        /// </summary>
        private void LookForNews()
        {
            if( WatchBrowser.InvokeRequired )
            {
                LookForNewsCallback Callback = new LookForNewsCallback( LookForNews );
                WatchBrowser.Invoke( Callback, null );
            }
            else
            {
                FavTreeNodeData ND = m_HotItem.Node.Tag as FavTreeNodeData;
                InternetShortcutData ISD = ND.SpecificData as InternetShortcutData;
                String sImageFile = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName( m_HotItem.Node.FullPath, false ) + @"\visit.img";
                String sFeedlistFile = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName( m_HotItem.Node.FullPath, false ) + @"\filterlist.dat";

                MelronoFeedAutoProcessor SAP = new MelronoFeedAutoProcessor();

                if( SAP.FindChanges( WatchBrowser, sImageFile, sFeedlistFile, ISD, m_HotItem.Node.FullPath ) == true )
                {
                    ISD.LastChange = DateTime.Now;

                    // The alert is raised only while Alerted is false, so repeated changes raise
                    // one alert. Only AlertToster queues a toast here; with AlertMail alone the
                    // item is just marked as alerted.
                    if( ( ISD.AlertToster == true ) || ( ISD.AlertMail == true ) )
                    {
                        if( ISD.Alerted == false )
                        {
                            ISD.Alerted = true;
                            ISD.AlertedAt = DateTime.Now;

                            if( ISD.AlertToster == true )
                            {
                                ToastingList.AddToast( m_HotItem.Node.Text, ND.URL );
                            }
                        }
                    }
                }
                NewsCheckedEvent.Set();
            }
        }

        private delegate void SaveVisitCallback();

        /// <summary>
        /// Runs on the browser thread for a page with no saved image yet. It records the visit in
        /// history, maps the page and saves visit.img, so later checks take the LookForNews path.
        /// </summary>
        private void SaveVisit()
        {
            if( WatchBrowser.InvokeRequired )
            {
                SaveVisitCallback Callback = new SaveVisitCallback( SaveVisit );
                WatchBrowser.Invoke( Callback, null );
            }
            else
            {
                FavTreeNodeData ND = m_HotItem.Node.Tag as FavTreeNodeData;
                InternetShortcutData ISD = ND.SpecificData as InternetShortcutData;

                HistoryData.Load();
                HistoryData.AddVisit( ND.URL, true );
                HistoryData.Save();

                
                MelronoFeedAutoProcessor SAP = new MelronoFeedAutoProcessor();
                SAP.MapPage( WatchBrowser, ISD, m_HotItem.Node.FullPath );

                String sImageFile = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName( m_HotItem.Node.FullPath, false ) + @"\visit.img";
                SAP.SavePageImage( WatchBrowser, sImageFile );

                SaveVisitEvent.Set();
            }
        }

        /// <summary>
        /// Runs on the browser thread for every progress report. A report counts only if the
        /// document can be scrolled through the HTML DOM and the browser is Interactive or
        /// Complete. The first qualifying report wakes the waiting thread, and later reports for
        /// the same load set the event again, which the next Reset clears.
        /// </summary>
        private void OnWatchProgressChanged( Object sender, WebBrowserProgressChangedEventArgs e )
        {
            Boolean b = false;
            try
            {
                // Before a document exists, or for one that is not HTML, this throws too.
                IHTMLDocument3 iht3 = WatchBrowser.Document.DomDocument as IHTMLDocument3;
                IHTMLElement2 ihe = iht3.documentElement as IHTMLElement2;
                ihe.doScroll( "up" );
                b = true;
            }
            catch( Exception ex )
            {
            }

            if( b == true )
            {
                if( ( WatchBrowser.ReadyState == WebBrowserReadyState.Interactive ) ||
                    ( WatchBrowser.ReadyState == WebBrowserReadyState.Complete ) )
                {
                    // A blank page only ends the wait from LoadBlank and leaves WatchLoadResult
                    // alone.
                    if( WatchBrowser.Document.Url.AbsoluteUri == "about:blank" )
                    {
                        WatchDocCompleteEvent.Set();
                    }
                    else
                    {
                        if( InsideImageUnprocessedPagesLoop == true )
                        {
                            if( UnprocessedPagesURL == WatchBrowser.Document.Url.AbsoluteUri )
                            {
                                WatchLoadResult = true;
                            }
                            else
                            {
                                WatchLoadResult = false;
                            }
                        }
                        else
                        {
                            FavTreeNodeData ND = m_HotItem.Node.Tag as FavTreeNodeData;
                            InternetShortcutData ISD = ND.SpecificData as InternetShortcutData;

                            // The address must equal the stored URL or the stored redirect exactly
                            // as Uri.AbsoluteUri writes it, for example with a trailing slash
                            // after a bare host name.
                            if( ( ND.URL == WatchBrowser.Document.Url.AbsoluteUri ) || ( ( ISD.RedirectedURL != "" ) && ( ISD.RedirectedURL == WatchBrowser.Document.Url.AbsoluteUri ) ) )
                            {
                                WatchLoadResult = true;
                            }
                            else
                            {
                                // Runs on the browser thread and changes m_HotItem.CheckTime while
                                // the main loop waits, once per load.
                                if( WatchLoadPostponed == false )
                                {
                                    PostponeToNextTry( m_HotItem );
                                    WatchLoadPostponed = true;
                                }
                                WatchLoadResult = false;
                            }
                        }
                        WatchDocCompleteEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Cancels pop-up windows, so scripts cannot open windows outside the hidden holder form.
        /// </summary>
        private void OnWatchBrowserNewWindow( Object sender, CancelEventArgs e )
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Each failed load pushes CheckTime back further: 1 minute, then 5 and 15 minutes, then 1,
        /// 2 and 6 hours, then 12 hours for every later failure. The delay is added to CheckTime,
        /// not to now, and a successful check resets RetryCount to zero.
        /// </summary>
        private void PostponeToNextTry( WatchingItem HotItem )
        {
            HotItem.RetryCount++;

            switch( HotItem.RetryCount )
            {
                case 1:
                    HotItem.CheckTime = HotItem.CheckTime.AddMinutes( 1 );
                    break;
                case 2:
                    HotItem.CheckTime = HotItem.CheckTime.AddMinutes( 5 );
                    break;
                case 3:
                    HotItem.CheckTime = HotItem.CheckTime.AddMinutes( 15 );
                    break;
                case 4:
                    HotItem.CheckTime = HotItem.CheckTime.AddHours( 1 );
                    break;
                case 5:
                    HotItem.CheckTime = HotItem.CheckTime.AddHours( 2 );
                    break;
                case 6:
                    HotItem.CheckTime = HotItem.CheckTime.AddHours( 6 );
                    break;
                default:
                    HotItem.CheckTime = HotItem.CheckTime.AddHours( 12 );
                    break;
            }
        }

        /// <summary>
        /// An empty list counts as a complete cycle, because no item fails the test.
        /// </summary>
        private Boolean IsCycleComplete()
        {
            foreach( WatchingItem WI in WatchingList )
            {
                if( ( WI.ChangesFound == false ) && ( WI.OnceChecked == false ) )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes up to 10 cache entries for the address. Each pass first asks for the entry size
        /// with a null buffer, and a size of 0 means nothing is left. It then reads the entry into
        /// an unmanaged buffer, which is always freed, and deletes it. Any exception ends the
        /// clearing silently.
        /// </summary>
        private void ClearUrlCache( String sURL )
        {
            try
            {
                int iCounter = 0;
                while( iCounter < 10 )
                {
                    uint cacheEntryInfoBufferSizeInitial = 0;
                    NativeCallsHelper.GetUrlCacheEntryInfo( sURL, IntPtr.Zero, ref cacheEntryInfoBufferSizeInitial );
                    if( cacheEntryInfoBufferSizeInitial == 0 )
                    {
                        break;
                    }
                    else
                    {
                        IntPtr cacheEntryInfoBuffer = Marshal.AllocHGlobal( ( int )cacheEntryInfoBufferSizeInitial );
                        try
                        {
                            if( NativeCallsHelper.GetUrlCacheEntryInfo( sURL, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial ) )
                            {
                                NativeCallsHelper.INTERNET_CACHE_ENTRY_INFO internetCacheEntry = ( NativeCallsHelper.INTERNET_CACHE_ENTRY_INFO )Marshal.PtrToStructure( cacheEntryInfoBuffer, typeof( NativeCallsHelper.INTERNET_CACHE_ENTRY_INFO ) );
                                NativeCallsHelper.DeleteUrlCacheEntry( sURL );
                                iCounter++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        finally
                        {
                            Marshal.FreeHGlobal( cacheEntryInfoBuffer );
                        }
                    }
                }

            }
            catch( Exception ex )
            {
            }
        }

        /// <summary>
        /// Copies each node's WasChanged result into its item; sorting and the main loop read only
        /// this copy.
        /// </summary>
        private void UpdateChangesFound()
        {
            foreach( WatchingItem WI in WatchingList )
            {
                FavTreeNodeData ND = WI.Node.Tag as FavTreeNodeData;
                WI.ChangesFound = ND.WasChanged();
            }
        }

        /// <summary>
        /// Waits up to 60 seconds; if Navigate throws, the browser holder is rebuilt instead.
        /// </summary>
        private void LoadBlank()
        {
            WatchDocCompleteEvent.Reset();
            try
            {
                WatchBrowser.Navigate( "about:blank" );
            }
            catch( Exception e )
            {
                RecreateBrowsersHolder();
                return;
            }
            WatchDocCompleteEvent.WaitOne( 60000 );
        }

        /// <summary>
        /// Waits up to about one second for history reloading to finish. It collects unprocessed
        /// URLs into a separate list before any page is handled. Each page is followed by a blank
        /// load, a generation-0 collection and a one-second pause, and history is saved only if
        /// there was at least one page.
        /// </summary>
        private void ImageUnprocessedPagesLoop()
        {
            int TimeOut = 10;
            while( ( HistoryData.InsideReloading == true ) && ( TimeOut-- > 0 ) )
            {
                Thread.Sleep( 100 );
            }

            List<String> Unprocessed = new List<String>();
            foreach( String sURL in HistoryData.HistoryList.Keys )
            {
                HistoryData.VisitData VD = HistoryData.HistoryList[ sURL ] as HistoryData.VisitData;
                if( VD.Processed == false )
                {
                    Unprocessed.Add( sURL );
                }
            }

            if( Unprocessed.Count == 0 )
            {
                return;
            }

            foreach( String sURL in Unprocessed )
            {
                ImageUnprocessedPage( sURL );
                LoadBlank();
                GC.Collect( 0 );
                Thread.Sleep( 1000 );
            }

            HistoryData.Save();
        }

        /// <summary>
        /// Works like ProcessChecking, but success means the loaded address equals sURL, and
        /// AddVisit runs only after a successful load and image save.
        /// </summary>
        private void ImageUnprocessedPage( String sURL )
        {
            ClearUrlCache( sURL );
            UnprocessedPagesURL = sURL;

            WatchDocCompleteEvent.Reset();
            WatchLoadResult = false;
            try
            {
                WatchBrowser.Navigate( sURL );
            }
            catch( Exception e )
            {
                RecreateBrowsersHolder();
                return;
            }
            WatchDocCompleteEvent.WaitOne( 60000 );

            if( WatchLoadResult == false )
            {
                return;
            }

            SaveVisitEvent.Reset();
            SaveUnprocessedVisit( sURL );
            SaveVisitEvent.WaitOne();
            HistoryData.AddVisit( sURL, true );
        }

        private delegate void SaveUnprocessedVisitCallback( String sURL );

        /// <summary>
        /// Runs on the browser thread. When a tree node matches the URL, it loads that node's
        /// shortcut data, maps the page and saves its image. SaveVisitEvent is set even when no
        /// node matches.
        /// </summary>
        private void SaveUnprocessedVisit( String sURL )
        {
            if( WatchBrowser.InvokeRequired )
            {
                SaveUnprocessedVisitCallback Callback = new SaveUnprocessedVisitCallback( SaveUnprocessedVisit );
                Object[] Params = { sURL };
                WatchBrowser.Invoke( Callback, Params );
            }
            else
            {
                String sRelativeVisitPath = GetNodePathByURL( sURL );
                if( sRelativeVisitPath != "" )
                {
                    InternetShortcutData ISD = new InternetShortcutData();
                    ISD.Load( sRelativeVisitPath );

                    MelronoFeedAutoProcessor SAP = new MelronoFeedAutoProcessor();
                    SAP.MapPage( WatchBrowser, ISD, sRelativeVisitPath );

                    String sImageFile = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName( sRelativeVisitPath, true ) + @"\visit.img";
                    SAP.SavePageImage( WatchBrowser, sImageFile );
                }

                SaveVisitEvent.Set();
            }
        }

        /// <summary>
        /// Returns the full path of the first node, depth first, whose URL or redirect equals sURL,
        /// or "" when none does.
        /// </summary>
        private String GetNodePathByURL( String sURL )
        {
            foreach( TreeNode Node in m_Tree.Nodes )
            {
                String sResult = GetNodePathByURLLevel( Node, sURL );
                if( sResult != "" )
                {
                    return sResult;
                }
            }

            return "";
        }

        private String GetNodePathByURLLevel( TreeNode Node, String sURL )
        {
            FavTreeNodeData ND = Node.Tag as FavTreeNodeData;
            if( ND.NodeType == FavNodeType.InternetShortcutHttp )
            {
                if( ND.URL == sURL )
                {
                    return Node.FullPath;
                }
                InternetShortcutData ISD = ND.SpecificData as InternetShortcutData;
                if( ISD.RedirectedURL == sURL )
                {
                    return Node.FullPath;
                }
            }

            foreach( TreeNode NodeChild in Node.Nodes )
            {
                String sResult = GetNodePathByURLLevel( NodeChild, sURL );
                if( sResult != "" )
                {
                    return sResult;
                }
            }

            return "";
        }

        public void Pause()
        {
            Paused = true;
        }

        public void Resume()
        {
            Paused = false;
        }

    }
}
