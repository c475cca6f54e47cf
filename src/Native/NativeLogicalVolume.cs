/*
 * Adds logical-volume details read from native code (size, UUID and a creation time) to a volume.
 * It also keeps hash arrays as plain managed properties with no native storage.
 */
using System;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Logical.Attributes;

namespace VALMELOR.Logical.Native
{
    public class NativeLogicalVolume : NativeVolume
    {
        [IOIgnore]
        [HiddenOnUI]
        public override bool IsExpandable => true;
        [PropOrder(5)]
        [InByteUnit]
        public ulong ItemPhysicalLength => SafeLogical.SaGetLogicalVolumeSize(Handle);
        [PropOrder(1)]
        public string UUID => SafeLogical.SaGetLogicalVolumeUUID(Handle);

        [Obsolete]
        [PropOrder(2)]
        public DateTime CreateTime
        {
            get
            {
                // Seconds since the UTC epoch, converted to local time with the offset of that time.
                return DateTime.UnixEpoch.AddSeconds(SafeLogical.SaGetLogicalVolumeCreateTimeStamp(Handle)).ToLocalTime();
            }
        }

        /// <summary>
        /// Plain auto-properties: setting them neither marks the entry modified nor raises a change
        /// event.
        /// </summary>
        [HiddenOnUI]
        public byte[] MD5 { get; set; }
        [HiddenOnUI]
        public byte[] SHA256 { get; set; }
        [HiddenOnUI]
        public byte[] SHA1 { get; set; }

        public NativeLogicalVolume() : base()
        {

        }
    }
}
