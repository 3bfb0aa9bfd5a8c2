/*
 * Holds the watch and alert settings of one bookmark node and stores them as XML in
 * properties.dat, inside the directory FileameProcessor.GetItemDirName gives for the node path.
 * Load reads each setting from a named child element, retrying up to 10 times, 100 ms apart, if
 * the file is busy. Save writes the same elements. Clone gives an independent copy, including its
 * own SchedulingData.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace FavCommonData
{
    public class InternetShortcutData
    {
        /// <summary>
        /// Marks a time as never having happened; the three time fields start with it.
        /// </summary>
        public static DateTime NeverTime = new DateTime(1900, 1, 1);

        public InternetShortcutData()
        {
        }

        public bool AutoWatch;
        /// <summary>
        /// Each instance owns its schedule object, which is why Clone copies it separately.
        /// </summary>
        public SchedulingData Scheduling = new SchedulingData();
        public DateTime LastCheck = NeverTime;
        public DateTime LastChange = NeverTime;
        public bool AlertToster;
        public bool AlertMail;
        public string AlertMailAddress = "";
        public bool Alerted;
        public DateTime AlertedAt = NeverTime;
        public string RedirectedURL = "";
        public int MappingTime;
        public int NumLoads;

        public void Load(string NodePath)
        {
            // Passing false means loading never creates directories; long node paths resolve
            // through the saved name mapping.
            string filename = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName(NodePath, false) + "\\properties.dat";

            // ファイルが無いときは何もしない
            if (!File.Exists(filename))
            {
                return;
            }

            XmlDocument XmlDoc = new XmlDocument();

            int Retries = 10;
            while (Retries > 0)
            {
                try
                {
                    XmlDoc.Load(filename);
                    // The XPath child::*[name()="X"] selects a direct child element by name. Every
                    // element read here must exist except NumLoads; a missing one gives a null
                    // node, and the resulting exception stops the load with the earlier fields
                    // already set and the later ones unchanged.
                    XmlNode NAutoWatch = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"AutoWatch\"]");
                    AutoWatch = Convert.ToBoolean(NAutoWatch.InnerText);
                    XmlNode NWatchSchedulingType = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"WatchSchedulingType\"]");
                    // Enum names are parsed ignoring case; unknown text throws and stops the load
                    // the same way.
                    Scheduling.WatchSchedulingType = (WatchSchedulingTypes)WatchSchedulingTypes.Parse(typeof(WatchSchedulingTypes), NWatchSchedulingType.InnerText, true);
                    XmlNode NWeeklyDay = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"WeeklyDay\"]");
                    Scheduling.WeeklyDay = (WeeklyDays)WeeklyDays.Parse(typeof(WeeklyDays), NWeeklyDay.InnerText, true);
                    XmlNode NDailyTime = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"DailyTime\"]");
                    Scheduling.DailyTime = (DailyTimes)DailyTimes.Parse(typeof(DailyTimes), NDailyTime.InnerText, true);
                    XmlNode NPeriodicallyPeriod = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"PeriodicallyPeriod\"]");
                    Scheduling.PeriodicallyPeriod = (PeriodicallyPeriods)PeriodicallyPeriods.Parse(typeof(PeriodicallyPeriods), NPeriodicallyPeriod.InnerText, true);
                    XmlNode NLastCheck = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"LastCheck\"]");
                    // If the text does not parse, TryParse sets the field to DateTime.MinValue,
                    // not NeverTime. Save and Load both format and parse with the current culture.
                    DateTime.TryParse(NLastCheck.InnerText, out LastCheck);
                    XmlNode NLastChange = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"LastChange\"]");
                    DateTime.TryParse(NLastChange.InnerText, out LastChange);
                    XmlNode NAlertToster = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"AlertToster\"]");
                    AlertToster = Convert.ToBoolean(NAlertToster.InnerText);
                    XmlNode NAlertMail = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"AlertMail\"]");
                    AlertMail = Convert.ToBoolean(NAlertMail.InnerText);
                    XmlNode NAlertMailAddress = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"AlertMailAddress\"]");
                    AlertMailAddress = NAlertMailAddress.InnerText;
                    XmlNode NAlerted = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"Alerted\"]");
                    Alerted = Convert.ToBoolean(NAlerted.InnerText);
                    XmlNode NAlertedAt = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"AlertedAt\"]");
                    DateTime.TryParse(NAlertedAt.InnerText, out AlertedAt);
                    XmlNode NRedirectedURL = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"RedirectedURL\"]");
                    RedirectedURL = NRedirectedURL.InnerText;
                    XmlNode NMappingTime = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"MappingTime\"]");
                    MappingTime = Convert.ToInt32(NMappingTime.InnerText);
                    XmlNode NNumLoads = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"NumLoads\"]");
                    // Files without a NumLoads element count as loaded once.
                    if (NNumLoads == null)
                    {
                        NumLoads = 1;
                    }
                    else
                    {
                        NumLoads = Convert.ToInt32(NNumLoads.InnerText);
                    }
                }
                catch (IOException)
                {   // Data could be not saved
                    // Wait 0.1 second
                    Thread.Sleep(100);
                    // An unreadable or busy file is tried again; after 10 failures the fields keep
                    // their earlier values.
                    Retries--;
                    continue;
                }
                catch (Exception)
                {
                }
                // Exit the while
                break;
            }
        }

        public void Save(string NodePath)
        {
            try
            {
                // Passing true creates the node's directory chain before the file is written.
                string filename = SystemData.ApplicationDataPath + FileameProcessor.GetItemDirName(NodePath, true) + "\\properties.dat";

                // Any failure here is swallowed, so callers get no sign that a save did not
                // happen. The file is closed on every path.
                using (XmlTextWriter XtWriter = new XmlTextWriter(filename, System.Text.UTF8Encoding.UTF8))
                {
                    // Writes an XML declaration with standalone="no" before the root element.
                    XtWriter.WriteStartDocument(false);
                    XtWriter.WriteStartElement("Internet_Shortcut_Properties");
                    // Written in lower case; Convert.ToBoolean on Load accepts either case, as it
                    // must for the other flags written by plain ToString.
                    XtWriter.WriteElementString("AutoWatch", AutoWatch.ToString().ToLower());
                    XtWriter.WriteElementString("WatchSchedulingType", Scheduling.WatchSchedulingType.ToString());
                    XtWriter.WriteElementString("WeeklyDay", Scheduling.WeeklyDay.ToString());
                    XtWriter.WriteElementString("DailyTime", Scheduling.DailyTime.ToString());
                    XtWriter.WriteElementString("PeriodicallyPeriod", Scheduling.PeriodicallyPeriod.ToString());
                    // DateTime.ToString uses the current culture's general format, which drops
                    // fractions of a second; Load reads it back with TryParse.
                    XtWriter.WriteElementString("LastCheck", LastCheck.ToString());
                    XtWriter.WriteElementString("LastChange", LastChange.ToString());
                    XtWriter.WriteElementString("AlertToster", AlertToster.ToString());
                    XtWriter.WriteElementString("AlertMail", AlertMail.ToString());
                    XtWriter.WriteElementString("AlertMailAddress", AlertMailAddress);
                    XtWriter.WriteElementString("Alerted", Alerted.ToString());
                    XtWriter.WriteElementString("AlertedAt", AlertedAt.ToString());
                    XtWriter.WriteElementString("RedirectedURL", RedirectedURL);
                    XtWriter.WriteElementString("MappingTime", MappingTime.ToString());
                    XtWriter.WriteElementString("NumLoads", NumLoads.ToString());
                    XtWriter.WriteEndElement();
                }
            }
            catch (Exception)
            {
            }
        }

        // ディープコピーを行うので注意
        // 構造体のメンバにclassや構造体がある場合、
        // それぞれのメンバも別の値としてコピーする
        public InternetShortcutData Clone()
        {
            // Strings can be shared because they are immutable and the enums and DateTimes are
            // values, so only Scheduling needs its own object.
            InternetShortcutData copy = new InternetShortcutData();
            copy.AutoWatch = this.AutoWatch;
            copy.Scheduling = Scheduling.Clone();
            copy.LastCheck = LastCheck;
            copy.LastChange = LastChange;
            copy.AlertToster = AlertToster;
            copy.AlertMail = AlertMail;
            copy.AlertMailAddress = AlertMailAddress;
            copy.Alerted = Alerted;
            copy.AlertedAt = AlertedAt;
            copy.RedirectedURL = RedirectedURL;
            copy.MappingTime = MappingTime;
            copy.NumLoads = NumLoads;

            return copy;
        }
    }
}
