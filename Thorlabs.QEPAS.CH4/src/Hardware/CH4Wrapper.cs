using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    /// <summary>
    /// Documentation: QEPASLabCommandLibrary_Manual v3.1_internal.pdf
    /// </summary>
	public static class CH4Wrapper
	{
        /// <summary>
        /// Every entry point below uses this one library name and the cdecl convention. The DLL is
        /// loaded on the first call into any of these methods, not when the class is first touched,
        /// so a missing file shows up as DllNotFoundException at that call. A signature that does
        /// not match the native one is not caught at load time; it shows up as wrong values or a
        /// crash at the call itself. No CharSet is set, so strings cross as ANSI null-terminated
        /// text. A bool crosses as a 4-byte Win32 BOOL by default. A StringBuilder is handed over
        /// as a writable buffer sized by its capacity. Where a length is also passed, that length
        /// must not exceed the capacity. Where no length is passed, the capacity must already cover
        /// the longest text the library writes. Out and ref struct arguments depend on the field
        /// order and types in their own files. The int results are returned as they are; nothing in
        /// this class checks them or throws on them.
        /// </summary>
        private const string dllName = @"QEPAS.CommandLibrary.dll";

        /// <summary>
        /// this method loads qepasvcp100.dll and initialize interface
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Init(bool isSimulator);

        /// <summary>
        /// this method release qecasvcp100 interface
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_Release", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Release();
        /// <summary>
        /// list all connected QEPAS devices
        /// </summary>
        /// <param name="sb">list</param>
        /// <param name="length">string length</param>
        [DllImport(dllName, EntryPoint = "QEPAS_list", CallingConvention = CallingConvention.Cdecl)]
        public static extern int List(StringBuilder sb, int length);
        /// <summary>
        /// This returns the device handle as a raw pointer. It is the first argument of every later
        /// call and is given back with Close, the same as a handle opened by serial number. The
        /// port is an int and is passed on without any range check here.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_open_socket", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OpenWithIP(string ip, int port);

        /// <summary>
        /// Set the socket timeout.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="millisecond">500-30000</param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_SetTCPTimeout", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetSocketTimeout(IntPtr handler, int millisecond);

        /// <summary>
        /// connect to a QEPAS device with serial number
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_open_sn", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OpenWithSN(string sn);
        /// <summary>
        /// Close device handler and disconnected
        /// </summary>
        /// <param name="handler"></param>
        [DllImport(dllName, EntryPoint = "QEPAS_close_handle", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Close(IntPtr handler);
        /// <summary>
        /// QEPAS_WarmUp()
        /// Get the remaining warm up time
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="timeInSec"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_WarmUp", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetRemainWarmupTime(IntPtr handler, out int timeInSec);

        /// <summary>
        /// Get periphery parameters
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Periphery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPeriphery(IntPtr handler, out PeripheryData data);

        /// <summary>
        /// Get fetched parameters
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_FetchData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetFetchedData(IntPtr handler, out FetchedData data);

        /// <summary>
        /// QEPAS_GetConfig()
        /// Get the value of a configuration. (lock measurment,temperature set point etc)
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="config"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_GetConfig", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetConfig(IntPtr handler, string config, StringBuilder value);

        /// <summary>
        /// QEPAS_StartLaser()
        /// This function starts the laser at the specified current.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_StartLaser", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartLaser(IntPtr handler, float current);

        /// <summary>
        /// QEPAS_HeatEnable()
        /// This function opens or closes thermal control loop.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_HeatEnable", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HeatEnable(IntPtr handler, int enable);

        /// <summary>
        /// QEPAS_QTFScan()
        /// This function will execute the process to get QTF resonant frequency and amplitude.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_QTFScan", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QTFScan(IntPtr handler, ref QtfScanParams param);

        /// <summary>
        /// QEPAS_IsCompleted()
        /// This function returns if the last measurement is completed or not.
        /// IsQEPASCompleted is not running if WM_QEPASDATA was received
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="isCompleted"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_IsCompleted", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsQEPASCompleted(IntPtr handler, out bool isCompleted);


        /// <summary>
        /// The library fills QfitData, and its three floats arrive in the order f_center, FWH, Q,
        /// so the struct must keep that order.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_QFIT", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QFit(IntPtr handler, out QfitData data);

        /// <summary>
        /// QEPAS_SetPumpSpeed()
        /// This function sets the pump speed.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="speedInPercent"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_SetPumpSpeed", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetPumpSpeed(IntPtr handler, uint speedInPercent);

        /// <summary>
        /// Get laser temperature and current
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="temperature"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_TEC_Laser", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLaserTemperatureAndCurrent(IntPtr handler, out float temperature, out float current);

        /// <summary>
        /// QEPAS_StartPurge()
        /// This function starts cell purge and turns on the pump.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="purgeFlow"></param>
        /// <param name="purgePressure"></param>
        /// <param name="purgePump"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_StartPurge", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartPurge(IntPtr handler, int purgeFlow, int purgePressure, int purgePump);

        /// <summary>
        /// QEPAS_StopPurge()
        /// This function stops cell purge and turns off the pump.
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_StopPurge", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StopPurge(IntPtr handler);

        /// <summary>
        /// QEPAS_OnPeak()
        /// This function executes the process to lock on QEPAS signal peak.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_OnPeak", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OnPeak(IntPtr handler, ref OnpeakParams param);

        /// <summary>
        /// QEPAS_SetPressure()
        /// This function executes the process to set cell internal pressure to a specified value.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="pressure"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_SetPressure", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetPressure(IntPtr handler, float pressure);

        /// <summary>
        /// QEPAS_SetFlow()
        /// This function sets gas flow when the gas flow controller is installed.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="flow"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_SetFlow", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetFlow(IntPtr handler, float flow);

        /// <summary>
        /// QEPAS_Open()
        /// This function sets software state to occupied to prevent unexpected executions of command functions.
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Open", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OccupyDevice(IntPtr handler);

        /// <summary>
        /// QEPAS_Token()
        /// This function is to generate a toke to ensure only the specified PC/LabVIEW is able to access the instrument
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Token", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetOrVerifyToken(IntPtr handler, int token);

        /// <summary>
        /// QEPAS_Close()
        /// This function sets software state to unoccupied to release the instrument for other QEPAS applications.
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Close", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReleaseOccupy(IntPtr handler);

        /// <summary>
        /// QEPAS_Info()
        /// This function gets information of available commands.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Info", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDeviceInfo(IntPtr handler, out CH4DeviceInfo info);

        /// <summary>
        /// QEPAS_Idle()
        /// This function stops locking on QEPAS signal peak.
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Idle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetMeasurmentIdle(IntPtr handler);

        /// <summary>
        /// QEPAS_PeakSweep()
        /// This function executes the process of peak sweeping scan
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_PeakSweep", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PeakSweep(IntPtr handler, ref PeakSweepParams param);

        /// <summary>
        /// xvalue is passed by value and the result comes back through TrackPeakData. OnpeakParams
        /// carries a field of the same name, also as an int.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_TrackPeak", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TrackPeak(IntPtr handler, int xvalue, out TrackPeakData value);

        /// <summary>
        /// QEPAS_Stop()
        /// This function stops any time consuming tasks such as gas infusing and cell pressure setting.
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Stop", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Stop(IntPtr handler);

        /// <summary>
        /// QEPAS_GetError()
        /// This function gets errors if an error was generated when a instrument operation failed.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="sb"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_GetError", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetError(IntPtr handler, StringBuilder sb, int length);

        /// <summary>
        /// QEPAS_SkipWarmup()
        /// This function skips the warming up
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_SkipWarmup", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SkipWarmup(IntPtr handler);

        /// <summary>
        /// QEPAS_Status()
        /// This function receives the current status (state)
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="status"></param>
        /// <returns>should be: 0->"Init" Default is used for first init connection  1->"Warmup"  2->"Idle"  3->"Purge"  4->"Measure"  5->"Error"</returns>
        [DllImport(dllName, EntryPoint = "QEPAS_Status", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Status(IntPtr handler, StringBuilder status);

        /// <summary>
        /// QEPAS_SwitchPeak()
        /// This function chooses if the locking process looks for a negative or positive peak (dip or local maximum).
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_SwitchPeak", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SwitchPeak(IntPtr handler, int status);

        /// <summary>
        /// QEPAS_AutoRange()
        /// This function enables or disables device automatic sensitivity switch during peak lock.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_AutoRange", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AutoRange(IntPtr handler, int status);

        /// <summary>
        /// the following ethernet functions are test only functions
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        [DllImport(dllName, EntryPoint = "QEPAS_GetIPAddress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetIPAddress(IntPtr handler, StringBuilder ip);

        /// <summary>
        /// As with GetIPAddress, no buffer length is passed, so the StringBuilder capacity must
        /// hold the longest gateway text written.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_GetIPGateway", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetIPGateway(IntPtr handler, StringBuilder gateway);
        /// <summary>
        /// No buffer length is passed, so the StringBuilder capacity must hold the longest DNS text
        /// written.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_GetIPDNS", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetIPDNS(IntPtr handler, StringBuilder dns);
        /// <summary>
        /// The out bool is read as a 4-byte BOOL, so the native side must write a value of that
        /// width.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_GetDHCPStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDHCP(IntPtr handler, out bool dhcp);
        /// <summary>
        /// The address is sent as ANSI text exactly as the caller supplies it; nothing here checks
        /// its format.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_SetIPAddress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetIPAddress(IntPtr handler, string ip);
        /// <summary>
        /// The gateway is sent as ANSI text as given, with no format check here.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_SetIPGateway", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetIPGateway(IntPtr handler, string gateway);
        /// <summary>
        /// The DNS server is sent as ANSI text as given, with no format check here.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_SetIPDNS", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetIPDNS(IntPtr handler, string dns);
        /// <summary>
        /// The bool crosses as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(dllName, EntryPoint = "QEPAS_SetDHCPStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDHCP(IntPtr handler, bool dhcp);
    }

}
