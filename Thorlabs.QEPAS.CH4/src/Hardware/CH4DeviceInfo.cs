/*
 * Fixed-layout struct filled by the native QEPAS_Info call through CH4Wrapper.GetDeviceInfo.
 * Fields are marshalled in sequence as inline ANSI character buffers, so field order and SizeConst
 * values must match the native struct exactly.
 */
using System.Runtime.InteropServices;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CH4DeviceInfo
    {
        /// <summary>
        /// ByValTStr keeps the last byte for the null terminator, so 64 bytes hold up to 63
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string serialNumber;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string production;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string manufacture;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string firmwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string hardwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string calibrationDate;

        /// <summary>
        /// The status fields use 16-byte buffers, holding up to 15 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string connectionStatus;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string warmupStatus;
    }
}
