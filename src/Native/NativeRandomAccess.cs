/*
 * Holds a native handle that it owns by default; its private constructor stops creation from
 * outside the class.
 */
using System;

namespace VALMELOR.Logical.Native
{
    public class NativeRandomAccess : VALMELOR.Foundation.NativeObject
    {
        public IntPtr Handle { get; set; } = IntPtr.Zero;
        public bool Own { get; set; } = true;

        private NativeRandomAccess()
        {

        }
    }
}
