/*
 * The device screen's view model polls the device each cycle under _deviceLock, parsing its status
 * into HardwareState and then reading either the remaining warm-up time, a measurement reading or
 * the gas conditions. The start command runs a long sequence on a worker thread: pump, pressure,
 * flow, heating, laser temperature wait, QTF scan and check, then peak sweep and measure. After
 * that, each polling cycle appends readings to the chart series and feeds the alert service, the
 * signal-low checker, the statistics and an optional CSV log, and tracks the peak again after
 * every T_peaktrack seconds. The volatile _isMeasuring flag gates the commands and aborts any
 * wait, so stop and close clear it before taking the device lock. _logLock guards the log writer.
 */
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Thorlabs.QEPAS.CH4.Common;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.CH4.ViewModels.Helpers;
using Thorlabs.QEPAS.CH4.Views;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Controls;
using Thorlabs.QEPAS.Shared.Events;
using Thorlabs.QEPAS.Shared.PollingService;
using Thorlabs.QEPAS.Shared.ViewModels;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    /// <summary>
    /// The device screen: polls the device, runs the measurement, and shows, checks and logs its
    /// readings. Nothing here but the command handlers and the desktop alerts touches WPF.
    /// </summary>
    public class MainContentViewModel : BindableBase
    {
        /// <summary>
        /// Labels of the two kinds of pause; AddBreak writes each as its own line in the data log.
        /// </summary>
        private const string PeakTrackerPause = "Pause for gathering peak tracker data";
        private const string LaserSettlePause = "Pause for laser to be settled down";

        readonly ThorLogger _logger = ServiceLocator.Current.GetInstance<ThorLogger>();
        ApplicationEnvironmentVariable _applicationEnvironmentVariable = ServiceLocator.Current.GetInstance<ApplicationEnvironmentVariable>();

        /// <summary>
        /// Carries changes of the time indication, which swap the x axis label provider.
        /// </summary>
        IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

        private readonly CH4Device _device;
        private readonly QEPAS_CH4 _qepasCh4;
        /// <summary>
        /// Started at the end of the constructor and stopped only in Close.
        /// </summary>
        private readonly IPollingService _pollingService = new PollingService(1000);

        /// <summary>
        /// One device command sequence at a time: a polling cycle, the start sequence or a stop.
        /// </summary>
        private readonly object _deviceLock = new object();
        /// <summary>
        /// Guards _logWriter, which polling cycles write to while the log is opened or closed
        /// elsewhere.
        /// </summary>
        private readonly object _logLock = new object();

        /// <summary>
        /// The UI thread's context in the program (null in tests), where CanExecuteChanged is raised
        /// and the alert service takes the readings, since the alert window binds its list.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        /// <summary>
        /// Decides which readings reach the data log; it is set from UpdateRate when each
        /// measurement starts.
        /// </summary>
        private readonly LogDataPicker _logDataPicker = new LogDataPicker();
        /// <summary>
        /// Fed with the lock-in 2f x and y of each reading, and reset at each start.
        /// </summary>
        private readonly CH4SignalLowChecker _signalLowChecker = new CH4SignalLowChecker();
        /// <summary>
        /// Built over DataSeriesCH4, so its statistics follow the same points the chart shows.
        /// </summary>
        private readonly StatisticsService _statisticsService;
        /// <summary>
        /// Flow and humidity are not charted; they are kept for the statistics export.
        /// </summary>
        private readonly XyDataSeries<TimeSpan, float> _dataSeriesFlow = new XyDataSeries<TimeSpan, float>();
        private readonly XyDataSeries<TimeSpan, float> _dataSeriesHumidity = new XyDataSeries<TimeSpan, float>();

        /// <summary>
        /// Handle of the abiding signal-low warning; null while no warning is shown.
        /// </summary>
        private StatusMessageAbiding _signalLowMessage;
        private StreamWriter _logWriter;
        /// <summary>
        /// Written by the UI thread and by worker tasks, and read by polling cycles and by the
        /// WaitUntil loop.
        /// </summary>
        private volatile bool _isMeasuring;
        /// <summary>
        /// Makes one settle break per settling period rather than one per reading.
        /// </summary>
        private bool _isLaserSettling;
        /// <summary>
        /// Set under the device lock, so a polling cycle already waiting for the lock returns
        /// without touching the device after Close.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// The x value of each point is the time since this moment.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Time of the last peak tracking; AddReading compares it with T_peaktrack.
        /// </summary>
        private DateTime _peakTrackTime;

        private CustomDesktopAlertManager _desktopAlertManager;
        private CustomDesktopAlert _disconnectAlert;

        public ConfigViewModel ConfigViewModel { get; }

        public StatusBarManager StatusBarManager { get; } = new StatusBarManager(3000);

        public XyDataSeries<TimeSpan, float> DataSeriesCH4 { get; } = new XyDataSeries<TimeSpan, float>();

        public XyDataSeries<TimeSpan, float> DataSeriesPressure { get; } = new XyDataSeries<TimeSpan, float>();

        public ILabelProvider PressureLabelProvider { get; }

        private HardwareState _hardwareState = HardwareState.Init;
        public HardwareState HardwareState
        {
            get => _hardwareState;
            private set
            {
                // SetProperty returns true only on a change, so the settings panel, the commands
                // and the error alert react once per change. Polling Error in many cycles shows a
                // single alert.
                if (SetProperty(ref _hardwareState, value))
                {
                    ConfigViewModel.HardwareState = value;
                    RaiseCommandsCanExecuteChanged();
                    // The desktop alerts exist only once the view has enabled them.
                    if (value == HardwareState.Error && _desktopAlertManager != null)
                    {
                        ShowErrorAlert();
                    }
                }
            }
        }

        private int _restWarmUpTime;
        public int RestWarmUpTime
        {
            get => _restWarmUpTime;
            private set => SetProperty(ref _restWarmUpTime, value);
        }

        private string _pressureStr;
        public string PressureStr
        {
            get => _pressureStr;
            private set => SetProperty(ref _pressureStr, value);
        }

        private string _flowStr;
        public string FlowStr
        {
            get => _flowStr;
            private set => SetProperty(ref _flowStr, value);
        }

        private string _humidityStr;
        public string HumidityStr
        {
            get => _humidityStr;
            private set => SetProperty(ref _humidityStr, value);
        }

        private StatisticsData _statisticsData;
        public StatisticsData StatisticsData
        {
            get => _statisticsData;
            private set => SetProperty(ref _statisticsData, value);
        }

        TimeIndication _xAxisTimeIndication;
        public TimeIndication XAxisTimeIndication
        {
            get => _xAxisTimeIndication;
            private set
            {
                if (SetProperty(ref _xAxisTimeIndication, value))
                {
                    UpdateXLabelProvider();
                }
            }
        }

        /// <summary>
        /// The default matches the default x axis time indication, so the constructor's assignment
        /// refreshes it only when the setting differs.
        /// </summary>
        ILabelProvider _xLabelProvider = new XAxisLabelProviderTimeSpan();
        public ILabelProvider XLabelProvider
        {
            get => _xLabelProvider;
            set => SetProperty(ref _xLabelProvider, value);
        }

        /// <summary>
        /// TimeSpan(100000000) counts ticks of 100 ns, so the first window is 10 seconds wide.
        /// </summary>
        TimeSpanRange _measurementVisibleRange = new TimeSpanRange(TimeSpan.Zero, new TimeSpan(100000000));
        public TimeSpanRange MeasurementVisibleRange
        {
            get => _measurementVisibleRange;
            set
            {
                // A range from the chart or the axis limits window is kept within the measured
                // data, as in the logged data view.
                if (DataSeriesCH4.Count > 0)
                {
                    // With data up to 30 s, a request for 25 to 40 s is stored as 25 to 30 s, and
                    // a negative start is moved to zero. While there is no data, the range is
                    // stored unchanged.
                    if (value.Min < TimeSpan.Zero)
                        value.Min = TimeSpan.Zero;
                    TimeSpan max = (TimeSpan)DataSeriesCH4.XMax;
                    if (value.Max > max)
                        value.Max = max;
                }
                SetVisibleRange(value);
            }
        }

        private bool _isReviewMode;
        /// <summary>
        /// The user froze the chart: new readings don't move the visible range.
        /// </summary>
        public bool IsReviewMode
        {
            get => _isReviewMode;
            set => SetProperty(ref _isReviewMode, value);
        }

        private bool _isAllDataDisplay;
        /// <summary>
        /// The visible range runs from the first reading to the latest.
        /// </summary>
        public bool IsAllDataDisplay
        {
            get => _isAllDataDisplay;
            set => SetProperty(ref _isAllDataDisplay, value);
        }

        /// <summary>
        /// Their CanExecute predicates read HardwareState and _isMeasuring, so
        /// RaiseCommandsCanExecuteChanged must follow every change of either.
        /// </summary>
        public DelegateCommand StartMeasurementCommand { get; }
        public DelegateCommand StopMeasurementCommand { get; }
        public DelegateCommand PurgeCommand { get; }
        public DelegateCommand StopCommand { get; }
        public DelegateCommand AxisLimitsCommand { get; }
        public DelegateCommand StatisticsExportCommand { get; }

        /// <summary>
        /// The device's DeviceAlertService must exist; polling starts at once.
        /// </summary>
        public MainContentViewModel(CH4Device device)
        {
            _device = device;
            _qepasCh4 = device.QEPAS_CH4;
            // ConfigViewModel reads the device's members, which is why CH4Device creates this view
            // model last.
            ConfigViewModel = new ConfigViewModel(device);
            ConfigViewModel.IsConfigViewEnabled = true;
            _statisticsService = new StatisticsService(DataSeriesCH4);

            // Any pressure unit other than hPa or mbar gets the Torr label provider.
            switch (_applicationEnvironmentVariable.PressureUnit)
            {
                case PressureUnit.hPa:
                    PressureLabelProvider = new PressureLabelProviderHPa();
                    break;
                case PressureUnit.mbar:
                    PressureLabelProvider = new PressureLabelProviderMbar();
                    break;
                default:
                    PressureLabelProvider = new PressureLabelProviderTorr();
                    break;
            }
            XAxisTimeIndication = _applicationEnvironmentVariable.TimeIndication;
            // Later changes of the time indication in the program reach the axis through this
            // event.
            _eventAggregator.GetEvent<UpdateTimeIndicationEvent>().Subscribe(timeIndication => XAxisTimeIndication = timeIndication);

            // Alert checking is switched together with the current logging folder.
            ConfigViewModel.IsEnableAlertsChanging += (sender, enable) => _device.DeviceAlertService.EnableCheckLimit(enable, ConfigViewModel.LoggingFilePath);
            ConfigViewModel.IsLogDataOnChanging += ConfigViewModel_IsLogDataOnChanging;
            ConfigViewModel.IsLogDataOnChanged += ConfigViewModel_IsLogDataOnChanged;

            // Start needs an Idle device and no running measurement. Stop measurement needs a
            // running one. Purge is allowed in Idle or Purge, since it toggles. Stop is always
            // allowed.
            StartMeasurementCommand = new DelegateCommand(() => StartMeasurementAsync(), () => HardwareState == HardwareState.Idle && !_isMeasuring);
            StopMeasurementCommand = new DelegateCommand(() => RunDeviceCommand("stop measurement", StopMeasurement), () => _isMeasuring);
            PurgeCommand = new DelegateCommand(() => RunDeviceCommand("purge", Purge), () => (HardwareState == HardwareState.Idle || HardwareState == HardwareState.Purge) && !_isMeasuring);
            StopCommand = new DelegateCommand(() => RunDeviceCommand("stop", Stop));
            AxisLimitsCommand = new DelegateCommand(AxisLimitsCommandExecute);
            StatisticsExportCommand = new DelegateCommand(StatisticsExportCommandExecute);

            // The handlers are attached before Start, so the first cycle is already handled.
            _pollingService.PollingExecuteEvent += PollingService_PollingExecuteEvent;
            _pollingService.PollingExecuteFailedEvent += PollingService_PollingExecuteFailedEvent;
            _pollingService.Start();
        }

        /// <summary>
        /// Time of the measurement's first reading.
        /// </summary>
        public DateTime GetStartTime()
        {
            // Before the first reading of a measurement, this still holds the previous
            // measurement's start, or the default value if there was none.
            return _startTime;
        }

        /// <summary>
        /// Stops polling and any measurement sequence of this screen, and closes its log files.
        /// </summary>
        public void Close()
        {
            // Cleared before taking the lock: a start sequence waiting in WaitUntil then throws
            // and frees the lock.
            _isMeasuring = false;
            // A closed screen shows no alerts of the connection.
            _qepasCh4.TimeOut -= QEPAS_CH4_TimeOut;
            _qepasCh4.Reconnected -= QEPAS_CH4_Reconnected;
            // A reconnect loop would otherwise hold the device lock for ever.
            _qepasCh4.StopReconnect = true;
            _pollingService.Stop();
            // Waits for any running polling cycle or device sequence to end before marking the
            // screen closed.
            lock (_deviceLock)
            {
                _isClosed = true;
            }
            CloseDataLog();
            _device.DeviceAlertService.EnableCheckLimit(false, ConfigViewModel.LoggingFilePath);
            StatusBarManager.Dispose();
        }

        #region Polling

        private void PollingService_PollingExecuteEvent(object sender, PollingExecuteEventArgs e)
        {
            lock (_deviceLock)
            {
                if (_isClosed)
                    return;
                // Parsed ignoring case. A status with no matching HardwareState name makes
                // Enum.Parse throw, and this cycle then updates nothing.
                HardwareState = (HardwareState)Enum.Parse(typeof(HardwareState), _qepasCh4.Status(), true);
                if (HardwareState == HardwareState.Warmup)
                {
                    // The remaining warm-up time is refreshed only in Warmup and keeps its last
                    // value afterwards.
                    RestWarmUpTime = _qepasCh4.GetRestWarmUpTime();
                }
                else if (HardwareState == HardwareState.Measure && _isMeasuring)
                {
                    AddReading(_qepasCh4.GetFetchedData());
                    // With a T_peaktrack of 600, the peak is tracked again in the first cycle at
                    // least 600 s after the last tracking. The sweep runs inside this cycle under
                    // the device lock, so polling waits for it.
                    if ((DateTime.Now - _peakTrackTime).TotalSeconds >= _qepasCh4.T_peaktrack)
                    {
                        // The device leaves the peak while it gathers the tracker data.
                        _qepasCh4.SetMeasurementIdle();
                        AddBreak(PeakTrackerPause);
                        TrackPeakAndMeasure(ConfigViewModel.GetPeakSweepParameter());
                    }
                }
                else
                {
                    // Also reached in Measure when this screen started no measurement: only the
                    // gas conditions are shown then.
                    PeripheryData data = _qepasCh4.GetPeripheryData();
                    ShowGasConditions(data.pressure_ADM, data.flow_ADM, data.humidity_ADM);
                }
            }
        }

        private void PollingService_PollingExecuteFailedEvent(object sender, PollingExecuteFailedEventArgs e)
        {
            _logger.Log("Polling the device failed.", e.Exception);
            StatusBarManager.ShowMessageOnce(Status.Error, "Polling the device failed: " + e.Exception.Message);
        }

        #endregion

        #region Measurement

        /// <summary>
        /// Runs the start sequence off the UI thread, from the pump to the first measure; a failed
        /// step stops the device and shows the error on the status bar.
        /// </summary>
        public Task StartMeasurementAsync()
        {
            // Set before the task starts, so the start command disables at once and a second click
            // cannot queue another sequence.
            _isMeasuring = true;
            ConfigViewModel.IsConfigViewEnabled = false;
            RaiseCommandsCanExecuteChanged();
            return Task.Run(StartMeasurement);
        }

        private void StartMeasurement()
        {
            // The whole sequence holds the device lock, so polling cycles wait and HardwareState
            // stays as it was until the measurement starts or the sequence fails.
            lock (_deviceLock)
            {
                try
                {
                    _qepasCh4.StartPump();
                    _qepasCh4.SetPressure(_qepasCh4.MeasurePressure);
                    _qepasCh4.SetFlow(_qepasCh4.MeasureFlow);
                    _qepasCh4.HeatEnable();
                    _qepasCh4.StartLaser();
                    // With a LaserTemp of 25 and a LaserTempDiff of 0.1, a reading of 25.05 ends
                    // the wait. The current is read but not used.
                    WaitUntil(() =>
                    {
                        _qepasCh4.GetLaserTemperatureAndCurrent(out float temperature, out _);
                        return Math.Abs(temperature - _qepasCh4.LaserTemp) <= _qepasCh4.LaserTempDiff;
                    });

                    _qepasCh4.StartQTFScan();
                    WaitUntil(_qepasCh4.IsQTFScanCompleted);
                    QfitData qfit = _qepasCh4.QFit();
                    // f_center must lie within F_check_min to F_check_max, bounds included, and Q
                    // must be at least Q_check_min.
                    if (qfit.f_center < _qepasCh4.F_check_min || qfit.f_center > _qepasCh4.F_check_max || qfit.Q < _qepasCh4.Q_check_min)
                    {
                        throw new HardwareException($"QTF check failed: f_center {qfit.f_center} Hz (allowed {_qepasCh4.F_check_min} to {_qepasCh4.F_check_max}), Q {qfit.Q} (at least {_qepasCh4.Q_check_min}).");
                    }

                    // The series are cleared only after the checks pass, so a failed start keeps
                    // the previous measurement on the chart.
                    DataSeriesCH4.Clear();
                    DataSeriesPressure.Clear();
                    _dataSeriesFlow.Clear();
                    _dataSeriesHumidity.Clear();
                    // A null StatisticsData makes the statistics export do nothing until the first
                    // new reading.
                    StatisticsData = null;
                    _isLaserSettling = false;
                    _logDataPicker.SetLogMode(ConfigViewModel.UpdateRate);
                    _signalLowChecker.Reset();
                    UpdateSignalLowWarning(false);
                    // The first sweep uses its own parameters; later sweeps from polling use
                    // GetPeakSweepParameter.
                    TrackPeakAndMeasure(ConfigViewModel.GetInitPeakSweepParameter());
                }
                catch (Exception ex)
                {
                    // A stop during the sequence also lands here, through the AbortException of
                    // WaitUntil, and is reported as a failed start.
                    _logger.Log("Failed to start measurement.", ex);
                    StatusBarManager.ShowMessageOnce(Status.Error, "Failed to start measurement. " + ex.Message);
                    _isMeasuring = false;
                    ConfigViewModel.IsConfigViewEnabled = true;
                    try
                    {
                        // A failure while stopping is only logged, so the status bar shows the
                        // start error.
                        _qepasCh4.Stop();
                    }
                    catch (Exception stopException)
                    {
                        _logger.Log("Failed to stop the device.", stopException);
                    }
                    RaiseCommandsCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Sweeps over the peak, moves the laser onto it and measures there; the peak tracking
        /// period starts again.
        /// </summary>
        private void TrackPeakAndMeasure(PeakSweepParams sweepParameter)
        {
            _qepasCh4.StartPeakSweep(sweepParameter);
            WaitUntil(_qepasCh4.IsPeakSweepCompleted);
            // The tracked setpoint is stored on the device object, and the laser is restarted at
            // it.
            TrackPeakData peak = _qepasCh4.TrackPeak(_qepasCh4.Xvalue_track);
            _qepasCh4.MeasureLaserSetHigh_Tracked = peak.dc_setpoint_peak;
            // A weak peak only warns; the measurement goes on.
            if (peak.signal_peak < _qepasCh4.Signal_peak_min)
            {
                StatusBarManager.ShowMessageOnce(Status.Warning, $"Peak signal {peak.signal_peak} is below {_qepasCh4.Signal_peak_min}.");
            }
            _qepasCh4.StartLaser(_qepasCh4.MeasureLaserSetHigh_Tracked);
            _qepasCh4.StartMeasure(ConfigViewModel.GetMeasureParameter());
            // Set after the measure starts, so the sweep's own time does not count toward the next
            // tracking.
            _peakTrackTime = DateTime.Now;
        }

        /// <summary>
        /// Asks the device until the condition holds; a stop of the measurement ends the wait.
        /// </summary>
        private void WaitUntil(Func<bool> condition)
        {
            // The condition is checked before each sleep, so a condition that already holds costs
            // no wait. There is no time limit: the wait ends only when the condition holds or
            // _isMeasuring is cleared.
            while (!condition())
            {
                if (!_isMeasuring)
                    throw new AbortException("The measurement was stopped.");
                Thread.Sleep(200);
            }
        }

        private void StopMeasurement()
        {
            // Cleared before the lock, so a start sequence or peak sweep in progress aborts and
            // frees it.
            _isMeasuring = false;
            lock (_deviceLock)
            {
                _qepasCh4.SetMeasurementIdle();
                _qepasCh4.StopPump();
                UpdateSignalLowWarning(false);
                ConfigViewModel.IsConfigViewEnabled = true;
            }
        }

        private void Purge()
        {
            lock (_deviceLock)
            {
                // The choice follows the HardwareState of the last polling cycle.
                if (HardwareState == HardwareState.Purge)
                    _qepasCh4.StopPurge();
                else
                    _qepasCh4.StartPurge();
            }
        }

        private void Stop()
        {
            // Cleared before the lock for the same reason as in StopMeasurement.
            _isMeasuring = false;
            lock (_deviceLock)
            {
                _qepasCh4.Stop();
                UpdateSignalLowWarning(false);
                ConfigViewModel.IsConfigViewEnabled = true;
            }
        }

        /// <summary>
        /// Runs a short device command off the UI thread, since it may wait for a polling cycle.
        /// </summary>
        private void RunDeviceCommand(string name, Action action)
        {
            // Errors are logged and shown on the status bar. The command state is refreshed in
            // either case.
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    _logger.Log($"Failed to {name}.", ex);
                    StatusBarManager.ShowMessageOnce(Status.Error, $"Failed to {name}. " + ex.Message);
                }
                RaiseCommandsCanExecuteChanged();
            });
        }

        private void RaiseCommandsCanExecuteChanged()
        {
            PostToUIThread(() =>
            {
                // StopCommand is left out because its CanExecute is always true.
                StartMeasurementCommand?.RaiseCanExecuteChanged();
                StopMeasurementCommand?.RaiseCanExecuteChanged();
                PurgeCommand?.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Posts the action to the UI thread, so that the caller never waits for it, or runs it
        /// directly where there is none.
        /// </summary>
        private void PostToUIThread(Action action)
        {
            if (_uiContext != null)
                _uiContext.Post(_ => action(), null);
            else
                action();
        }

        #endregion

        #region Readings

        private void AddReading(FetchedData data)
        {
            DateTime now = DateTime.Now;
            // The first reading of a measurement fixes the start time, and the date-time label
            // provider is rebuilt with it. A reading taken while the laser settles still sets it.
            if (DataSeriesCH4.Count == 0)
            {
                _startTime = now;
                UpdateXLabelProvider();
            }
            // Readings taken while the laser settles are dropped; only the first of a run adds a
            // break.
            if (data.Laser_Settle != 0)
            {
                if (!_isLaserSettling)
                {
                    _isLaserSettling = true;
                    AddBreak(LaserSettlePause);
                }
                return;
            }
            _isLaserSettling = false;

            TimeSpan x = now - _startTime;
            DataSeriesCH4.Append(x, data.c1);
            DataSeriesPressure.Append(x, data.Pr);
            _dataSeriesFlow.Append(x, data.Flow);
            _dataSeriesHumidity.Append(x, data.AH_ADM);
            ShowGasConditions(data.Pr, data.Flow, data.AH_ADM);

            // The alert service takes its value on the UI thread, since the alert window binds its
            // list.
            PostToUIThread(() => _device.DeviceAlertService.UpdateValue(data.c1));
            lock (_logLock)
            {
                // Only readings the picker selects are logged, as a local time in milliseconds and
                // the concentration, both in invariant culture.
                if (_logWriter != null && _logDataPicker.Pick())
                {
                    _logWriter.WriteLine(now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "," + data.c1.ToString(CultureInfo.InvariantCulture));
                }
            }
            _signalLowChecker.AddNewValues(data.lockin_2f_x, data.lockin_2f_y);
            // The warning changes only when the checker's state flips.
            UpdateSignalLowWarning(_signalLowChecker.IsSignalLow);
            StatisticsData = _statisticsService.Statistic();

            if (!_isReviewMode)
            {
                // The window keeps its width and ends at the latest reading, or at its width while
                // the data is shorter; with all data it runs from the first reading.
                TimeSpan width = _measurementVisibleRange.Max - _measurementVisibleRange.Min;
                // With a 10 s window, a reading at 4 s shows 0 to 10 s and one at 25 s shows 15 to
                // 25 s. With all data on, a reading at 25 s shows 0 to 25 s.
                TimeSpan min = _isAllDataDisplay || x < width ? TimeSpan.Zero : x - width;
                SetVisibleRange(new TimeSpanRange(min, _isAllDataDisplay ? x : min + width));
            }
        }

        /// <summary>
        /// A pause: a NaN point on all four series, which the chart draws as a gap, and its line in
        /// the data log.
        /// </summary>
        private void AddBreak(string pause)
        {
            TimeSpan x = DateTime.Now - _startTime;
            DataSeriesCH4.Append(x, float.NaN);
            DataSeriesPressure.Append(x, float.NaN);
            _dataSeriesFlow.Append(x, float.NaN);
            _dataSeriesHumidity.Append(x, float.NaN);
            lock (_logLock)
            {
                // The pause line ends with a comma, so the line has the same two columns as a
                // reading.
                _logWriter?.WriteLine(pause + ",");
            }
        }

        private void ShowGasConditions(float pressure, float flow, float humidity)
        {
            PressureUnit pressureUnit = _applicationEnvironmentVariable.PressureUnit;
            FlowUnit flowUnit = _applicationEnvironmentVariable.FlowUnit;
            // The raw values are converted to the units chosen in the program and shown with two
            // decimals; humidity gets no unit.
            PressureStr = $"{pressureUnit.GetPressureUnitValuebyTorrUnitValue(pressure):F2} {pressureUnit.ToDisplayString()}";
            FlowStr = $"{flowUnit.GetFlowUnitValuebySccmUnitValue(flow):F2} {flowUnit.ToDisplayString()}";
            HumidityStr = $"{humidity:F2}";
        }

        /// <summary>
        /// Keeps one abiding warning on the status bar while the signal is low.
        /// </summary>
        private void UpdateSignalLowWarning(bool isSignalLow)
        {
            // Only a change of state touches the status bar, so repeated low readings keep a
            // single message.
            if (isSignalLow && _signalLowMessage == null)
            {
                _signalLowMessage = StatusBarManager.ShowMessageAbiding(Status.Warning, "CH4 signal is low.");
            }
            else if (!isSignalLow && _signalLowMessage != null)
            {
                StatusBarManager.RemoveMessageAbiding(_signalLowMessage);
                _signalLowMessage = null;
            }
        }

        private void UpdateXLabelProvider()
        {
            // Any other time indication leaves the current provider in place.
            if (_xAxisTimeIndication == TimeIndication.TimeSpan)
            {
                XLabelProvider = new XAxisLabelProviderTimeSpan();
            }
            else if (_xAxisTimeIndication == TimeIndication.DateTime)
            {
                XLabelProvider = new XAxisLabelProviderDateTime() { StartTime = _startTime };
            }
        }

        /// <summary>
        /// Stores the range as it is, without the clamping of the setter.
        /// </summary>
        private void SetVisibleRange(TimeSpanRange range)
        {
            _measurementVisibleRange = range;
            OnPropertyChanged(nameof(MeasurementVisibleRange));
        }

        #endregion

        #region Data log

        private void ConfigViewModel_IsLogDataOnChanging(object sender, ConfigViewModel.IsLogDataOnChangingArgs e)
        {
            // Only turning logging on is checked. CreateDirectory does nothing when the folder
            // exists.
            if (!e.NewValue)
                return;
            try
            {
                Directory.CreateDirectory(ConfigViewModel.LoggingFilePath);
            }
            catch (Exception ex)
            {
                _logger.Log($"Failed to create the logging folder {ConfigViewModel.LoggingFilePath}.", ex);
                StatusBarManager.ShowMessageOnce(Status.Error, $"Folder \"{ConfigViewModel.LoggingFilePath}\" create failed, measurement data will not be logged.");
                // Cancelling keeps logging off, so no log file is opened.
                e.Cancelled = true;
            }
        }

        private void ConfigViewModel_IsLogDataOnChanged(object sender, bool isLogDataOn)
        {
            if (isLogDataOn)
                OpenDataLog();
            else
                CloseDataLog();
        }

        /// <summary>
        /// Opens &lt;SN&gt;_&lt;yyyyMMddHHmmss&gt;.csv in the logging folder and writes its four header
        /// lines, which LoggedDataViewModel reads back.
        /// </summary>
        private void OpenDataLog()
        {
            DateTime now = DateTime.Now;
            // The name joins the device SN and the opening time to the second, so two logs opened
            // within one second share a name.
            string fileName = Path.Combine(ConfigViewModel.LoggingFilePath, $"{_device.SN}_{now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}.csv");
            try
            {
                lock (_logLock)
                {
                    // Any open log is closed first, inside the same lock, so polling never sees a
                    // closed writer.
                    CloseDataLog();
                    // AutoFlush puts each line in the file as it is written. If the file cannot be
                    // created, no log stays open and readings go unlogged.
                    _logWriter = new StreamWriter(fileName) { AutoFlush = true };
                    _logWriter.WriteLine($"{ConfigViewModel.NameStr} data log,Start time: {now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}");
                    // The second header line holds the device name, SN, integration time, update
                    // rate and O2 setting, in that order.
                    _logWriter.WriteLine($"{_device.DeviceName},{_device.SN},{(IntegrationTime)_qepasCh4.T_int},{ConfigViewModel.UpdateRate.GetDisplayString()},{DeviceSettingsHelper.GetO2ByIndex(ConfigViewModel.O2Idx)}");
                    _logWriter.WriteLine("Time,CH4 Concentration");
                    _logWriter.WriteLine("yyyy-MM-dd HH:mm:ss.fff,ppm");
                }
            }
            catch (Exception ex)
            {
                _logger.Log($"Failed to open the data log {fileName}.", ex);
                StatusBarManager.ShowMessageOnce(Status.Error, $"Failed to open the data log \"{fileName}\".");
            }
        }

        private void CloseDataLog()
        {
            lock (_logLock)
            {
                // Does nothing when no log is open, so Close can call it after logging is already
                // off.
                _logWriter?.Close();
                _logWriter = null;
            }
        }

        #endregion

        #region Dialogs and desktop alerts (the program only)

        private void AxisLimitsCommandExecute()
        {
            // Shown modally over the main window; the window's view model reads this screen's
            // range and start time.
            var window = new QEPASChartAxisLimitsWindow
            {
                DataContext = new QEPASChartAxisLimitsWindowViewModel(this),
                Owner = Application.Current.MainWindow
            };
            window.ShowDialog();
        }

        private void StatisticsExportCommandExecute()
        {
            // Returns without a dialog until the current measurement has statistics.
            if (_statisticsData == null)
                return;
            SaveFileDialog sfd = new SaveFileDialog()
            {
                Filter = "CSV files|*.csv",
            };
            if (sfd.ShowDialog() == true)
            {
                _statisticsService.Export(DataSeriesPressure, _dataSeriesFlow, _dataSeriesHumidity, _startTime, sfd.FileName,
                    _applicationEnvironmentVariable.PressureUnit, _applicationEnvironmentVariable.FlowUnit);
            }
        }

        /// <summary>
        /// Called by the view: the alert of a lost connection, closed when it is back, and the
        /// alert of an Error state.
        /// </summary>
        public void EnableDesktopAlerts()
        {
            // A second call does nothing, so the connection handlers are never attached twice.
            if (_desktopAlertManager != null)
                return;
            _desktopAlertManager = new CustomDesktopAlertManager();
            _qepasCh4.TimeOut += QEPAS_CH4_TimeOut;
            _qepasCh4.Reconnected += QEPAS_CH4_Reconnected;
        }

        /// <summary>
        /// Raised on the thread of the failed command, which must not wait for the UI thread;
        /// Cancel on the alert gives up reconnecting.
        /// </summary>
        private async void QEPAS_CH4_TimeOut(object sender, EventArgs e)
        {
            // The alert is built on the UI thread and kept, so QEPAS_CH4_Reconnected can close it.
            _disconnectAlert = await Application.Current.Dispatcher.InvokeAsync(() => new CustomDesktopAlert(DesktopAlertType.Disconnect,
                $"{ConfigViewModel.NameStr} {_device.SN}", "The connection to the device is lost. Reconnecting...", ButtonOptions.Cancel));
            if (await _desktopAlertManager.ShowAlertWithResult(_disconnectAlert) == DesktopAlertResult.Cancel)
            {
                // Setting StopReconnect tells the device object to give up reconnecting.
                _qepasCh4.StopReconnect = true;
            }
        }

        private void QEPAS_CH4_Reconnected(object sender, EventArgs e)
        {
            // BeginInvoke does not wait for the UI thread. The null check covers a reconnect that
            // comes before any alert was built.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => _disconnectAlert?.Close()));
        }

        private async void ShowErrorAlert()
        {
            // Started from the HardwareState setter on the polling thread without being awaited,
            // so that cycle does not wait for the alert to close.
            CustomDesktopAlert alert = await Application.Current.Dispatcher.InvokeAsync(() => new CustomDesktopAlert(DesktopAlertType.Error,
                $"{ConfigViewModel.NameStr} {_device.SN}", "The device reports an error.", ButtonOptions.Ok));
            await _desktopAlertManager.ShowAlertWithResult(alert);
        }

        #endregion
    }
}
