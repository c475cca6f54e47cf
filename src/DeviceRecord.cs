namespace VALMELOR.Logical;

/// <summary>
/// A folder record standing for a device or volume, named after it.
/// </summary>
public class DeviceRecord : Record
{
    public DeviceRecord(IAbstractDevice device)
    {
        Name = device.Name;
        IsFolder = true;
        IsDeviceFolder = true;
        EntryType = ENTRYTYPE.ENTRY_TYPE_DEVICE_RECORD;
    }
}
