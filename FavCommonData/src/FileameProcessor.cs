/*
 * Maps item directory names whose properties.dat path would reach 255 characters onto short
 * replacement names, and maps them back again. GetItemDirName builds or reuses a replacement of
 * the form parent\N, records it in the shared LongNamesHash table and writes the whole table to
 * LongNamesHash.dat after each new entry. GetNodePathname reverses that lookup for a file path.
 * Whichever public method runs first loads the table, and every name is relative to
 * SystemData.ApplicationDataPath with '\\' separators.
 */
using System.Collections;
using System.IO;

namespace FavCommonData
{
    public class FileameProcessor
    {
        private FileameProcessor()
        {
        }

        /// <summary>
        /// Maps each original relative directory name to its short replacement; it is null until
        /// first loaded and then kept for the life of the process.
        /// </summary>
        private static Hashtable LongNamesHash;

        public static string GetItemDirName(string Dirname, bool bCreate)
        {
            string CreateDirName = Dirname;

            string TotalDirname = SystemData.ApplicationDataPath + Dirname +"\\"+ "properties.dat";
            // A name stays unchanged while ApplicationDataPath, the name and "\\properties.dat"
            // together are under 255 characters; only longer ones are remapped.
            if (TotalDirname.Length >= 255)
            {
                if (LongNamesHash == null)
                {
                    LoadLongNamesHash();
                }
                // A name that was mapped before gets the same replacement again, so the data saved
                // under it stays findable.
                if (LongNamesHash.ContainsKey(Dirname))
                {
                    CreateDirName = LongNamesHash[Dirname] as string;
                }
                else
                {
                    // Pick up the parent directory
                    CreateDirName = "";
                    string[] Directories = Dirname.Split('\\');
                    for (int i = 0; i < Directories.Length - 1; i++)
                    {
                        CreateDirName += Directories[i];
                        CreateDirName += "\\";
                    }
                    // The loop rejoins every segment but the last, so "A\\B\\LongName" gives the
                    // parent "A\\B".
                    CreateDirName = CreateDirName.TrimEnd('\\');
                    // Count up suffix number
                    int SuffixNumber = 0;
                    string CdirName = CreateDirName + "\\" + SuffixNumber.ToString();
                    // The suffix is the lowest number not yet used under that parent: if "A\\B\\0"
                    // and "A\\B\\1" are already values, the name becomes "A\\B\\2".
                    while (LongNamesHash.ContainsValue(CdirName) == true)
                    {
                        SuffixNumber++;
                        CdirName = CreateDirName + "\\" + SuffixNumber.ToString();
                    }
                    CreateDirName = CdirName;

                    LongNamesHash.Add(Dirname, CreateDirName);
                    // Always save the hash table
                    SaveLongNamesHash();
                }
            }

            // Without bCreate only the name is computed, so readers do not create directories.
            if (bCreate)
            {
                FileameProcessor.CreateDirName(CreateDirName);
            }

            return CreateDirName;
        }

        public static string GetNodePathname(string Filename)
        {
            if (LongNamesHash == null)
            {
                LoadLongNamesHash();
            }

            // Compared in the '\\' form the table holds, whatever separator the host's paths use.
            char Separator = System.IO.Path.DirectorySeparatorChar;
            // Example: ApplicationDataPath + "A\\B\\2\\properties.dat" gives the key "A\\B\\2".
            string Key = System.IO.Path.GetDirectoryName(Filename).Replace(Separator, '\\').Replace(SystemData.ApplicationDataPath.Replace(Separator, '\\'), "");
            // A replacement name is turned back into its original long name by a linear scan of
            // the entries; any other directory comes back as the relative path itself.
            if (LongNamesHash.ContainsValue(Key))
            {
                foreach (System.Collections.DictionaryEntry Entry in LongNamesHash)
                {
                    if (Entry.Value.ToString() == Key)
                    {
                        Key = Entry.Key as string;
                        break;
                    }
                }
            }
            return Key;
        }

        /// <summary>
        /// Creates each level under ApplicationDataPath, outermost first; any exception is
        /// swallowed, so callers see no sign of failure.
        /// </summary>
        private static void CreateDirName(string Dirname)
        {
            // Directory making has been unreliable @ 22feb18
            try
            {
                string[] Directories = Dirname.Split('\\');
                string Currentdir = SystemData.ApplicationDataPath;
                for (int i = 0; i < Directories.Length; i++)
                {
                    Currentdir += Directories[i];
                    if (!Directory.Exists(Currentdir))
                    {
                        Directory.CreateDirectory(Currentdir);
                    }
                    Currentdir += "\\";
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Writes the Int32 entry count, then each key and value as length-prefixed strings,
        /// replacing the previous file.
        /// </summary>
        private static void SaveLongNamesHash()
        {
            string fullfilename = SystemData.ApplicationDataPath + "LongNamesHash.dat";
            using (BinaryWriter bw = new BinaryWriter(File.Open(fullfilename, FileMode.Create)))
            {
                bw.Write(LongNamesHash.Count);
                foreach (string Key in LongNamesHash.Keys)
                {
                    string Value = LongNamesHash[Key] as string;
                    bw.Write(Key);
                    bw.Write(Value);
                }
            }
        }

        /// <summary>
        /// Reads the format SaveLongNamesHash writes; without a file the table stays empty. A
        /// duplicate key in the file makes Hashtable.Add throw, and the exception reaches the
        /// caller.
        /// </summary>
        private static void LoadLongNamesHash()
        {
            LongNamesHash = new Hashtable();

            string fullfilename = SystemData.ApplicationDataPath + "LongNamesHash.dat";

            if (!File.Exists(fullfilename))
            {
                return;
            }
            using (BinaryReader br = new BinaryReader(File.Open(fullfilename, FileMode.Open)))
            {
                int Numfavs = br.ReadInt32();
                for (int i = 0; i < Numfavs; i++)
                {
                    string Key = br.ReadString();
                    string Value = br.ReadString();
                    LongNamesHash.Add(Key, Value);
                }
            }
        }
    }
}
