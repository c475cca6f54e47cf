/*
 * Wraps a native entry location, exposing its begin and end sectors and converting it to and from
 * a byte array for storage. Pack and Unpack both work on the native object behind Handle.
 */
using System;
using VALMELOR.Foundation;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;
namespace VALMELOR.Logical.Native
{
    public class NativeEntryLocation : NativeObject, IParcleable
    {
        [IOIgnore]
        public IntPtr Handle { get; set; } = IntPtr.Zero;
        [IOIgnore]
        public bool Own { get; set; } = false;
        public void Dispose()
        {

        }

        public ulong BeginSector
        {
            get
            {
                return SafeLogical.SaEntryLocationGetBeginSector(Handle);
            }
        }

        public ulong EndSector
        {
            get
            {
                return SafeLogical.SaEntryLocationGetEndSector(Handle);
            }
        }

        public object Pack()
        {
            // The native call reports the buffer size through size. The bytes are copied into a
            // managed array and the native buffer is then freed. If no buffer comes back, a
            // zero-filled array of the reported size is returned.
            int size = 0;
            var buf = SafeLogical.SaEntryLocationGetBytes(Handle, ref size);
            var ba = new byte[size];
            if (buf != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.Copy(buf, ba, 0, size);
                SafeLogical.SaByteArrayDestroy(buf);
            }
            return ba;
        }

        public object Unpack(object param)
        {
            // Any argument that is not a byte array is ignored, and the result is always null.
            var ba = param as byte[];
            if(ba!= null)
            {
                unsafe
                {
                    fixed (byte* pt = ba)
                    {
                        SafeLogical.SaEntryLocationFromBytes(Handle, pt, ba.Length);
                    }
                }
            }
            return null;
        }
    }
}
