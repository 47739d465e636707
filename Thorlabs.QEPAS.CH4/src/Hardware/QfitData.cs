/*
 * Output of CH4Wrapper.QFit, filled by the native library in this field order.
 */
using System.Runtime.InteropServices;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    [StructLayout(LayoutKind.Sequential)]
    public struct QfitData
    {
        public float f_center;
        public float FWH;
        public float Q;
    }
}
