/*
 * Adapts a native device-info record to IDeviceInfo, so device code can read and change its paths,
 * images, geometry, serial number and media type. A wrapper either adopts an existing handle or
 * creates a new native record. Each property call goes to the native side, so values reflect the
 * current native state. NativeAbsDevice reads the media type, serial number, size, path and images
 * from here to decide whether a device is online.
 */
using VALMELOR.Foundation.Logging;
using System;
using System.Collections.Generic;
using VALMELOR.Media;
using VALMELOR.Logical.Attributes;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Foundation;

namespace VALMELOR.Logical.Native
{
    /// <summary>
    /// Device description whose properties, apart from ID, Own and IsEmbeded, are read and written
    /// straight through the native handle.
    /// </summary>
    public class NativeDeviceInfo : IDeviceInfo, IData, NativeObject, IDisposable
    {
        private IntPtr _handle;
        [HiddenOnUI]
        public Int32 ID { get; set; } = IdGen.NextID();

        [IOIgnore]
        public IOState IOState { get; set; } = IOState.NEW;
        /// <summary>
        /// Wraps an existing native record; the handle is not checked, so IntPtr.Zero is accepted.
        /// </summary>
        public NativeDeviceInfo(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// Creates a new native record for this wrapper.
        /// </summary>
        public NativeDeviceInfo()
        {
            Handle = SafeLogical.SaDeviceInfo2Create();
        }

        /// <summary>
        /// Plain field access with no checks; replacing the handle points every property at the new
        /// record.
        /// </summary>
        [IOIgnore]
        public IntPtr Handle
        {
            get
            {
                return _handle;
            }
            set
            {
                _handle = value;
            }
        }

        public string DevicePath
        {
            get { return SafeLogical.SaDeviceInfo2GetDevicePath(Handle); }
            set { SafeLogical.SaDeviceInfo2SetDevicePath(Handle, value); }
        }

        /// <summary>
        /// A copy of the native image list, read on each access.
        /// </summary>
        public IList<string> ImageFiles
        {
            get
            {
                var list = SafeLogical.SaDeviceInfo2GetImages(Handle);
                // Callers that read Count and then loop, as UpdateOnlineState does, trigger two
                // full native reads.
                return Enumerable.Range(0, SafeLogical.U16StrListCount(list)).Select(i => SafeLogical.U16StrListAt(list, i)).ToList();
            }
        }

        public bool IsSplited
        {
            get { return SafeLogical.SaDeviceInfo2IsSplited(Handle); }
            set { SafeLogical.SaDeviceInfo2SetIsSplited(Handle, value); }
        }

        public string DeviceName
        {
            get { return SafeLogical.SaDeviceInfo2GetDeviceName(Handle); }
            set { SafeLogical.SaDeviceInfo2SetDeviceName(Handle, value); }
        }

        public string Manufacture
        {
            get { return SafeLogical.SaDeviceInfo2GetManufacturer(Handle); }
            set { SafeLogical.SaDeviceInfo2SetManufacturer(Handle, value); }
        }

        public string Description
        {
            get { return SafeLogical.SaDeviceInfo2GetDesc(Handle); }
            set { SafeLogical.SaDeviceInfo2SetDesc(Handle, value); }
        }

        public uint BytesPerSector
        {
            get { return SafeLogical.SaDeviceInfo2GetBytesPerSector(Handle); }
            set { SafeLogical.SaDeviceInfo2SetBytesPerSector(Handle, value); }
        }

        public UInt64 SectorCount
        {
            get { return SafeLogical.SaDeviceInfo2GetSectorCount(Handle); }
            set { SafeLogical.SaDeviceInfo2SetSectorCount(Handle, value); }
        }

        public UInt64 BeginSector
        {
            get { return SafeLogical.SaDeviceInfo2GetBeginSector(Handle); }
            set { SafeLogical.SaDeviceInfo2SetBeginSector(Handle, value); }
        }

        public UInt64 EndSector
        {
            get { return SafeLogical.SaDeviceInfo2GetEndSector(Handle); }
            set { SafeLogical.SaDeviceInfo2SetEndSector(Handle, value); }
        }

        /// <summary>
        /// Compared with enumerated disks, together with the serial number or the device path, when
        /// NativeAbsDevice checks whether a device is online.
        /// </summary>
        public UInt64 DeviceSize
        {
            get { return SafeLogical.SaDeviceInfo2GetDeviceSize(Handle); }
            set { SafeLogical.SaDeviceInfo2SetDeviceSize(Handle, value); }
        }

        public string SerialNumber
        {
            get { return SafeLogical.SaDeviceInfo2GetDeviceSerialNumber(Handle); }
            set { SafeLogical.SaDeviceInfo2SetDeviceSerialNumber(Handle, value); }
        }

        /// <summary>
        /// Selects which matching rule UpdateOnlineState applies: physical media or local file
        /// indicator.
        /// </summary>
        public CPMediaType MediaType
        {
            get { return SafeLogical.SaDeviceInfo2GetMediaType(Handle); }
            set { SafeLogical.SaDeviceInfo2SetMediaType(Handle, value); }
        }

        public CPPartitionType PartitionType
        {
            get { return SafeLogical.SaDeviceInfo2GetPartitionType(Handle); }
            set { SafeLogical.SaDeviceInfo2SetPartitionType(Handle, value); }
        }

        public bool IsIgnoreFs
        {
            get { return SafeLogical.SaDeviceInfo2GetIsIngoreFs(Handle); }
            set { SafeLogical.SaDeviceInfo2SetIsIngoreFs(Handle, value); }
        }

        public bool ImageFromLocalFS
        {
            get { return SafeLogical.SaDeviceInfo2IsFromLocalFs(Handle); }
            set { SafeLogical.SaDeviceInfo2SetIsFromLocalFs(Handle, value); }
        }
        /// <summary>
        /// Own and IsEmbeded live only in this managed object and are not passed to the native
        /// record; an embedded device is always reported online.
        /// </summary>
        [IOIgnore]
        public bool Own { 
            get;set;
        }

        public bool IsEmbeded { 
            get;set;
        }

        /// <summary>
        /// Dispose neither frees nor clears the native handle.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
