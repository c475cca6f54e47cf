/*
 * Gets a root handle for a file from the native SaGetDecompressRoot call and turns it into a
 * managed tree: the entry for the handle is fetched or created, its tree is rebuilt, and it is
 * returned only if it is a NativeDirectory.
 */
using VALMELOR.Logical.Native;

namespace VALMELOR.Logical.Decompress
{
    public static class Decompressor
    {
        private static NativeDirectory? _CreateTree(IntPtr ptr)
        {
            // A zero handle means no root was produced, and null is returned.
            if (ptr == IntPtr.Zero)
                return null;
            var entry = NativeEntryFactory.GetOrCreate(ptr);
            entry.RebuildTree();
            return entry as NativeDirectory;
        }

        public static NativeDirectory? GetDecompressRoot(NativeFile entry, CompoundData cd, ProgressWithCancel prog)
            => _CreateTree(SafeLogical.SaGetDecompressRoot(entry.Handle, cd.Handle, prog.Handle));
    }
}
