/*
 * Wraps a native CH4 instrument handle behind CH4Wrapper calls. It connects over Ethernet or USB,
 * reads the device configuration once into properties, and offers one method per device command.
 * Opening claims the device, sets a token, then reads every configuration key; only after that is
 * _opened set, which routes later config reads and all commands through ExecuteHardwareFunction.
 * That method turns a CommunicationException into a loop that closes and reopens the handle,
 * verifies the token again and repeats the command until it succeeds, StopReconnect is set or, for
 * USB, the connection is closed. For Ethernet a background thread watches for commands that run
 * too long and raises TimeOut and then Reconnected; for USB the reconnect path raises those events
 * itself.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Device;

namespace Thorlabs.QEPAS.CH4.Hardware
{
    /// <summary>
    /// An instance holds one native handle at a time, and _handler is replaced on every reconnect.
    /// The command lambdas read the field through this when they run, so a retried lambda always
    /// uses the newest handle.
    /// </summary>
    public class QEPAS_CH4
    {
        /// <summary>
        /// Native device handle, with IntPtr.Zero meaning none. The Open methods set it and the
        /// reconnect loops in ExecuteHardwareFunction replace it.
        /// </summary>
        private nint _handler = IntPtr.Zero;
        /// <summary>
        /// Starts signaled, so the watchdog's first WaitOne returns at once and it begins a
        /// counting round. Every Ethernet command start and Close set it again to wake the
        /// watchdog.
        /// </summary>
        private readonly AutoResetEvent _commandExecuteEvent = new AutoResetEvent(true);

        /// <summary>
        /// Scan settings filled field by field in ReadConfig, passed by ref to QTFScan in
        /// StartQTFScan and returned by GetQtfScanParams.
        /// </summary>
        private QtfScanParams _QTFScanParams;
        /// <summary>
        /// The three purge values come from ReadConfig and are sent unchanged by StartPurge.
        /// </summary>
        private int _purgeFlow;
        private int _purgePressure;
        private int _purgePump;
        /// <summary>
        /// Pump speed from the "speed" key. StartPump sends it; StopPump sends 0 instead.
        /// </summary>
        private uint _pumpSpeed;
        /// <summary>
        /// Raw value of the "heat" key, sent as is by HeatEnable.
        /// </summary>
        private int _heatEnableValue;
        /// <summary>
        /// Count of Ethernet commands currently inside ExecuteHardwareFunction, nested reconnect
        /// calls included. The watchdog treats a nonzero count after its eight-second wait as a
        /// hung command.
        /// </summary>
        private int _executingCommandCount;
        /// <summary>
        /// Seconds the watchdog has counted since the last Ethernet command started. Each command
        /// start resets it to 0, and the watchdog stops counting at 8.
        /// </summary>
        private int _timeoutCount;
        /// <summary>
        /// Null until the watchdog first detects a timeout, then recreated at each timeout. Each
        /// finishing Ethernet command sets it, so the watchdog can recheck _executingCommandCount
        /// before its one-second wait ends.
        /// </summary>
        private AutoResetEvent _timeoutExecuteEvent;
        /// <summary>
        /// True from the end of a successful Open until Close. It decides whether config reads use
        /// the retry path, keeps the watchdog thread looping and ends the USB reconnect loop once
        /// cleared.
        /// </summary>
        private bool _opened;
        /// <summary>
        /// Selects the Ethernet or USB branch in ExecuteHardwareFunction and how CheckResult treats
        /// a -2 result.
        /// </summary>
        private ConnectMode _connectMode;
        /// <summary>
        /// Kept so the Ethernet reconnect loop can reopen the same address.
        /// </summary>
        private string _ip;
        /// <summary>
        /// Serial number kept so the USB reconnect loop can look the device up in a fresh listing
        /// and reopen it on the COM port that listing reports.
        /// </summary>
        private string _sn;

        /// <summary>
        /// Static field, so it is resolved from the service locator when the type is initialized,
        /// before the first static call such as GetSNWithIP. The locator must be configured by
        /// then.
        /// </summary>
        private static readonly ApplicationEnvironmentVariable _environmentVariable = ServiceLocator.Current.GetInstance<ApplicationEnvironmentVariable>();
        private ThorLogger _logger = ServiceLocator.Current.GetInstance<ThorLogger>();

        #region 获取配置文件的属性

        /// <summary>
        /// Every property here with a private setter gets its value only in ReadConfig, from the
        /// device configuration key of matching name. MeasureLaserSetHigh is also the current that
        /// StartLaser() sends.
        /// </summary>
        public float LaserTemp { get; private set; }

        public float LaserTempDiff { get; private set; }

        public float MeasurePressure { get; private set; }

        public float MeasureFlow { get; private set; }

        public float MeasureLaserSetLow { get; private set; }

        public float MeasureLaserSetHigh { get; private set; }

        /// <summary>
        /// Unlike the properties around them, the two tracked values are publicly settable and are
        /// not assigned anywhere in this class.
        /// </summary>
        public float MeasureLaserSetLow_Tracked { get; set; }

        public float MeasureLaserSetHigh_Tracked { get; set; }

        public float Amplitude { get; private set; }

        public float Amplitude_track { get; private set; }

        public float F_0 { get; private set; }

        public float F_0_O2 { get; private set; }

        public float PhaseOffset { get; private set; }

        public int Divider { get; private set; }

        public int T_peaktrack { get; private set; }

        public int Wait_0 { get; private set; }

        public int Wait_track { get; private set; }

        public int T_int { get; private set; }

        public int T_int_track { get; private set; }

        public float Stepsize_track { get; private set; }

        public float Half_range { get; private set; }

        public int Dev_track { get; private set; }

        public float Spectral_offset { get; private set; }

        public int Xvalue { get; private set; }

        public int Xvalue_track { get; private set; }

        public int T_laser_settle { get; private set; }

        public float F_check_min { get; private set; }

        public float F_check_max { get; private set; }

        public float Q_check_min { get; private set; }

        public float Signal_peak_min { get; private set; }

        public float CH4_switch_low { get; private set; }

        public float CH4_switch_high { get; private set; }

        public float F_track { get; private set; }

        public float Limit_H2O_high { get; private set; }

        public float Limit_H2O_low { get; private set; }

        public int Diff_pressure { get; private set; }

        public int Diff_flow { get; private set; }

        public float Limit_CH4 { get; private set; }

        public float Overload { get; private set; }

        public float ADMtemp { get; private set; }

        public float Diff_ADMtemp { get; private set; }

        public int Agent_time_over { get; private set; }

        public float Alpha1 { get; private set; }

        public float Alpha2 { get; private set; }

        /// <summary>
        /// Checked at the top of every reconnect attempt and in the token error loops. Setting it
        /// to true makes a running reconnect loop throw AbortException instead of retrying.
        /// </summary>
        public bool StopReconnect { get; set; }

        #endregion

        /// <summary>
        /// Opens a temporary connection, claims the device, reads its info and releases it again,
        /// returning the serial number. It returns null when no handle can be opened, and throws
        /// HardwareException when any later step fails.
        /// </summary>
        public static string GetSNWithIP(string ip)
        {
            CH4DeviceInfo info;
            var handler = IntPtr.Zero;
            try
            {
                handler = CH4Wrapper.OpenWithIP(ip, 5000);
                // The finally block still runs on this early return, so Close is called here with
                // IntPtr.Zero.
                if (handler == IntPtr.Zero)
                    return null;
                // The socket timeout is applied before any device command, so a silent device
                // cannot block the later calls beyond that limit.
                var result = CH4Wrapper.SetSocketTimeout(handler, (int)_environmentVariable.ListTimeOut);
                if (result != 0)
                    throw new HardwareException($"Set timeout failed. The error code is: {result}");
                if (CH4Wrapper.OccupyDevice(handler) != 0)
                {
                    var errorBuilder = new StringBuilder(1024);
                    CH4Wrapper.GetError(handler, errorBuilder, errorBuilder.Capacity);
                    throw new HardwareException($"Occupy device return Error. The detail is followed: {errorBuilder}");
                }

                // The token here is the handle's numeric value narrowed to int, unlike the
                // instance methods, which use GetHashCode.
                if (CH4Wrapper.SetOrVerifyToken(handler, (int)handler.ToInt64()) != 0)
                {
                    var errorBuilder = new StringBuilder(1024);
                    CH4Wrapper.GetError(handler, errorBuilder, errorBuilder.Capacity);
                    // Once the device is occupied, each failing step releases it before throwing
                    // so the claim is not left behind; the error text is read first, while the
                    // handle still holds it.
                    CH4Wrapper.ReleaseOccupy(handler);
                    throw new HardwareException($"Set or verify token failed. {errorBuilder}");
                }

                if (CH4Wrapper.GetDeviceInfo(handler, out info) != 0)
                {
                    var errorBuilder = new StringBuilder(1024);
                    CH4Wrapper.GetError(handler, errorBuilder, errorBuilder.Capacity);
                    CH4Wrapper.ReleaseOccupy(handler);
                    throw new HardwareException($"Get device info return Error. The detail is followed:  {errorBuilder}");
                }

                // A failed release also throws, so no serial number is returned even though the
                // device info was read.
                if (CH4Wrapper.ReleaseOccupy(handler) != 0)
                {
                    var errorBuilder = new StringBuilder(1024);
                    CH4Wrapper.GetError(handler, errorBuilder, errorBuilder.Capacity);
                    throw new HardwareException($"Release occupy return Error. The detail is followed: {errorBuilder}");
                }
            }
            finally
            {
                // Closes the temporary handle on every path, success and exception alike.
                CH4Wrapper.Close(handler);
            }
            // info was filled by the out parameter of GetDeviceInfo; execution reaches this line
            // only if that call and the release both returned 0.
            return info.serialNumber;
        }

        /// <summary>
        /// Process-wide setup of the native wrapper; isSimulator is handed on unchanged.
        /// </summary>
        public static void Init(bool isSimulator)
        {
            CH4Wrapper.Init(isSimulator);
        }

        public static void Release()
        {
            CH4Wrapper.Release();
        }

        /// <summary>
        /// Returns an empty string when the native call returns zero or less; otherwise it returns
        /// the text written into the 1024-character buffer.
        /// </summary>
        public static string List()
        {
            var sb = new StringBuilder(1024);
            if (CH4Wrapper.List(sb, sb.Capacity) <= 0)
                return "";
            return sb.ToString();
        }

        /// <summary>
        /// Raised by the watchdog for a hung Ethernet command, or at the first communication
        /// failure of a USB command.
        /// </summary>
        public event EventHandler TimeOut;

        /// <summary>
        /// Raised after TimeOut once the hung Ethernet commands have finished, or when a USB
        /// reconnect succeeds while the connection is still open.
        /// </summary>
        public event EventHandler Reconnected;

        /// <summary>
        /// Body of the Ethernet watchdog thread. Each round waits for a command start, counts
        /// seconds until eight pass with no new start, and if a command is still running, signals a
        /// timeout and waits for all commands to end.
        /// </summary>
        private void WatchTCPTimeout()
        {
            while (_opened)
            {
                // Blocks until a command starts or Close sets the event; the check just after lets
                // Close end the thread here.
                _commandExecuteEvent.WaitOne();
                if (!_opened)
                    break;
                // ExecuteHardwareFunction resets _timeoutCount to 0 at every command start, so
                // this inner loop ends only after about eight seconds with no new start. For
                // example, a command starting at second 5 pushes the end to about second 13.
                while (_timeoutCount < 8 && _opened)
                {
                    Interlocked.Increment(ref _timeoutCount);
                    Thread.Sleep(1000);
                }

                // If nothing is executing after the wait, the round ends silently and the thread
                // goes back to waiting.
                if (_executingCommandCount != 0 && _opened)
                {
                    TimeOut?.Invoke(this, EventArgs.Empty);
                    // Created after TimeOut is raised; until then the command paths skip the Set
                    // because of the null check.
                    _timeoutExecuteEvent = new AutoResetEvent(false);
                    // Polls once a second, or sooner when a command's finally block sets the
                    // event, until no command is in flight, retries included.
                    while (_executingCommandCount > 0)
                        _timeoutExecuteEvent.WaitOne(1000);
                    // The counter can only fall to 0 after the stuck command and any reconnect it
                    // started have returned or thrown, so Reconnected follows TimeOut once per
                    // round.
                    Reconnected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Opens and claims the device over TCP, reads the whole configuration and starts the
        /// watchdog thread. Each failure throws HardwareException after undoing the steps already
        /// done.
        /// </summary>
        public void OpenViaEthernet(string ip)
        {
            _ip = ip;
            _connectMode = ConnectMode.Ethernet;
            _handler = CH4Wrapper.OpenWithIP(ip, 5000);
            if (_handler == IntPtr.Zero)
                throw new HardwareException("Open with socket failed.");
            // Set on the new handle before any device command, as in GetSNWithIP.
            var result = CH4Wrapper.SetSocketTimeout(_handler, (int)_environmentVariable.ListTimeOut);
            if (result != 0)
            {
                CH4Wrapper.Close(_handler);
                throw new HardwareException($"Set timeout before open failed. The error code is: {result}");
            }
            if (CH4Wrapper.OccupyDevice(_handler) != 0)
            {
                var error = GetError();
                CH4Wrapper.Close(_handler);
                throw new HardwareException("Occupy device failed. The detail is followed: " + error);
            }
            // GetHashCode is the same token value the reconnect path sends again, so the device
            // sees one owner across reconnections.
            if (CH4Wrapper.SetOrVerifyToken(_handler, GetHashCode()) != 0)
            {
                var error = GetError();
                CH4Wrapper.ReleaseOccupy(_handler);
                CH4Wrapper.Close(_handler);
                throw new HardwareException("Set or verify token failed. " + error);
            }
            try
            {
                // Runs while _opened is still false, so each read calls the wrapper directly
                // without the retry loop, and a communication failure here aborts the open.
                ReadConfig();
            }
            catch (Exception ex)
            {
                // A release result of -1 adds the device error text to the message; any other
                // result rethrows with the original message only.
                if (CH4Wrapper.ReleaseOccupy(_handler) == -1)
                {
                    var error = GetError();
                    CH4Wrapper.Close(_handler);
                    throw new HardwareException(ex.Message + error);
                }

                CH4Wrapper.Close(_handler);
                throw new HardwareException(ex.Message);
            }

            // Set only after the configuration is read; from here on all commands and config reads
            // go through the retry path.
            _opened = true;
            // New Thread creates a foreground thread, and WatchTCPTimeout loops until Close clears
            // _opened.
            var thread = new Thread(WatchTCPTimeout);
            thread.Start();
        }

        /// <summary>
        /// Same open sequence as OpenViaEthernet, but it opens by COM port, sets no socket timeout
        /// and starts no watchdog thread. For USB, timeouts show up as a CommunicationException
        /// handled in ExecuteHardwareFunction.
        /// </summary>
        public void OpenViaUSB(string com, string sn)
        {
            _connectMode = ConnectMode.USB;
            _sn = sn;
            // The com argument, not sn, is what opens the port; sn is only stored for finding the
            // device again on reconnect.
            _handler = CH4Wrapper.OpenWithSN(com);
            if (_handler == IntPtr.Zero)
                throw new HardwareException("Open with SN failed.");
            if (CH4Wrapper.OccupyDevice(_handler) != 0)
            {
                var error = GetError();
                CH4Wrapper.Close(_handler);
                throw new HardwareException("Occupy device failed. The detail is followed: " + error);
            }
            if (CH4Wrapper.SetOrVerifyToken(_handler, GetHashCode()) != 0)
            {
                var error = GetError();
                CH4Wrapper.ReleaseOccupy(_handler);
                CH4Wrapper.Close(_handler);
                throw new HardwareException("Set or verify token failed. " + error);
            }
            // As in OpenViaEthernet, the configuration read runs before _opened is set, so it
            // bypasses the retry path.
            try
            {
                ReadConfig();
            }
            catch (Exception ex)
            {
                if (CH4Wrapper.ReleaseOccupy(_handler) == -1)
                {
                    var error = GetError();
                    CH4Wrapper.Close(_handler);
                    throw new HardwareException(ex.Message + error);
                }

                CH4Wrapper.Close(_handler);
                throw new HardwareException(ex.Message);
            }

            _opened = true;
        }

        /// <summary>
        /// Only float, int, uint and double are handled. Any other T returns default(T) without an
        /// error. The TryParse calls use the invariant culture, so the decimal point of the device
        /// text is read as such on machines whose culture uses a decimal comma.
        /// </summary>
        private static T ParseConfigFileParameterValue<T>(string parameterName, string valueStr)
        {
            var isSucceeded = true;
            var result = default(T);
            if (typeof(T) == typeof(float))
            {
                float v;
                isSucceeded = float.TryParse(valueStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
                // The parsed value is boxed to object before the cast to T because the compiler
                // allows no direct conversion from float to an open generic T; the type check
                // above makes the cast succeed.
                result = (T)(object)v;
            }
            else if (typeof(T) == typeof(int))
            {
                int v;
                isSucceeded = int.TryParse(valueStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
                result = (T)(object)v;
            }
            else if (typeof(T) == typeof(uint))
            {
                uint v;
                isSucceeded = uint.TryParse(valueStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
                result = (T)(object)v;
            }
            else if (typeof(T) == typeof(double))
            {
                double v;
                isSucceeded = double.TryParse(valueStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
                result = (T)(object)v;
            }

            // Parse failures become a plain Exception naming the key and raw text; the Open
            // methods catch it and rethrow it as HardwareException.
            if (!isSucceeded)
                throw new Exception("ReadConfig Error: The value(valueStr: " + valueStr + ") of parameter: " +
                                    parameterName + " failed to be parsed.");
            return result;
        }

        /// <summary>
        /// Runs one device command and recovers from a CommunicationException by reconnecting and
        /// running the same action again. Reconnect steps call this method recursively, so a
        /// failure inside them starts its own nested reconnect loop. Other exception types pass
        /// through unchanged.
        /// </summary>
        private void ExecuteHardwareFunction(Action action)
        {
            if (_connectMode == ConnectMode.Ethernet)
            {
                // Resetting the count and raising the in-flight counter before signaling lets the
                // watchdog see this command as running from the moment it wakes.
                Interlocked.Exchange(ref _timeoutCount, 0);
                Interlocked.Increment(ref _executingCommandCount);
                _commandExecuteEvent.Set();
                try
                {
                    action.Invoke();
                }
                catch (CommunicationException)
                {
                    // The loop reruns until one full reconnect and a rerun of the action succeed.
                    // A step that throws anything other than a CommunicationException leaves the
                    // loop and the method.
                    var isSucceeded = false;
                    do
                    {
                        // Checked first in each attempt, so setting StopReconnect ends an endless
                        // reconnect with AbortException.
                        if (StopReconnect)
                            throw new AbortException("Stop reconnect.");
                        // Closes the old handle and clears the field before reopening, so a failed
                        // reopen leaves _handler as IntPtr.Zero rather than a closed handle.
                        if (_handler != IntPtr.Zero)
                        {
                            CH4Wrapper.Close(_handler);
                            _handler = IntPtr.Zero;
                        }

                        _handler = CH4Wrapper.OpenWithIP(_ip, 5000);
                        if (_handler == IntPtr.Zero)
                        {
                            _logger.Log("Failed to create socket for reconnection.", TaldeTo.LandetorLogLevel.Error);
                            // continue in a do-while jumps to the condition, which is still false,
                            // so the next attempt starts at once, with no delay between failed
                            // socket opens.
                            continue;
                        }

                        // Each reconnect step runs through this method again, so a socket timeout
                        // or token failure that throws CommunicationException is itself retried by
                        // a nested loop before control returns here.
                        ExecuteHardwareFunction(() =>
                        {
                            if (CH4Wrapper.SetSocketTimeout(_handler, (int)_environmentVariable.ListTimeOut) != 0)
                                throw new CommunicationException();
                        });
                        ExecuteHardwareFunction(() =>
                        {
                            if (CH4Wrapper.SetOrVerifyToken(_handler, GetHashCode()) != 0)
                            {
                                // Logs every pending error text until GetError returns an empty
                                // string or StopReconnect is set, then throws so the nested call
                                // reconnects again.
                                while (!StopReconnect)
                                {
                                    var error = GetError();
                                    if (string.IsNullOrEmpty(error))
                                        break;
                                    _logger.Log("Failed to verify token in reconnection! Error: " + error,
                                        TaldeTo.LandetorLogLevel.Error);
                                }

                                throw new CommunicationException();
                            }
                        });
                        // The action runs through the method again as well, so a second
                        // communication failure triggers a fresh reconnect rather than escaping.
                        ExecuteHardwareFunction(action);
                        isSucceeded = true;
                    } while (!isSucceeded);
                }
                finally
                {
                    // Runs on success and on any exception, so the counter matches the increment
                    // above even when a nested call throws.
                    Interlocked.Decrement(ref _executingCommandCount);
                    // Wakes a watchdog that is waiting for in-flight commands to finish; before
                    // the first timeout the field is null and nothing happens.
                    _timeoutExecuteEvent?.Set();
                }
            }
            else if (_connectMode == ConnectMode.USB)
            {
                // The USB path uses no counters or watchdog; the first communication failure
                // raises TimeOut at once.
                try
                {
                    action.Invoke();
                }
                catch (CommunicationException)
                {
                    TimeOut?.Invoke(this, EventArgs.Empty);
                    var isSucceeded = false;
                    do
                    {
                        if (StopReconnect)
                            throw new AbortException("Stop reconnect.");
                        if (_handler != IntPtr.Zero)
                        {
                            CH4Wrapper.Close(_handler);
                            _handler = IntPtr.Zero;
                        }

                        // A fresh device listing each attempt finds the device by serial number,
                        // so it can be reopened on the COM port the listing now reports.
                        var deviceEntry = new CH4DeviceEntry();
                        var device = deviceEntry.List().FirstOrDefault(d => d.SN == _sn);
                        if (device != null)
                        {
                            // A 250 ms pause between finding the device and opening its port.
                            Thread.Sleep(250);
                            _handler = CH4Wrapper.OpenWithSN(device.COM);
                            if (_handler != IntPtr.Zero)
                            {
                                // Only the token check and the action are repeated here; no socket
                                // timeout applies to USB.
                                ExecuteHardwareFunction(() =>
                                {
                                    if (CH4Wrapper.SetOrVerifyToken(_handler, GetHashCode()) != 0)
                                    {
                                        while (!StopReconnect)
                                        {
                                            var error = GetError();
                                            if (string.IsNullOrEmpty(error))
                                                break;
                                            _logger.Log("Failed to verify token in reconnection! Error: " + error,
                                                TaldeTo.LandetorLogLevel.Error);
                                        }

                                        throw new CommunicationException();
                                    }
                                });
                                ExecuteHardwareFunction(action);
                                isSucceeded = true;
                            }
                        }

                        // Every attempt ends with a one-second pause, whether or not the device
                        // was found, including the attempt that succeeded.
                        Thread.Sleep(1000);
                    } while (!isSucceeded && _opened);

                    // The loop also ends when Close clears _opened; the method then returns
                    // without an exception and without raising Reconnected, and the action has not
                    // run again.
                    if (_opened)
                        Reconnected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Maps a GetConfig return code: -1 becomes CommunicationException, so the retry path
        /// reconnects, and -2 becomes HardwareException with the device error text. Any other value
        /// is accepted.
        /// </summary>
        private void ExecuteGetConfigCommand(Func<int> func)
        {
            void Action()
            {
                var result = func.Invoke();
                if (result == -1)
                    throw new CommunicationException();
                if (result == -2)
                    throw new HardwareException("GetConfig Failed. The detail is followed: " + GetError());
            }

            // During Open, _opened is false, so the read runs once directly and any exception goes
            // to the Open method's catch block.
            if (_opened)
                ExecuteHardwareFunction(Action);
            else
                Action();
        }

        /// <summary>
        /// Reads each configuration key into its property or field. One buffer is reused, so each
        /// value must be parsed before the next GetConfig call writes into it. The first read or
        /// parse that fails throws, and the values assigned before it stay set.
        /// </summary>
        private void ReadConfig()
        {
            // Each GetConfig call gets this 16-character buffer; its capacity is the only length
            // limit the call receives.
            const int MaxLengthOfTemplateString = 16;
            var sb = new StringBuilder(MaxLengthOfTemplateString);
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "lasertemp", sb));
            LaserTemp = ParseConfigFileParameterValue<float>("lasertemp", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "diff_lasertemp", sb));
            LaserTempDiff = ParseConfigFileParameterValue<float>("diff_lasertemp", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "amplitude_QTF", sb));
            _QTFScanParams.amplitude = ParseConfigFileParameterValue<float>("amplitude_QTF", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "f_0", sb));
            F_0 = ParseConfigFileParameterValue<float>("f_0", sb.ToString());
            // The same "f_0" text is parsed twice, once for F_0 and once for the scan centre, so
            // both always start equal.
            _QTFScanParams.f_center = ParseConfigFileParameterValue<float>("f_0", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "span", sb));
            _QTFScanParams.span = ParseConfigFileParameterValue<float>("span", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "span_fine", sb));
            _QTFScanParams.span_fine = ParseConfigFileParameterValue<float>("span_fine", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "resolution", sb));
            _QTFScanParams.resolution = ParseConfigFileParameterValue<float>("resolution", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "resolution_fine", sb));
            _QTFScanParams.resolution_fine = ParseConfigFileParameterValue<float>("resolution_fine", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "wait_QTF", sb));
            _QTFScanParams.QTF_wait = ParseConfigFileParameterValue<float>("wait_QTF", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "t_int_QTF", sb));
            _QTFScanParams.integration_time = ParseConfigFileParameterValue<float>("t_int_QTF", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "divider", sb));
            Divider = ParseConfigFileParameterValue<int>("divider", sb.ToString());
            // As with f_0, one "divider" value fills both Divider and the scan parameters.
            _QTFScanParams.divider = ParseConfigFileParameterValue<int>("divider", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "speed", sb));
            // Parsed as uint, so a negative speed text fails the parse and aborts the open.
            _pumpSpeed = ParseConfigFileParameterValue<uint>("speed", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "purge_flow", sb));
            _purgeFlow = ParseConfigFileParameterValue<int>("purge_flow", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "purge_pressure", sb));
            _purgePressure = ParseConfigFileParameterValue<int>("purge_pressure", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "purge_pump", sb));
            _purgePump = ParseConfigFileParameterValue<int>("purge_pump", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Meas_Pressure", sb));
            MeasurePressure = ParseConfigFileParameterValue<float>("Meas_Pressure", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Meas_Flow", sb));
            MeasureFlow = ParseConfigFileParameterValue<float>("Meas_Flow", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Meas_LaserSetLow", sb));
            MeasureLaserSetLow = ParseConfigFileParameterValue<float>("Meas_LaserSetLow", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Meas_LaserSetHigh", sb));
            MeasureLaserSetHigh = ParseConfigFileParameterValue<float>("Meas_LaserSetHigh", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "amplitude", sb));
            Amplitude = ParseConfigFileParameterValue<float>("amplitude", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "amplitude_track", sb));
            Amplitude_track = ParseConfigFileParameterValue<float>("amplitude_track", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "phaseoffset", sb));
            PhaseOffset = ParseConfigFileParameterValue<float>("phaseoffset", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "t_peaktrack", sb));
            T_peaktrack = ParseConfigFileParameterValue<int>("t_peaktrack", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "wait_0", sb));
            Wait_0 = ParseConfigFileParameterValue<int>("wait_0", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "wait_track", sb));
            Wait_track = ParseConfigFileParameterValue<int>("wait_track", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "t_int_track", sb));
            T_int_track = ParseConfigFileParameterValue<int>("t_int_track", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "stepsize_track", sb));
            Stepsize_track = ParseConfigFileParameterValue<float>("stepsize_track", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "half_range", sb));
            Half_range = ParseConfigFileParameterValue<float>("half_range", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "dev_track", sb));
            Dev_track = ParseConfigFileParameterValue<int>("dev_track", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "spectral_offset", sb));
            Spectral_offset = ParseConfigFileParameterValue<float>("spectral_offset", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Xvalue", sb));
            Xvalue = ParseConfigFileParameterValue<int>("Xvalue", sb.ToString());
            // The device key is spelled "XValue_track" while the property is Xvalue_track; the key
            // string is what GetConfig receives.
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "XValue_track", sb));
            Xvalue_track = ParseConfigFileParameterValue<int>("XValue_track", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "t_laser_settle", sb));
            T_laser_settle = ParseConfigFileParameterValue<int>("t_laser_settle", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "f_check_min", sb));
            F_check_min = ParseConfigFileParameterValue<float>("f_check_min", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "f_check_max", sb));
            F_check_max = ParseConfigFileParameterValue<float>("f_check_max", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Q_check_min", sb));
            Q_check_min = ParseConfigFileParameterValue<float>("Q_check_min", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Signal_peak_min", sb));
            Signal_peak_min = ParseConfigFileParameterValue<float>("Signal_peak_min", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "CH4_switch_low", sb));
            CH4_switch_low = ParseConfigFileParameterValue<float>("CH4_switch_low", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "CH4_switch_high", sb));
            CH4_switch_high = ParseConfigFileParameterValue<float>("CH4_switch_high", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "f_track", sb));
            F_track = ParseConfigFileParameterValue<float>("f_track", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Limit_H2O_high", sb));
            Limit_H2O_high = ParseConfigFileParameterValue<float>("Limit_H2O_high", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Limit_H2O_low", sb));
            Limit_H2O_low = ParseConfigFileParameterValue<float>("Limit_H2O_low", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "diff_pressure", sb));
            Diff_pressure = ParseConfigFileParameterValue<int>("diff_pressure", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "diff_flow", sb));
            Diff_flow = ParseConfigFileParameterValue<int>("diff_flow", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "Limit_CH4", sb));
            Limit_CH4 = ParseConfigFileParameterValue<float>("Limit_CH4", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "overload", sb));
            Overload = ParseConfigFileParameterValue<float>("overload", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "ADMtemp", sb));
            ADMtemp = ParseConfigFileParameterValue<float>("ADMtemp", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "diff_ADMtemp", sb));
            Diff_ADMtemp = ParseConfigFileParameterValue<float>("diff_ADMtemp", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "agent_time_over", sb));
            Agent_time_over = ParseConfigFileParameterValue<int>("agent_time_over", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "alpha_1", sb));
            Alpha1 = ParseConfigFileParameterValue<float>("alpha_1", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "alpha_2", sb));
            Alpha2 = ParseConfigFileParameterValue<float>("alpha_2", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "t_int", sb));
            T_int = ParseConfigFileParameterValue<int>("t_int", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "f_0_O2", sb));
            F_0_O2 = ParseConfigFileParameterValue<float>("f_0_O2", sb.ToString());
            ExecuteGetConfigCommand(() => CH4Wrapper.GetConfig(_handler, "heat", sb));
            // The last key read; _heatEnableValue is set only if every earlier read and parse
            // succeeded.
            _heatEnableValue = ParseConfigFileParameterValue<int>("heat", sb.ToString());
        }

        /// <summary>
        /// Maps a native return code to an exception; every value other than -1 and -2 counts as
        /// success. On USB, a -2 with numeric error text is treated as a communication failure, so
        /// the caller's retry path reconnects; for example, error text "5" gives
        /// CommunicationException, while non-numeric text gives AbortException.
        /// </summary>
        private void CheckResult(Func<int> func, string operation)
        {
            var result = func.Invoke();

            // -1 always becomes CommunicationException, which ExecuteHardwareFunction catches to
            // start a reconnect.
            if (result == -1)
                throw new CommunicationException();

            if (result == -2)
            {
                var errorMessage = GetError();
                if (_connectMode == ConnectMode.USB)
                {
                    // Uses int.TryParse with the current culture and discards the parsed number;
                    // only whether the text is an integer matters.
                    if (int.TryParse(errorMessage, out _))
                        throw new CommunicationException("Failed to " + operation + ". Communication error is " +
                                                         errorMessage);
                    throw new AbortException("Aborted");
                }

                // On Ethernet, a -2 always becomes HardwareException, which the retry path does
                // not catch.
                throw new HardwareException("Failed to " + operation + ". The detail is followed: " + errorMessage);
            }
        }

        /// <summary>
        /// Gives up the device claim taken during open; Close does not do this itself.
        /// </summary>
        public void ReleaseOccupy()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.ReleaseOccupy(_handler), "release occupy");
            });
        }

        public void Close()
        {
            // Signals before clearing _opened: if the watchdog wakes first and sees _opened still
            // true, its counting loop checks the flag every second and exits soon after.
            _commandExecuteEvent.Set();
            _opened = false;
            // Closes the native handle without releasing the occupy claim and without clearing
            // _handler.
            CH4Wrapper.Close(_handler);
        }

        /// <summary>
        /// Reads the current error text of the current handle into a 1024-character buffer; an
        /// empty result means no error text is pending.
        /// </summary>
        private string GetError()
        {
            var sb = new StringBuilder(1024);
            CH4Wrapper.GetError(_handler, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// The value is written by the out parameter inside the lambda. If a reconnect reruns it,
        /// the value from the run that succeeded is returned; 0 stays only if the call never writes
        /// it.
        /// </summary>
        public int GetRestWarmUpTime()
        {
            var time = 0;
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetRemainWarmupTime(_handler, out time),
                    "get rest warm-up time");
            });
            return time;
        }

        /// <summary>
        /// Starts from PeripheryData.GetDefaultValue(), which is replaced by whatever the out
        /// parameter writes.
        /// </summary>
        public PeripheryData GetPeripheryData()
        {
            var peripheryData = PeripheryData.GetDefaultValue();
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetPeriphery(_handler, out peripheryData),
                    "get periphery data");
            });
            return peripheryData;
        }

        public FetchedData GetFetchedData()
        {
            var fetchedData = FetchedData.GetDefaultValue();
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetFetchedData(_handler, out fetchedData),
                    "get fetched data");
            });
            return fetchedData;
        }

        /// <summary>
        /// Uses MeasureLaserSetHigh as read from the configuration at open time.
        /// </summary>
        public void StartLaser()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.StartLaser(_handler, MeasureLaserSetHigh),
                    $"start laser with current {MeasureLaserSetHigh}");
            });
        }

        /// <summary>
        /// Same command as the parameterless overload but with the caller's current setpoint, which
        /// also appears in the error message.
        /// </summary>
        public void StartLaser(float setpoint)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.StartLaser(_handler, setpoint),
                    $"start laser with current {setpoint}");
            });
        }

        /// <summary>
        /// Sends the raw "heat" configuration value read at open, not a flag chosen by the caller.
        /// </summary>
        public void HeatEnable()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.HeatEnable(_handler, _heatEnableValue), "enable heat");
            });
        }

        /// <summary>
        /// Sends the scan settings gathered in ReadConfig, passed by ref, so any change the native
        /// call writes back stays in _QTFScanParams for GetQtfScanParams.
        /// </summary>
        public void StartQTFScan()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.QTFScan(_handler, ref _QTFScanParams), "start QTF scan");
            });
        }

        /// <summary>
        /// Both completion checks call IsQEPASCompleted; only the operation text in error messages
        /// differs from IsPeakSweepCompleted.
        /// </summary>
        public bool IsQTFScanCompleted()
        {
            var isCompleted = false;
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.IsQEPASCompleted(_handler, out isCompleted),
                    "get QTF scan completed");
            });
            return isCompleted;
        }

        public bool IsPeakSweepCompleted()
        {
            var isCompleted = false;
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.IsQEPASCompleted(_handler, out isCompleted),
                    "get peak sweep completed");
            });
            return isCompleted;
        }

        /// <summary>
        /// Returns a new QfitData replaced by the native out parameter once the call succeeds.
        /// </summary>
        public QfitData QFit()
        {
            var data = new QfitData();
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.QFit(_handler, out data), "do QFit");
            });
            return data;
        }

        /// <summary>
        /// The speed comes from the "speed" key; StopPump sets the speed to 0.
        /// </summary>
        public void StartPump()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetPumpSpeed(_handler, _pumpSpeed),
                    $"start pump with speed {_pumpSpeed}");
            });
        }

        public void StopPump()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetPumpSpeed(_handler, 0),
                    "stop pump");
            });
        }

        /// <summary>
        /// Locals are needed because out parameters cannot be captured by a lambda; they are copied
        /// out only after the command succeeds.
        /// </summary>
        public void GetLaserTemperatureAndCurrent(out float temperature, out float current)
        {
            float t = 0, c = 0;
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetLaserTemperatureAndCurrent(_handler, out t, out c),
                    "get temperature and current of laser");
            });

            temperature = t;
            current = c;
        }

        /// <summary>
        /// The flow, pressure and pump values are the configuration values read at open, not caller
        /// input.
        /// </summary>
        public void StartPurge()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.StartPurge(_handler, _purgeFlow, _purgePressure, _purgePump),
                    "start purge");
            });
        }

        public void StopPurge()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.StopPurge(_handler), "stop purge");
            });
        }

        public void SetPressure(float pressure)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetPressure(_handler, pressure),
                    $"set pressure with {pressure}");
            });
        }

        public void SetFlow(float flow)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetFlow(_handler, flow),
                    $"set flow with {flow}");
            });
        }

        /// <summary>
        /// The parameter is a local copy passed by ref, so whatever the native call writes back
        /// does not reach the caller.
        /// </summary>
        public void StartMeasure(OnpeakParams parameter)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.OnPeak(_handler, ref parameter),
                    "start measure");
            });
            // Set only after the command returns without exception; SwitchPeak and AutoRange
            // depend on this flag.
            IsMeasureRunning = true;
        }

        public void SetMeasurementIdle()
        {
            // Cleared before the command is sent, so the flag is false even when the idle command
            // throws.
            IsMeasureRunning = false;
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetMeasurmentIdle(_handler),
                    "set measurement to idle");
            });
        }

        /// <summary>
        /// Tracks whether StartMeasure has succeeded since the last SetMeasurementIdle; it is
        /// publicly settable, so callers can change it without any device command.
        /// </summary>
        public bool IsMeasureRunning { get; set; }

        public CH4DeviceInfo GetCH4DeviceInfo()
        {
            var ch4DeviceInfo = new CH4DeviceInfo();
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetDeviceInfo(_handler, out ch4DeviceInfo),
                    "set CH4 Device Info");
            });
            return ch4DeviceInfo;
        }

        /// <summary>
        /// As in StartMeasure, the by-ref parameter is a local copy and any write-back is
        /// discarded.
        /// </summary>
        public void StartPeakSweep(PeakSweepParams parameter)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.PeakSweep(_handler, ref parameter), "start peak sweep");
            });
        }

        /// <summary>
        /// xValue is passed through unchanged; the result comes from the out parameter.
        /// </summary>
        public TrackPeakData TrackPeak(int xValue)
        {
            var trackPeakData = new TrackPeakData();
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.TrackPeak(_handler, xValue, out trackPeakData), "track peak");
            });
            return trackPeakData;
        }

        /// <summary>
        /// Returns the scan settings as they stand after ReadConfig or the last StartQTFScan.
        /// </summary>
        public QtfScanParams GetQtfScanParams()
        {
            return _QTFScanParams;
        }

        public void Stop()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.Stop(_handler), "stop");
            });
        }

        public void SkipWarmup()
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SkipWarmup(_handler), "skip Warm-up");
            });
        }

        /// <summary>
        /// The status text is limited to the 700-character buffer passed to the native call.
        /// </summary>
        public string Status()
        {
            var status = new StringBuilder(700);
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.Status(_handler, status), "get QEPAS status");
            });
            return status.ToString();
        }

        /// <summary>
        /// Does nothing when no measurement is running, as judged by IsMeasureRunning, so the call
        /// is silently skipped rather than failing.
        /// </summary>
        public void SwitchPeak(bool isSensitivityHigh)
        {
            if (!IsMeasureRunning)
                return;
            ExecuteHardwareFunction(() =>
            {
                // The flag is sent as 1 for true and 0 for false.
                CheckResult(() => CH4Wrapper.SwitchPeak(_handler, isSensitivityHigh ? 1 : 0),
                    $"switch Peak to {isSensitivityHigh}");
            });
        }

        /// <summary>
        /// Same guard and 1/0 mapping as SwitchPeak.
        /// </summary>
        public void AutoRange(bool isAutoRange)
        {
            if (!IsMeasureRunning)
                return;
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.AutoRange(_handler, isAutoRange ? 1 : 0),
                    $"set autorange to {isAutoRange}");
            });
        }

        public void SetIPAddress(string ip)
        {
            ExecuteHardwareFunction(() =>
            {
                // Dots and slashes are both replaced by commas before sending; for example
                // "a.b.c.d/n" is sent as "a,b,c,d,n". SetIPGateway and SetIPDNS apply the same
                // conversion.
                CheckResult(() => CH4Wrapper.SetIPAddress(_handler, ip.Replace('.', ',').Replace('/', ',')),
                    $"set IP address to {ip}");
            });
        }

        /// <summary>
        /// The address is read into a 32-character buffer, as are the gateway and DNS reads below.
        /// </summary>
        public string GetIPAddress()
        {
            var sb = new StringBuilder(32);
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetIPAddress(_handler, sb), "get IP address");
            });
            return sb.ToString();
        }

        public void SetIPGateway(string gateway)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetIPGateway(_handler, gateway.Replace('.', ',').Replace('/', ',')),
                    $"set IP gateway to {gateway}");
            });
        }

        public string GetIPGateway()
        {
            var sb = new StringBuilder(32);
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetIPGateway(_handler, sb), "get IP gateway");
            });
            return sb.ToString();
        }

        public void SetIPDNS(string dns)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetIPDNS(_handler, dns.Replace('.', ',').Replace('/', ',')),
                    $"set IP DNS to {dns}");
            });
        }

        public string GetIPDNS()
        {
            var sb = new StringBuilder(32);
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetIPDNS(_handler, sb), "get IP DNS");
            });
            return sb.ToString();
        }

        /// <summary>
        /// The bool goes to the native call as is, without the 1/0 mapping used by SwitchPeak.
        /// </summary>
        public void SetDHCP(bool isEnabled)
        {
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.SetDHCP(_handler, isEnabled), $"set DHCP to {isEnabled}");
            });
        }

        /// <summary>
        /// The out value is copied back through the captured local, as in the other getters; false
        /// remains if the call never writes it.
        /// </summary>
        public bool GetDHCP()
        {
            var isEnabled = false;
            ExecuteHardwareFunction(() =>
            {
                CheckResult(() => CH4Wrapper.GetDHCP(_handler, out isEnabled),
                    $"get DHCP to {isEnabled}");
            });
            return isEnabled;
        }
    }
}
