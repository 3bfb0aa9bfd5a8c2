using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using mshtml;

using BelreRo;

using FavCommonData;

namespace NorvevoBHO
{
    public partial class NorvevoBHO
    {
        #region IObjectWithSite Members

        /// <summary>
        /// The browser hands in itself when it loads the helper object, and null when it unloads it.
        /// </summary>
        public int SetSite(object site)
        {
            if (Explorer != null)
            {
                Explorer.ProgressChange -= new SHDocVw.DWebBrowserEvents2_ProgressChangeEventHandler(OnProgressChange);
                Explorer.BeforeNavigate2 -= new SHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(OnBeforeNavigate2);
                if (SyntheticFeedsWatcher != null)
                    SyntheticFeedsWatcher.Dispose();
            }

            Explorer = site as SHDocVw.WebBrowser;
            if (Explorer != null)
            {
                WebBrowserCtrl.AttachHost(Explorer);
                Explorer.ProgressChange += new SHDocVw.DWebBrowserEvents2_ProgressChangeEventHandler(OnProgressChange);
                Explorer.BeforeNavigate2 += new SHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(OnBeforeNavigate2);

                // The tracked pages are those the program publishes; its changes are followed.
                SyntheticFeedsList.Load();
                Directory.CreateDirectory(SystemData.ApplicationDataPath);
                SyntheticFeedsWatcher = new FileSystemWatcher(SystemData.ApplicationDataPath.Replace('\\', Path.DirectorySeparatorChar), "SyntheticFeeds.dat");
                SyntheticFeedsWatcher.Created += new FileSystemEventHandler(OnSyntheticFeedsChanged);
                SyntheticFeedsWatcher.Changed += new FileSystemEventHandler(OnSyntheticFeedsChanged);
                SyntheticFeedsWatcher.EnableRaisingEvents = true;
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// First processing of a tracked page in this visit: the page is compared with the snapshot
        /// of the last visit and the news is marked; the visit is recorded unprocessed, so the
        /// watcher takes the page's new snapshot.
        /// </summary>
        private void ProcessPage()
        {
            string URL = WebBrowserCtrl.Document.Url.AbsoluteUri;
            string NodePath = SyntheticFeedsList.SyntheticFeeds[URL] as string;
            InternetShortcutData FavSpecData = new InternetShortcutData();
            FavSpecData.Load(NodePath);

            HistoryData.Load();
            bool FoundChanges = false;
            if (WasChanged(URL, FavSpecData) ||
                SpecialDebugSettings.GetInstance().BHOMode == SpecialDebugSettings.BHOProcessingMode.Anyway)
            {
                ShowConfirmationForm();
                ConfirmWindowReady.WaitOne(5000);
                FoundChanges = MarkPage(URL, NodePath, FavSpecData);
                if (FoundChanges)
                    CloseConfirmWindow();
                else if (ConfirmWindow != null)
                    ConfirmNoChangesFound();
            }
            else
            {
                // Filters are set on the mapped elements, so an unchanged page is mapped too.
                MelronoFeedAutoProc = new MelronoFeedAutoProcessor();
                MelronoFeedAutoProc.MapPage(WebBrowserCtrl, FavSpecData, NodePath);
                HookPage(false);
            }
            LastProcessFoundChanges[URL] = FoundChanges;

            HistoryData.AddVisit(URL, false);
            HistoryData.Save();

            GC.Collect();
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
        }

        /// <summary>
        /// Back or forward to a page whose news was marked: the marks are drawn again, and the visit
        /// is not recorded a second time.
        /// </summary>
        private void ProcessPageBack()
        {
            string URL = WebBrowserCtrl.Document.Url.AbsoluteUri;
            string NodePath = SyntheticFeedsList.SyntheticFeeds[URL] as string;
            InternetShortcutData FavSpecData = new InternetShortcutData();
            FavSpecData.Load(NodePath);
            MarkPage(URL, NodePath, FavSpecData);
        }

        /// <summary>
        /// Marks the news against the page's snapshot and makes the page ready for the toolbar's
        /// commands. Returns whether any news was marked.
        /// </summary>
        private bool MarkPage(string URL, string NodePath, InternetShortcutData FavSpecData)
        {
            string ItemDir = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName(NodePath, false);
            MelronoFeedAutoProc = new MelronoFeedAutoProcessor();
            bool FoundChanges;
            if (File.Exists(ItemDir + "\\visit.img"))
            {
                FoundChanges = MelronoFeedAutoProc.FindChanges(WebBrowserCtrl, ItemDir + "\\visit.img",
                    ItemDir + "\\filterlist.dat", FavSpecData, NodePath);
            }
            else
            {
                MelronoFeedAutoProc.MapPage(WebBrowserCtrl, FavSpecData, NodePath);
                FoundChanges = false;
            }
            HookPage(FoundChanges);
            return FoundChanges;
        }

        /// <summary>
        /// Marks the page processed, adds the toolbar's command elements, and follows the page:
        /// clicks for the filter menu commands, layout changes that move the news marks, unloading.
        /// </summary>
        private void HookPage(bool FoundChanges)
        {
            HtmlDocument Document = WebBrowserCtrl.Document;
            HtmlElement ProcessedMark = Document.CreateElement("div");
            ProcessedMark.Id = "NorvevoBHO_PAGEPROCESSED";
            ProcessedMark.Style = "display:none";
            Document.Body.AppendChild(ProcessedMark);
            CreateDeskbandInterfaceElements();

            foreach (HtmlElement Element in Document.All)
                Element.Click += new HtmlElementEventHandler(OnElementClick);
            Document.Window.Resize += new HtmlElementEventHandler(OnWindowResize);
            HTMLWindowEvents2_Event WindowEvents = Document.Window.DomWindow as HTMLWindowEvents2_Event;
            if (WindowEvents != null)
                WindowEvents.onbeforeunload += new HTMLWindowEvents2_onbeforeunloadEventHandler(OnBeforePageUnload);

            if (FoundChanges)
            {
                Document.Body.AttachEventHandler("onresize", delegate { OnElementMoveOrResize(); });
                Document.Body.AttachEventHandler("onmove", delegate { OnElementMoveOrResize(); });
                ResetNewsMarksInvoker = new ResetNewsMarksInvokerForm();
                MarkNewsKeepThread = new Thread(MarkNewsKeepProc);
                MarkNewsKeepThread.IsBackground = true;
                MarkNewsKeepThread.Start();
            }
        }
    }
}
