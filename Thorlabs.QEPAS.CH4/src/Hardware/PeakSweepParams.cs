/*
 * Parameter block passed by reference to CH4Wrapper.PeakSweep for a peak sweeping scan; its
 * sequential layout must match the native struct field for field.
 */
using System.Runtime.InteropServices;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PeakSweepParams
    {
        public float amplitude;
        public float f_0;
        public int wait_0;
        public int wait;
        public int t_int;
        public float phaseoffset;
        public float center;
        public float half_range;
        public float stepsize;
        public int divider;
    }
}
