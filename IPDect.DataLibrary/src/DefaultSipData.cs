/*
 * Keeps up to 100 text entries in fixed slots, each entry a comma-separated record, along with a
 * few numeric and text settings. SetItem stores an entry and raises MaxItemSize to the longest
 * fourth field seen so far. The GetItem overloads read an entry either by slot or by a
 * case-insensitive text search.
 */
using System;

namespace IPDect.DataLibrary
{
    public class DefaultSipData
    {
        // ================= MEMBERS ================= //
        private int advancedItemIdx = int.MinValue;
        private int itemCount = int.MinValue;
        private string[] items = new string[100];
        private string localTimeZone = string.Empty;
        private int maxItemSize = int.MinValue;
        private int proxyPort = int.MinValue;

        // ================= PROPERTIES ================= //
        public int AdvancedItemIdx
        {
            get { return advancedItemIdx; }
            set { advancedItemIdx = value; }
        }

        public int ItemCount
        {
            get { return itemCount; }
            set { itemCount = value; }
        }

        public string LocalTimeZone
        {
            get { return localTimeZone; }
            set { localTimeZone = value; }
        }

        public int MaxItemSize
        {
            get { return maxItemSize; }
        }

        public int ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }

        // ================= METHODS ================= //
        public DefaultSipData()
        {
            // initialize the items with empty strings
            for (int index = 0; index < 100; ++index)
            {
                this.items[index] = string.Empty;
            }
        }

        public string GetItem(int index)
        {
            if (index >= 0 && index < 100)
            {
                return items[index];
            }
            throw new ArgumentOutOfRangeException("index");
        }

        /// <summary>
        /// Returns the first slot whose text contains item at a position greater than 0, ignoring
        /// case, or an empty string when none does. A match at the very start of an entry does not
        /// count, and empty slots never match. A null or empty item throws.
        /// </summary>
        public string GetItem(string item)
        {
            if (!string.IsNullOrEmpty(item))
            {
                string rc = string.Empty;

                for (int index = 0; index < 100; ++index)
                {
                    if (items[index].IndexOf(item, StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        // found item
                        rc = items[index];
                        break;
                    }
                }

                return rc;
            }
            throw new ArgumentNullException("item");
        }

        /// <summary>
        /// The entry needs at least four comma-separated fields: for 'a,b,c,dddd', tokens[3] is
        /// 'dddd' and MaxItemSize becomes at least 4. The entry is stored before tokens[3] is read,
        /// so a shorter entry is kept even though the call then throws IndexOutOfRangeException.
        /// </summary>
        public void SetItem(int index, string item)
        {
            if (index >= 0 && index < 100)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    string[] tokens = item.Split(',');
                    items[index] = item;

                    if (tokens[3].Length > maxItemSize)
                    {
                        maxItemSize = tokens[3].Length;
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("item");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }
    }
}
