// Part of a stand-in for the maker's VALMELOR.Media library, which cannot be had: only the members
// that VALMELOR.Logical uses, written from how it calls them.

namespace VALMELOR.Media
{
    /// <summary>
    /// The kind of medium a device is read from. Crosses to native code as an int.
    /// </summary>
    public enum CPMediaType
    {
        /// <summary>Not known.</summary>
        UNKNOWN = 0,

        /// <summary>A physical disk of this machine.</summary>
        PHYSICAL_MEDIA = 1,

        /// <summary>A local file standing for a device.</summary>
        LOCAL_FILE_INDICATOR = 2,
    }

    /// <summary>
    /// The partitioning scheme of a device. Crosses to native code as an int.
    /// </summary>
    public enum CPPartitionType
    {
        /// <summary>Not known.</summary>
        UNKNOWN = 0,
    }
}
