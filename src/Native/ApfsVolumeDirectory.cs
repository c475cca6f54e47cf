/*
 * Wraps a native APFS volume entry as a directory whose password, unlock key, object id and
 * unlocked flag are read and written through the native handle on every access. AfterFsLoaded asks
 * the native side whether the volume is encrypted and stores the answer in EncryptedState. IconKey
 * combines that state with the child count to pick a locked, unlocked or plain icon.
 */
using VALMELOR.Foundation.Logging;
using VALMELOR.Foundation.Extensions;
using System;
using System.Collections.Concurrent;
using VALMELOR.Foundation.Attributes;
using static System.OperatingSystem;

namespace VALMELOR.Logical.Native
{
    public class ApfsVolumeDirectory : NativeDirectory, IFSLoadedAware
    {
        public string Password
        {
            get { return SafeLogical.SaFileItemGetPassword(Handle); }
            set { SafeLogical.SaFileItemSetPassword(Handle, value); }
        }

        /// <summary>
        /// Reused 32-byte buffer: each get pins it, lets the native call fill it, and returns this
        /// same array, so all callers share one instance.
        /// </summary>
        private byte[] _unlockKey = new byte[32];
        [HiddenOnUI]
        public unsafe byte[] UnlockKey32
        {
            get
            {
                fixed (byte* key32 = _unlockKey)
                {
                    SafeLogical.SaEntryGetUnlockKey32(Handle, key32);
                }
                return _unlockKey;
            }
            set
            {
                // The caller's array becomes the buffer, so later gets write native data into that
                // array.
                _unlockKey = value;
                fixed (byte* key32 = _unlockKey)
                {
                    SafeLogical.SaEntrySetUnlockKey32(Handle, key32);
                }
            }
        }
        [HiddenOnUI]
        public UInt64 Oid
        {
            get { 
                // UInt64.MaxValue is what comes back if the native call leaves ret unwritten.
                UInt64 ret = UInt64.MaxValue;
                SafeLogical.SaEntryGetUInt64Prop(Handle, 0, ref ret);
                return ret;
            }
            set { SafeLogical.SaEntrySetUInt64Prop(Handle, 0, value); }
        }
        [HiddenOnUI]
        public bool IsUnlocked
        {
            get {
                UInt64 ret = UInt64.MaxValue;
                SafeLogical.SaEntryGetUInt64Prop(Handle, 1, ref ret);
                return ret != 0;
            }
            set { SafeLogical.SaEntrySetUInt64Prop(Handle, 1, value ? 1UL : 0UL); }
        }

        public void AfterFsLoaded()
        {
            EncryptedState = SafeLogical.SaApfsVolumeIsEncrypted(Handle) != 0 ? ENCRYPT_TYPE.ENCRYPT_YES : ENCRYPT_TYPE.ENCRYPT_NO;
        }

        public override string IconKey
        {
            get
            {
                if(this.EncryptedState == ENCRYPT_TYPE.ENCRYPT_YES)
                {
                    // An encrypted volume counts as unlocked once it has children.
                    if (this.ChildrenCount > 0)
                        return $"ApfsVolume.unlocked";
                    return $"ApfsVolume.locked";
                }
                return $"ApfsVolume.plain";
            }
        }
    }
}
