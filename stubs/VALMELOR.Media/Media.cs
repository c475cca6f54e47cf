// Part of a stand-in for the maker's VALMELOR.Media library, which cannot be had: only the members
// that VALMELOR.Logical uses, written from how it calls them.

using System.Runtime.InteropServices;
using VALMELOR.Foundation;

namespace VALMELOR.Media
{
    /// <summary>
    /// A storage medium that a device is read from.
    /// </summary>
    public interface IMedia
    {
    }

    /// <summary>
    /// Opens media.
    /// </summary>
    public static class MediaFactory
    {
        /// <summary>Returns a medium made of the given image files, in order.</summary>
        public static IMedia CreateByMediaFiles(IList<string> files)
        {
            return new FileMedia(files.ToList(), IntPtr.Zero);
        }

        /// <summary>Returns a medium described by the native device-info object at <paramref name="deviceInfo"/>.</summary>
        public static IMedia CreateByDeviceInfo2(IntPtr deviceInfo)
        {
            return new FileMedia(new List<string>(), deviceInfo);
        }
    }

    /// <summary>
    /// A medium that only records what it was opened from: a list of image files or a native
    /// device-info handle. Its <see cref="Handle"/> is an opaque handle to this object that native
    /// code may store and hand back.
    /// </summary>
    public class FileMedia : IMedia, NativeObject
    {
        /// <summary>Creates the medium and allocates its handle.</summary>
        public FileMedia(IReadOnlyList<string> files, IntPtr deviceInfo)
        {
            Files = files;
            DeviceInfo = deviceInfo;
            Handle = GCHandle.ToIntPtr(GCHandle.Alloc(this));
        }

        /// <summary>The image files the medium was opened from; empty when opened from device info.</summary>
        public IReadOnlyList<string> Files { get; }

        /// <summary>The device-info handle the medium was opened from; zero when opened from files.</summary>
        public IntPtr DeviceInfo { get; }

        /// <summary>An opaque handle to this object (a <see cref="GCHandle"/> as a pointer).</summary>
        public IntPtr Handle { get; set; }

        /// <summary>Whether this wrapper owns the medium; true until a device takes it over.</summary>
        public bool Own { get; set; } = true;
    }
}
