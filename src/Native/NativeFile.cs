using VALMELOR.Foundation.Logging;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;
using System.Collections.Concurrent;
using VALMELOR.Foundation.IO;

namespace VALMELOR.Logical.Native
{
}
