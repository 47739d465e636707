/*
 * Loads a logged CH4 measurement CSV into a chart series, with each point placed relative to the
 * first record's time, and computes statistics over either the whole series or the range now
 * visible on the chart. The constructor reads the file first. Only if that works does it run full
 * statistics, which also set the bounds that clamp every later visible range, and then it picks
 * the X-axis label style. The statistics service holds the same series object, so it sees the
 * points appended during loading. Export is enabled only while the last computed statistics cover
 * exactly the visible range, so after the range changes a Refresh is needed before exporting.
 */
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Thorlabs.QEPAS.CH4.Common;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Events;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class LoggedDataViewModel : BindableBase
    {
        /// <summary>
        /// These services are resolved from the global service locator as field initializers, so
        /// they exist before the constructor body runs.
        /// </summary>
        readonly ThorLogger _logger = ServiceLocator.Current.GetInstance<ThorLogger>();
        ApplicationEnvironmentVariable _applicationEnvironmentVariable = ServiceLocator.Current.GetInstance<ApplicationEnvironmentVariable>();

        IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

        private string _logFileName;

        /// <summary>
        /// False when the device is not CH4 or when any read or parse step throws; statistics and
        /// the axis label style are set up only when this is true.
        /// </summary>
        public bool IsLogFileLoadSuccessful { get; private set; }


        /// <summary>
        /// Timestamp of the first data record; every X value is an offset from it, and the
        /// date-time label provider is given it.
        /// </summary>
        private DateTime _startTime;

        string _deviceName;
        public string DeviceName
        {
            get => _deviceName;
            set => SetProperty(ref _deviceName, value);
        }

        string _deviceSN;
        public string DeviceSN
        {
            get => _deviceSN;
            set => SetProperty(ref _deviceSN, value);
        }

        IntegrationTime _integrationTime;

        public IntegrationTime IntegrationTime
        {
            get => _integrationTime;
            set => SetProperty(ref _integrationTime, value);
        }


        string _updateRate;
        public string UpdateRate
        {
            get => _updateRate;
            set => SetProperty(ref _updateRate, value);
        }

        int o2Idx;
        public int O2Idx
        {
            get => o2Idx;
            set => SetProperty(ref o2Idx, value);
        }
        public string O2Str => DeviceSettingsHelper.GetO2ByIndex(o2Idx);


        XyDataSeries<TimeSpan, float> _dataSeriesCH4 = new XyDataSeries<TimeSpan, float>();
        public XyDataSeries<TimeSpan, float> DataSeriesCH4
        {
            get => _dataSeriesCH4;
            set => SetProperty(ref _dataSeriesCH4, value);
        }

        TimeIndication _xAxisTimeIndication;
        public TimeIndication XAxisTimeIndication
        {
            get => _xAxisTimeIndication;
            set
            {
                // SetProperty returns false when the value is unchanged, so the label provider is
                // replaced only on a real change; other enum values leave the current provider in
                // place.
                if (SetProperty(ref _xAxisTimeIndication, value))
                {
                    if (value == TimeIndication.TimeSpan)
                    {
                        XLabelProvider = new XAxisLabelProviderTimeSpan();
                    }
                    else if (value == TimeIndication.DateTime)
                    {
                        XLabelProvider = new XAxisLabelProviderDateTime() { StartTime = _startTime };
                    };
                }
            }
        }

        ILabelProvider _xLabelProvider = new XAxisLabelProviderTimeSpan();
        public ILabelProvider XLabelProvider
        {
            get => _xLabelProvider;
            set => SetProperty(ref _xLabelProvider, value);
        }

        /// <summary>
        /// 100,000,000 ticks of 100 ns give an initial range of 0 to 10 s.
        /// </summary>
        TimeSpanRange _measurementVisibleRange = new TimeSpanRange(TimeSpan.Zero, new TimeSpan(100000000));
        public TimeSpanRange MeasurementVisibleRange
        {
            get => _measurementVisibleRange;
            set
            {
                // The value is not stored directly; it is first clamped to the measured data
                // bounds.
                SetNewVisibleRangeFromGUI(value);
            }
        }

        /// <summary>
        /// Clamp bounds for the visible range; both stay zero until Statistic runs, so until then
        /// an incoming range gets a Min of at least zero and a Max of at most zero.
        /// </summary>
        TimeSpan _minOfMeaureData = TimeSpan.Zero;
        TimeSpan _maxOfMeasureData = TimeSpan.Zero;

        public LoggedDataViewModel(string logFileName)
        {
            RefreshCommand = new DelegateCommand(RefreshCommandExecute, RefreshCommandCanExecute);
            StatisticsExportCommand = new DelegateCommand(StatisticsExportCommandExecute, StatisticsExportCommandCanExecute);
            // The service is given this same series instance before loading, so it sees the points
            // LoadLogDataFile appends.
            _statisticsService = new StatisticsService(_dataSeriesCH4);

            _eventAggregator.GetEvent<UpdateTimeIndicationEvent>().Subscribe(OnUpdateTimeIndication);
            _logFileName = logFileName;

            IsLogFileLoadSuccessful = LoadLogDataFile(_logFileName);

            if (IsLogFileLoadSuccessful)
            {
                Statistic();
                XAxisTimeIndication = _applicationEnvironmentVariable.TimeIndication;
            }
        }

        private void OnUpdateTimeIndication(TimeIndication timeIndication)
        {
            XAxisTimeIndication = timeIndication;
        }

        /// <summary>
        /// Reads a log header line, then a comma-separated device-settings line (name, serial,
        /// integration time, update rate, O2 setting), then a data header and a unit line, then one
        /// "timestamp,value" record per line. A wrong device returns false before any points are
        /// added; any exception is logged and returns false, leaving points already appended in the
        /// series.
        /// </summary>
        private bool LoadLogDataFile(string logFileName)
        {
            try
            {
                using (var sr = new StreamReader(logFileName))
                {
                    string logHeader = sr.ReadLine();
                    string deviceSetting = sr.ReadLine();

                    var infos = deviceSetting.Split(',');

                    DeviceName = infos[0];
                    // DeviceName is set before this check, so it still holds the rejected name
                    // when false is returned.
                    if (_deviceName != "CH4")
                    {
                        _logger.Log($"Device Name({_deviceName}) not supported.", TaldeTo.LandetorLogLevel.Error);
                        return false;
                    }
                    DeviceSN = infos[1];
                    // Enum.Parse accepts a member name or numeric text; anything else throws into
                    // the catch.
                    IntegrationTime = (IntegrationTime)Enum.Parse(typeof(IntegrationTime), infos[2]);
                    UpdateRate = infos[3];
                    // .Value throws when the O2 text has no matching index, which fails the whole
                    // load.
                    this.O2Idx = DeviceSettingsHelper.GetIndexByO2(infos[4]).Value;

                    string dataHeader = sr.ReadLine();
                    string dataUnit = sr.ReadLine();

                    bool firstRecord = false;
                    while (!sr.EndOfStream)
                    {
                        string oneLine = sr.ReadLine();

                        // Blank lines are skipped, but a non-blank line without a comma throws at
                        // columns[1].
                        if (oneLine == string.Empty)
                            continue;

                        var columns = oneLine.Split(',');

                        string timestampString = columns[0];
                        string valueString = columns[1];

                        // insert something to indicate a segment break
                        if (timestampString == "Pause for gathering peak tracker data" || timestampString == "Pause for laser to be settled down")
                        {
                            int count = _dataSeriesCH4.Count;
                            if (count > 0)
                            {
                                // Example: a last point at 00:00:12.300 gives a NaN point at
                                // 00:00:12.305; pause lines before any data add nothing.
                                TimeSpan segmentBreakTimestamp = _dataSeriesCH4.XValues[count - 1] + TimeSpan.FromMilliseconds(5);
                                _dataSeriesCH4.Append(segmentBreakTimestamp, float.NaN);
                            };
                            continue;
                        };
                        // Timestamps must match this exact format in the invariant culture, in which
                        // the values are also read; any other form throws and the whole load fails
                        // through the catch below.
                        DateTime timestamp = DateTime.ParseExact(timestampString, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        float value = float.Parse(valueString, CultureInfo.InvariantCulture);

                        // The first real record sets the origin, so it is stored at X = 0, and a
                        // record 2.5 s later is stored at 00:00:02.500.
                        if (firstRecord == false)
                        {
                            _startTime = timestamp;
                            firstRecord = true;
                        }

                        _dataSeriesCH4.Append(timestamp - _startTime, value);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log($"Load Logged Data File failed", ex, TaldeTo.LandetorLogLevel.Error);
                return false;
            }
            return true;
        }


        #region Statistic data fields.
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand StatisticsExportCommand { get; private set; }

        StatisticsService _statisticsService;

        StatisticsData _statisticsData;
        public StatisticsData StatisticsData
        {
            get => _statisticsData;
            set => SetProperty(ref _statisticsData, value);
        }

        /// <summary>
        /// With fewer than two points, statistics are skipped and the data bounds stay zero;
        /// RefreshCommand uses the same two-point threshold.
        /// </summary>
        private void Statistic()
        {
            if (_dataSeriesCH4.Count < 2)
                return;

            StatisticsData = _statisticsService.Statistic();

            // The positions the service reports after a full-series run become the clamp bounds,
            // and the visible range is then set to span them, which also re-checks whether export
            // is allowed.
            _minOfMeaureData = _statisticsService.StatisticsStartPos;
            _maxOfMeasureData = _statisticsService.StatisticsEndPos;

            MeasurementVisibleRange = new TimeSpanRange(_minOfMeaureData, _maxOfMeasureData);
        }

        private void RefreshCommandExecute()
        {
            // Recomputes over the current clamped visible range; raising CanExecuteChanged makes
            // the export command re-check whether the service's start and end positions now match
            // that range.
            this.StatisticsData = _statisticsService.Statistic(_measurementVisibleRange.Min, _measurementVisibleRange.Max);

            StatisticsExportCommand.RaiseCanExecuteChanged();
        }

        private bool RefreshCommandCanExecute()
        {
            return _dataSeriesCH4.Count > 1;
        }

        private void StatisticsExportCommandExecute()
        {
            SaveFileDialog sfd = new SaveFileDialog()
            {
                Filter = "CSV files|*.csv",
            };
            if (sfd.ShowDialog() == true)
            {
                // Export gets the recording start time along with the chosen path; nothing is
                // written if the dialog is cancelled.
                _statisticsService.Export(_startTime, sfd.FileName);
            }
        }

        private bool StatisticsExportCommandCanExecute()
        {
            // Both ends must match exactly; after the chart is zoomed or panned the range differs,
            // and export stays disabled until Refresh recomputes for that range.
            return _statisticsService.StatisticsEndPos == _measurementVisibleRange.Max && _statisticsService.StatisticsStartPos == _measurementVisibleRange.Min;
        }


        private void SetNewVisibleRangeFromGUI(TimeSpanRange newRange)
        {
            // Keep the visible range within the measured data
            if (newRange.Min < _minOfMeaureData)
                newRange.Min = _minOfMeaureData;
            if (newRange.Max > _maxOfMeasureData)
                newRange.Max = _maxOfMeasureData;

            _measurementVisibleRange = newRange; // raw set so as not to trigger extra change loops
            // A manual notification passes the clamped value back to the chart, which may differ
            // from the range it sent.
            OnPropertyChanged(nameof(MeasurementVisibleRange));

            StatisticsExportCommand.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
