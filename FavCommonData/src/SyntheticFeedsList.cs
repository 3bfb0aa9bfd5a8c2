/*
 * Keeps a process-wide table from feed URL to node path and persists it to SyntheticFeeds.dat as
 * an Int32 count followed by string pairs. Load and Save each hold a lock on the table for their
 * whole run and retry up to 10 times, 100 ms apart, when the file cannot be opened. AddFeed
 * changes the table without taking that lock.
 */
using System.Collections;
using System.IO;
using System.Threading;

namespace FavCommonData
{
    public class SyntheticFeedsList
    {
        public static Hashtable SyntheticFeeds = new Hashtable();

        private SyntheticFeedsList()
        {
        }

        /// <summary>
        /// A URL that is already present gets its node path replaced, so each URL appears once.
        /// </summary>
        public static void AddFeed(string sURL, string NodePath)
        {
            if (SyntheticFeeds.ContainsKey(sURL))
            {
                SyntheticFeeds[sURL] = NodePath;
                return;
            }
            SyntheticFeeds.Add(sURL, NodePath);
        }

        public static void Load()
        {
            lock (SyntheticFeeds)
            {
                // Cleared first, so if every retry fails the table is left empty.
                SyntheticFeeds.Clear();

                int Retries = 10;
                while (Retries > 0)
                {
                    try
                    {
                        // The file is closed on every path, so a damaged file does not stay locked.
                        using (BinaryReader br = new BinaryReader(File.Open(SystemData.ApplicationDataPath + "SyntheticFeeds.dat", FileMode.Open)))
                        {
                            int Addresses = br.ReadInt32();
                            for (int i = 0; i < Addresses; i++)
                            {
                                string Feedurl = br.ReadString();
                                string NodePathname = br.ReadString();
                                SyntheticFeeds.Add(Feedurl, NodePathname);
                            }
                        }
                        // Returning after success leaves both the retry loop and the lock.
                        return;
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
                        // Any other error ends the load, keeping the pairs read so far.
                        return;
                    }
                }
            }
        }
        public static void Save()
        {
            lock (SyntheticFeeds)
            {
                int Retries = 10;
                while (Retries > 0)
                {
                    try
                    {
                        // FileMode.Create truncates the old file, so it holds only the current
                        // table.
                        using (BinaryWriter bw = new BinaryWriter(File.Open(SystemData.ApplicationDataPath + "SyntheticFeeds.dat", FileMode.Create)))
                        {
                            bw.Write(SyntheticFeeds.Count);
                            foreach (string Feedurl in SyntheticFeeds.Keys)
                            {
                                string NodePathname = SyntheticFeeds[Feedurl] as string;
                                bw.Write(Feedurl);
                                bw.Write(NodePathname);
                            }
                        }
                        return;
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
                        return;
                    }
                }
            }
        }
    }
}
