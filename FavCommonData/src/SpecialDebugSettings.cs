/*
 * Reads optional debug options from specialdebugsettings.dat once, when GetInstance is first
 * called, and keeps them in a single shared instance. Without the file, or without a given
 * element, the fields keep their defaults: the first enum member, Normal, and an empty
 * SpecificPage.
 */
using System.IO;
using System.Xml;

namespace FavCommonData
{
    /// <summary>
    /// Data for selecting special Debug options
    /// </summary>
    public class SpecialDebugSettings
    {
        private static SpecialDebugSettings m_Instance;

        /// <summary>
        /// Created lazily without locking. The instance is stored before Load runs, so if Load
        /// throws on malformed XML or an unknown enum name, the exception reaches this caller and
        /// later calls return the partly loaded instance.
        /// </summary>
        public static SpecialDebugSettings GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new SpecialDebugSettings();
                m_Instance.Load();
            }
            return m_Instance;
        }

        public enum StandAloneServiceMode
        {
            Normal,
            ConfirmCycle,
            SpecificPage,
            Suspended
        }

        public StandAloneServiceMode ServiceMode;

        public enum BHOProcessingMode
        {
            Normal,
            Anyway
        }

        public BHOProcessingMode BHOMode;

        public string SpecificPage = "";    // Default value

        private SpecialDebugSettings()
        {
        }

        private void Load()
        {
            string filename = SystemData.ApplicationDataPath + "\\specialdebugsettings.dat";
            if (!File.Exists(filename))
            {
                return;
            }
            
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.Load(filename);

            // Extract Service mode
            XmlNode NServiceMode = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"ServiceMode\"]");
            if (NServiceMode != null)
            {
                // Enum names are matched ignoring case; any other text throws ArgumentException.
                ServiceMode = (StandAloneServiceMode)StandAloneServiceMode.Parse(typeof(StandAloneServiceMode), NServiceMode.InnerText, true);
            }
            XmlNode NSpecificPage = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"SpecificPage\"]");
            if (NSpecificPage != null)
            {
                SpecificPage = NSpecificPage.InnerText;
            }
            XmlNode NBHOMode = XmlDoc.DocumentElement.SelectSingleNode("child::*[name()=\"BHOMode\"]");
            if (NBHOMode != null)
            {
                BHOMode = (BHOProcessingMode)BHOProcessingMode.Parse(typeof(BHOProcessingMode), NBHOMode.InnerText, true);
            }
        }
    }
}
