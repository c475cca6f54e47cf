/*
 * Tests LVM volume-group scanning on DeviceTests.Disk images, then the shadow-volume and
 * VM-simulation calls on a mounted tar volume, made in the order a caller makes them.
 */
using System.Text;
using VALMELOR.Logical.Native;

namespace VALMELOR.Logical.Tests;

public class VolumeGroupTests
{
    [Fact]
    public void ScanLVM_WrapsLabelledDevice_FailedMountLeavesTree()
    {
        const string id = "0123456789abcdefghijklmnopqrstuv";
        // Two text markers and the 32-character id are written at fixed offsets in a 4096-byte
        // image; a blank disk of the same size is the negative case.
        var bytes = new byte[4096];
        Encoding.ASCII.GetBytes("LABELONE").CopyTo(bytes, 512);
        Encoding.ASCII.GetBytes("LVM2 001").CopyTo(bytes, 536);
        Encoding.ASCII.GetBytes(id).CopyTo(bytes, 544);
        using var img = new DeviceTests.Disk(bytes);
        using var plain = new DeviceTests.Disk(new byte[4096]);

        // The scan returns a native handle that GetOrCreate wraps; its UUID reads back the id and
        // its length is the whole image.
        var vg = Assert.IsType<NativeVolumeGroup>(NativeEntryFactory.GetOrCreate(img.Root.ScanLVMVolumeGroup()));
        Assert.Equal(id, vg.UUID);
        Assert.Equal(4096UL, vg.ItemPhysicalLength);
        // The child is added only on the native side, so ChildrenCount stays 0 unless the managed
        // tree is rebuilt.
        SafeLogical.SaEntryAddChild(vg.Handle, SafeLogical.SaFileItemCreateByClassType((int)FILE_CLASS_TYPE.DIRECTORY));
        Assert.False(vg.Mount());
        Assert.Equal(0, vg.ChildrenCount); // no rebuild after a failed mount
        // A disk without the markers gives no handle.
        Assert.Equal(IntPtr.Zero, plain.Root.ScanLVMVolumeGroup());
    }

    [Fact]
    public void ShadowVolume_And_VmSimulation_AsACallerDoes()
    {
        using var img = new DeviceTests.Disk(DeviceTests.Disk.Tar());
        var vol = img.Mount();
        // A freshly mounted tar volume has no snapshots, and asking for index 0 gives null.
        Assert.Equal(0, ShadowVolume.SaSnapshotListCount(vol.Handle));
        Assert.Null(ShadowVolume.SaSnapshotInfoByIndex(vol.Handle, 0));

        var c = SafeVmSimulation.SaTagCaseInfo();
        Assert.NotEqual(IntPtr.Zero, c);
        // Each setter returns the same case-info handle it was given.
        Assert.Equal(c, SafeVmSimulation.SaTagCaseInfoCaseName(c, "case"));
        Assert.Equal(c, SafeVmSimulation.SaTagCaseInfoCaseNo(c, "no. 1"));
        Assert.Equal(c, SafeVmSimulation.SaTagCaseInfoCaseType(c, "type"));
        Assert.Equal(c, SafeVmSimulation.SaTagCaseInfoCaseExaminer(c, "examiner"));
        Assert.Equal(c, SafeVmSimulation.SaTagCaseInfoCaseObjectName(c, "object"));
        var devs = img.Root.GetNativeAbsDeviceList();
        Assert.Equal(c, SafeVmSimulation.SaTagCaseInfoAbstractDevs(c, devs));
        SafeVmSimulation.SaStartSafeVMSimulation(c);
        Assert.Equal(SimulationStatus.UNINSTALL, SafeVmSimulation.SaSafeVMSimulationCheck(devs));
        // The device list from GetNativeAbsDeviceList is destroyed here once the simulation calls
        // are done with it.
        SafeLogical.SaEntryListDestroy(devs);
    }
}
