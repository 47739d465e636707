/*
 * Two floats written by CH4Wrapper.TrackPeak; their order must match the native struct.
 */
using System.Runtime.InteropServices;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TrackPeakData
    {
        public float dc_setpoint_peak;
        public float signal_peak;
    }
}
