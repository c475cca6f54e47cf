/*
 * Helpers over the entry tree, walked through Children and Parent. Check state and enumeration
 * state spread from an entry to its descendants and raise the static EntryEvent notifications.
 * Depth-first enumeration backs size totals, counts, child search and name lookup. Other helpers
 * turn an entry into a list, a display property map, a path string or its bytes. EntryEvent's
 * events are static, so a handler subscribed there hears about every entry in the process.
 */
using System.Linq;
using System.Text;

using VALMELOR.Foundation.Extensions;
using VALMELOR.Logical.Native;
using VALMELOR.Logical.Utils;

namespace VALMELOR.Logical.Extensions
{
    /// <summary>
    /// One displayed property value; PropNameValue sets only one of the two properties, Picture for
    /// bytes and Text for everything else.
    /// </summary>
    public class PropValue
    {
        public Stream? Picture { get; set; } = null;

        public string? Text { get; set; } = null;
    }

    public static class EntryEvent
    {
        public delegate void OnEntryCheckedDelegate(IEntry entry, ENTRY_SELECT_STATE state);

        public delegate void OnEntryEnumedDelegate(IEntry entry, bool state);

        public static event OnEntryCheckedDelegate? EntryChecked = null;

        public static event OnEntryEnumedDelegate? EntryEnumed = null;

        public static void NotifyOnEntryChecked(IEntry entry, ENTRY_SELECT_STATE state)
        {
            EntryChecked?.Invoke(entry, state);
        }

        public static void NotifyOnEntryEnumed(IEntry entry, bool state)
        {
            EntryEnumed?.Invoke(entry, state);
        }
    }

    public static class IEntryExtensions
    {
        public static int SetChecked(this IEntry entry, bool ischecked, bool notify = true, bool affectParent = true)
        {
            var state = ischecked ? ENTRY_SELECT_STATE.ENTRY_SELECT_CHECKED : ENTRY_SELECT_STATE.ENTRY_SELECT_UNCHECKED;
            // total starts at 1 for the entry and grows by one per descendant set, so a folder
            // with two files gives 3 before the parent update.
            var total = 1;
            entry.SetCheckStateOnly(state);
            if (entry.ChildrenCount > 0)
            {
                // The callback sets each node that Walk visits and counts it; this step is skipped
                // when there are no children.
                entry.Walk(c =>
                {
                    c.SetCheckStateOnly(state);
                    total++;
                    return c;
                });
            }

            // total is passed by reference, so the parent update can change the count this method
            // returns.
            if (affectParent)
                EntUtils.UpdateCheckStateByChildCheckState(entry.Parent, ref total);
            // Only the entry passed in is reported, once; its descendants raise no events of their
            // own.
            if (notify)
                EntryEvent.NotifyOnEntryChecked(entry, state);
            return total;
        }

        /// <summary>
        /// Unlike SetChecked, this calls Walk without checking ChildrenCount, never touches the
        /// parent, and always raises its event.
        /// </summary>
        public static void SetEnumState(this IEntry entry, bool state)
        {
            entry.SetEnumOnly(state);
            entry.Walk(c =>
            {
                c.SetEnumOnly(state);
                return c;
            });

            EntryEvent.NotifyOnEntryEnumed(entry, state);
        }

        /// <summary>
        /// Sums over the entry and all its descendants that are IFileItem. The isChecked filter
        /// applies per item, so a checked file under an unchecked folder still counts.
        /// isIncludeSlackSpace chooses ItemPhysicalLength over ItemLength.
        /// </summary>
        public static ulong TotalLength(this IEntry entry, bool isChecked, bool isIncludeSlackSpace)
        {
            ulong totalSize = 0;
            foreach (var e in entry.Enumerate(true))
            {
                if (!isChecked || e.CheckState == ENTRY_SELECT_STATE.ENTRY_SELECT_CHECKED)
                    if (e is IFileItem fi)
                    {
                        if (isIncludeSlackSpace)
                        {
                            totalSize += fi.ItemPhysicalLength;
                        }
                        else
                        {
                            totalSize += fi.ItemLength;
                        }
                    }
            }

            return totalSize;
        }

        public static bool IsChecked(this IEntry entry)
        {
            return entry.CheckState == ENTRY_SELECT_STATE.ENTRY_SELECT_CHECKED;
        }

        /// <summary>
        /// Adds to the caller's counters without resetting them, so they must start at zero for a
        /// fresh count. The entry itself is included, and only NativeEntry items of file or
        /// directory type count.
        /// </summary>
        public static void CheckedCount(this IEntry entry, bool isChecked, ref long nDirectoryCount, ref long nFileCount)
        {
            foreach (var e in entry.Enumerate(true))
            {
                if (!isChecked || e.CheckState == ENTRY_SELECT_STATE.ENTRY_SELECT_CHECKED)
                {
                    if (e is NativeEntry ee)
                    {
                        if (ee.EntryType == ENTRYTYPE.ENTRY_TYPE_FILE)
                            nFileCount++;
                        else if (ee.EntryType == ENTRYTYPE.ENTRY_TYPE_DIRECTORY)
                            nDirectoryCount++;
                    }
                }
            }
        }

        public static IList<IEntry> GetEntryList(this IEntry entry)
        {
            IList<IEntry> entries = new List<IEntry>();
            // A null entry gives an empty list rather than throwing.
            if (entry == null)
                return entries;
            _GetEntryList(entries, entry);
            return entries;
        }

        private static void _GetEntryList(IList<IEntry> entries, IEntry entry)
        {
            // check if is tag ?
            // if is template tag, add all targets to @entries
            if (entry is TemplateTag tt)
            {
                // A template tag with no targets falls through and is handled like an ordinary
                // entry.
                if (tt.TargetCount > 0)
                {
                    foreach (var e in tt.TargetEntrys)
                    {
                        entries.Add(e);
                    }

                    return;
                }
            }

            // A volume is listed through its root directory when it has one.
            if (entry is IVolume v)
            {
                if (v.RootDirectory != null)
                    entry = v.RootDirectory;
            }

            // With enumeration off, only the direct children are added, and the entry itself is
            // not.
            if (entry.IsEnumOn == false)
            {
                foreach (var e in entry.Children)
                {
                    entries.Add(e);
                }

                return;
            }

            entry.Walk(ent =>
            {
                entries.Add(ent);
                return ent;
            });
        }

        /// <summary>
        /// Yields in pre-order: each child comes before its own descendants. For a root A with
        /// children B (which has child C) and D, the order is B, C, D, with A first when
        /// includeSelf is true. Each level adds a nested iterator.
        /// </summary>
        public static IEnumerable<IEntry> Enumerate(this IEntry entry, bool includeSelf = false)
        {
            if (includeSelf) yield return entry;
            foreach (var e in entry.Children)
            {
                yield return e;
                foreach (var ae in Enumerate(e, false))
                {
                    yield return ae;
                }
            }
        }

        /// <summary>
        /// Searches all descendants, not only the direct children, and never matches the entry
        /// itself.
        /// </summary>
        public static bool ContainsChild(this IEntry entry, int id)
        {
            foreach (var ch in entry.Enumerate(false))
            {
                if (ch.ID == id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the entry and every descendant whose IOState equals MODIFIED or NEW exactly; a
        /// state such as MODIFIED together with SAVING is not counted.
        /// </summary>
        public static int CountIoPendingItems(this IEntry entry)
        {
            int c = 0;
            if (entry.IOState == IOState.MODIFIED || entry.IOState == IOState.NEW)
                c = 1;
            foreach (var e in entry.Children)
            {
                c += e.CountIoPendingItems();
            }

            return c;
        }

        /// <summary>
        /// Builds a display map in SortPropsByPropOrder order and skips Tags. The key is the
        /// translator's name when it is non-empty, otherwise the property name. Enum values are
        /// shown through GetUIName. Two properties mapped to the same key make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, PropValue> PropNameValue(this IEntry entry)
        {
            Dictionary<string, PropValue> props = new Dictionary<string, PropValue>();
            var pis = entry.GetType().SortPropsByPropOrder();
            foreach (var pi in pis)
            {
                var def = pi.Name;
                if (def == "Tags")
                    continue;

                var name = VALMELOR.Foundation.TypesNameTranslator.Translate(entry.GetType(), pi.Name) ?? "";
                if (name?.Length > 0)
                    def = name;

                var vv = pi.GetValue(entry);
                if (pi.PropertyType.IsEnum)
                    vv = pi.PropertyType.GetUIName(vv);

                // Null and empty text are dropped; an empty byte array is kept, because its
                // ToString is the non-empty type name.
                if (!string.IsNullOrEmpty(vv?.ToString()))
                {
                    // Bytes are wrapped in a MemoryStream as a Picture; every other value is
                    // stored as its text.
                    if (vv is byte[] bytes)
                        props.Add(def, new PropValue() { Picture = new MemoryStream(bytes) });
                    else
                        props.Add(def, new PropValue() { Text = vv?.ToString() });
                }
            }

            return props;
        }

        /// <summary>
        /// The name match ignores case. The first match in depth-first order wins, which may be
        /// deeper than a same-named entry in a later branch.
        /// </summary>
        public static IEntry? GetEntryByName(this IEntry parent, string strName)
        {
            foreach (var e in parent.Enumerate(false))
            {
                if (e.Name.ToLower() == strName.ToLower())
                    return e;
            }

            return null;
        }

        /// <summary>
        /// get path from @up down to @bottom, both included
        /// </summary>
        public static string GetPathBetween(this IEntry bottom, IEntry up)
        {
            Stack<string> stks = new Stack<string>();
            // Names are pushed from bottom upward and popped into root-first order. If up is not
            // an ancestor (compared by reference), the loop runs to the tree root and gives the
            // full path; with parent a and child b, b.GetPathBetween(a) gives "/a/b".
            for (IEntry? ent = bottom; ent != null; ent = ent.Parent)
            {
                stks.Push(ent.Name);
                if (ReferenceEquals(ent, up))
                    break;
            }

            var sb = new StringBuilder();
            while (stks.Count > 0)
            {
                sb.Append("/" + stks.Pop());
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null entry gives an empty array. Otherwise a buffer sized by ItemLength is filled from
        /// offset 0 in a single Read call.
        /// </summary>
        public static byte[] ReadAllBytes(this IEntry entry)
        {
            if (entry == null)
                return new byte[0];

            var ba = new byte[entry.ItemLength];
            entry.Read(0, ba, (int)entry.ItemLength);
            return ba;
        }
    }
}
