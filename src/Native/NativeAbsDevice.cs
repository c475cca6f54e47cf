/*
 * Represents an opened device or volume backed by a native handle that expands into child entries
 * and tracks whether its source is still reachable. Open opens the native device and fingerprints
 * its first 512 KiB. UpdateOnlineState later rechecks image files or attached disks, and treats
 * the device as online when there is no device info, it is embedded, or no fingerprint was taken.
 * DeviceInfo is fetched lazily and cached, and ReOpenMedia uses it to rebuild Media, whose setter
 * passes the native media to the device. Encryption state, executed analytics and name or path
 * searches over child volumes sit on top.
 */
using VALMELOR.Foundation.Logging;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Foundation.Extensions;
using VALMELOR.Foundation.IO;
using VALMELOR.Media;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using VALMELOR.Foundation;

namespace VALMELOR.Logical.Native
{
    public class NativeAbsDevice : NativeDiskEntry, IAbstractDevice
    {
        private IDeviceInfo _nativeDeviceInfo = null;
        private IMedia _media = null;
        private bool _isDecrypted = false;

        [IOIgnore]
        [HiddenOnUI]
        public override bool IsExpandable { get { return true; } }

        /// <summary>
        /// Returns the native open result even when the read fails; only a read of at least one
        /// byte sets the fingerprint and marks the device online.
        /// </summary>
        public bool Open()
        {
            bool ret = SafeLogical.SaDeviceOpen(Handle);
            // 512 * 1024 = 524288 bytes are read from offset 0, and the whole buffer goes to
            // GetMd5Str, including any tail a short read left as zeros.
            byte[] buffer = new byte[512 * 1024];
            if (Read(0UL, buffer, 512 * 1024) > 0)
            {
                MD5OfFirst521K = ByteExtensions.GetMd5Str(buffer);
                IsOnline = true;
            }
            return ret;
        }
        public DEVICE_CLASS_TYPE Class
        {
            get
            {
                return SafeLogical.SaAbsDeviceGetClass(Handle);
            }
        }
        [HiddenOnUI]
        public IDeviceInfo DeviceInfo
        {
            get
            {
                // A found DeviceInfo is cached; a zero native handle is not, so every later get
                // asks the native side again.
                if (_nativeDeviceInfo != null)
                    return _nativeDeviceInfo;
                var handle = SafeLogical.SaAbsDeviceGetDeviceInfo(Handle);
                if (handle == IntPtr.Zero)
                {
                    _nativeDeviceInfo = null;
                    return null;
                }
                _nativeDeviceInfo = new NativeDeviceInfo(handle);
                return _nativeDeviceInfo;
            }
            set
            {
                // Only native-backed infos are accepted, because the native device needs a handle;
                // the cache is updated only after the native set.
                NativeObject native = value as NativeObject;
                if (native != null)
                {
                    SafeLogical.SaAbsDeviceSetDeviceInfo(Handle, native.Handle);
                    _nativeDeviceInfo = value;
                }
                else
                    throw new NotImplementedException("set non native DeviceInfo is not available now");
            }
        }

        [IOIgnore]
        public string DeviceDescription
        {
            get
            {
                // Reads only the cached field, so this stays empty until DeviceInfo has been got
                // or set at least once.
                if (_nativeDeviceInfo != null)
                    return _nativeDeviceInfo.Description;
                return "";
            }
        }

        [IOIgnore]
        [HiddenOnUI]
        public IMedia Media
        {
            get
            {
                return _media;
            }
            set
            {
                _media = value;
                var native = _media as NativeObject;
                if (native != null)
                {
                    // The native device receives the media handle, and the wrapper's Own flag is
                    // cleared.
                    SafeLogical.SaAbsDeviceSetMedia(Handle, native.Handle);
                    native.Own = false;
                }
                else
                {
                    throw new Exception("Non native media is not supported now.");
                }
            }
        }
        [HiddenOnUI]
        public string MD5OfFirst521K { get; set; }

        private bool _isOnline = true;
        [IOIgnore]
        [HiddenOnUI]
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                // PropertyChanged fires only on an actual change; the starting value is online.
                if (value != _isOnline)
                {
                    _isOnline = value;
                    OnPropertyChanged("IsOnline");
                }
            }
        }

        private readonly ConcurrentBag<object> _executedAnalytics = new ConcurrentBag<object>();

        [HiddenOnUI]
        public IEnumerable<object> AnalyticsExecuted
        {
            // Returns the live bag rather than a copy; the setter discards any value given to it.
            get
            {
                return _executedAnalytics;
            }
            set { }
        }
        
        [HiddenOnUI]
        public bool IsDecrypted
        {
            get { return _isDecrypted; }
            set
            {
                if (value != _isDecrypted)
                {
                    _isDecrypted = value;
                    OnPropertyChanged("IsDecrypted");
                }
            }
        }
        [HiddenOnUI]
        public DeviceEncryptType EncryptType {
            get {
                // Checked in this order and the first match wins, so a device reported as both
                // BitLocker and TrueCrypt is BitLocker. Each get queries the native side again.
                if (SafeLogical.SaBDEIsEncrypted(Handle) != 0)
                    return DeviceEncryptType.BitLocker;
                if (SafeLogical.SaTrueCryptIsEncrypted(Handle) != 0)
                    return DeviceEncryptType.TrueCrypt;
                if (SafeLogical.SaFVDEIsEncrypted(Handle) != 0)
                    return DeviceEncryptType.FileValut;
                return DeviceEncryptType.None;
            }
        }
        [HiddenOnUI]
        public DeviceEncryptType OriginEncryptType { get; set; } = DeviceEncryptType.None;
        public override string IconKey
        {
            get
            {
                // Current encryption takes precedence. For example, EncryptType TrueCrypt gives
                // "TrueCrypt.locked", while EncryptType None with OriginEncryptType BitLocker and
                // IsDecrypted true gives "BitLocker.unlocked".
                if (this.EncryptType != DeviceEncryptType.None)
                    return $"{this.EncryptType}.locked";
                else if(this.OriginEncryptType != DeviceEncryptType.None && this.IsDecrypted)
                    return $"{this.OriginEncryptType}.unlocked";
                return base.IconKey;
            }
        }
        public void UpdateOnlineState()
        {
            // No device info, an embedded device, or no fingerprint from Open all count as online,
            // because there is nothing to check against.
            if (DeviceInfo == null)
            {
                IsOnline = true;
                return;
            }
            if (DeviceInfo.IsEmbeded)
            {
                IsOnline = true;
                return;
            }
            if (String.IsNullOrEmpty(MD5OfFirst521K))
            {
                IsOnline = true;
                return;
            }
            var deviceInfo = DeviceInfo;
            // Image-backed: online only if every image file still exists; a single missing part
            // makes the device offline.
            if (deviceInfo.ImageFiles.Count > 0)
            {
                foreach (var file in deviceInfo.ImageFiles)
                {
                    if (!System.IO.File.Exists(file))
                    {
                        IsOnline = false;
                        return;
                    }
                }
                IsOnline = true;
            }
            else if (!String.IsNullOrEmpty(deviceInfo.DevicePath))
            {
                // A physical disk is matched by size and serial number, and a local file indicator
                // by device path and size; any other media type, or no match, falls through to
                // offline.
                if (deviceInfo.MediaType == CPMediaType.PHYSICAL_MEDIA)
                {
                    foreach (var dinfo in DeviceInfoEnumerator.EnumerateDisks())
                    {
                        if (dinfo.DeviceSize == deviceInfo.DeviceSize && dinfo.SerialNumber == deviceInfo.SerialNumber)
                        {
                            IsOnline = true;
                            return;
                        }
                    }
                }
                else if (deviceInfo.MediaType == CPMediaType.LOCAL_FILE_INDICATOR)
                {
                    foreach (var dinfo in DeviceInfoEnumerator.EnumerateDisks())
                    {
                        if (dinfo.DevicePath == deviceInfo.DevicePath && dinfo.DeviceSize == deviceInfo.DeviceSize)
                        {
                            IsOnline = true;
                            return;
                        }
                    }
                }
                IsOnline = false;
            }
            else
            {
                // A device with neither image files nor a device path is treated as online.
                IsOnline = true;
            }
        }

        public void Mount(ProgressWithCancel ctx)
        {
            // A null progress context skips both the native mount and the tree rebuild.
            if (ctx != null)
            {
                SafeLogical.SaAbsDeviceMount(Handle, ctx.Handle);
                this.RebuildTree(true);
            }
        }

        public void ReOpenMedia()
        {
            if (this.DeviceInfo == null)
            {
                return;
            }
            // Image files take precedence over the native device info handle, and a non-native
            // info without images leaves Media unchanged. Assigning Media goes through its setter,
            // which throws for non-native media.
            if (this.DeviceInfo.ImageFiles.Count > 0)
            {
                this.Media = MediaFactory.CreateByMediaFiles(this.DeviceInfo.ImageFiles);
            }
            else if(this.DeviceInfo is NativeObject native)
            {
                this.Media = MediaFactory.CreateByDeviceInfo2(native.Handle);
            }
        }

        public virtual IList<IFileItem> GetFileItemsByName(string name, Func<IFileItem, bool> filter)
        {
            var retlist = new List<IFileItem>();
            // A volume searches itself, and a device searches only its direct child volumes and
            // skips other children; anything else yields an empty list.
            if (this is IVolume)
            {
                retlist.AddRange(((IVolume)this).GetFileItemsByName(name, filter));
                return retlist;
            }
            else if (this is IDevice)
            {
                foreach (var ent in ((IDevice)this).Children)
                {
                    if (ent is IVolume vol)
                        retlist.AddRange(vol.GetFileItemsByName(name, filter));
                }
            }
            return retlist;
        }

        /// <summary>
        /// Uses the same volume-or-device dispatch as GetFileItemsByName, but matches by path
        /// instead of name.
        /// </summary>
        public virtual IList<IFileItem> GetFileItemsByPath(string path, Func<IFileItem, bool> filter)
        {
            var retlist = new List<IFileItem>();
            if (this is IVolume)
            {
                retlist.AddRange(((IVolume)this).GetFileItemsByPath(path, filter));
                return retlist;
            }
            else if (this is IDevice)
            {
                foreach (var ent in ((IDevice)this).Children)
                {
                    if (ent is IVolume vol)
                        retlist.AddRange(vol.GetFileItemsByPath(path, filter));
                }
            }
            return retlist;
        }

        public void AddExecutedAnalytic(object ana)
        {
            // The lock serialises each add together with its SetModified call across concurrent
            // callers.
            lock (_executedAnalytics)
            {
                _executedAnalytics.Add(ana);
                this.SetModified();
            }
        }
    }
}
