/*
 * Native directory entry that can expand into children and be attached under another entry, with a
 * native link made when that parent is also a native directory.
 */
using VALMELOR.Foundation.Logging;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;
using System.Collections.Concurrent;

namespace VALMELOR.Logical.Native
{
    public class NativeDirectory : NativeFileItem, IDirectory
    {
        [IOIgnore]
        [HiddenOnUI]
        public override bool IsExpandable { get { return true; } }

        [IOIgnore]
        [HiddenOnUI]
        public string MimeOriginalName { get; set; }

        [IOIgnore]
        [HiddenOnUI]
        public string DeleteStatus { get; set; }

        private IEntry _attachTo = null;

        [HiddenOnUI]
        public IEntry AttachTo {
            get
            {
                return _attachTo;
            }
            set
            {
                // Null is ignored and the previous parent is kept. A non-native parent is only
                // recorded, with no native child link. Setting the property again adds another
                // native link without removing the earlier one.
                if (value != null)
                {
                    _attachTo = value;
                    var dir = _attachTo as NativeDirectory;
                    if (dir != null)
                    {
                        SafeLogical.SaEntryAddChild(dir.Handle, Handle);
                    }
                }
            }
        }
    }
}
