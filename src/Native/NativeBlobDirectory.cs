/*
 * Native directory type for blob content, adding no behaviour to NativeDirectory.
 */
using VALMELOR.Foundation.Logging;

namespace VALMELOR.Logical.Native
{
    public class NativeBlobDirectory : NativeDirectory
    {
        public override string IconKey => base.IconKey;
        public NativeBlobDirectory() : base()
        {

        }
    }
}
