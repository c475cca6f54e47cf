/*
 * Holds the metadata of an acquired device image. This covers the source path and image file list,
 * naming and description, sector geometry and range, total size, serial number, media and
 * partition type, and flags describing how the image was sourced.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using VALMELOR.Media;

namespace VALMELOR.Logical;

public interface IDeviceInfo : IData
{
    //设备镜像路径，不能是目录,可以是分卷
    string DevicePath { get; set; }
    IList<string> ImageFiles { get; }
    bool IsSplited { get; set; }
    string DeviceName { get; set; }
    string Manufacture { get; set; }
    string Description { get; set; }
    uint BytesPerSector { get; set; }
    ulong SectorCount { get; set; }
    ulong BeginSector { get; set; }
    ulong EndSector { get; set; }
    ulong DeviceSize { get; set; }
    string SerialNumber { get; set; }
    CPMediaType MediaType { get; set; }
    CPPartitionType PartitionType { get; set; }

    bool IsIgnoreFs { get; set; }
    bool ImageFromLocalFS { get; set; }

    bool IsEmbeded { get; set; }
}
