/*
 * Builds a record tree of devices and their volumes by handing each volume to a caller-supplied
 * parser. Each child volume of an IDevice gets its own record, which the parser fills and which is
 * attached under the device record only if it gained a leaf. A volume listed directly is parsed
 * straight into its device record. A device record joins root only when it has a leaf, so items
 * that yield nothing leave no trace.
 */
using System.Collections.Generic;

using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical.Extensions
{
    public static class IAbstractDeviceExtensions
    {
        public delegate void VolumeParser(IVolume volume, IAbstractDevice device, DeviceRecord parentDeviceRecord);

        public static void ParseEachVolume(this IList<IAbstractDevice> devices, IRecord root, VolumeParser parser)
        {
            foreach (var d in devices)
            {
                DeviceRecord deviceRecord = new DeviceRecord(d);
                // An item that is neither IDevice nor IVolume gets a record that is created and
                // then dropped, since nothing gives it a leaf.
                IDevice? device = d as IDevice;
                if (device != null)
                {
                    foreach (var c in device.Children)
                    {
                        IVolume? volume = c as IVolume;
                        if (volume != null)
                        {
                            DeviceRecord volumeRecord = new DeviceRecord(volume);
                            // The parser fills the volume's own record, not the device record,
                            // despite the delegate's parameter name.
                            parser(volume, d, volumeRecord);
                            if (volumeRecord.HasLeaf)
                                deviceRecord.AddChild(volumeRecord);
                        }
                    }
                }
                else
                {
                    IVolume? volume = d as IVolume;
                    if (volume != null)
                        parser(volume, d, deviceRecord);
                }

                if (deviceRecord.HasLeaf)
                    root.AddChild(deviceRecord);
            }
        }
    }
}
