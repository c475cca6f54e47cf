/*
 * Represents the root of an entry tree that holds devices and volumes. New and Load create a fresh
 * native root and wrap it through the factory cache. Devices are attached both natively and as
 * managed children. Name and path lookups run over each volume reached from the root.
 */
using System;
using System.Collections.Generic;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical.Native
{
    public class NativeFSRoot : NativeEntry, IFsRoot
    {
        internal NativeFSRoot() : base() { }
        [HiddenOnUI]
        public override bool IsExpandable => true;

        public IntPtr GetNativeAbsDeviceList()
        {
            return SafeLogical.SaFsRootGetDevices(Handle);
        }

        public static NativeFSRoot New()
        {
            var ret = SafeLogical.SaFsRootCreate();
            return NativeEntryFactory.GetOrCreate(ret) as NativeFSRoot;
        }


        [Factory("ID")]
        public static NativeFSRoot Load(int id)
        {
            // The saved ID is set before wrapping, so the factory caches the wrapper under that
            // ID. If a wrapper with the same ID is already cached, that one is returned instead.
            var ret = SafeLogical.SaFsRootCreate();
            SafeLogical.SaEntrySetID(ret, id);
            return NativeEntryFactory.GetOrCreate(ret) as NativeFSRoot;
        }

        public void AddDevice(IAbstractDevice device)
        {
            // A device that is not a NativeEntry is skipped without error.
            if (device == null)
            {
                throw new ArgumentException("device is null");
            }
            if (device is NativeEntry native)
            {
                SafeLogical.SaFsRootAddDevice(Handle, native.Handle);
                this.AddChild(device);
            }
        }

        /// <summary>
        /// Yields volumes that are direct children of the root or children of a device one level
        /// down; volumes deeper than that are not reached. The iterator is lazy, so the tree is
        /// read as the caller iterates.
        /// </summary>
        public IEnumerable<IVolume> GetVolumes()
        {
            foreach (var i in Children)
            {
                if (i is IDevice)
                {
                    foreach (var j in i.Children)
                    {
                        if (j is IVolume volume)
                        {
                            yield return volume;
                        }
                    }
                }
                else if (i is IVolume volume)
                {
                    yield return volume;
                }
            }
        }
        public IList<IFileItem> GetFileItemsByName(string name, Func<IFileItem, bool> filter)
        {
            var ret = new List<IFileItem>();

            // this time, we maybe traverse a very big portion of this root.
            foreach (var i in GetVolumes())
            {
                // Results are appended volume by volume in GetVolumes order, and duplicates are
                // not removed.
                ret.AddRange(i.GetFileItemsByName(name, filter));
            }

            return ret;
        }
        public IList<IFileItem> GetFileItemsByPath(string path, Func<IFileItem, bool> filter)
        {
            var ret = new List<IFileItem>();

            // this time, we maybe traverse a very big portion of this root.
            foreach (var i in GetVolumes())
            {
                ret.AddRange(i.GetFileItemsByPath(path, filter));
            }

            return ret;
        }
        public IntPtr ScanLVMVolumeGroup()
        {
            return SafeLogical.SaCreateLVMVolumeGroup(Handle);
        }
    }
}
