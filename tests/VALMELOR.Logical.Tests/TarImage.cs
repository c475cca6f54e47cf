using System.Formats.Tar;
using System.Text;
using VALMELOR.Logical.Native;

namespace VALMELOR.Logical.Tests;

/// <summary>A temp image file opened as a caller does: root, device, Open; Mount on demand.</summary>
internal sealed class TarImage : IDisposable
{
    public static readonly DateTime Time = new(2021, 3, 4, 5, 6, 7);
    public string Path { get; } = System.IO.Path.GetTempFileName();
    public NativeFSRoot Root { get; } = NativeFSRoot.New();
    public NativeDevice Device { get; }
    public bool Opened { get; }

    /// <summary>A tar of the members: a name ending in '/' is a directory, else a file holding Text(name).</summary>
    public static TarImage Of(params string[] members) => new(s =>
    {
        using var w = new TarWriter(s, TarEntryFormat.Ustar);
        foreach (var m in members)
        {
            var e = new UstarTarEntry(m.EndsWith('/') ? TarEntryType.Directory : TarEntryType.RegularFile, m)
            { ModificationTime = new DateTimeOffset(Time, TimeSpan.Zero) };
            if (!m.EndsWith('/')) e.DataStream = new MemoryStream(Text(m));
            w.WriteEntry(e);
        }
    });

    public static TarImage Mounted(params string[] members)
    {
        var img = Of(members);
        img.Mount();
        return img;
    }

    public static TarImage Raw(byte[] bytes) => new(s => s.Write(bytes));

    /// <summary>A file member's contents: 100 copies of its name's last segment ("b.txt": 500 bytes).</summary>
    public static byte[] Text(string member) =>
        Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat(member[(member.LastIndexOf('/') + 1)..], 100)));

    private TarImage(Action<Stream> write)
    {
        using (var s = File.Create(Path)) write(s);
        var h = SafeLogical.SaDeviceCreateByImageFiles(new List<string> { Path }, 1, 0, "name", false);
        Device = (NativeDevice)NativeEntryFactory.GetOrCreate(h);
        Root.AddDevice(Device);
        Device.IsOnline = false; // so that Open's setting it shows
        Opened = Device.Open();
    }

    public NativeVolume? Mount(bool cancel = false)
    {
        using var prog = new ProgressWithCancel { IsCancelled = cancel };
        Device.Mount(prog);
        return Root.GetVolumes().Cast<NativeVolume>().SingleOrDefault();
    }

    public NativeFileItem Item(string path) => (NativeFileItem)Root.GetFileItemsByPath(path, _ => true).Single();

    public void Dispose() => File.Delete(Path);
}
