/*
 * Wraps a native volume group as an expandable device. Its size and UUID are read from the native
 * handle on each access, while the MD5, SHA-256 and SHA-1 values are plain holders that nothing
 * here computes. Mount asks the native side to mount and rebuilds the child tree only when that
 * succeeds.
 */
using VALMELOR.Logical;
using VALMELOR.Media;
using VALMELOR.Foundation;
using VALMELOR.Logical.Attributes;
using VALMELOR.Foundation.Attributes;

namespace VALMELOR.Logical.Native
{
    /// <summary>
    /// VolumeGroup Native类.
    /// </summary>
    public class NativeVolumeGroup : NativeAbsDevice,  IDevice
    {
        public NativeVolumeGroup() { }
        /// <summary>
        /// Always reports itself as expandable, even before any children exist.
        /// </summary>
        [IOIgnore]
        [HiddenOnUIAttribute]
        public override bool IsExpandable => true;


        /// <summary>
        /// 数据报的MD5码.
        /// </summary>
        [HiddenOnUIAttribute]
        public byte[]? MD5 { set; get; } = null;

        /// <summary>
        /// 数据包校验码，sha256算法.
        /// </summary>
        [HiddenOnUIAttribute]
        public byte[]? SHA256 { set; get; } = null;

        /// <summary>
        /// 文件数据SHA1码.
        /// </summary>
        [HiddenOnUIAttribute]
        public byte[]? SHA1 { get; set; }

        /// <summary>
        /// 获取VolumeGroup的大小.
        /// </summary>
        [PropOrder(5)]
        [InByteUnitAttribute]
        public ulong ItemPhysicalLength
        {
            get
            {
                // Read from the native handle on every get, so no stale size is kept.
                return SafeLogical.SaGetVolumeGroupSize(this.Handle);
            }
        }

        /// <summary>
        /// Get Volume Group UUID.
        /// </summary>
        [PropOrder(1)]
        public string? UUID
        {
            get { return SafeLogical.SaGetVolumeGroupUUID(this.Handle); }
        }


        public bool Mount()
        {
            // On failure the current tree is left as it is and false is returned.
            bool ret = SafeLogical.SaVolumeGroupMount(Handle);
            if (ret)
            {
                // The tree is rebuilt after a successful mount so the children match the native
                // state that the mount produced.
                this.RebuildTree(true);
            }
            return ret;
        }

    }
}
