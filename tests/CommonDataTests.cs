/*
 * xUnit tests for the FavCommonData storage classes, all working on files under TestData.Root.
 * They cover the long-path mapping in FileameProcessor, round trips of InternetShortcutData,
 * HistoryData, SyntheticFeedsList and FilteringList, reading a properties file with a missing
 * element, and parsing SpecialDebugSettings. Several of these classes keep static state, so each
 * test clears it before use. The debug settings test also resets a private static singleton by
 * reflection, before and after, so later callers don't see its values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using FavCommonData;
using Xunit;

namespace Norvevo.Tests
{
    public class CommonDataTests
    {
        /// <summary>
        /// Paths are joined by plain concatenation, as in Root + parent + "/1", so Root must end
        /// with a separator.
        /// </summary>
        private readonly string Root = TestData.Root;

        [Fact]
        public void LongNodePathsMapToNumberedFoldersAndBack()
        {
            // A new parent name on every run means the test starts from a folder with no earlier
            // mappings, so the first long child gets number 0.
            string parent = "P" + Guid.NewGuid().ToString("N");
            // 260 characters makes each path long enough to be mapped; the two differ only in
            // their letter.
            string longA = parent + "\\" + new string('a', 260);
            string longB = parent + "\\" + new string('b', 260);

            // Traced: longA gets 0, longB gets 1, and asking for longA again still gives 0, so a
            // name keeps its number. Only the call with true is followed by a check that its
            // folder exists on disk.
            Assert.Equal(parent + "\\0", FileameProcessor.GetItemDirName(longA, false));
            Assert.Equal(parent + "\\1", FileameProcessor.GetItemDirName(longB, true));
            Assert.Equal(parent + "\\0", FileameProcessor.GetItemDirName(longA, false));
            Assert.True(Directory.Exists(Root + parent + "/1"));

            // Going back from a properties file inside the numbered folder gives the full long
            // node path.
            Assert.Equal(longB, FileameProcessor.GetNodePathname(Root + parent + "\\1\\properties.dat"));
            // A short path is neither mapped nor reversed.
            Assert.Equal("Short\\Page", FileameProcessor.GetItemDirName("Short\\Page", false));
            Assert.Equal("Short\\Page", FileameProcessor.GetNodePathname(Root + "Short\\Page\\properties.dat"));
        }

        [Fact]
        public void ShortcutDataRoundTripsThroughItsPropertiesFile()
        {
            InternetShortcutData data = new InternetShortcutData();
            data.AutoWatch = true;
            data.Scheduling.WatchSchedulingType = WatchSchedulingTypes.Weekly;
            data.Scheduling.WeeklyDay = WeeklyDays.Thu;
            data.Scheduling.DailyTime = DailyTimes._13_30;
            data.Scheduling.PeriodicallyPeriod = PeriodicallyPeriods._2_hours;
            data.LastCheck = new DateTime(2026, 3, 4, 5, 6, 7);
            data.AlertMail = true;
            data.AlertMailAddress = "me@example.org";
            data.RedirectedURL = "http://example.org/moved";
            data.NumLoads = 3;
            // Saved under a node path, not a file path; Load below uses the same path.
            data.Save("RoundTrip\\Page");

            InternetShortcutData loaded = new InternetShortcutData();
            loaded.Load("RoundTrip\\Page");
            Assert.True(loaded.AutoWatch);
            Assert.Equal(WatchSchedulingTypes.Weekly, loaded.Scheduling.WatchSchedulingType);
            Assert.Equal(WeeklyDays.Thu, loaded.Scheduling.WeeklyDay);
            Assert.Equal(DailyTimes._13_30, loaded.Scheduling.DailyTime);
            Assert.Equal(PeriodicallyPeriods._2_hours, loaded.Scheduling.PeriodicallyPeriod);
            Assert.Equal(data.LastCheck, loaded.LastCheck);
            // LastChange was never set before saving and comes back as
            // InternetShortcutData.NeverTime.
            Assert.Equal(InternetShortcutData.NeverTime, loaded.LastChange);
            Assert.True(loaded.AlertMail);
            Assert.Equal("me@example.org", loaded.AlertMailAddress);
            Assert.Equal("http://example.org/moved", loaded.RedirectedURL);
            Assert.Equal(3, loaded.NumLoads);
        }

        [Fact]
        public void ShortcutFileMissingAnElementKeepsTheFieldsAfterIt()
        {
            // The file is written by hand with elements in reading order, except that AlertToster
            // is left out; AlertMail and MappingTime after the gap are set in the file, yet the
            // asserts expect their defaults.
            Directory.CreateDirectory(Root + "Partial/Page");
            File.WriteAllText(Root + "Partial/Page/properties.dat",
                "<Internet_Shortcut_Properties><AutoWatch>true</AutoWatch><WatchSchedulingType>Daily</WatchSchedulingType>" +
                "<WeeklyDay>Sun</WeeklyDay><DailyTime>_09_00</DailyTime><PeriodicallyPeriod>_1_hour</PeriodicallyPeriod>" +
                "<LastCheck></LastCheck><LastChange></LastChange><AlertMail>true</AlertMail><MappingTime>9</MappingTime>" +
                "</Internet_Shortcut_Properties>");

            InternetShortcutData loaded = new InternetShortcutData();
            loaded.Load("Partial\\Page");
            Assert.True(loaded.AutoWatch);
            Assert.Equal(DailyTimes._09_00, loaded.Scheduling.DailyTime);
            // AlertToster is missing, so reading stops there and later fields keep their values.
            Assert.False(loaded.AlertMail);
            Assert.Equal(0, loaded.MappingTime);
            Assert.Equal(0, loaded.NumLoads);
        }

        [Fact]
        public void HistoryKeepsTheLatestVisitAndReadsTheOldFormat()
        {
            // HistoryData is static and shared, so it is emptied before the test relies on its
            // contents.
            HistoryData.HistoryList.Clear();
            HistoryData.AddVisit("http://a.example/", false);
            // The second visit of the same URL replaces the first, so after reloading there is one
            // entry, and it is processed.
            HistoryData.AddVisit("http://a.example/", true);
            HistoryData.Save();
            HistoryData.HistoryList.Clear();
            HistoryData.Load();
            Assert.Single(HistoryData.HistoryList);
            Assert.True(((HistoryData.VisitData)HistoryData.HistoryList["http://a.example/"]).Processed);
            // Load must leave InsideReloading false once it returns.
            Assert.False(HistoryData.InsideReloading);

            // The old format holds every visit of a URL; the last one is kept and marked processed.
            DateTime first = new DateTime(2020, 1, 1), last = new DateTime(2021, 2, 3);
            // The old layout as written here: a URL count of 1, the URL, a visit count of 2, then
            // each visit as DateTime.ToBinary.
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(1);
            bw.Write("http://old.example/");
            bw.Write(2);
            bw.Write(first.ToBinary());
            bw.Write(last.ToBinary());
            bw.Flush();
            // The bytes are protected with DPAPI for the current user and written as History.dat,
            // and Load must unprotect and parse them.
            File.WriteAllBytes(Root + "History.dat", ProtectedData.Protect(ms.ToArray(), new byte[7], DataProtectionScope.CurrentUser));
            HistoryData.Load();
            HistoryData.VisitData visit = (HistoryData.VisitData)HistoryData.HistoryList["http://old.example/"];
            // Of the two old visits only the later one survives.
            Assert.Equal(last, visit.VisitDateTime);
            Assert.True(visit.Processed);
        }

        [Fact]
        public void SyntheticFeedsRoundTripAndKeepTheLatestPath()
        {
            // SyntheticFeedsList is static, so it is emptied before the test starts.
            SyntheticFeedsList.SyntheticFeeds.Clear();
            SyntheticFeedsList.AddFeed("http://a.example/", "Old\\A");
            // A second AddFeed with the same URL replaces its path: two entries remain and
            // a.example maps to News\A.
            SyntheticFeedsList.AddFeed("http://a.example/", "News\\A");
            SyntheticFeedsList.AddFeed("http://b.example/", "News\\B");
            SyntheticFeedsList.Save();
            SyntheticFeedsList.SyntheticFeeds.Clear();
            SyntheticFeedsList.Load();
            Assert.Equal(2, SyntheticFeedsList.SyntheticFeeds.Count);
            Assert.Equal("News\\A", SyntheticFeedsList.SyntheticFeeds["http://a.example/"]);
            Assert.Equal("News\\B", SyntheticFeedsList.SyntheticFeeds["http://b.example/"]);

            // A file cut short is read as empty and let go, so the next save replaces it.
            File.WriteAllBytes(Root + "SyntheticFeeds.dat", new byte[] { 2, 0, 0, 0, 3 });
            SyntheticFeedsList.Load();
            Assert.Empty(SyntheticFeedsList.SyntheticFeeds);
            SyntheticFeedsList.AddFeed("http://c.example/", "News\\C");
            SyntheticFeedsList.Save();
            SyntheticFeedsList.Load();
            Assert.Equal("News\\C", SyntheticFeedsList.SyntheticFeeds["http://c.example/"]);
        }

        /// <summary>
        /// Writes the settings file, then nulls the private static m_Instance so GetInstance builds
        /// a new instance from the file instead of returning the cached one. If that field is
        /// renamed, GetField returns null and SetValue throws a NullReferenceException.
        /// </summary>
        private static SpecialDebugSettings FreshDebugSettings(string xml)
        {
            File.WriteAllText(TestData.Root + "specialdebugsettings.dat", xml);
            typeof(SpecialDebugSettings).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return SpecialDebugSettings.GetInstance();
        }

        [Fact]
        public void DebugSettingsReadTheirModesAndRefuseUnknownOnes()
        {
            try
            {
                // Mode values are matched without regard to case: lowercase specificpage reads as
                // SpecificPage.
                SpecialDebugSettings settings = FreshDebugSettings(
                    "<Settings><ServiceMode>specificpage</ServiceMode><SpecificPage>News</SpecificPage><BHOMode>Anyway</BHOMode></Settings>");
                Assert.Equal(SpecialDebugSettings.StandAloneServiceMode.SpecificPage, settings.ServiceMode);
                Assert.Equal("News", settings.SpecificPage);
                Assert.Equal(SpecialDebugSettings.BHOProcessingMode.Anyway, settings.BHOMode);

                // With no ServiceMode element the mode falls back to Normal.
                Assert.Equal(SpecialDebugSettings.StandAloneServiceMode.Normal, FreshDebugSettings("<Settings/>").ServiceMode);
                // An unknown mode name makes GetInstance throw ArgumentException.
                Assert.Throws<ArgumentException>(() => FreshDebugSettings("<Settings><ServiceMode>Fast</ServiceMode></Settings>"));
            }
            finally
            {
                // Removes the file and clears the singleton so later callers don't get this test's
                // settings.
                File.Delete(TestData.Root + "specialdebugsettings.dat");
                typeof(SpecialDebugSettings).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public void FilteringListRefusesDuplicatesAndRoundTrips()
        {
            string file = Root + "filterlist.dat";
            FilteringList list = new FilteringList();
            // The list must start empty, so the file has to be absent or empty when the test
            // begins.
            list.Load(file);
            Assert.Empty(list.Items);

            Assert.True(list.AddItem(new FilteringItem(false, "div", "2", "_body_0")));
            Assert.True(list.AddItem(new FilteringItem(true, "li", "0", "_ul_1")));
            // Same four values as the first item: AddItem returns false and adds nothing, leaving
            // two items.
            Assert.False(list.AddItem(new FilteringItem(false, "div", "2", "_body_0")));
            list.Save(file);

            FilteringList loaded = new FilteringList();
            loaded.Load(file);
            Assert.Equal(2, loaded.Items.Count);
            Assert.True(loaded.ContainsItem(true, "li", "0", "_ul_1"));
            // The leading bool is part of an item's identity: the same other values with false are
            // not found.
            Assert.False(loaded.ContainsItem(false, "li", "0", "_ul_1"));

            // RemoveItem matches by value, so a newly built equal item removes the stored one.
            loaded.RemoveItem(new FilteringItem(false, "div", "2", "_body_0"));
            Assert.False(loaded.ContainsItem(new FilteringItem(false, "div", "2", "_body_0")));
            Assert.Single(loaded.Items);
        }
    }
}
