/*
 * Exercises the native-backed device, volume, directory and record wrappers. A Disk writes bytes
 * to a temp image, opens it as a device through SafeLogical and the entry factory, and adds it to
 * its own root, so each test gets a separate device to mount or inspect. Most checks write through
 * one wrapper and read back through a second, uncached wrapper of the same handle (Fresh, or
 * GetOrCreate with cached false). That shows the value reached the native object and not only the
 * managed one. Helpers make bare native entries by class type and list child handles for
 * comparison.
 */
using System.Formats.Tar;
using System.Reflection;
using System.Text;
using VALMELOR.Logical.Native;
using VALMELOR.Media;

namespace VALMELOR.Logical.Tests;

public class DeviceTests
{
    /// <summary>A temp image file, its device made as a caller does and added to a root; Dispose deletes the file.</summary>
    internal sealed class Disk : IDisposable
    {
        /// <summary>
        /// GetTempFileName already creates an empty file, so the path exists before the constructor
        /// writes the image bytes into it.
        /// </summary>
        public readonly string Path = System.IO.Path.GetTempFileName();
        public readonly NativeFSRoot Root = NativeFSRoot.New();
        public readonly NativeDevice Device;

        public Disk(byte[] bytes)
        {
            File.WriteAllBytes(Path, bytes);
            Device = Create(Path);
            Root.AddDevice(Device);
        }

        /// <summary>
        /// The factory wraps the raw device handle, and the cast throws if it is not a device.
        /// Several paths make one device spanning those images in the given order, as
        /// DeviceInfo_FromTwoImages checks.
        /// </summary>
        public static NativeDevice Create(params string[] paths) => (NativeDevice)NativeEntryFactory.GetOrCreate(
            SafeLogical.SaDeviceCreateByImageFiles(paths.ToList(), paths.Length, 0, "name", false))!;

        /// <summary>A tar holding one file, "a.txt".</summary>
        public static byte[] Tar()
        {
            var tar = new MemoryStream();
            // leaveOpen is true and the writer is disposed before ToArray, so the end-of-archive
            // records written on dispose are part of the returned bytes.
            using (var w = new TarWriter(tar, TarEntryFormat.Ustar, true))
                w.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "a.txt") { DataStream = new MemoryStream(new byte[] { 1 }) });
            return tar.ToArray();
        }

        /// <summary>Mounts the device as a caller does and returns its one volume.</summary>
        public NativeVolume Mount()
        {
            using var prog = new ProgressWithCancel();
            Device.Mount(prog);
            // Single throws unless the mount produced exactly one child, so an image that yields
            // no volume, or several, fails here.
            return (NativeVolume)Device.Children.Single();
        }

        public void Dispose() => File.Delete(Path);
    }

    /// <summary>
    /// The enum goes to native as an int; callers cast the returned wrapper to the class they
    /// expect for that type.
    /// </summary>
    static NativeEntry New(FILE_CLASS_TYPE t) => NativeEntryFactory.GetOrCreate(SafeLogical.SaFileItemCreateByClassType((int)t))!;

    /// <summary>A new uncached wrapper of e's handle, its tree read from native.</summary>
    static NativeEntry Fresh(NativeEntry e)
    {
        // cached false builds a new wrapper instead of returning the one the factory holds. Its
        // children then come only from what native reports, not from the managed list of the
        // wrapper being checked.
        var c = NativeEntryFactory.GetOrCreate(e.Handle, false)!;
        c.RebuildTree(false);
        return c;
    }

    /// <summary>
    /// Comparing handles instead of wrappers lets a fresh wrapper's children match the original's;
    /// the cast throws if any child is not a native entry.
    /// </summary>
    static IntPtr[] Handles(IEntry e) => e.Children.Cast<NativeEntry>().Select(c => c.Handle).ToArray();

    /// <summary>
    /// A proxy whose every member returns null: an IDeviceInfo with no native object behind it,
    /// which the device's DeviceInfo setter refuses.
    /// </summary>
    public class NotNativeInfo : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? m, object?[]? args) => null;
    }

    sealed class DevRecord : NativeRecord
    {
        /// <summary>
        /// Each DevRecord gets a new native device record as its handle, so its fields and tree
        /// live in native.
        /// </summary>
        public DevRecord() { Handle = SafeLogical.SaDeviceRecordCreate(); }
    }

    [Fact]
    public void DeviceInfo_FromTwoImages_ReadsBack_FlagsStayApart()
    {
        using var a = new Disk(new byte[1024]);
        using var b = new Disk(new byte[512]);
        // Images of 1024 and 512 bytes make one device. The first path is its device path, both
        // paths are kept in order, it counts as split, and its size is 1024 + 512 = 1536.
        var info = Disk.Create(a.Path, b.Path).DeviceInfo;

        Assert.Equal(a.Path, info.DevicePath);
        Assert.Equal(new[] { a.Path, b.Path }, info.ImageFiles);
        Assert.True(info.IsSplited);
        Assert.Equal(1536UL, info.DeviceSize);
        // Each flag is set while the other holds a different value, so if the two shared storage,
        // IsIgnoreFs would turn true early or read false at the end.
        info.ImageFromLocalFS = true;
        Assert.False(info.IsIgnoreFs);
        info.IsIgnoreFs = true;
        info.ImageFromLocalFS = false;
        Assert.True(info.IsIgnoreFs);
    }

    [Fact]
    public void Device_Online_Media_InfoSetter_Description()
    {
        using var img = new Disk(new byte[1024]);
        var d = img.Device;
        d.IsOnline = false;
        // Open brings IsOnline back to true even after it was cleared by hand.
        Assert.True(d.Open());
        Assert.True(d.IsOnline);
        d.UpdateOnlineState();
        Assert.True(d.IsOnline);
        d.ReOpenMedia();
        var media = Assert.IsType<FileMedia>(d.Media);
        Assert.Equal(new[] { img.Path }, media.Files);
        // The media is rebuilt from the image files and handed to the device, which is why its Own
        // flag reads false.
        Assert.False(media.Own); // the device took it over
        // UpdateOnlineState checks the image again: it reads false once the file is gone and true
        // once a file is back at the same path.
        File.Delete(img.Path);
        d.UpdateOnlineState();
        Assert.False(d.IsOnline);
        File.WriteAllBytes(img.Path, new byte[1024]); // the image is back
        d.UpdateOnlineState();
        Assert.True(d.IsOnline);

        // The setter only accepts native device infos; the proxy info throws
        // NotImplementedException.
        Assert.Throws<NotImplementedException>(() => d.DeviceInfo = DispatchProxy.Create<IDeviceInfo, NotNativeInfo>());
        var info = new NativeDeviceInfo { Description = "desc" };
        d.DeviceInfo = info;
        Assert.Equal("desc", d.DeviceDescription);
        // Read through an uncached wrapper, the description proves the info was stored on the
        // native device.
        Assert.Equal("desc", ((NativeDevice)NativeEntryFactory.GetOrCreate(d.Handle, false)!).DeviceInfo.Description);
        d.ReOpenMedia(); // no image files: opened from the native info
        Assert.Equal(info.Handle, ((FileMedia)d.Media).DeviceInfo);
    }

    [Fact]
    public void EncryptType_And_IconKey()
    {
        var bytes = new byte[512];
        // The ASCII marker written at offset 3 of the first 512 bytes is what makes the device
        // report BitLocker and name its icon as locked.
        Encoding.ASCII.GetBytes("-FVE-FS-").CopyTo(bytes, 3);
        using var locked = new Disk(bytes);
        using var plain = new Disk(new byte[512]);
        Assert.Equal(DeviceEncryptType.BitLocker, locked.Device.EncryptType);
        Assert.Equal("BitLocker.locked", locked.Device.IconKey);

        var d = plain.Device;
        Assert.Equal(DeviceEncryptType.None, d.EncryptType);
        // OriginEncryptType alone leaves the icon key as the class's full name; only after
        // IsDecrypted is set does it become the unlocked key.
        d.OriginEncryptType = DeviceEncryptType.BitLocker;
        Assert.Equal(typeof(NativeDevice).FullName, d.IconKey); // not decrypted yet
        d.IsDecrypted = true;
        Assert.Equal("BitLocker.unlocked", d.IconKey);
    }

    [Fact]
    public void MemoryData_SetThenRead()
    {
        // A new memory data object reads back empty. Later sets replace the bytes but keep the
        // same native handle.
        Assert.Empty(new NativeMemoryData().Data);
        var m = new NativeMemoryData { Data = new byte[] { 1, 2, 3 } };
        var h = m.Handle;
        Assert.Equal(new byte[] { 1, 2, 3 }, m.Data);
        m.Data = new byte[] { 4, 5 };
        Assert.Equal(h, m.Handle);
        Assert.Equal(new byte[] { 4, 5 }, m.Data);
    }

    [Fact]
    public void EntryLocation_PackIntoAnother_GivesSameSectors()
    {
        using var img = new Disk(new byte[4096]);
        var d = img.Device;
        // 4096 bytes are 8 sectors of 512, so the device spans sectors 0 through 7, with the end
        // inclusive.
        Assert.Equal((0UL, 7UL), (d.BeginSector, d.EndSector));
        var dir = (NativeDirectory)New(FILE_CLASS_TYPE.DIRECTORY);
        // Unpack of the device's packed location returns null, and the directory then reports the
        // same sector range as the device.
        Assert.Null(dir.EntryLocation.Unpack(d.EntryLocation.Pack()));
        Assert.Equal((0UL, 7UL), (dir.BeginSector, dir.EndSector));
    }

    [Fact]
    public void NativeTree_FollowsManagedChanges()
    {
        var d = (NativeDirectory)New(FILE_CLASS_TYPE.DIRECTORY);
        var s = (NativeDirectory)New(FILE_CLASS_TYPE.DIRECTORY);
        var f = New(FILE_CLASS_TYPE.FILE);
        // AddChild changes the managed tree; RebuildNativeTree pushes both levels to native so
        // that a fresh wrapper sees them.
        d.AddChild(s);
        s.AddChild(f);
        d.RebuildNativeTree();
        var copy = Fresh(d);
        Assert.Equal(new[] { s.Handle }, Handles(copy));
        Assert.Equal(new[] { f.Handle }, Handles(copy.GetChildAt(0)));

        // No rebuild follows RemoveChild, so removal reaches the native tree at once.
        d.RemoveChild(s);
        Assert.Empty(Handles(Fresh(d)));
        var x = (NativeDirectory)New(FILE_CLASS_TYPE.DIRECTORY);
        // Setting AttachTo makes x a child of d, natively too; a later null leaves it attached to
        // d.
        x.AttachTo = d;
        x.AttachTo = null!; // ignored
        Assert.Same(d, x.AttachTo);
        Assert.Equal(new[] { x.Handle }, Handles(Fresh(d)));

        using var img = new Disk(Disk.Tar());
        var vol = img.Mount();
        // Assigning the root directory reparents s to the mounted volume and adds it to the
        // volume's native children.
        vol.RootDirectory = s;
        Assert.Same(vol, s.Parent);
        Assert.Contains(s.Handle, Handles(Fresh(vol)));
    }

    [Fact]
    public void ApfsVolumeDirectory_Keys_State_Icon()
    {
        var a = Assert.IsType<ApfsVolumeDirectory>(New(FILE_CLASS_TYPE.APFS_VOLUMN_DIRECTORY));
        // Defaults before any set: unlocked is true and the object id is ulong.MaxValue.
        Assert.True(a.IsUnlocked); // never set
        Assert.Equal(ulong.MaxValue, a.Oid);
        var key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        a.Password = "pw";
        a.UnlockKey32 = key;
        a.Oid = 42;
        a.IsUnlocked = false;
        // The uncached wrapper reads the password, object id, unlock flag and 32-byte key back
        // from native.
        var b = (ApfsVolumeDirectory)NativeEntryFactory.GetOrCreate(a.Handle, false)!;
        Assert.Equal(("pw", 42UL, false), (b.Password, b.Oid, b.IsUnlocked));
        Assert.Equal(key, b.UnlockKey32);

        a.EncryptedState = ENCRYPT_TYPE.ENCRYPT_YES;
        // The icon key follows the state. Encrypted with no children reads locked, and encrypted
        // with a child reads unlocked. After AfterFsLoaded clears the encryption state it reads
        // plain.
        Assert.Equal("ApfsVolume.locked", a.IconKey);
        a.AddChild(New(FILE_CLASS_TYPE.FILE));
        Assert.Equal("ApfsVolume.unlocked", a.IconKey);
        a.AfterFsLoaded();
        Assert.Equal(ENCRYPT_TYPE.ENCRYPT_NO, a.EncryptedState);
        Assert.Equal("ApfsVolume.plain", a.IconKey);
    }

    [Fact]
    public void NativeRecord_Fields_IconKey_HasLeaf()
    {
        var r = new DevRecord { IsFolder = true, PosInSrc = 7, ClassTypeCode = "code" };
        Assert.Equal((true, 7UL, "code"), (r.IsFolder, r.PosInSrc, r.ClassTypeCode));
        // The icon key is the record class's full name and a slash, then AppName if set, else
        // Name, else "Default".
        var key = typeof(DevRecord).FullName + "/";
        Assert.Equal(key + "Default", r.IconKey);
        r.Name = "n";
        Assert.Equal(key + "n", r.IconKey);
        r.AppName = "app";
        Assert.Equal(key + "app", r.IconKey);

        // HasLeaf is read after RebuildNativeTree: a folder child alone gives false, and an added
        // non-folder child gives true.
        r.AddChild(new DevRecord { IsFolder = true });
        r.RebuildNativeTree();
        Assert.False(r.HasLeaf);
        r.AddChild(new DevRecord());
        r.RebuildNativeTree();
        Assert.True(r.HasLeaf);
    }
}
