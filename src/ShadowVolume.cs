/*
 * Declares saapi.dll entry points that count a volume's snapshots, read each snapshot's info by
 * index as a string converted from native UTF-16, and mount one by index with a progress pointer.
 */
using System.Runtime.InteropServices;

namespace VALMELOR.Logical
{
    public class ShadowVolume
    {
        [DllImport("saapi.dll", SetLastError = false)]
        public static extern int SaSnapshotListCount(nint volume);
        [DllImport("saapi.dll", SetLastError = false)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VALMELOR.Foundation.Marshalers.NativeUTF16ToString, VALMELOR.Foundation, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static extern string SaSnapshotInfoByIndex(nint volume, int index);
        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaMountShadowVolumeByIndex(nint volume, int nShadowIndex, nint pProgress);
    }
}
