/*
 * Hands out numbered names per type, such as "TruckA2" for type "Truck A", by reserving the lowest
 * free index and tracking whether each reservation is confirmed. GetName reserves a slot as
 * unconfirmed, Confirm(type, name) marks the matching slot, and Confirm() drops every unmarked
 * slot. RemoveTemp parks the live table in a second table and empties it; Restore moves the parked
 * entries back and then prunes unconfirmed slots.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Truck.Unity.Configuration.Lib
{
    public static class NameEnginesUnity
    {
        #region Methods

        /// <summary>
        /// Scans indices 1 to 9999 for the first one missing from the type's list, so with slots 1
        /// and 3 taken it reserves 2. If every index is taken, no slot is added and 1 is returned.
        /// </summary>
        public static string GetName(string type)
        {
            if (!nameHashtable.ContainsKey(type))
            {
                nameHashtable.Add(type, new List<NameSlot>());
            }
            int freeIndex = 1;
            var allNames = (List<NameSlot>)nameHashtable[type];
            for (int i = 1; i < 10000; i++)
            {
                if (!allNames.Any(item => item.Index.Equals(i)))
                {
                    freeIndex = i;
                    allNames.Add(new NameSlot { Index = i, IsCofirmed = false});
                    break;
                }
            }
            return type.Replace(" ", "") + freeIndex;
        }

        public static void RemoveTemp()
        {
            if(nameHashtable.Count>0)
            {
                // When the live table is empty, the parked entries are kept, so a second call with
                // nothing live does not wipe them.
                tempHashtable.Clear();
            }
            foreach (DictionaryEntry de in nameHashtable)
            {
                tempHashtable.Add(de.Key, de.Value);
            }
            nameHashtable.Clear();
        }

        public static void Restore()
        {
            if (tempHashtable.Count > 0)
            {
                nameHashtable.Clear();
            }
            foreach (DictionaryEntry de in tempHashtable)
            {
                nameHashtable.Add(de.Key, de.Value);
            }
            tempHashtable.Clear();
            Confirm();
        }

        public static void Clear()
        {
            tempHashtable.Clear();
        }

        static readonly Hashtable nameHashtable = Hashtable.Synchronized(new Hashtable());
      
        static readonly Hashtable tempHashtable = Hashtable.Synchronized(new Hashtable());

        #endregion

        #region Public

        public static void Confirm(string type, string name)
        {
            var typePrefix = type.Replace(" ", "");
            if (name.StartsWith(typePrefix))
            {
                var itemList = (List<NameSlot>)nameHashtable[type];
                if (itemList == null)
                {
                    return;
                }
                foreach (var item in itemList)
                {
                    // Everything left after removing the prefix must equal the index digits, so
                    // "TruckA12" matches slot 12, not slot 1.
                    if (name.Replace(typePrefix, "").Equals(item.Index.ToString(CultureInfo.InvariantCulture)))
                    {
                        item.IsCofirmed = true;
                    }
                }
            }
        }

        public static void Confirm()
        {
            foreach (DictionaryEntry de in nameHashtable)
            {
                var nameList = (List<NameSlot>)de.Value;
                for (var i = 0; i < nameList.Count; i++)
                {
                    var item = nameList[i];
                    if (!item.IsCofirmed)
                    {
                        nameList.Remove(item);
                        // Restarts the scan from the first element because the removal shifts
                        // later items down one place.
                        i = -1;
                    }
                }
            }
        }

        #endregion

        #region Public classes
        class NameSlot
        {
            #region Public

            public bool IsCofirmed { get; set; }

            public int Index { get; set; }

            #endregion
        }

        #endregion
    }
}
