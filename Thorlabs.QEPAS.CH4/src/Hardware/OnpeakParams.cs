/*
 * Sequential-layout parameter block passed by reference to CH4Wrapper.OnPeak; field order and
 * types must match the native struct, so fields cannot be reordered.
 */
using System.Runtime.InteropServices;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    [StructLayout(LayoutKind.Sequential)]
    public struct OnpeakParams
    {
        public int sensitivity;
        public float amplitude;
        public float f_0;
        public int t_int;
        public float phaseoffset;
        public int divider;
        public int oxygen;
        public int autorange;
        public int xvalue;
        public float alpha;
    }
}
