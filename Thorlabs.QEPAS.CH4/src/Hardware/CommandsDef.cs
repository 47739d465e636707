/*
 * Sequentially laid-out, 1-byte-packed Ansi structs mirror fixed binary records, each with a fixed
 * 20-byte text field followed by numeric readings, and the file adds three message-carrying
 * exception types. GetDefaultValue on each struct gives state twenty NUL characters instead of
 * leaving it null.
 */
using System.Runtime.InteropServices;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    /// <summary>
    /// With Pack = 1 there is no padding between fields, so this record is exactly 64 bytes: 20 for
    /// state, 4 each for n and timeStamp, and 36 for the nine floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct PeripheryData
    {
        /// <summary>
        /// ByValTStr embeds the text inline as a fixed 20-byte Ansi array rather than a pointer, so
        /// at most 19 characters survive next to the terminating NUL.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string state;
        public int n;
        public int timeStamp;
        public float setpoint;
        public float pressure_ADM;
        public float flow_ADM;
        public float humidity_ADM;
        public float temperature_flow_controller;
        public float temperature_laser;
        public float current_laser;
        public float temperature_tube;
        public float temperature_ADM;
        public static PeripheryData GetDefaultValue()
        {
            var value = new PeripheryData();
            value.state = new string(new char[20]);
            return value;
        }
    }

    /// <summary>
    /// Same packing, but this record is 124 bytes: 20 text, 4 for n, 8 for timestamp, 84 for
    /// twenty-one floats and 8 for the two trailing ints.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1 )]
    public struct FetchedData
    {

        [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 20 )]
        public string state;
        public int n;
		/// <summary>
		/// Eight bytes here, unlike the 4-byte int in PeripheryData, so every later field sits 4
		/// bytes further in than the same position there.
		/// </summary>
		public ulong timestamp;
        public float setpoint;
        public float f;
        public float lockin_1f_r;
        public float lockin_1f_x;
        public float lockin_1f_y;
        public float lockin_2f_r;
        public float lockin_2f_x;
        public float lockin_2f_y;
        public float lockin_3f_r;
        public float lockin_3f_x;
        public float lockin_3f_y;
        public float c1;
        public float Pr;
        public float Flow;
        public float T_flow;
        public float T_Laser;
        public float I_laser;
        public float T_Tube;
        public float AH_ADM;
        public float T_ADM;

        public int Laser_Settle;
        public int Recommend_Sensitivity;

        public static FetchedData GetDefaultValue()
        {
            var value = new FetchedData();
            value.state = new string( new char[20] );
            return value;
        }
    }

    #region Exception
    public class HardwareException : System.Exception
    {
        public HardwareException(string message) : base(message) { }
    }

    public class CommunicationException : System.Exception
    {
        public CommunicationException() : base() { }
        public CommunicationException(string message) : base(message) { }
    }

    public class AbortException : System.Exception
    {
        public AbortException(string message) : base(message) { }
    }
    #endregion
}
