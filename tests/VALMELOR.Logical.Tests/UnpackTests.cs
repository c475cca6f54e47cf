/*
 * Mounted writes named files into an in-memory ustar tar, mounts it as a raw TarImage and opens a
 * CompoundData file in a fresh temp directory. Tests look files up by name and call Unpack,
 * IsCompressed and IsImage on them. Zip and gzipped-tar archives unpack into a blob tree that is
 * cached in UnpackRoot. That tree is attached beside the archive only with mount: true, and a file
 * that is not really an archive gives null.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using VALMELOR.Logical.Extensions;
using VALMELOR.Logical.Native;

namespace VALMELOR.Logical.Tests;

/// <summary>A mounted tar image (see TarImage) of the given members, and a compound data file; all temp files.</summary>
internal sealed class Mounted : IDisposable
{
    private readonly TarImage _image;
    /// <summary>
    /// One directory per instance; Dispose deletes it recursively together with cd.bin.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    public CompoundData Cd { get; }

    public Mounted(params (string Name, byte[] Data)[] members)
    {
        var ms = new MemoryStream();
        // leaveOpen keeps ms readable after the writer is disposed and has finished the archive.
        using (var w = new TarWriter(ms, TarEntryFormat.Ustar, leaveOpen: true))
            foreach (var (name, data) in members)
                w.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(data) });
        // Only regular-file entries are written, so member names form the whole tree.
        _image = TarImage.Raw(ms.ToArray());
        _image.Mount();
        Cd = new CompoundData(Path.Combine(_dir, "cd.bin"));
    }

    /// <summary>
    /// Single throws unless exactly one file in the image has that name.
    /// </summary>
    public NativeFile File(string name) => (NativeFile)_image.Root.GetFileItemsByName(name, _ => true).Single();

    public static byte[] Zip(params (string Name, byte[] Data)[] members)
    {
        var ms = new MemoryStream();
        // The archive must be disposed before ToArray so its central directory is written;
        // leaveOpen keeps ms usable afterwards.
        using (var z = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var (name, data) in members)
            {
                using var s = z.CreateEntry(name, CompressionLevel.NoCompression).Open();
                s.Write(data);
            }
        return ms.ToArray();
    }

    /// <summary>
    /// Throws unless exactly one child has the name.
    /// </summary>
    public static IEntry Child(IEntry dir, string name) => dir.Children.Single(c => c.Name == name);

    public void Dispose()
    {
        _image.Dispose();
        Directory.Delete(_dir, true);
    }
}

public class UnpackTests
{
    /// <summary>
    /// b.txt sits under sub, so unpacking must also create a directory.
    /// </summary>
    private static readonly byte[] ZipBytes = Mounted.Zip(("a.txt", "alpha"u8.ToArray()), ("sub/b.txt", "bravo"u8.ToArray()));

    [Fact]
    public void Unpack_ZipInImage_GivesBlobTreeOfItsMembersOnce()
    {
        using var m = new Mounted(("x.zip", ZipBytes));
        var zip = m.File("x.zip");
        Assert.True(zip.IsCompressed());

        var root = Assert.IsType<NativeBlobDirectory>(zip.Unpack(m.Cd));
        Assert.Same(root, zip.UnpackRoot);
        // A second Unpack returns the cached root rather than unpacking again.
        Assert.Same(root, zip.Unpack(m.Cd));
        // Without mount the root is not added among the archive's siblings.
        Assert.DoesNotContain(root, zip.Parent.Children);
        var a = Assert.IsType<NativeBlobFile>(Mounted.Child(root, "a.txt"));
        Assert.Equal("alpha", Encoding.UTF8.GetString(a.ReadAllBytes()));
        var b = Assert.IsType<NativeBlobFile>(Mounted.Child(Mounted.Child(root, "sub"), "b.txt"));
        Assert.Equal("bravo", Encoding.UTF8.GetString(b.ReadAllBytes()));
    }

    [Fact]
    public void Unpack_WithMount_PutsTheRootBesideTheArchiveOnce()
    {
        using var m = new Mounted(("x.zip", ZipBytes));
        var zip = m.File("x.zip");
        var root = zip.Unpack(m.Cd, mount: true)!;
        Assert.Same(root, zip.Unpack(m.Cd, mount: true));
        Assert.Same(zip.Parent, root.Parent);
        // After two calls with mount the root appears exactly once beside the archive.
        Assert.Single(zip.Parent.Children, c => ReferenceEquals(c, root));
    }

    [Fact]
    public void Unpack_FileThatIsNoArchive_GivesNullAndMountsNothing()
    {
        using var m = new Mounted(("notes.zip", "just some plain text, no archive"u8.ToArray()));
        var notes = m.File("notes.zip");
        Assert.True(notes.IsCompressed()); // by its name only
        Assert.Null(notes.Unpack(m.Cd, mount: true));
        Assert.Null(notes.UnpackRoot);
        // A failed unpack adds nothing, so notes.zip remains its parent's only child.
        Assert.Single(notes.Parent.Children);
    }

    [Fact]
    public void Unpack_Tgz_IsAnArchiveNotAnImage()
    {
        var ms = new MemoryStream();
        // Disposing the TarWriter closes the GZipStream and finishes the gzip data, while the
        // GZipStream's leaveOpen keeps ms readable.
        using (var w = new TarWriter(new GZipStream(ms, CompressionLevel.Fastest, leaveOpen: true)))
            w.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "a.txt") { DataStream = new MemoryStream("alpha"u8.ToArray()) });
        // The same bytes go under two names: neither counts as an image, and only the .tgz is
        // checked for unpacking.
        using var m = new Mounted(("x.tgz", ms.ToArray()), ("y.gz", ms.ToArray()));
        var tgz = m.File("x.tgz");
        Assert.Equal((false, false, true), (m.File("y.gz").IsImage(), tgz.IsImage(), tgz.IsCompressed()));
        var a = Assert.IsType<NativeBlobFile>(Mounted.Child(tgz.Unpack(m.Cd)!, "a.txt"));
        Assert.Equal("alpha", Encoding.UTF8.GetString(a.ReadAllBytes()));
    }

    [Fact]
    public void IsCompressed_PossibleExtNameWinsOverTheName()
    {
        using var m = new Mounted(("data.bin", ZipBytes), ("x.zip", ZipBytes));
        var bin = m.File("data.bin");
        var zip = m.File("x.zip");
        // Zip contents under a .bin name are not treated as compressed until PossibleExtName says
        // zip.
        Assert.False(bin.IsCompressed());
        bin.PossibleExtName = "zip";
        zip.PossibleExtName = "bin";
        Assert.True(bin.IsCompressed());
        // A real zip labelled bin is no longer counted as compressed.
        Assert.False(zip.IsCompressed());
    }
}
