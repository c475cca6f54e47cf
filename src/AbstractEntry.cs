/*
 * Base entry that keeps a lock-guarded child list, raises change events on it, and walks the
 * subtree below an entry. Readers never touch the list itself: Children returns an array copy
 * taken under the lock, and the other lookups, walks and counts go through that copy, so they see
 * the list as it was when they started. Property setters raise PropertyChanged only when the value
 * changes. Add, remove and clear events are raised after the lock is released, so a handler runs
 * without holding it.
 */
using VALMELOR.Foundation.Attributes;
using VALMELOR.Foundation.MVVM;
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical
{
    /// <summary>
    /// Base of Record and NativeEntry: the child list with its events, the tree walks and the
    /// stored UI state. Tree and UI members are hidden on the UI, so only an entry's data is listed.
    /// </summary>
    public abstract class AbstractEntry : ObservableModel, IEntry
    {
        /// <summary>
        /// Guarded by locking on the list itself; every access in this class takes that lock.
        /// </summary>
        private readonly List<IEntry> _children = new List<IEntry>();
        private IEntry _parent;
        private int _total;
        private bool _isSelected;
        private bool _isExpanded;
        private string _fullPath;
        private bool _isMountedOnUI;
        private bool _isEnumOn;

        public event IChildList<IEntry>.ChildAddedHandler ChildAdded;
        public event IChildList<IEntry>.ChildRemovedHandler ChildRemoved;
        public event IChildList<IEntry>.ChildrenClearedHandler ChildrenCleared;

        public abstract int ID { get; set; }
        public abstract string Name { get; set; }
        public abstract ulong ItemLength { get; set; }
        public abstract DELETE_STATUS Deleted { get; set; }
        public abstract ENTRY_SELECT_STATE CheckState { get; set; }
        public abstract void SetCheckStateOnly(ENTRY_SELECT_STATE stat);
        [IOIgnore, HiddenOnUI]
        public abstract bool IsExpandable { get; }
        public abstract int Read(ulong offset, byte[] buf, int len);
        public abstract unsafe int Read(ulong offset, byte* buf, int len);

        [IOIgnore, HiddenOnUI]
        public virtual string IconKey => GetType().FullName;

        [HiddenOnUI]
        public virtual uint Attribute2 { get; set; }

        [IOIgnore, HiddenOnUI]
        public IOState IOState { get; set; } = IOState.NEW;

        [HiddenOnUI]
        public EntryList<Tag> Tags { get; } = new EntryList<Tag>();

        [IOIgnore, HiddenOnUI]
        public IEntry Parent
        {
            get => _parent;
            set => SetField(ref _parent, value, nameof(Parent));
        }

        [IOIgnore, HiddenOnUI]
        public int Total
        {
            get => _total;
            set => SetField(ref _total, value, nameof(Total));
        }

        [IOIgnore, HiddenOnUI]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value, nameof(IsSelected));
        }

        [IOIgnore, HiddenOnUI]
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetField(ref _isExpanded, value, nameof(IsExpanded));
        }

        [IOIgnore, HiddenOnUI]
        public string FullPath
        {
            get => _fullPath;
            set => SetField(ref _fullPath, value, nameof(FullPath));
        }

        [IOIgnore, HiddenOnUI]
        public bool IsMountedOnUI
        {
            get => _isMountedOnUI;
            set => SetField(ref _isMountedOnUI, value, nameof(IsMountedOnUI));
        }

        [IOIgnore, HiddenOnUI]
        public bool IsEnumOn
        {
            get => _isEnumOn;
            set => SetField(ref _isEnumOn, value, nameof(IsEnumOn));
        }

        public void SetEnumOnly(bool isEnumOn)
        {
            // Sets the flag without raising PropertyChanged, unlike the IsEnumOn setter.
            _isEnumOn = isEnumOn;
        }

        private void SetField<T>(ref T field, T value, string prop)
        {
            // Uses the default equality for T, so for example setting FullPath to an equal string
            // raises no event.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(prop);
            }
        }

        public void NotifyPropertyChanged(string prop)
        {
            OnPropertyChanged(prop);
        }

        #region children
        [IOIgnore, HiddenOnUI]
        public IEnumerable<IEntry> Children
        {
            get
            {
                // Returns a snapshot, so callers can iterate while other threads add or remove
                // children, but they will not see those later changes.
                lock (_children)
                    return _children.ToArray();
            }
        }

        [IOIgnore, HiddenOnUI]
        public virtual int ChildrenCount
        {
            get
            {
                lock (_children)
                    return _children.Count;
            }
        }

        public IEntry GetChildAt(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to ChildrenCount - 1.
            lock (_children)
                return _children[index];
        }

        public IEnumerable<IEntry> GetChild(Func<IEntry, bool> predicate) => Children.Where(predicate).ToList();

        public IEntry GetFirstChild(Func<IEntry, bool> predicate) => Children.FirstOrDefault(predicate);

        public void ForEachChild(Func<IEntry, bool> cb)
        {
            foreach (var c in Children)
            {
                // Stops at the first child for which cb returns false; the remaining children are
                // skipped.
                if (!cb(c))
                    break;
            }
        }

        public void AddChild(IEntry child)
        {
            int index;
            lock (_children)
            {
                _children.Add(child);
                // Read inside the lock, so the index passed to ChildAdded is the position this
                // call added, even when other threads add at the same time.
                index = _children.Count - 1;
            }
            // No duplicate check is made: adding the same child twice lists it twice, and each add
            // sets its Parent to this entry.
            child.Parent = this;
            ChildAdded?.Invoke(this, child, index);
        }

        public void CopyChildrenTo(IList<IEntry> collection)
        {
            foreach (var c in Children)
                collection.Add(c);
        }

        public virtual void RemoveChild(IEntry child)
        {
            bool removed;
            // Removes only the first occurrence; ChildRemoved is raised only when something was
            // removed, and the child's Parent is left as it was.
            lock (_children)
                removed = _children.Remove(child);
            if (removed)
                ChildRemoved?.Invoke(this, child);
        }

        public void ClearChildren()
        {
            lock (_children)
                _children.Clear();
            // Raised even when the list was already empty.
            ChildrenCleared?.Invoke(this);
        }

        public bool HasChildOfType<Y>() => Children.Any(c => c is Y);
        #endregion

        /// <summary>
        /// Calls cb on every descendant, depth first, a parent before its children, but not on this
        /// entry; a null return skips that child's subtree.
        /// </summary>
        public void Walk(Func<IEntry, IEntry> cb)
        {
            foreach (var c in Children)
            {
                // Only null is checked: any non-null result continues into that child's subtree.
                if (cb(c) != null)
                    c.Walk(cb);
            }
        }

        public long Count()
        {
            // Counts every descendant but not this entry; for example, two children that each have
            // one child give 2 × (1 + 1) = 4.
            long n = 0;
            foreach (var c in Children)
                n += 1 + c.Count();
            return n;
        }
    }
}
