/*
 * Tests for the page watcher. Each WatchingItem is built from a tree node that holds a tracked
 * shortcut with a schedule and a last-check time, and the tests check the CheckTime and
 * CheckInterval it derives. Other tests check how WatchingItemsComparer orders items and that two
 * threads draining the static toast queue take each toast only once. The last test syncs a real
 * favorites folder into a tree, starts FeedsWatcher on it, and reads private fields by reflection
 * to follow one full cycle. ToastingList.Toasts and SystemData.FavoritesPath are static, so tests
 * set them up before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FavCommonData;
using FavDataSyncronizer;
using GarbeZa;
using Xunit;

namespace Norvevo.Tests
{
    public class WatcherTests
    {
        /// <summary>
        /// Builds the node shape WatchingItem reads: a Tag of HTTP-shortcut FavTreeNodeData that
        /// wraps InternetShortcutData with AutoWatch on.
        /// </summary>
        private static TreeNode TrackedPage(SchedulingData scheduling, DateTime lastCheck)
        {
            InternetShortcutData isd = new InternetShortcutData();
            isd.AutoWatch = true;
            isd.Scheduling = scheduling;
            isd.LastCheck = lastCheck;
            FavTreeNodeData data = new FavTreeNodeData();
            data.NodeType = FavNodeType.InternetShortcutHttp;
            data.SpecificData = isd;
            TreeNode node = new TreeNode("page");
            node.Tag = data;
            return node;
        }

        private static SchedulingData Schedule(WatchSchedulingTypes type)
        {
            SchedulingData s = new SchedulingData();
            s.WatchSchedulingType = type;
            return s;
        }

        [Fact]
        public void WeeklyScheduleIsDueOnItsOwnDay()
        {
            // The last check is set 8 days back, so more than a week has passed for every weekday
            // value.
            foreach (WeeklyDays day in Enum.GetValues(typeof(WeeklyDays)))
            {
                SchedulingData s = Schedule(WatchSchedulingTypes.Weekly);
                s.WeeklyDay = day;
                WatchingItem item = new WatchingItem(TrackedPage(s, DateTime.Now.AddDays(-8)));
                // Matches the enum name against the first three letters of the day name, so Monday
                // must give "Mon".
                Assert.Equal(day.ToString(), item.CheckTime.DayOfWeek.ToString().Substring(0, 3));
                Assert.Equal(8, item.CheckTime.Hour);
                // The next slot is expected at 8 o'clock within the coming week.
                Assert.InRange((item.CheckTime - DateTime.Today).TotalDays, 0, 7);
                Assert.Equal(TimeSpan.FromDays(7), item.CheckInterval);
            }
        }

        [Fact]
        public void DailyAndPeriodicSchedulesFollowTheLastCheck()
        {
            SchedulingData daily = Schedule(WatchSchedulingTypes.Daily);
            daily.DailyTime = DailyTimes._09_30;
            // Last checked yesterday, so today's slot is still open: due today at 9:30, which is
            // 9.5 hours after midnight.
            WatchingItem item = new WatchingItem(TrackedPage(daily, DateTime.Today.AddDays(-1)));
            Assert.Equal(DateTime.Today.AddHours(9.5), item.CheckTime);
            // Already checked after today's slot: due at tomorrow's.
            item = new WatchingItem(TrackedPage(daily, DateTime.Today.AddHours(10)));
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(9.5), item.CheckTime);

            SchedulingData periodic = Schedule(WatchSchedulingTypes.Periodically);
            periodic.PeriodicallyPeriod = PeriodicallyPeriods._2_hours;
            // Checked 30 minutes ago on a 2-hour period, so the page is due at lastCheck plus 2 h,
            // 90 minutes from now.
            DateTime lastCheck = DateTime.Now.AddMinutes(-30);
            item = new WatchingItem(TrackedPage(periodic, lastCheck));
            Assert.Equal(lastCheck.AddHours(2), item.CheckTime);
            periodic.PeriodicallyPeriod = PeriodicallyPeriods._15_min;
            // Checked 3 hours ago on a 15-minute period, so the page is overdue and falls due now.
            item = new WatchingItem(TrackedPage(periodic, DateTime.Now.AddHours(-3)));
            // The 5-second window allows for the time between building the item and this check.
            Assert.InRange(item.CheckTime, DateTime.Now.AddSeconds(-5), DateTime.Now);
            Assert.Equal(TimeSpan.FromMinutes(15), item.CheckInterval);
        }

        [Fact]
        public void NeverCheckedPageIsDueAtOnce()
        {
            SchedulingData weekly = Schedule(WatchSchedulingTypes.Weekly);
            // NeverTime as the last check makes the page due now, whatever its weekly day.
            WatchingItem item = new WatchingItem(TrackedPage(weekly, InternetShortcutData.NeverTime));
            Assert.InRange(item.CheckTime, DateTime.Now.AddSeconds(-5), DateTime.Now);
        }

        [Fact]
        public void ComparerPutsChangedPagesLastThenEarliestThenMostOverdue()
        {
            SchedulingData s = Schedule(WatchSchedulingTypes.Periodically);
            DateTime due = DateTime.Now.AddHours(1);
            // The changed item has the earliest CheckTime yet must sort last, so ChangesFound
            // outranks time.
            WatchingItem changed = new WatchingItem(TrackedPage(s, DateTime.Now)) { ChangesFound = true, CheckTime = due.AddHours(-5) };
            WatchingItem later = new WatchingItem(TrackedPage(s, DateTime.Now)) { CheckTime = due.AddHours(1) };
            // Overdue and recent share one CheckTime and a 1-hour interval; overdue was last
            // watched 4 h back against 2 h, so it must come first.
            WatchingItem overdue = new WatchingItem(TrackedPage(s, DateTime.Now)) { CheckTime = due, LastWatchTime = due.AddHours(-4), CheckInterval = TimeSpan.FromHours(1) };
            WatchingItem recent = new WatchingItem(TrackedPage(s, DateTime.Now)) { CheckTime = due, LastWatchTime = due.AddHours(-2), CheckInterval = TimeSpan.FromHours(1) };

            // The list starts out of order, so the sort has to move every item to pass.
            List<WatchingItem> list = new List<WatchingItem> { changed, later, recent, overdue };
            list.Sort(new WatchingItemsComparer());
            Assert.Equal(new[] { overdue, recent, later, changed }, list.ToArray());
        }

        [Fact]
        public void TwoReadersTakeEachQueuedToastOnce()
        {
            const int Queued = 20000;
            // Cleared so toasts left by other tests don't change the counts.
            ToastingList.Toasts.Clear();
            for (int i = 0; i < Queued; i++)
                ToastingList.AddToast("Page " + i, "http://page.example/" + i);

            List<ToastData> taken = new List<ToastData>();
            Exception thrown = null;
            ThreadStart read = () =>
            {
                List<ToastData> mine = new List<ToastData>();
                try
                {
                    // PeakToast gives null once the queue is empty, which ends each reader's loop.
                    for (ToastData toast = ToastingList.PeakToast(); toast != null; toast = ToastingList.PeakToast())
                        mine.Add(toast);
                }
                catch (Exception e)
                {
                    // Stored so the test thread can assert on it after both joins.
                    thrown = e;
                }
                // Both readers append to the shared list, so the lock keeps AddRange calls from
                // overlapping.
                lock (taken)
                    taken.AddRange(mine);
            };
            Thread first = new Thread(read), second = new Thread(read);
            first.Start();
            second.Start();
            first.Join();
            second.Join();

            Assert.Null(thrown);
            Assert.Equal(Queued, taken.Count);
            // A distinct count equal to the total means no toast was handed to both readers.
            Assert.Equal(Queued, new HashSet<ToastData>(taken).Count);
        }

        [Fact]
        public void WatcherGoesThroughAWholePassOverADuePage()
        {
            // As the panel starts it: the synchronizer's tree, holding one tracked page never
            // checked, so due now, and no unvisited history page to image first.
            string favorites = TestData.Root + "WatchedFavorites";
            Directory.CreateDirectory(favorites);
            // A minimal internet-shortcut file in INI form, pointing at the page to be watched.
            File.WriteAllText(favorites + "\\Watched.url", "[InternetShortcut]\r\nURL=http://watched.example/\r\n");
            InternetShortcutData tracked = new InternetShortcutData();
            tracked.AutoWatch = true;
            // Saving the tracking data under the file's name marks the page as AutoWatch.
            tracked.Save("Watched");
            // With no history file, there is no unvisited page to image before the check.
            File.Delete(TestData.Root + "History.dat");
            // Set before the synchronizer runs so it reads this folder.
            SystemData.FavoritesPath = favorites;
            FavTreeDataSyncronizer syncronizer = new FavTreeDataSyncronizer();
            TreeView tree = new FavTree.FavTree();
            syncronizer.SyncronizeTree(tree);

            FeedsWatcher watcher = new FeedsWatcher();
            watcher.WatchTree(tree, syncronizer);
            try
            {
                // The browser here loads no page: the check gives up on the page after 60 s and
                // ends the cycle, then waits 60 s more for the blank page before it trims the
                // process's working set. An exception there ends the whole run.
                FieldInfo cycles = typeof(FeedsWatcher).GetField("NumCycles", BindingFlags.NonPublic | BindingFlags.Instance);
                // The test polls every 500 ms for up to 90 s, which leaves room beyond the 60 s
                // page timeout.
                DateTime end = DateTime.Now.AddSeconds(90);
                while ((int)cycles.GetValue(watcher) == 0 && DateTime.Now < end)
                    Thread.Sleep(500);
                Assert.Equal(1, (int)cycles.GetValue(watcher));
                // Sleeps past the further 60 s wait, so the trim has run by the time the loop is
                // checked.
                Thread.Sleep(65000);
                Thread loop = (Thread)typeof(FeedsWatcher).GetField("MainLoopThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher);
                // A live main loop shows the trim threw nothing, since an exception there ends the
                // run.
                Assert.True(loop.IsAlive);

                // The browser reports progress while it holds no HTML document; the watcher lets
                // the report pass.
                WebBrowser browser = (WebBrowser)typeof(FeedsWatcher).GetField("WatchBrowser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher);
                MethodInfo progress = typeof(WebBrowser).GetMethod("OnProgressChanged", BindingFlags.NonPublic | BindingFlags.Instance);
                // Runs the event on the browser's own thread through Invoke, reporting 50 of 100.
                browser.Invoke(new MethodInvoker(() => progress.Invoke(browser, new object[] { new WebBrowserProgressChangedEventArgs(50, 100) })));
            }
            finally
            {
                // The watcher is disposed before the synchronizer whose tree it watches.
                watcher.Dispose();
                syncronizer.Dispose();
            }
        }
    }
}
