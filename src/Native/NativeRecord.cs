/*
 * Wraps a native record handle as an IRecord: the folder flag, source position, source size, type
 * code and leaf flag are read and written through SafeLogical on every access rather than cached.
 * SrcFile and AppName are held on the managed side, and SrcFile is forwarded to the native record
 * only when it is itself native. IsExpandable follows the native folder flag, and IconKey is built
 * from the runtime type name plus a name suffix.
 */
#nullable disable
using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;
using VALMELOR.Media;

namespace VALMELOR.Logical.Native
{
    /// <summary>
    /// Record Native类.
    /// </summary>
    public class NativeRecord : NativeEntry, IRecord
    {
        protected NativeRecord()
        {
        }

        /// <summary>
        /// Backing store for SrcFile; the getter returns this field and never reads the native link
        /// back, so it reflects the last value assigned here.
        /// </summary>
        IFileItem? _src;
        [HiddenOnUIAttribute]
        public bool IsFolder
        {
            get
            {
                return SafeLogical.SaRecordIsFolder(Handle);
            }
            set
            {
                SafeLogical.SaRecordSetFolder(Handle, value);
            }
        }
        [HiddenOnUIAttribute]
        public IFileItem? SrcFile
        {
            get
            {
                return this._src;
            }
            set
            {
                this._src = value;
                // Only NativeObject values reach the native record; null or a managed-only
                // IFileItem is kept in _src alone and leaves the native link unchanged.
                if (this._src is NativeObject nativeObject)
                {
                    SafeLogical.SaRecordSetSrcFile(Handle, nativeObject.Handle);
                }
            }
        }
        [HiddenOnUIAttribute]
        public ulong PosInSrc
        {
            get
            {
                // Position and size are fetched from the native side on each get, so values
                // changed natively show up without any refresh.
                return SafeLogical.SaRecordGetPosInSrc(this.Handle);
            }
            set
            {
                SafeLogical.SaRecordSetPosInSrc(this.Handle, value);
            }
        }

        [HiddenOnUIAttribute]
        public ulong SizeInSrc
        {
            get
            {
                return SafeLogical.SaRecordGetSizeInSrc(this.Handle);
            }
            set
            {
                SafeLogical.SaRecordSetSizeInSrc(this.Handle, value);
            }
        }
        [HiddenOnUIAttribute]
        public string ClassTypeCode
        {
            get
            {
                return SafeLogical.SaRecordGetClassTypeCode(this.Handle);
            }
            set
            {
                SafeLogical.SaRecordSetClassTypeCode(this.Handle, value);
            }
        }

        [HiddenOnUIAttribute]
        public override bool IsExpandable => this.IsFolder;
        [HiddenOnUIAttribute]
        public string AppName { set; get; }
        [HiddenOnUIAttribute]
        [IOIgnore]
        public override string IconKey
        {            
            get
            {
                // Suffix priority is AppName, then Name, then Default; GetType gives the runtime
                // type, so a NativeRecord with empty AppName and Name "x" yields
                // "VALMELOR.Logical.Native.NativeRecord/x".
                if (!string.IsNullOrEmpty(this.AppName))
                {
                    return this.GetType().FullName + "/" + this.AppName;
                }
                if (!string.IsNullOrEmpty(this.Name))
                {
                    return this.GetType().FullName + "/" + this.Name;                    
                }
                return this.GetType().FullName + "/Default";
            }
        }

        [HiddenOnUIAttribute]
        public bool HasLeaf=> SafeLogical.SaRecordHasLeaf(Handle);

    }
}
