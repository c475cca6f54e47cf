// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

using System.Runtime.InteropServices;

namespace VALMELOR.Foundation.Marshalers
{
    /// <summary>
    /// Passes a string to native code as a null-terminated UTF-16 string; the copy is freed after
    /// the call. A null string becomes a null pointer.
    /// </summary>
    public sealed class StringToNativeUTF16 : ICustomMarshaler
    {
        private static readonly StringToNativeUTF16 Instance = new StringToNativeUTF16();

        /// <summary>Returns the marshaler; called by the runtime.</summary>
        public static ICustomMarshaler GetInstance(string cookie) => Instance;

        /// <inheritdoc/>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return Marshal.StringToHGlobalUni((string?)managedObj);
        }

        /// <inheritdoc/>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return Marshal.PtrToStringUni(pNativeData)!;
        }

        /// <inheritdoc/>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <inheritdoc/>
        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <inheritdoc/>
        public int GetNativeDataSize() => -1;
    }

    /// <summary>
    /// Turns a null-terminated UTF-16 string returned by native code into a string. The native side
    /// keeps ownership of that memory, so nothing is freed. A null pointer becomes null.
    /// </summary>
    public sealed class NativeUTF16ToString : ICustomMarshaler
    {
        private static readonly NativeUTF16ToString Instance = new NativeUTF16ToString();

        /// <summary>Returns the marshaler; called by the runtime.</summary>
        public static ICustomMarshaler GetInstance(string cookie) => Instance;

        /// <inheritdoc/>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            throw new NotSupportedException("NativeUTF16ToString only marshals from native to managed.");
        }

        /// <inheritdoc/>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // The runtime passes a null result on as null.
            return Marshal.PtrToStringUni(pNativeData)!;
        }

        /// <inheritdoc/>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // The native side owns the string.
        }

        /// <inheritdoc/>
        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <inheritdoc/>
        public int GetNativeDataSize() => -1;
    }

    /// <summary>
    /// Passes a list of strings to native code as an array of pointers to null-terminated UTF-16
    /// strings; the array and the strings are freed after the call. A null list becomes a null
    /// pointer and a null string a null element.
    /// </summary>
    /// <remarks>
    /// The element count is stored in the pointer-sized slot just before the array, so that the
    /// clean-up knows how many strings to free.
    /// </remarks>
    public sealed class StringListToNativeUTF16Array : ICustomMarshaler
    {
        private static readonly StringListToNativeUTF16Array Instance = new StringListToNativeUTF16Array();

        /// <summary>Returns the marshaler; called by the runtime.</summary>
        public static ICustomMarshaler GetInstance(string cookie) => Instance;

        /// <inheritdoc/>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
                return IntPtr.Zero;

            var list = (IList<string>)managedObj;
            var block = Marshal.AllocHGlobal((list.Count + 1) * IntPtr.Size);
            Marshal.WriteIntPtr(block, 0, list.Count);
            var array = block + IntPtr.Size;
            for (int i = 0; i < list.Count; i++)
                Marshal.WriteIntPtr(array, i * IntPtr.Size, Marshal.StringToHGlobalUni(list[i]));
            return array;
        }

        /// <inheritdoc/>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException("StringListToNativeUTF16Array only marshals from managed to native.");
        }

        /// <inheritdoc/>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return;

            var block = pNativeData - IntPtr.Size;
            int count = (int)Marshal.ReadIntPtr(block);
            for (int i = 0; i < count; i++)
                Marshal.FreeHGlobal(Marshal.ReadIntPtr(pNativeData, i * IntPtr.Size));
            Marshal.FreeHGlobal(block);
        }

        /// <inheritdoc/>
        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <inheritdoc/>
        public int GetNativeDataSize() => -1;
    }

    /// <summary>
    /// Passes a list of pointers to native code as a native array of pointers, freed after the
    /// call. A null list becomes a null pointer.
    /// </summary>
    public sealed class IntPtrListToNativeArray : ICustomMarshaler
    {
        private static readonly IntPtrListToNativeArray Instance = new IntPtrListToNativeArray();

        /// <summary>Returns the marshaler; called by the runtime.</summary>
        public static ICustomMarshaler GetInstance(string cookie) => Instance;

        /// <inheritdoc/>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
                return IntPtr.Zero;

            var items = ((IList<nint>)managedObj).ToArray();
            // At least one byte, so that an empty list still gets a real pointer.
            var array = Marshal.AllocHGlobal(Math.Max(1, items.Length * IntPtr.Size));
            Marshal.Copy(items, 0, array, items.Length);
            return array;
        }

        /// <inheritdoc/>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException("IntPtrListToNativeArray only marshals from managed to native.");
        }

        /// <inheritdoc/>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <inheritdoc/>
        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <inheritdoc/>
        public int GetNativeDataSize() => -1;
    }

    /// <summary>
    /// Passes a byte array to native code as a native copy, freed after the call. A null array
    /// becomes a null pointer.
    /// </summary>
    public sealed class ByteArrayToNative : ICustomMarshaler
    {
        private static readonly ByteArrayToNative Instance = new ByteArrayToNative();

        /// <summary>Returns the marshaler; called by the runtime.</summary>
        public static ICustomMarshaler GetInstance(string cookie) => Instance;

        /// <inheritdoc/>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
                return IntPtr.Zero;

            var bytes = (byte[])managedObj;
            // At least one byte, so that an empty array still gets a real pointer.
            var copy = Marshal.AllocHGlobal(Math.Max(1, bytes.Length));
            Marshal.Copy(bytes, 0, copy, bytes.Length);
            return copy;
        }

        /// <inheritdoc/>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException("ByteArrayToNative only marshals from managed to native.");
        }

        /// <inheritdoc/>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <inheritdoc/>
        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <inheritdoc/>
        public int GetNativeDataSize() => -1;
    }
}
