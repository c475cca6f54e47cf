using VALMELOR.Logical.Native;

namespace VALMELOR.Logical
{
    /// <summary>
    /// A file of streams kept by the engine: unpacked and extracted contents are written into it
    /// and read back by blob files through its reader.
    /// </summary>
    public class CompoundData
    {
        public IntPtr Handle { get; }
        public CompoundDataReader? Reader { get; }
        public CompoundDataWriter? Writer { get; }

        public CompoundData(string path)
        {
            Handle = SafeLogical.SaCompoundDataCreate(path);
            Reader = new CompoundDataReader(SafeLogical.SaCompounDataGetReader(Handle));
            Writer = new CompoundDataWriter(SafeLogical.SaCompounDataGetWriter(Handle));
        }
    }

    public class CompoundDataReader
    {
        public IntPtr Handle { get; }

        public CompoundDataReader(IntPtr handle)
        {
            Handle = handle;
        }
    }

    public class CompoundDataWriter
    {
        public IntPtr Handle { get; }

        public CompoundDataWriter(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// Appends the bytes as a new stream and returns its id.
        /// </summary>
        public unsafe ulong WriteStream(byte[] data)
        {
            fixed (byte* p = data)
            {
                return SafeLogical.SaCompoundDataWriteStream(Handle, p, data.Length);
            }
        }
    }
}
