using System.Collections.Generic;
using System.IO;

namespace FavCommonData
{
    /// <summary>
    /// The filters of one tracked page, kept in its filterlist.dat. Changes inside a filtered
    /// element are not counted as news. Two items are the same filter when all four fields match.
    /// </summary>
    public class FilteringList
    {
        public List<FilteringItem> Items = new List<FilteringItem>();

        public FilteringList()
        {
        }

        /// <summary>
        /// The list is cleared first, so a missing or unreadable file leaves it empty.
        /// </summary>
        public void Load(string Filename)
        {
            Items.Clear();
            if (!File.Exists(Filename))
            {
                return;
            }
            try
            {
                // Layout matches Save: an Int32 count, then a flag and three length-prefixed
                // strings per item.
                using (BinaryReader br = new BinaryReader(File.Open(Filename, FileMode.Open, FileAccess.Read)))
                {
                    int NumItems = br.ReadInt32();
                    for (int i = 0; i < NumItems; i++)
                    {
                        bool Repeatable = br.ReadBoolean();
                        string TagName = br.ReadString();
                        string TagIndex = br.ReadString();
                        string OutPattern = br.ReadString();
                        Items.Add(new FilteringItem(Repeatable, TagName, TagIndex, OutPattern));
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void Save(string Filename)
        {
            using (BinaryWriter bw = new BinaryWriter(File.Open(Filename, FileMode.Create)))
            {
                bw.Write(Items.Count);
                foreach (FilteringItem FItem in Items)
                {
                    bw.Write(FItem.Repeatable);
                    bw.Write(FItem.TagName);
                    bw.Write(FItem.TagIndex);
                    bw.Write(FItem.OutPattern);
                }
            }
        }

        /// <summary>
        /// Returns false, and adds nothing, when the same filter is already in the list.
        /// </summary>
        public bool AddItem(FilteringItem Item)
        {
            if (ContainsItem(Item))
            {
                return false;
            }
            Items.Add(Item);
            return true;
        }

        public void RemoveItem(FilteringItem Item)
        {
            Items.RemoveAll(FItem => IsSame(FItem, Item.Repeatable, Item.TagName, Item.TagIndex, Item.OutPattern));
        }

        public bool ContainsItem(FilteringItem Item)
        {
            return ContainsItem(Item.Repeatable, Item.TagName, Item.TagIndex, Item.OutPattern);
        }

        public bool ContainsItem(bool Repeatable, string TagName, string TagIndex, string OutPattern)
        {
            return Items.Exists(FItem => IsSame(FItem, Repeatable, TagName, TagIndex, OutPattern));
        }

        private static bool IsSame(FilteringItem FItem, bool Repeatable, string TagName, string TagIndex, string OutPattern)
        {
            return FItem.Repeatable == Repeatable && FItem.TagName == TagName
                && FItem.TagIndex == TagIndex && FItem.OutPattern == OutPattern;
        }
    }
}
