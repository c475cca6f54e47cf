/*
 * Adds on-disk details to a native entry: its sector range, its physical length, file hashes and a
 * source entry. Location and lengths are read from the native object behind Handle. The three
 * hashes live only in managed fields, and setting one marks the entry modified and raises a
 * property change so listeners can follow.
 */
using Newtonsoft.Json;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;
namespace VALMELOR.Logical.Native
{
    public abstract class NativeDiskEntry : NativeEntry, IDiskEntry
    {

        /// <summary>
        /// Null until EntryLocation is first read, which then wraps the native location of Handle.
        /// The setter can put any wrapper here, including null, and null makes the next read wrap
        /// the native location again.
        /// </summary>
        private NativeEntryLocation _location = null;
        [LoadInPlace]
        [HiddenOnUI]
        public NativeEntryLocation EntryLocation
        {
            get
            {
                if (_location == null)
                {
                    _location = new NativeEntryLocation()
                    {
                        Handle = SafeLogical.SaDiskEntryGetEntryLocation(Handle),
                    };
                }
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        [Offset]
        public ulong BeginSector
        {
            get
            {
                // BeginSector and EndSector ask the native location of Handle on every call and do
                // not go through the EntryLocation wrapper, so assigning EntryLocation leaves them
                // unchanged.
                return SafeLogical.SaEntryLocationGetBeginSector(SafeLogical.SaDiskEntryGetEntryLocation(Handle));
            }
        }

        [Offset]
        public ulong EndSector
        {
            get
            {
                return SafeLogical.SaEntryLocationGetEndSector(SafeLogical.SaDiskEntryGetEntryLocation(Handle));
            }
        }

        [PropOrder(1)]
        [InByteUnit]
        public ulong ItemPhysicalLength
        {
            get { return SafeLogical.SaEntryGetItemPhysicalLength(Handle); }

        }

        /// <summary>
        /// MD5, SHA256 and SHA1 are held here only and are never passed to native code; each setter
        /// stores the array exactly as given.
        /// </summary>
        private byte[] _md5;
        [PropOrder(2)]
        public byte[] MD5
        {
            get
            {
                return _md5;
            }
            set
            {
                this._md5 = value;
                this.SetModified();
                OnPropertyChanged("MD5");
            }
        }

        private byte[] _sha256;
        [PropOrder(3)]
        public byte[] SHA256
        {
            get
            {
                return _sha256;
            }
            set
            {
                this._sha256 = value;
                this.SetModified();
                OnPropertyChanged("SHA256");
            }
        }


        private byte[] _sha1;
        [PropOrder(4)]
        public byte[] SHA1
        {
            get
            {
                return _sha1;
            }
            set
            {
                this._sha1 = value;
                this.SetModified();
                OnPropertyChanged("SHA1");
            }
        }

        private IDiskEntry _src;
        [HiddenOnUI]
        public IDiskEntry SrcFile
        {
            // Only a source that is a NativeObject is linked on the native side; any other
            // IDiskEntry is kept in the managed field alone.
            get
            {
                return this._src;
            }
            set
            {
                this._src = value;
                if (_src is NativeObject native)
                {
                    SafeLogical.SaDiskEntrySetSrcFile(Handle, native.Handle);
                }
            }
        }

        protected NativeDiskEntry() : base()
        {

        }
    }
}
