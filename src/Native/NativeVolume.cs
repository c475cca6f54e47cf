/*
 * Wraps a native volume and adds a name index over its file items so they can be found by file
 * name or by slash-separated path. The index is filled on first lookup by enumerating the volume
 * once under a lock, then reused. Path lookup takes the last segment through the name lookup and
 * climbs Parent links to check earlier segments. The root directory is cached from the first child
 * or set explicitly, which also pushes it to the native handle.
 */
using System;
using System.Collections.Generic;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical.Native
{
    /// <summary>
    /// Volume Native类.
    /// </summary>
    public class NativeVolume : NativeAbsDevice, IVolume
    {
        public NativeVolume() { }

        /// <summary>
        /// Expandable only when a root directory resolves and has at least one child.
        /// </summary>
        public override bool IsExpandable => this.RootDirectory is not null && this.RootDirectory.ChildrenCount > 0;

        /// <summary>
        /// 文件名索引.以文件名索引文件列表.
        /// </summary>
        private readonly Dictionary<string, List<IFileItem> > _itemsByName = new();
        /// <summary>
        /// Set only after the index is fully built, so the unlocked first check plus the locked
        /// second check build it once; nothing here clears it, so the index reflects the items
        /// present at first lookup.
        /// </summary>
        private bool _itemCacheInitialized = false;
        private object _cacheLock = new object();

        /// <summary>
        /// 构建FileItem的索引，用来根据文件名/路径查找文件.
        /// </summary>
        private void _InitializeFileItemCacheIfNeed()
        {
            if (!_itemCacheInitialized)
            {
                lock (this._cacheLock)
                {
                    if (!_itemCacheInitialized)
                    {
                        foreach (var entry in this.Enumerate(false))
                        {
                            // 收集文件名
                            if (!_itemsByName.TryGetValue(entry.Name, out var items))
                            {
                                items = new ();
                                // A list is created for every enumerated name, even for entries
                                // that are not IFileItem, so a name can map to an empty list.
                                _itemsByName.Add(entry.Name, items);
                            }
                            
                            if (entry is IFileItem fileItem)
                            {
                                items.Add(fileItem);
                            }
                        }

                        this._itemCacheInitialized = true;
                    }
                }
            }
        }

        public override IList<IFileItem> GetFileItemsByName(string name, Func<IFileItem, bool> filter)
        {
            this._InitializeFileItemCacheIfNeed();
            this._itemsByName.TryGetValue(name, out var items);
            List<IFileItem> ret = new List<IFileItem>();
            // An unknown name or a null filter returns an empty list, not null; a new list is
            // returned each call, so callers cannot alter the index through it.
            if (items is not null && filter is not null)
            {
                foreach (IFileItem item in items)
                {
                    if (filter(item))
                    {                        
                        ret.Add(item);
                    }
                }
            }
            return ret;
        }

        public override IList<IFileItem> GetFileItemsByPath(string path, Func<IFileItem, bool> filter)
        {
            this._InitializeFileItemCacheIfNeed();
            List<IFileItem> ret = new List<IFileItem>();
            // Example: "a/b/c.txt" gives segs [a, b, c.txt]; items named c.txt are looked up
            // first, then kept only if their parent is named b and that parent's parent is named
            // a.
            string[] segs = path.Split('/');
            if (segs is not null && segs.Length > 0)
            {
                int index = segs.Length-1;
                var items = this.GetFileItemsByName(segs[index], _ => true);
                // A single segment is a plain name lookup, so only the caller's filter applies.
                if (segs.Length == 1 && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        if (filter(item))
                        {
                            ret.Add(item);
                        }
                    }
                    
                    return ret;
                }

                // current is the ancestor being checked; target is the original match that is
                // returned if every segment fits.
                List<(IFileItem current, IFileItem target)> parents = new();
                foreach (var item in items)
                {
                    parents.Add((item, item));
                }

                // 倒序从末尾开始检查
                while((--index) >= 0 && parents.Count > 0)
                {
                    List<(IFileItem current, IFileItem target)> newParents = new();
                    foreach (var parent in parents)
                    {
                        // Ancestors above segs[0] are never checked, so the path matches as a
                        // suffix: "b/c.txt" finds any c.txt whose parent is named b, at any depth.
                        var p = parent.current.Parent as IFileItem;
                        if (p is not null && p.Name == segs[index])
                        {
                            newParents.Add((p, parent.target));
                        }
                    }

                    parents = newParents;
                }

                foreach (var parent in parents)
                {
                    if (filter(parent.target))
                    {
                        ret.Add(parent.target);
                    }
                }

                return ret;
            }
           
            return ret;
        }

        [HiddenOnUIAttribute]
        public IDirectory? RootDirectory
        {
            get
            {
                if (_rootDir is not null)
                {
                    return _rootDir;
                }
                else if (this.ChildrenCount > 0)
                {
                    // If the first child is not an IDirectory, _rootDir stays null and the next
                    // read tries again.
                    _rootDir = this.GetChildAt(0) as IDirectory;
                }
                return _rootDir;
            }
            set
            {
                this._rootDir = value;
                // Only native values are registered on the volume handle and reparented to this
                // volume; other values are cached only.
                if (value is NativeObject native )
                {
                    SafeLogical.SaVolumeSetRootDirectory(Handle, native.Handle);
                    _rootDir.Parent = this;
                }
            }
        }        
        [HiddenOnUIAttribute]
        public ushort BytesPerSector => SafeLogical.SaVolumeGetBytesPerSector(this.Handle);

        IDirectory? _rootDir;
    }

}
