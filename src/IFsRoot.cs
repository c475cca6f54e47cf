/*
 * Root entry that accepts devices, enumerates volumes, exposes a native device-list handle and
 * supports file lookups.
 */
using System;
using System.Collections.Generic;

namespace VALMELOR.Logical;

public interface IFsRoot : IEntry, IFileItemQuery
{
    nint GetNativeAbsDeviceList();
    void AddDevice(IAbstractDevice device);
    IEnumerable<IVolume> GetVolumes();
}
