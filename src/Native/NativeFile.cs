/*
 * Native leaf file entry that never expands and reports, on each access, whether the native side
 * marks it as unallocated clusters.
 */
using VALMELOR.Foundation.Logging;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;
using System.Collections.Concurrent;
using VALMELOR.Foundation.IO;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Extensions;

namespace VALMELOR.Logical.Native
{
    public class NativeFile : NativeFileItem, IFile
    {
        [IOIgnore]
        [HiddenOnUI]
        public override bool IsExpandable => false;

        [IOIgnore]
        [HiddenOnUI]
        public bool IsUnallocatedClusters => SafeLogical.SaFileIsUnallocatedClusters(Handle);
    }
}
