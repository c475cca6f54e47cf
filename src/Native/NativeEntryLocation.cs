using System;
using VALMELOR.Foundation;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;
using VALMELOR.Logical.Methods;
namespace VALMELOR.Logical.Native
{
    /// <summary>
    /// Thin wrapper over a native location handle. Dispose does not free the handle.
    /// </summary>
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

        public object Unpack(object param)
        {
            // Anything other than a byte array is ignored. The return value is always null; the
            // bytes are loaded into the existing native handle.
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
