/*
 * Drives the engine end to end on tar images. A TarImage builds an archive of the given members,
 * opens it as a device and mounts it. The tests then check the volume tree, path and name lookups,
 * the wrapper cache, reads and the read hook, time, delete and check-state properties, size
 * totals, filters, Distinct and volume parsing. PathOf, Paths and Shape turn trees into strings so
 * that a whole result is compared in one assert. The static read hook is cleared in a finally
 * block so later tests never see it.
 */
using System.Security.Cryptography;
using System.Text;
using VALMELOR.Logical.BoolExpr;
using VALMELOR.Logical.Extensions;
using VALMELOR.Logical.Native;
using VALMELOR.Logical.Utils;
using static VALMELOR.Logical.ENTRY_SELECT_STATE;

namespace VALMELOR.Logical.Tests;

public class EngineTests
{
    /// <summary>"/a/b.txt": the names from the volume's root directory (empty name) down.</summary>
    private static string PathOf(IEntry e) => e.Parent is IFileItem p ? PathOf(p) + "/" + e.Name : e.Name;

    /// <summary>
    /// Sorted so the result does not depend on the order in which a lookup returns items.
    /// </summary>
    private static string Paths(IEnumerable<IEntry> es) => string.Join(",", es.Select(PathOf).Order());

    /// <summary>"name(child,child)"</summary>
    private static string Shape(IEntry e) =>
        e.Name + (e.ChildrenCount > 0 ? "(" + string.Join(",", e.Children.Select(Shape)) + ")" : "");

    [Fact]
    public void Mount_Tar_GivesOneVolumeWhoseRootHoldsTheMembers_ReadAndExport()
    {
        using var img = TarImage.Of("a/", "a/b.txt", "c.txt");
        // The image is copied into a zeroed 512 KiB buffer, so the expected hash covers the
        // archive padded with zeros to that length.
        var first512K = new byte[512 * 1024];
        File.ReadAllBytes(img.Path).CopyTo(first512K, 0);
        Assert.True(img.Opened);
        Assert.True(img.Device.IsOnline);
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(first512K)), img.Device.MD5OfFirst521K);

        var vol = img.Mount();

        Assert.Same(vol, Assert.Single(img.Device.Children));
        Assert.Same(vol, Assert.Single(img.Root.GetVolumes()));
        // The volume's only child is its root directory, named with the empty string; the members
        // sit below it, not on the volume.
        var root = Assert.IsType<NativeDirectory>(Assert.Single(vol!.Children));
        Assert.Same(root, vol.RootDirectory);
        Assert.Equal("", root.Name);
        Assert.Equal("a,b.txt,c.txt", Tree.Names(root.Enumerate()));
        // The predicate accepts everything, so Single proves the name "b.txt" occurs once under
        // the whole root.
        var b = Assert.Single(img.Root.GetFileItemsByName("b.txt", _ => true));
        Assert.Equal(TarImage.Text("b.txt"), b.ReadAllBytes());
        var tmp = Path.GetTempFileName();
        // ExportTempFile writes the entry's bytes to the given path, and the temp file is deleted
        // whether or not the assert passes.
        try { b.ExportTempFile(tmp); Assert.Equal(TarImage.Text("b.txt"), File.ReadAllBytes(tmp)); }
        finally { File.Delete(tmp); }
    }

    [Fact]
    public void GetFileItemsByPath_MatchesEveryParentUpToTheEmptyNamedRoot_ThenFilters()
    {
        // No directory members are written, yet "/a/d" is found below, so folders implied by
        // member paths still become entries.
        using var img = TarImage.Mounted("a/b.txt", "a/d/b.txt", "b.txt", "c/b.txt"); // no directory members
        IList<IFileItem> ByPath(string p, Func<IFileItem, bool>? f = null) => img.Root.GetFileItemsByPath(p, f ?? (_ => true));

        // A bare name matches at any depth. A leading slash anchors the path at the empty-named
        // root. "a/b.txt" needs the parent names to line up, so only /a/b.txt matches, not
        // /a/d/b.txt.
        Assert.Equal("/a/b.txt,/a/d/b.txt,/b.txt,/c/b.txt", Paths(ByPath("b.txt")));
        Assert.Equal("/b.txt", Paths(ByPath("/b.txt")));
        Assert.Equal("/a/b.txt", Paths(ByPath("a/b.txt")));
        Assert.Equal("/a/b.txt", Paths(ByPath("/a/b.txt")));
        Assert.Equal("/a/d", Paths(ByPath("/a/d")));
        // The filter runs after the path match: only the b.txt whose parent is c passes, and a
        // filter that returns false leaves nothing.
        Assert.Equal("/c/b.txt", Paths(ByPath("b.txt", f => f.Parent.Name == "c")));
        Assert.Empty(ByPath("/a/b.txt", _ => false));
    }

    [Fact]
    public void Factory_OneWrapperPerId_UnloadDropsTheSubtree_LoadGivesTheId()
    {
        using var img = TarImage.Of("a/b.txt");
        var vol = img.Mount()!;
        var b = img.Item("a/b.txt");

        // With the cache, both the handle and the ID lead back to the one wrapper; cached false
        // builds a new one.
        Assert.Same(b, NativeEntryFactory.GetOrCreate(b.Handle));
        Assert.Same(b, NativeEntryFactory.GetById(b.ID));
        Assert.NotSame(b, NativeEntryFactory.GetOrCreate(b.Handle, cached: false));

        // Unloading the volume drops it and every entry under it from the cache by ID while the
        // device above stays. The next GetOrCreate of the file's handle then makes a new wrapper.
        NativeEntryFactory.Unload(vol);
        Assert.Null(NativeEntryFactory.GetById(vol.ID));
        Assert.Null(NativeEntryFactory.GetById(b.ID));
        Assert.Same(img.Device, NativeEntryFactory.GetById(img.Device.ID));
        Assert.NotSame(b, NativeEntryFactory.GetOrCreate(b.Handle));

        const int savedId = int.MaxValue - 1;
        // Load registers the root under the ID it is given. It is unloaded at the end because the
        // cache is static and shared with the other tests.
        var loaded = NativeFSRoot.Load(savedId);
        Assert.Equal(savedId, loaded.ID);
        Assert.Same(loaded, NativeEntryFactory.GetById(savedId));
        NativeEntryFactory.Unload(loaded);
    }

    [Fact]
    public void Mount_CancelledOrWithoutProgress_GivesNoVolume()
    {
        using var img = TarImage.Of("b.txt");
        // Mounting with a null progress object does not throw and adds no volume.
        img.Device.Mount(null!);
        // A cancelled mount returns no volume and leaves the device without children; the same
        // device still mounts afterwards.
        Assert.Null(img.Mount(cancel: true));
        Assert.Empty(img.Device.Children);
        Assert.NotNull(img.Mount()); // the same device mounts once not cancelled
    }

    [Fact]
    public void NotAnArchive_OpensButMountsNoVolume_AnEmptyImageLeavesMd5Unset()
    {
        using var text = TarImage.Raw(Encoding.UTF8.GetBytes("plain text, no archive\n"));
        // Bytes that are not an archive still open and mark the device online, but mounting gives
        // nothing.
        Assert.True(text.Opened && text.Device.IsOnline);
        Assert.Null(text.Mount());
        Assert.Empty(text.Device.Children);

        using var empty = TarImage.Raw([]);
        Assert.True(empty.Opened);
        Assert.False(empty.Device.IsOnline); // nothing read: MD5 and online flag untouched
        Assert.Null(empty.Device.MD5OfFirst521K);
        Assert.Null(empty.Mount());
    }

    [Fact]
    public void ReadHook_TakesReadsByEntryId()
    {
        using var img = TarImage.Mounted("b.txt");
        var b = img.Item("b.txt");
        var calls = new List<(int, ulong, int)>();
        var buf = new byte[4];
        // The hook gets the entry's ID, the offset and the requested length, fills the buffer and
        // returns a count. Read therefore returns 1 and buf[0] is 42 without the image being read.
        EntryHooks.ReadHook = (id, off, bytes, len) => { calls.Add((id, off, len)); bytes[0] = 42; return 1; };
        try { Assert.Equal(1, b.Read(3, buf, 4)); }
        finally { EntryHooks.ReadHook = null; }

        Assert.Equal(new[] { (b.ID, 3UL, 4) }, calls);
        Assert.Equal(42, buf[0]);
        Assert.Equal(TarImage.Text("b.txt"), b.ReadAllBytes());
    }

    [Fact]
    public void CreateTime_IsTheTarTime_AsSecondsSince1970BothWays()
    {
        using var img = TarImage.Mounted("b.txt");
        var b = img.Item("b.txt");
        Assert.Equal(TarImage.Time, b.CreateTime);

        b.CreateTime = new DateTime(2000, 1, 2, 3, 4, 5, 900); // the fraction is dropped
        // 946782245 = 946684800 (the seconds up to the start of that year) + 86400 + 3·3600 + 4·60
        // + 5. The 900 ms have no place in a whole-second count, so the read-back drops them.
        Assert.Equal(946782245UL, SafeLogical.SaFileItemGetCreateTime(b.Handle));
        Assert.Equal(new DateTime(2000, 1, 2, 3, 4, 5), b.CreateTime);
        b.CreateTime = new DateTime(1969, 12, 31); // negative seconds
        // A time before 1970 round-trips exactly.
        Assert.Equal(new DateTime(1969, 12, 31), b.CreateTime);
    }

    [Fact]
    public void Deleted_AnyDeletedStatusMarksTheNativeEntry_NormalClearsIt()
    {
        using var img = TarImage.Mounted("b.txt");
        var b = img.Item("b.txt");

        // Any deleted status turns the native deleted flag on and reads back as set; NORMAL turns
        // the flag off.
        b.Deleted = DELETE_STATUS.DELETED_OVERWRITEN;
        Assert.True(SafeLogical.SaEntryIsDeleted(b.Handle));
        Assert.Equal(DELETE_STATUS.DELETED_OVERWRITEN, b.Deleted);
        b.Deleted = DELETE_STATUS.NORMAL;
        Assert.False(SafeLogical.SaEntryIsDeleted(b.Handle));
    }

    [Fact]
    public void CheckState_NotifiesAndMarksModifiedOnChangeOnly_SetCheckStateOnlyIsSilent()
    {
        using var img = TarImage.Mounted("b.txt");
        var b = img.Item("b.txt");
        var changed = new List<string?>();
        b.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        // IOState is reset to SAVED first so IsModified reflects only the check-state change: a
        // new value marks it, the same value again does not.
        b.IOState = IOState.SAVED;
        b.CheckState = ENTRY_SELECT_CHECKED;
        Assert.True(b.IsModified());
        b.IOState = IOState.SAVED;
        b.CheckState = ENTRY_SELECT_CHECKED;
        Assert.False(b.IsModified());
        // SetCheckStateOnly changes the state and marks it modified but raises no PropertyChanged,
        // so exactly one CheckState notice is seen.
        b.SetCheckStateOnly(ENTRY_SELECT_UNCHECKED);

        Assert.Equal(ENTRY_SELECT_UNCHECKED, b.CheckState);
        Assert.True(b.IsModified());
        Assert.Equal(new[] { "CheckState" }, changed.Where(n => n == "CheckState"));
    }

    [Fact]
    public void TotalLength_FilesOnly_SlackRoundsFilesUpTo512_CheckedOnlyWhenAsked()
    {
        using var img = TarImage.Of("b.txt", "a/cc.txt"); // 500 and 600 bytes
        var vol = img.Mount()!;
        img.Item("a/cc.txt").SetChecked(true);

        // 500 + 600 = 1100. Slack rounds each file up to a multiple of 512: 512 + 1024 = 1536.
        // Checked-only counts cc.txt alone, 600, or 1024 with slack. The folder a adds nothing.
        Assert.Equal(1100UL, vol.TotalLength(false, false));
        Assert.Equal(512UL + 1024UL, vol.TotalLength(false, true));
        Assert.Equal(600UL, vol.TotalLength(true, false));
        Assert.Equal(1024UL, vol.TotalLength(true, true));
    }

    [Fact]
    public void Filter_MatchesMd5HexAndItemLength()
    {
        using var img = TarImage.Mounted("b.txt");
        var b = img.Item("b.txt");
        static bool Eval(string expr, IEntry e) => new AstBuilder(expr).Build().Eval(e);

        // Before MD5 is set, even an empty search text does not match.
        Assert.False(Eval("MD5 inc \"\"", b)); // no hash yet
        b.MD5 = MD5.HashData(b.ReadAllBytes());
        var hex = Convert.ToHexStringLower(b.MD5);
        // An upper-case slice of the lower-case hex digest still matches, so inc matches part of
        // the hex regardless of case here.
        Assert.True(Eval($"MD5 inc \"{hex[4..12].ToUpperInvariant()}\"", b));
        Assert.False(Eval("MD5 inc \"zz\"", b));
        // b.txt is 500 bytes, so = and <= hold and > fails.
        Assert.True(Eval("ItemLength = 500 and ItemLength <= 500", b));
        Assert.False(Eval("ItemLength > 500", b));
    }

    [Fact]
    public void Distinct_ComparesMd5ByContent()
    {
        using var img = TarImage.Mounted("a/b.txt", "c/b.txt", "d.txt"); // the two b.txt hold the same bytes
        var files = new List<IEntry> { img.Item("a/b.txt"), img.Item("c/b.txt"), img.Item("d.txt") };
        // Each hash is a separate array, so Distinct has to compare MD5 by its bytes to drop the
        // second b.txt.
        foreach (IDiskEntry f in files) f.MD5 = MD5.HashData(f.ReadAllBytes());

        // The first item of each equal group is kept, in input order.
        Assert.Equal(new[] { files[0], files[2] }, EntUtils.Distinct(files, "MD5"));
    }

    [Fact]
    public void ParseEachVolume_KeepsOnlyRecordsThatGotALeaf()
    {
        using var a = TarImage.Of("b.txt");
        using var b = TarImage.Of("b.txt");
        var va = a.Mount()!;
        var vb = b.Mount()!;
        // The extra volume sits under a's device but gets nothing from the callback, so its record
        // is dropped.
        var extra = new NativeVolume(); // a second volume of a's, parsed to nothing
        a.Device.AddChild(extra);
        var root = new Record { IsFolder = true };
        var seen = new List<IVolume>();

        // The callback gets each volume, the device it belongs to and the record to fill; records
        // still empty after it are dropped.
        new List<IAbstractDevice> { a.Device, b.Device, va }.ParseEachVolume(root, (vol, dev, rec) =>
        {
            seen.Add(vol);
            if (vol == va) rec.AddChild(new Record { Name = "leaf" });
        });

        // a: device record > va's record > leaf; b: dropped; va, not a device: the leaf goes straight in.
        Assert.Equal(new IVolume[] { va, extra, vb, va }, seen);
        Assert.Equal($"({a.Device.Name}({va.Name}(leaf)),{va.Name}(leaf))", Shape(root));
    }
}
