/*
 * Input for CH4Wrapper.QTFScan, passed by reference; the sequential layout of eight floats
 * followed by one int must match the native struct exactly.
 */
using System.Runtime.InteropServices;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    [StructLayout(LayoutKind.Sequential)]
    public struct QtfScanParams
    {
        public float amplitude;
        public float f_center;
        public float span;
        public float span_fine;
        public float resolution;
        public float resolution_fine;
        public float QTF_wait;
        public float integration_time;
        public int divider;
    }
}
