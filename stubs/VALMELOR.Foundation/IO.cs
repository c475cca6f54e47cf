// Part of a stand-in for the maker's VALMELOR.Foundation library, which cannot be had: only the
// members that VALMELOR.Logical uses, written from how it calls them.

namespace VALMELOR.Foundation.IO
{
    /// <summary>
    /// Data that can be read at any offset.
    /// </summary>
    public interface IRandomAccess
    {
        /// <summary>
        /// Reads up to <paramref name="len"/> bytes starting at <paramref name="offset"/> into
        /// <paramref name="buf"/> and returns the number of bytes read.
        /// </summary>
        int Read(ulong offset, byte[] buf, int len);

        /// <summary>
        /// Reads up to <paramref name="len"/> bytes starting at <paramref name="offset"/> into the
        /// memory at <paramref name="buf"/> and returns the number of bytes read.
        /// </summary>
        unsafe int Read(ulong offset, byte* buf, int len);
    }
}
