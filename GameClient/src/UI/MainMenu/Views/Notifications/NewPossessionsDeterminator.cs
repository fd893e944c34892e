/*
 * Finds the item ids that a possession table gained compared with an earlier one. Both tables are
 * copied into lists sorted by item, and each new entry is binary-searched in the old list with a
 * comparer using the same ordering. An item is reported when it was absent before, or had amount
 * zero and now has a nonzero amount.
 */
using System.Collections.Generic;
using Common;
using ES;

namespace GameClient.UI.MainMenu.Views.Notifications
{
    public class NewPossessionsDeterminator
    {
        /// <summary>
        /// Must order by item exactly like the sort, or BinarySearch would give wrong results.
        /// </summary>
        private IComparer<Possession> comparer = new PossessionsComparer();
        
        public virtual ulong[] DeterminatePossessions(Table<Possession> oldTable, Table<Possession> newTable)
        {
            var oldPossessions = GetSortedPossessions(oldTable);
            var newPossessions = GetSortedPossessions(newTable);
            var newOnes = new List<ulong>();
            for (var i = 0; i < newPossessions.Count; i++)
            {
                var newPosIndexInOldOnes = oldPossessions.BinarySearch(newPossessions[i], comparer);
                // detect new items and items which were absolutely cleared from granted
                if (newPosIndexInOldOnes < 0 || oldPossessions[newPosIndexInOldOnes].amount == 0 && newPossessions[i].amount != 0)
                {
                    newOnes.Add(newPossessions[i].item);
                }
            }
            // Ids come out in ascending item order.
            return newOnes.ToArray();
        }

        private List<Possession> GetSortedPossessions(Table<Possession> table)
        {
            // Copies the table so that sorting leaves the table itself unchanged.
            var allData = new List<Possession>(table.Count);
            allData.AddRange(table.data);
            allData.Sort((entry1, entry2) => entry1.item.CompareTo(entry2.item));
            return allData;
        }

        private sealed class PossessionsComparer : IComparer<Possession>
        {
            public int Compare(Possession pos1, Possession pos2)
            {
                return pos1.item.CompareTo(pos2.item);
            }
        }
    }
}
