/*
 * Turns native entry pointers into managed wrappers. A table indexed by entry type holds one
 * creator per type, filled in by the static constructor. GetOrCreate picks the creator from the
 * pointer's native type and, when asked, caches the wrapper by native ID so one native entry maps
 * to one managed object. GetById reads that cache, and Unload removes a subtree from it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical.Native
{
    public static class NativeEntryFactory
    {
        public delegate NativeEntry EntryCreator(IntPtr ptr);

        /// <summary>
        /// Indexed by the integer value of ENTRYTYPE; a null slot marks a type that cannot be
        /// wrapped.
        /// </summary>
        static private readonly EntryCreator[] _creators = new EntryCreator[512];

        /// <summary>
        /// Replaces any creator already registered for the type; a type outside 0..511 throws.
        /// </summary>
        public static void AddCreator(ENTRYTYPE type , EntryCreator creator)
        {
            var itype = (int)type;
            if( itype < 0 || itype >= _creators.Length)
            {
                throw new Exception($"invalid entry type: {type}");
            }
            _creators[itype] = creator;
        }

        /// <summary>
        /// Keyed by native entry ID. Every access here goes through a lock on this dictionary.
        /// </summary>
        static Dictionary<int, NativeEntry> _allNativeEntries = new Dictionary<int, NativeEntry>();

        static NativeEntryFactory()
        {
            AddCreator(ENTRYTYPE.ENTRY_TYPE_FSROOT, (ptr) =>
            {
                return new NativeFSRoot() { Handle = ptr };
            });
            AddCreator(ENTRYTYPE.ENTRY_TYPE_DEVICE, (ptr) =>
            {
                return new NativeDevice() { Handle = ptr };
            });

            AddCreator(ENTRYTYPE.ENTRY_TYPE_VOLUME_GROUP, (ptr) =>
            {
                return new NativeVolumeGroup() { Handle = ptr };
            });

            AddCreator(ENTRYTYPE.ENTRY_TYPE_LOGICAL_VOLUME, (ptr) =>
            {
                return new NativeLogicalVolume() { Handle = ptr };
            });

            AddCreator(ENTRYTYPE.ENTRY_TYPE_VOLUME, (ptr) =>
            {
                return new NativeVolume() { Handle = ptr };
            });

            AddCreator(ENTRYTYPE.ENTRY_TYPE_FILE, (ptr) =>
            {
                // A file whose class type is BLOB_FILE is built by NativeBlobFile.New rather than
                // a constructor. The directory creator below picks between blob, APFS volume and
                // plain wrappers in the same way.
                if(SafeLogical.SaFileItemGetClassType(ptr) == FILE_CLASS_TYPE.BLOB_FILE)
                {
                    return NativeBlobFile.New(ptr);
                }
                return new NativeFile() { Handle = ptr };
            });

            AddCreator(ENTRYTYPE.ENTRY_TYPE_DIRECTORY, (ptr) =>
            {
                var classType = SafeLogical.SaFileItemGetClassType(ptr);
                if(classType == FILE_CLASS_TYPE.BLOB_DIRECORY)
                {
                    return new NativeBlobDirectory() { Handle = ptr };
                }
                if(classType == FILE_CLASS_TYPE.APFS_VOLUMN_DIRECTORY)
                {
                    return  new ApfsVolumeDirectory() {  Handle = ptr };
                }
                return new NativeDirectory() { Handle = ptr };
            });

            AddCreator(ENTRYTYPE.ENTRY_TYPE_MEMORY_DATA, (ptr) =>
            {
                return new NativeMemoryData() { Handle = ptr };
            });
        }

        /// <summary>
        /// Returns false when the type is out of range or has no creator, and creator is null in
        /// both cases.
        /// </summary>
        public static bool CanCreate(ENTRYTYPE type , out EntryCreator creator)
        {
            int itype = (int)type;
            if(itype < 0 || itype >= _creators.Length)
            {
                creator = null;
                return false;
            }
            creator = _creators[itype];
            if(creator == null)
            {
                return false;
            }
            return true;
        }

        public static NativeEntry GetById(int id)
        {
            lock (_allNativeEntries)
            {
                if(_allNativeEntries.TryGetValue(id, out var ne))
                {
                    return ne;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns null for a zero pointer, a type with no creator or a native ID of -1. With
        /// cached set, an ID already in the cache returns the stored wrapper even if ptr is a
        /// different native object. Otherwise the creator runs inside the lock, so two threads
        /// asking for the same ID get one wrapper. A null from the creator is not cached.
        /// </summary>
        static public NativeEntry GetOrCreate(IntPtr ptr, bool cached = true)
        {
            if(ptr ==IntPtr.Zero)
            {
                return null;
            }
            if(!CanCreate(SafeLogical.SaEntryGetType(ptr), out var creator))
            {
                return null;
            }

            int id = SafeLogical.SaEntryGetID(ptr);
            if(id == -1)
            {
                return null;
            }

            if(cached)
            {
                lock (_allNativeEntries)
                {
                    if( _allNativeEntries.TryGetValue( id,out var ret))
                    {
                        return ret;
                    }
                    else
                    {
                        var ne = creator(ptr);
                        if(ne != null)
                        {
                            _allNativeEntries.Add(id, ne);
                        }
                        return ne;
                    }
                }
            }
            else
            {
                // Uncached wrappers are never added to the dictionary, so GetById and Unload do
                // not see them.
                return creator(ptr);
            }
        }

        public static void Unload(IEntry entry)
        {
            lock(_allNativeEntries)
            {
                // Removes each entry that entry.Enumerate(false) yields, then the entry itself.
                // Dictionary.Remove ignores IDs that were never cached.
                foreach(var i in entry.Enumerate(false))
                {
                    _allNativeEntries.Remove(i.ID);
                }
                _allNativeEntries.Remove(entry.ID);
            }
        }
    }
}
