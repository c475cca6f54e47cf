/*
 * Declares P/Invoke entry points in saapi.dll and holds no managed logic. One call returns a
 * pointer-sized value, and several calls take such a value together with a string or a device
 * pointer. One call starts the simulation for a value, and one reports a SimulationStatus for a
 * device pointer.
 */
using System.Runtime.InteropServices;
namespace VALMELOR.Logical
{
    public class SafeVmSimulation
    {
        /// <summary>
        /// With SetLastError set to false, Marshal.GetLastWin32Error tells nothing about these
        /// calls.
        /// </summary>
        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaTagCaseInfo();

        /// <summary>
        /// The string goes through the StringToNativeUTF16 custom marshaler from
        /// VALMELOR.Foundation, located by its assembly-qualified name when the call is made. If
        /// that type or assembly is renamed, the call fails at runtime.
        /// </summary>
        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaTagCaseInfoCaseName(nint tag, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VALMELOR.Foundation.Marshalers.StringToNativeUTF16, VALMELOR.Foundation, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")] string CaseName);

        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaTagCaseInfoCaseNo(nint tag, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VALMELOR.Foundation.Marshalers.StringToNativeUTF16, VALMELOR.Foundation, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")] string CaseNo);

        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaTagCaseInfoCaseType(nint tag, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VALMELOR.Foundation.Marshalers.StringToNativeUTF16, VALMELOR.Foundation, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")] string CaseType);

        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaTagCaseInfoCaseExaminer(nint tag, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VALMELOR.Foundation.Marshalers.StringToNativeUTF16, VALMELOR.Foundation, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")] string CaseExaminer);

        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaTagCaseInfoCaseObjectName(nint tag, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "VALMELOR.Foundation.Marshalers.StringToNativeUTF16, VALMELOR.Foundation, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")] string CaseObjectName);

        [DllImport("saapi.dll", SetLastError = false)]
        public static extern nint SaTagCaseInfoAbstractDevs(nint tag, nint devs);

        /// <summary>
        /// Returns nothing, so no outcome of the start is visible here. SaSafeVMSimulationCheck is
        /// the only status query declared in this class.
        /// </summary>
        [DllImport("saapi.dll", SetLastError = false)]
        public static extern void SaStartSafeVMSimulation(nint tag);

        [DllImport("saapi.dll", SetLastError = false)]
        public static extern SimulationStatus SaSafeVMSimulationCheck(nint devs);
    }
}
