/*
 * Keeps a process-wide table from URL to its last visit time and a processed flag, and persists it
 * to History.dat encrypted with ProtectedData for the current Windows user. Save always writes the
 * newer layout, which starts with NewVersionIdentifier. Load decrypts the file and reads either
 * that layout or the older one, which held every visit time per URL, through TranslateOldVersion.
 * Both Load and Save retry up to 10 times, 100 ms apart, when the file cannot be opened, and give
 * up silently on other errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Security.Cryptography;

namespace FavCommonData
{
    public class HistoryData
    {
        /// <summary>
        /// One entry per URL: when it was last visited and whether that visit was processed.
        /// </summary>
        public class VisitData
        {
            public DateTime VisitDateTime;
            public bool Processed;
            public VisitData(DateTime VisitDateTimeParm, bool ProcessedParm)
            {
                VisitDateTime = VisitDateTimeParm;
                Processed = ProcessedParm;
            }
        }

        /// <summary>
        /// Written as the first Int32 of the newer layout; an older file begins with its address
        /// count instead, so any other first value is read as the old layout.
        /// </summary>
        private static int NewVersionIdentifier = -1000;

        // 追加のエントロピ
        private static byte[] AdditionalEntropy =
        {
            0x00,
            0x00,
            0x00,
            0x00,
            0x00,
            0x00,
            0x00
        };

        /// <summary>
        /// Created lazily without locking; all the data lives in static members, so the instance
        /// itself carries no state.
        /// </summary>
        public static HistoryData m_Instance = null;
        public static HistoryData GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new HistoryData();
            }
            return m_Instance;
        }

        /// <summary>
        /// Shared by all callers without any locking here; keys are URL strings, values VisitData.
        /// </summary>
        public static Hashtable HistoryList = new Hashtable();
        /// <summary>
        /// True while Load is running; every exit path of Load sets it back to false.
        /// </summary>
        public static bool InsideReloading = false;

        private HistoryData()
        {
        }

        /// <summary>
        /// Old layout: an address count, then for each URL its string, a visit count and that many
        /// Int64 binary DateTimes. Only the last visit is kept, marked processed; with three
        /// visits, the third is kept. A URL with no visits makes the index -1 and throws.
        /// </summary>
        public static void TranslateOldVersion(BinaryReader mbr)
        {
            int Addresses = mbr.ReadInt32();
            for (int i = 0; i < Addresses; i++)
            {
                string URL = mbr.ReadString();
                List<DateTime> lstVisitation = new List<DateTime>();
                int NumVisitAddresses = mbr.ReadInt32();
                for (int j = 0; j < NumVisitAddresses; j++)
                {
                    DateTime VisitTime = DateTime.FromBinary(mbr.ReadInt64());
                    lstVisitation.Add(VisitTime);
                }
                VisitData visitdata = new VisitData(lstVisitation[lstVisitation.Count - 1], true);
                HistoryList.Add(URL, visitdata);
            }
        }

        public static void Load()
        {
            InsideReloading = true;
            // Cleared first, so after a failed load the table holds only what was read before the
            // failure.
            HistoryList.Clear();
            int Retries = 10;
            while (Retries > 0)
            {
                try
                {
                    BinaryReader br = new BinaryReader(File.Open(SystemData.ApplicationDataPath + "History.dat", FileMode.Open));

                    // The whole file is read and closed before decrypting, so the file is held
                    // open as briefly as possible.
                    byte[] SourceBytes = br.ReadBytes((int)br.BaseStream.Length);
                    br.Close();

                    // With CurrentUser scope, only the same Windows user can decrypt the data; a
                    // decryption failure ends up in the general catch below.
                    byte[] ResultBytes = ProtectedData.Unprotect(SourceBytes, AdditionalEntropy, DataProtectionScope.CurrentUser);

                    MemoryStream ms = new MemoryStream(ResultBytes);
                    BinaryReader mbr = new BinaryReader(ms);

                    // Check the version identifier
                    int VersionIdentifier = mbr.ReadInt32();
                    if (VersionIdentifier == NewVersionIdentifier)
                    {
                        int Addresses = mbr.ReadInt32();
                        for (int i = 0; i < Addresses; i++)
                        {
                            string URL = mbr.ReadString();
                            DateTime VisitTime = DateTime.FromBinary(mbr.ReadInt64());
                            bool Processed = mbr.ReadBoolean();
                            VisitData visitdata = new VisitData(VisitTime, Processed);
                            HistoryList.Add(URL, visitdata);
                        }
                    }
                    else
                    {
                        // Old version process
                        mbr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                        TranslateOldVersion(mbr);
                    }

                    mbr.Close();
                    InsideReloading = false;
                }
                catch (IOException)
                {   // Data could be not saved
                    // Wait 0.1 second
                    Thread.Sleep(100);
                    // After 10 failed opens the loop ends and the table stays empty.
                    Retries--;
                    continue;
                }
                catch (System.Exception)
                {
                    InsideReloading = false;
                }
                // Reached after success or a non-IO failure; in both cases there is no retry.
                break;
            }
            InsideReloading = false;
        }

        /// <summary>
        /// Serializes the table into memory, encrypts it, then writes the encrypted bytes to
        /// History.dat.
        /// </summary>
        public static void Save()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter mbw = new BinaryWriter(ms);

            mbw.Write(NewVersionIdentifier);
            // Load reads exactly this many entries, so the count must match the pairs written.
            mbw.Write(HistoryList.Count);
            foreach (string URL in HistoryList.Keys)
            {
                mbw.Write(URL);
                VisitData visitdata = HistoryList[URL] as VisitData;
                mbw.Write(visitdata.VisitDateTime.ToBinary());
                mbw.Write(visitdata.Processed);
            }

            mbw.Close();

            byte[] SourceBytes = ms.GetBuffer();

            //　データを暗号化する
            byte[] Result = ProtectedData.Protect(SourceBytes, AdditionalEntropy, DataProtectionScope.CurrentUser);

            ms.Close();

            int Retries = 10;
            while (Retries > 0)
            {
                try
                {
                    using (BinaryWriter bw = new BinaryWriter(File.Open(SystemData.ApplicationDataPath + "History.dat", FileMode.Create)))
                    {
                        bw.Write(Result);
                    }
                    break;
                }
                catch (IOException)
                {   // Data could be not saved
                    // Wait 0.1 second
                    Thread.Sleep(100);
                    Retries--;
                    continue;
                }
                catch (System.Exception)
                {
                    // Any error other than an IOException abandons the save without telling the
                    // caller.
                    break;
                }
            }
        }

        /// <summary>
        /// A repeat visit replaces the earlier entry, so only the latest local time and processed
        /// flag are kept per URL.
        /// </summary>
        public static void AddVisit(string sURL, bool Processed)
        {
            VisitData visitdata = new VisitData(DateTime.Now, Processed);

            if (HistoryList.Contains(sURL))
            {
                HistoryList[sURL] = visitdata;
                return;
            }
            HistoryList.Add(sURL, visitdata);
        }
    }
}
