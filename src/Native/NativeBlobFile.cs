/*
 * Native file holding a blob stream, identified by a native stream id and optionally linked to a
 * source entry.
 */
using VALMELOR.Foundation.Logging;
using VALMELOR.Foundation.Attributes;
using System;

namespace VALMELOR.Logical.Native
{
    public class NativeBlobFile : NativeFile
    {
        public IEntry Source { get; set; }
        [HiddenOnUI]
        public ulong StreamId { 
            get {
                return SafeLogical.SaBlobFileGetStreamId(Handle);
            }
            set {
                SafeLogical.SaBlobFileSetStreamId(Handle, value);
            }
        }

        public override string IconKey => base.IconKey;

        /// <summary>
        /// Private, so instances come only from New, which always supplies a handle.
        /// </summary>
        private NativeBlobFile():base()
        {
        }

        public static NativeBlobFile New()
        {
            // Creates a fresh native blob file; the overload that takes a handle wraps an existing
            // one instead.
            return new NativeBlobFile() { 
                Handle = SafeLogical.SaBlobFileCreate()
            };
        }
        
        public static NativeBlobFile New(IntPtr handle)
        {
            return new NativeBlobFile()
            {
                Handle = handle
            };
        }
    }
}
