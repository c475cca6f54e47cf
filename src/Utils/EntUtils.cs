/*
 * Helpers over entry trees. Distinct drops entries whose property value repeats. CheckEntriesRange
 * checks or unchecks a slice of a list, then recomputes the check state of each affected ancestor
 * through UpdateCheckStateByChildCheckState while keeping a running count.
 */
using VALMELOR.Foundation.Logging;
using VALMELOR.Foundation.Reflect;
using VALMELOR.Logical.Extensions;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace VALMELOR.Logical.Utils
{
    public static class EntUtils 
    {
        /// <summary>
        /// Keeps the first entry for each value, compared by EntryValueComp, in input order; every
        /// entry whose value is null is kept. For example, values A, null, A, B, null keep entries
        /// 1, 2, 4 and 5.
        /// </summary>
        public static List<IEntry> Distinct(IList<IEntry> entList, string propName)
        {
            Dictionary<object, IEntry> map = new Dictionary<object, IEntry>( new EntryValueComp());
            List<IEntry> resultList = new List<IEntry>();
            FastPropName pn = new FastPropName(propName);
            foreach (IEntry e in entList)
            {
                object pval = pn.GetValue(e);
                if (pval == null)
                {
                    resultList.Add(e);
                    continue;
                }
                if (!map.TryGetValue(pval, out _))
                {
                    resultList.Add(e);
                    map.Add(pval, e);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Recomputes states from entry up to the root and adds one to total per level. Any gray
        /// child, or a mix of checked and unchecked children, gives gray; all checked gives
        /// checked; none checked gives unchecked. A childless entry becomes checked, because 0
        /// equals ChildrenCount is tested first. For example, 3 children with 2 checked gives gray.
        /// </summary>
        public static void UpdateCheckStateByChildCheckState(IEntry entry, ref int total)
        {
            while (entry != null)
            {
                int checkedChildCount = 0;
                int grayChildCount = 0;
                foreach (IEntry ent in entry.Children)
                {
                    // Every child must implement ICheckable, or the cast throws.
                    ICheckable checkable = (ICheckable)ent;
                    if (checkable.CheckState == ENTRY_SELECT_STATE.ENTRY_SELECT_CHECKED)
                        ++checkedChildCount;
                    if (checkable.CheckState == ENTRY_SELECT_STATE.ENTRY_SELECT_GRAY)
                        ++grayChildCount;
                }

                if (grayChildCount > 0)
                {
                    ((ICheckable)entry).SetCheckStateOnly(ENTRY_SELECT_STATE.ENTRY_SELECT_GRAY);
                    ++total;
                }
                else if (checkedChildCount == entry.ChildrenCount)
                {
                    ((ICheckable)entry).SetCheckStateOnly(ENTRY_SELECT_STATE.ENTRY_SELECT_CHECKED);
                    ++total;
                }
                else if (checkedChildCount == 0)
                {
                    ((ICheckable)entry).SetCheckStateOnly(ENTRY_SELECT_STATE.ENTRY_SELECT_UNCHECKED);
                    ++total;
                }
                else
                {
                    ((ICheckable)entry).SetCheckStateOnly(ENTRY_SELECT_STATE.ENTRY_SELECT_GRAY);
                    ++total;
                }
                entry = entry.Parent;
            }
        }

        public static int CheckEntriesRange(List<IEntry> entList, int start, int end, bool ischecked)
        {
            // Covers indices start through end - 1; a repeated ID in that range makes Add throw.
            Dictionary<int, IEntry> map = new Dictionary<int, IEntry>();
            for (int i = start; i < end; ++i)
            {
                IEntry ent = entList[i];
                map.Add(ent.ID, ent);
            }

            List<IEntry> topEntries = new List<IEntry>();
            // An entry is top-level when none of its ancestors is in the range, so if a folder and
            // its file are both in range, only the folder is passed to SetChecked.
            for (int i = start; i < end; ++i)
            {
                IEntry ent = entList[i];
                IEntry parent = ent.Parent;
                bool isFound = false;
                while (parent != null)
                {
                    if (map.TryGetValue(parent.ID, out _))
                    {
                        isFound = true;
                        break;
                    }
                    parent = parent.Parent;
                }
                if (!isFound)
                    topEntries.Add(ent);
            }

            if (topEntries.Count == 0)
                return 0;

            int total = 0;
            // Parents are gathered by ID, so each is recomputed once, but ancestors shared above
            // them are walked, and counted, once per parent.
            Dictionary<int, IEntry> beingChecked_parents = new Dictionary<int, IEntry>();
            foreach (IEntry ent in topEntries)
            {
                total += ent.SetChecked(ischecked, false, false);
                IEntry parent = ent.Parent;
                if (parent != null)
                {
                    if (!beingChecked_parents.TryGetValue(parent.ID, out _))
                        beingChecked_parents.Add(parent.ID, parent);
                }
            }

            foreach (var kv in beingChecked_parents)
            {
                UpdateCheckStateByChildCheckState(kv.Value, ref total);
            }
            return total;
        }
    }
}
