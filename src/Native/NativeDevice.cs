/*
 * Whole-device entry: the native device behaviour of NativeAbsDevice, marked as IDevice.
 */
using VALMELOR.Foundation.Logging;
using VALMELOR.Media;
using VALMELOR.Logical.Extensions;
using System.Collections.Concurrent;

namespace VALMELOR.Logical.Native
{
    public class NativeDevice : NativeAbsDevice, IDevice
    {
        public NativeDevice() : base()
        {
        }
    }
}
