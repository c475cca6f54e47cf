// Part of a stand-in for the maker's VALMELOR.Media library, which cannot be had: only the members
// that VALMELOR.Logical uses, written from how it calls them.

namespace VALMELOR.Media
{
    /// <summary>
    /// A disk of this machine.
    /// </summary>
    public class DiskInfo
    {
        /// <summary>The device path, e.g. <c>/dev/sda</c>.</summary>
        public string DevicePath { get; set; } = "";

        /// <summary>The size in bytes.</summary>
        public ulong DeviceSize { get; set; }

        /// <summary>The serial number, or empty when unknown.</summary>
        public string SerialNumber { get; set; } = "";
    }

    /// <summary>
    /// Lists the disks of this machine.
    /// </summary>
    public static class DeviceInfoEnumerator
    {
        private const string SysBlock = "/sys/block";

        /// <summary>
        /// Returns the disks listed in /sys/block, ordered by name: the device path is
        /// /dev/&lt;name&gt;, the size the sector count in /sys/block/&lt;name&gt;/size times 512,
        /// the serial number the trimmed text of /sys/block/&lt;name&gt;/device/serial (empty when
        /// missing). Returns nothing when /sys/block is missing.
        /// </summary>
        public static IEnumerable<DiskInfo> EnumerateDisks()
        {
            var disks = new List<DiskInfo>();
            if (!Directory.Exists(SysBlock))
                return disks;

            var names = Directory.EnumerateFileSystemEntries(SysBlock)
                .Select(Path.GetFileName)
                .OfType<string>()
                .OrderBy(name => name, StringComparer.Ordinal);
            foreach (var name in names)
            {
                var dir = Path.Combine(SysBlock, name);
                ulong.TryParse(ReadText(Path.Combine(dir, "size")), out var sectors);
                disks.Add(new DiskInfo
                {
                    DevicePath = "/dev/" + name,
                    DeviceSize = sectors * 512,
                    SerialNumber = ReadText(Path.Combine(dir, "device", "serial")),
                });
            }
            return disks;
        }

        /// <summary>Returns the trimmed text of a file, or empty when it cannot be read.</summary>
        private static string ReadText(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return "";
            }
        }
    }
}
