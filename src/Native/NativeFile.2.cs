using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Foundation.Extensions;
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical.Native
{
    /// <summary>
    /// A leaf file item; it never has children.
    /// </summary>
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
