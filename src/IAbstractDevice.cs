/*
 * Describes a storage device as a tree entry that owns child entries and supports file lookup by
 * name or path. It ties the backing media and device metadata to online state, a record of
 * analytics run on it, and its encryption and decryption state.
 */
using System.Collections.Generic;
using VALMELOR.Foundation;
using VALMELOR.Logical.Attributes;


using VALMELOR.Media;

namespace VALMELOR.Logical;

public interface IAbstractDevice : IDiskEntry, IChildList<IEntry>, IFileItemQuery
{
    bool Open();
    void Mount(ProgressWithCancel ctx);

	IMedia Media { get; set; }

    bool IsOnline { get; set; }
    void UpdateOnlineState();

	IDeviceInfo DeviceInfo { get; set; }

	DEVICE_CLASS_TYPE Class { get; }

    string MD5OfFirst521K { get; set; }

    void ReOpenMedia();

    IEnumerable<object> AnalyticsExecuted { get; set; }
    void AddExecutedAnalytic(object ana);

    bool IsDecrypted { get; set; }
    DeviceEncryptType EncryptType { get; }
    DeviceEncryptType OriginEncryptType { get; set; }
}
