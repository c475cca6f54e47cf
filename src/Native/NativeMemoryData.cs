/*
 * Wraps a native block of bytes held in memory. Data copies the whole block out through Read, and
 * setting Data replaces the native content, creating the native object first when there is no
 * handle yet.
 */
using System;
using VALMELOR.Foundation.Attributes;

namespace VALMELOR.Logical.Native
{
    public class NativeMemoryData : NativeEntry
    {
        public override bool IsExpandable => false;

        public NativeMemoryData()
        {

        }

        public byte[] Data
        {
            get
            {
                // With no handle or a zero length, an empty array is returned without reading;
                // otherwise the array is sized from ItemLength and filled from offset 0.
                if (Handle == IntPtr.Zero || ItemLength == 0)
                {
                    return new byte[0];
                }
                byte[] ret = new byte[ItemLength];
                this.Read(0, ret, (int)ItemLength);
                return ret;
            }
            set
            {
                if (Handle == IntPtr.Zero)
                {
                    SafeLogical.SaEntryDestroy(this.Handle);
                    Handle = SafeLogical.SaMemoryDataCreate(null, 0);
                }
                // A null value is passed with length 0.
                SafeLogical.SaMemoryDataSet(Handle, value, value == null ? 0 : value.Length);
                // Refreshes the length NativeEntry caches, so a later read takes the new size.
                ItemLength = (ulong)(value == null ? 0 : value.Length);
            }
        }
    }
}
