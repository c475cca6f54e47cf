/*
 * Maps a native file or directory onto IFileItem. Nearly every property reads and writes the
 * native object behind Handle on each call, so values are never held in stale copies. Deletion
 * status is the exception: it is kept in a managed field and pushed to native code when it
 * changes. Setters for the states shown on the UI also mark the entry modified and raise a
 * property change, while the hidden flag setters write to native code only.
 */
using System;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Foundation.Extensions;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical.Native
{
    public abstract class NativeFileItem : NativeDiskEntry, IFileItem, IStoreAware
    {
        /// <summary>
        /// Set-only: it links the native file item to the volume's native handle, and a null value
        /// throws when value.Handle is read.
        /// </summary>
        [IOIgnore]
        [HiddenOnUI]
        public NativeVolume Volume
        {
            set
            {
                SafeLogical.SaFileItemSetVolume(this.Handle, value.Handle);
            }
        }

        #region IStoreAware
        /// <summary>
        /// Called once the item has been loaded from the store; running OnHandleChanged lets
        /// subclasses rebuild any state tied to Handle.
        /// </summary>
        public void AfterLoaded()
        {
            this.OnHandleChanged();
        }
        #endregion

        #region implements IFileItem
        [PropOrder(1)]
        public DateTime CreateTime
        {
            get
            {
                // Native times are whole seconds since 1970-01-01 and are read into a DateTime
                // with no kind set, with no time zone conversion. For example, 86400 becomes
                // 1970-01-02 00:00.
                return new DateTime(1970, 1, 1).AddSeconds((long)SafeLogical.SaFileItemGetCreateTime(Handle));
            }
            set
            {
                // The difference from 1970-01-01 is truncated to whole seconds, so 1970-01-02
                // 00:00:01.9 is stored as 86401. Any value before 1970 gives a negative count.
                SafeLogical.SaFileItemSetCreateTime(Handle, (long)(value - new DateTime(1970, 1, 1)).TotalSeconds);
            }
        }

        [PropOrder(2)]
        public DateTime ModifyTime
        {
            get
            {
                // Uses the same conversion as CreateTime, applied to the modify time.
                return new DateTime(1970, 1, 1).AddSeconds((long)SafeLogical.SaFileItemGetModifyTime(Handle));
            }
            set
            {
                SafeLogical.SaFileItemSetModifyTime(Handle, (long)(value - new DateTime(1970, 1, 1)).TotalSeconds);
            }
        }

        [PropOrder(3)]
        public DateTime LastAccessTime
        {
            get
            {
                return new DateTime(1970, 1, 1).AddSeconds((long)SafeLogical.SaFileItemGetAccessTime(Handle));
            }
            set
            {
                SafeLogical.SaFileItemSetAccessTime(Handle, (long)(value - new DateTime(1970, 1, 1)).TotalSeconds);
            }
        }

        [HiddenOnUI]
        public FILE_CLASS_TYPE Class
        {
            get
            {
                // Read from native code on every call; the factory reads this same value to choose
                // between file, blob and APFS wrappers.
                return SafeLogical.SaFileItemGetClassType(Handle);
            }
        }

        /// <summary>
        /// Starts at NORMAL and is never read from the native flag, so it reflects only changes
        /// made through this object. It replaces the base property, which asks native code on every
        /// access.
        /// </summary>
        private DELETE_STATUS _deleteStatus = DELETE_STATUS.NORMAL;


        [PropOrder(1999)]
        public override DELETE_STATUS Deleted
        {
            get
            {
                return _deleteStatus;
            }
            set
            {
                // Assigning the current status makes no native call. DELETED and
                // DELETED_OVERWRITEN both set the native deleted flag, and DELETED_OVERWRITEN also
                // sets the overwritten flag; NORMAL clears the deleted flag.
                if (value != _deleteStatus)
                {
                    _deleteStatus = value;
                    if (value == DELETE_STATUS.NORMAL)
                    {
                        SafeLogical.SaEntrySetDeleted(Handle, false);
                    }
                    else
                    {
                        SafeLogical.SaEntrySetDeleted(Handle, true);
                        if (value == DELETE_STATUS.DELETED_OVERWRITEN)
                        {
                            SafeLogical.SaFileItemSetOverWriten(Handle, true);
                        }
                    }
                }
            }
        }

        private string _extName;
        [PropOrder(4)]
        public string ExtName
        {
            get
            {
                // Read from native on first use; null when the name has no extension.
                return _extName ??= SafeLogical.SaFileItemGetExtName(Handle);
            }
        }

        [PropOrder(5)]
        public string PossibleExtName
        {
            get
            {
                // Unlike ExtName, this value is not cached and can be set.
                return SafeLogical.SaFileItemGetPossibleExtName(Handle);
            }
            set
            {
                SafeLogical.SaFileItemSetPossibleExtName(Handle, value);
                this.SetModified();
                OnPropertyChanged("PossibleExtName");
            }
        }

        [PropOrder(6)]
        public INTEGRITY_TYPE IntegrityState
        {
            // IntegrityState, EncryptedState and DamageState are read from native code on every
            // call rather than from a cached copy.
            get { return SafeLogical.SaFileItemGetIntegrityState(Handle); }
            set
            {
                // These state setters pass the enum as an int, mark the entry modified and raise a
                // change event. MalwareState and PornographyState below mark the entry modified
                // but raise no event.
                SafeLogical.SaFileItemSetIntegrityState(Handle, (int)value);
                this.SetModified();
                OnPropertyChanged("IntegrityState");
            }
        }

        [PropOrder(7)]
        public ENCRYPT_TYPE EncryptedState
        {
            get { return SafeLogical.SaFileItemGetEncryptedState(Handle); }
            set
            {
                SafeLogical.SaFileItemSetEncryptedState(Handle, (int)value);
                this.SetModified();
                OnPropertyChanged("EncryptedState");
            }
        }

        [PropOrder(8)]
        public SIGNATURE_TYPE DamageState
        {
            set
            {
                SafeLogical.SaFileItemSetDamageState(Handle, (int)value);
                this.SetModified();
                OnPropertyChanged("DamageState");
            }
            get
            {
                return SafeLogical.SaFileItemGetDamageState(Handle);
            }
        }

        [HiddenOnUI]
        public MALWARE_STATE MalwareState
        {
            get { return SafeLogical.SaFileItemGetMalwareState(Handle); }
            set
            {
                SafeLogical.SaFileItemSetMalwareState(Handle, (int)value);
                this.SetModified();
            }
        }
        [HiddenOnUI]
        public PORNOGRAPHY_STATE PornographyState
        {
            get
            {
                return SafeLogical.SaFileItemGetPornographyState(Handle);
            }
            set
            {
                SafeLogical.SaFileItemSetPornographyState(Handle, (int)value);
                this.SetModified();
            }
        }

        [HiddenOnUI]
        public bool IsSparse
        {
            // The boolean flags from here through IsEFS read and write native code directly; they
            // neither mark the entry modified nor raise an event.
            get { return SafeLogical.SaFileItemIsSparse(Handle); }
            set
            {
                SafeLogical.SaFileItemSetSparse(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsCompressed
        {
            get { return SafeLogical.SaFileItemIsCompressed(Handle); }
            set
            {
                SafeLogical.SaFileItemSetCompressed(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsPrintSpoolDir
        {
            get { return SafeLogical.SaFileItemIsPrintSpoolDir(Handle); }
            set
            {
                SafeLogical.SaFileItemSetPrintSpoolDir(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsLostDir
        {
            get { return SafeLogical.SaFileItemIsLostDir(Handle); }
            set
            {
                SafeLogical.SaFileItemSetLostDir(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsFolderRecoverDir
        {
            get { return SafeLogical.SaFileItemIsFolderRecoverDir(Handle); }
            set
            {
                SafeLogical.SaFileItemSetFolderRecoverDir(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsSignRecorverDir
        {
            get { return SafeLogical.SaFileItemIsSignRecorverDir(Handle); }
            set
            {
                SafeLogical.SaFileItemSetSignRecorverDir(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsCompoundDocDir
        {
            get { return SafeLogical.SaFileItemIsCompoundDocDir(Handle); }
            set
            {
                SafeLogical.SaFileItemSetCompoundDocDir(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsSysMetafile
        {
            get { return SafeLogical.SaFileItemIsSysMetafile(Handle); }
            set
            {
                SafeLogical.SaFileItemSetSysMetafile(Handle, value);
            }
        }

        [HiddenOnUI]
        public bool IsCustomeMetafile
        {
            get { return SafeLogical.SaFileItemIsCustomMetafile(Handle); }
            set
            {
                SafeLogical.SaFileItemSetCustomMetafile(Handle, value);
            }
        }

        [PropOrder(13)]
        [HiddenOnUI]
        public bool IsEFS
        {
            get { return SafeLogical.SaFileItemIsEFS(Handle); }
            set
            {
                SafeLogical.SaFileItemSetEFS(Handle, value);
            }
        }

        public void ExportTempFile(string filePath)
        {
            SafeLogical.SaFileItemExportTempFile(Handle, filePath);
        }

        [HiddenOnUI]
        public string Description
        {
            // Not cached, and its setter neither marks the entry modified nor raises an event.
            get { return SafeLogical.SaFileItemGetDescription(Handle); }
            set
            {
                SafeLogical.SaFileItemSetDescription(Handle, value);
            }
        }

        /// <summary>
        /// Text and UnpackRoot are plain managed properties with no native counterpart.
        /// </summary>
        [HiddenOnUI]
        public IFile Text
        {
            get; set;
        }

        [HiddenOnUI]
        public IDirectory UnpackRoot
        {
            get; set;
        }

        [HiddenOnUI]
        public ulong FileID
        {
            // FileID and ParentFileID are read from native code on every call and are separate
            // from the entry ID.
            get { return SafeLogical.SaFileItemGetFileID(Handle); }
            set
            {
                SafeLogical.SaFileItemSetFileID(Handle, value);
            }
        }

        [HiddenOnUI]
        public ulong ParentFileID
        {
            get { return SafeLogical.SaFileItemGetParentFileID(Handle); }
            set
            {
                SafeLogical.SaFileItemSetParentFileID(Handle, value);
            }
        }




        #endregion

        protected NativeFileItem() : base()
        {

        }

    }
}
