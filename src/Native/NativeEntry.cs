/*
 * Wraps one native entry handle as a managed tree node. Most properties forward to native calls on
 * Handle. Name, type and item length are cached after their first native read, and check state is
 * kept in a managed field that the setters push to native code. RebuildTree copies the native
 * child list into the managed tree, creating wrappers through NativeEntryFactory, and
 * RebuildNativeTree goes the other way, attaching each managed child's handle under this one.
 * Reads go to native code unless a global hook in EntryHooks takes them over.
 */
using System;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical.Native
{
    public abstract class NativeEntry : AbstractEntry, NativeObject
    {
        protected NativeEntry()
        {

        }

        /// <summary>
        /// Called by the Handle setter after every assignment, even one with the same value, so
        /// subclasses can reset state tied to the previous handle.
        /// </summary>
        protected virtual void OnHandleChanged()
        {

        }

        private ENTRYTYPE _entryType = ENTRYTYPE.ENTRY_TYPE_UNKNOWN;
        private string _name = null;
        private IntPtr _handle = IntPtr.Zero;

        [IOIgnore]
        [HiddenOnUI]
        public IntPtr Handle
        {
            get
            {
                return this._handle;
            }
            set
            {
                this._handle = value;
                OnHandleChanged();
            }
        }

        [HiddenOnUI]
        public override int ID
        {
            get
            {
                // Not cached: each get and set of ID goes to the native entry.
                return SafeLogical.SaEntryGetID(Handle);
            }
            set
            {
                SafeLogical.SaEntrySetID(Handle, value);
            }
        }

        /// <summary>
        /// Returns at once when there is no handle. Otherwise it wraps native children that have no
        /// managed wrapper yet, then sets this entry as Parent of every child and recurses, so the
        /// managed subtree mirrors the native one. A child that is not a NativeEntry throws.
        /// </summary>
        public void RebuildTree(bool  cacheEntry = true)
        {
            if (Handle == IntPtr.Zero)
            {
                return;
            }
            _ConvertNativeChildren(cacheEntry);
            foreach (var i in Children)
            {
                if (i is NativeEntry ne)
                {
                    ne.Parent = this;
                    ne.RebuildTree(cacheEntry);
                }
                else
                {
                    throw new Exception("A NativeEntry should be here.");
                }
            }
        }

        /// <summary>
        /// Walks the managed subtree top down and adds each child's handle under its parent's
        /// handle on the native side. It only adds links; native children absent from the managed
        /// tree stay where they are.
        /// </summary>
        public void RebuildNativeTree()
        {
            foreach (var i in Children)
            {
                if (i is NativeEntry ne)
                {
                    SafeLogical.SaEntryAddChild(Handle, ne.Handle);
                    ne.RebuildNativeTree();
                }
                else
                {
                    throw new Exception("A NativeEntry should be here.");
                }
            }
        }

        public override void RemoveChild(IEntry child)
        {
            // The managed child is removed first, and the native link is removed only when the
            // child is a NativeEntry.
            base.RemoveChild(child);
            var ne = child as NativeEntry;
            if (ne != null)
            {
                SafeLogical.SaEntryRemoveChild(Handle, ne.Handle);
            }
        }

        protected virtual void _ConvertNativeChildren(bool cacheEntry)
        {
            // The handles of managed children already present are gathered first, so an already
            // wrapped native child is skipped and repeated rebuilds add no duplicates. For
            // example, with native children A, B and C and a managed tree holding only A, just B
            // and C are wrapped and added.
            var list = SafeLogical.SaEntryGetChildList(Handle, false);
            var handles = Children.OfType<NativeEntry>().Select(c => c.Handle).ToList();
            for (int i = 0; i < SafeLogical.SaEntryListCount(list); ++i)
            {
                var ptr = SafeLogical.SaEntryListAt(list, i);
                // GetOrCreate returns null for a zero pointer, an unregistered type or an ID of
                // -1, and such children are skipped. With cacheEntry true, a wrapper already
                // cached under the same ID is reused.
                var child = handles.Contains(ptr) ? null : NativeEntryFactory.GetOrCreate(ptr, cacheEntry);
                if (child != null)
                    AddChild(child);
            }
            // The native list is released after the loop; the loop reads its count again on every
            // pass.
            SafeLogical.SaEntryListDestroy(list);
        }

        [HiddenOnUI]
        public ENTRYTYPE EntryType
        {
            get
            {
                // ENTRY_TYPE_UNKNOWN also serves as the "not read yet" mark, so an entry whose
                // native type is unknown is queried again on every read.
                if (_entryType == ENTRYTYPE.ENTRY_TYPE_UNKNOWN)
                    _entryType = SafeLogical.SaEntryGetType(Handle);
                return _entryType;
            }
        }

        [PropOrder(1)]
        [FrozenOnUI]
        public override string Name
        {
            get
            {
                // Null means the name has not been read yet. The setter writes the value to both
                // the cache and the native entry.
                if (_name == null)
                {
                    _name = SafeLogical.SaEntryGetName(Handle);
                }
                return _name;
            }
            set
            {
                _name = value;
                SafeLogical.SaEntrySetName(Handle, value);
            }
        }

        /// <summary>
        /// ulong.MaxValue marks a length not read yet; a native length equal to that value would be
        /// fetched again on every read.
        /// </summary>
        private ulong _itemLength = ulong.MaxValue;

        [PropOrder(5)]
        [InByteUnit]
        public override ulong ItemLength
        {
            get
            {
                if (_itemLength != ulong.MaxValue)
                    return _itemLength;
                _itemLength = SafeLogical.SaEntryGetItemLength(Handle);
                return _itemLength;
            }
            set
            {
                _itemLength = value;
                SafeLogical.SaEntrySetItemLength(Handle, value);
            }
        }

        /// <summary>
        /// Starts at the enum's default value and is never read from native code, so it reflects
        /// only values set through this object.
        /// </summary>
        private ENTRY_SELECT_STATE _entryCheckState;
        [PropOrder(1999)]
        public override ENTRY_SELECT_STATE CheckState
        {
            get
            {
                return _entryCheckState;
            }
            set
            {
                // Setting the current value again makes no native call, raises no event and does
                // not mark the entry modified.
                if (value != _entryCheckState)
                {
                    SafeLogical.SaEntrySetCheckState(Handle, value);
                    _entryCheckState = value;
                    OnPropertyChanged("CheckState");
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Works like the CheckState setter, including the equality check, but raises no
        /// PropertyChanged event.
        /// </summary>
        public override void SetCheckStateOnly(ENTRY_SELECT_STATE stat)
        {
            if (stat != _entryCheckState)
            {
                SafeLogical.SaEntrySetCheckState(Handle, stat);
                _entryCheckState = stat;
                this.SetModified();
            }
        }

        [IOIgnore]
        [HiddenOnUI]
        public bool Own { get; set; } = false;

        [PropOrder(1998)]
        public override DELETE_STATUS Deleted
        {
            // Read from the native flag on every access, so only DELETED or NORMAL is returned.
            get
            {
                if (SafeLogical.SaEntryIsDeleted(Handle))
                {
                    return DELETE_STATUS.DELETED;
                }
                else
                {
                    return DELETE_STATUS.NORMAL;
                }
            }
            set
            {
                // Any value other than NORMAL or DELETED changes nothing.
                if (value == DELETE_STATUS.NORMAL)
                {
                    SafeLogical.SaEntrySetDeleted(Handle, false);
                }
                else if (value == DELETE_STATUS.DELETED)
                {
                    SafeLogical.SaEntrySetDeleted(Handle, true);
                }
            }
        }

        public override int Read(ulong offset, byte[] buf, int len)
        {
            // A registered ReadHook takes over every read, keyed by ID, and Handle is not used at
            // all.
            if (EntryHooks.ReadHook != null)
            {
                return EntryHooks.ReadHook(ID, offset, buf, len);
            }

            // 0 and -1 are returned as they are; for any other length, native code's count of
            // bytes read is cast to int and returned.
            if (len == 0 || len == -1)
            {
                // Don't bother entering native code
                return len;
            }

            unsafe
            {
                // Pinning keeps the garbage collector from moving buf while native code writes
                // into it.
                fixed (byte* ptr = buf)
                {
                    return (int)SafeLogical.SaEntryRead(Handle, offset, ptr, (ulong)len);
                }
            }

        }

        public override unsafe int Read(ulong offset, byte * buf, int len)
        {
            // Follows the same path as the array overload, but the caller already holds a pointer,
            // so no pinning is needed.
            if( EntryHooks.ReadHookUnsafe != null)
            {
                return EntryHooks.ReadHookUnsafe(ID,offset,  buf,  len);
            }

            if (len == 0 || len == -1)
            {
                // Don't bother entering native code
                return len;
            } 
            return (int)SafeLogical.SaEntryRead(Handle, offset, buf, (ulong)len);
        }

        [HiddenOnUI]
        public override uint Attribute2
        {
            get
            {
                return SafeLogical.SaEntryGetAttribute2(Handle);
            }
            set
            {
                SafeLogical.SaEntrySetAttribute2(Handle, value);
            }
        }
    }
}
