/*
 * Folder-type record that collects target entries and keeps an integer Total in step with them, on
 * itself and on its parent. AddTargetEntry and RemoveTargetEntry change the list, raise
 * TargetCount and ChildrenCount notifications, adjust both totals by one and mark the tag
 * modified. AfterLoaded rebuilds Total from the list and adds it to the parent. ChildrenCount
 * reports the real children when there are any, otherwise the target count.
 */
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical
{
    public class TemplateTag : Record, IStoreAware
    {
        private int _RGB;
        private string _description;

        /// <inheritdoc />
        [HiddenOnUI]
        public IList<IEntry> TargetEntrys { get; set; } = new List<IEntry>();

        public TemplateTag()
        {
            // Template tags are folders, so IsExpandable is true and HasLeaf searches their
            // children.
            IsFolder = true;
        }
        [PropOrder(2)]
        public int RGB
        {
            get => _RGB;
            set
            {
                // Always notifies, and unlike Record.Name does not mark the tag modified;
                // Description behaves the same way.
                _RGB = value;
                OnPropertyChanged(nameof(RGB));
            }
        }
        [PropOrder(3)]
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        [PropOrder(4)]
        public int TargetCount => TargetEntrys.Count;
        /// <inheritdoc />
        [IOIgnore, HiddenOnUI]
        public override int ChildrenCount => base.ChildrenCount > 0 ? base.ChildrenCount : TargetCount;

        /// <summary>
        /// Duplicates are not checked, so adding the same entry twice lists it twice and raises
        /// both totals by two.
        /// </summary>
        public void AddTargetEntry(IEntry entry)
        {
            if (entry is null)
                return;
            // Total is bumped on both this template and its parent, if it has one.
            TargetEntrys.Add(entry);
            OnPropertyChanged("TargetCount");
            OnPropertyChanged("ChildrenCount");
            Total += 1;
            if (Parent != null)
                Parent.Total += 1;
            this.SetModified();
        }
        public void RemoveTargetEntry(IEntry entry)
        {
            if (entry is null)
                return;
            // An entry that is not in the list changes no count.
            if (!TargetEntrys.Remove(entry))
                return;
            OnPropertyChanged("TargetCount");
            OnPropertyChanged("ChildrenCount");
            Total -= 1;
            if (Parent != null)
                Parent.Total -= 1;
            this.SetModified();
        }
        public void AfterLoaded()
        {
            // With three loaded entries, Total becomes 3 and the parent gains 3. Each call adds to
            // the parent's Total again.
            Total = TargetEntrys.Count;
            if (Parent != null)
            {
                Parent.Total += Total;
            }
        }
        /// <inheritdoc />
        [IOIgnore, HiddenOnUI]
        public override string IconKey => GetType().FullName ?? "";

        /// <inheritdoc />
        [HiddenOnUI]
        public override IFileItem? SrcFile { get; set; }

        /// <inheritdoc />
        [HiddenOnUI]
        public override UInt64 PosInSrc { get; set; }

        /// <inheritdoc />
        [HiddenOnUI]
        public override UInt64 SizeInSrc { get; set; }

        /// <inheritdoc />
        [HiddenOnUI, InByteUnit]
        public override ulong ItemPhysicalLength { get; set; }

        /// <inheritdoc />
        [HiddenOnUI, InByteUnit]
        public override ulong ItemLength { get; set; }

        /// <inheritdoc />
        [HiddenOnUI]
        public override DELETE_STATUS Deleted { get; set; }
    }
}
