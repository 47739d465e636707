/*
 * Watches a stream of measured values against upper and lower limits with hysteresis. Each alert
 * and clear transition is recorded in a bindable list, in an optional CSV log and through the
 * AlertEvent event. The limit setters keep each clear limit between the two alert limits, and
 * SetAlertMode moves the limits of the unwatched side out of the way. EnableCheckLimit(true, path)
 * opens the log and starts checking; UpdateValue then passes each sample to CheckAlertLimit, which
 * calls Alert on every state change. EnableCheckLimit(false, ...) clears any latched alert and
 * closes the log; it and UpdateValue lock on the instance, so checking a sample and switching
 * checking never run at the same time.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.CH4.Services
{
    /// <summary>
    /// Payload of AlertEvent: IsAlert is true when a limit is crossed and false when it clears, and
    /// IsHigh says whether the upper or the lower limit was involved.
    /// </summary>
    public class AlertEventArgs : EventArgs
    {
        public bool IsAlert { get; set; }
        public bool IsHigh { get; set; }
    }

    public class AlertService : BindableBase
    {
        public string DeviceSN { get; set; }
        /// <summary>
        /// Gates UpdateValue; it is set only inside EnableCheckLimit, after the log file has been
        /// opened.
        /// </summary>
        private bool _isCheckLimit;

        private AlertMode _alertMode;

        /// <summary>
        /// Latched states: once set, each stays set until the value passes the matching clear
        /// limit, the mode drops that side, or checking is disabled.
        /// </summary>
        private bool _isStatusHighAlert;
        private bool _isStatusLowAlert;

        /// <summary>
        /// Hysteresis band: the high alert fires above _highAlertLimit and clears below
        /// _highClearLimit, and the low alert fires below _lowAlertLimit and clears above
        /// _lowClearLimit.
        /// </summary>
        private float _highAlertLimit;
        private float _highClearLimit;
        private float _lowAlertLimit;
        private float _lowClearLimit;

        public event EventHandler<AlertEventArgs> AlertEvent;

        /// <summary>
        /// Shown by the alert window through its DataContext binding, and emptied each time
        /// checking is switched on.
        /// </summary>
        private ObservableCollection<AlertInfo> _alertEventList = new ObservableCollection<AlertInfo>();
        public ObservableCollection<AlertInfo> AlertEventList
        {
            get { return _alertEventList; }
            set { SetProperty(ref _alertEventList, value); }
        }
        private StreamWriter _streamWriter;
        private AlertEventWindow _alertWindow;
        /// <summary>
        /// Bound to the window toggle. DisplayAlertWindow reads it to choose between Show and
        /// Close, and the window's Closed handler resets it.
        /// </summary>
        private bool isDisplayAlertEvents;
        public bool IsDisplayAlertEvents
        {
            get { return isDisplayAlertEvents; }
            set { SetProperty(ref isDisplayAlertEvents, value); }
        }
        /// <summary>
        /// Rejects a value below the low alert limit. Otherwise it pulls any clear limit above the
        /// new value down to it, so both clear limits stay inside the alert range. Example: with
        /// low alert 1 and high clear 90, a new high alert of 50 also sets high clear to 50.
        /// </summary>
        public void SetHighAlertLimit(float limit)
        {
            if (limit >= _lowAlertLimit)
            {
                _highAlertLimit = limit;
                if (_highClearLimit > _highAlertLimit)
                {
                    _highClearLimit = limit;
                }
                if (_lowClearLimit > _highAlertLimit)
                {
                    _lowClearLimit = limit;
                }
            }
        }
        /// <summary>
        /// Ignored unless the value lies between the low and high alert limits, both ends included.
        /// </summary>
        public void SetHighClearLimit(float limit)
        {
            if ((limit <= _highAlertLimit) && (limit >= _lowAlertLimit))
            {
                _highClearLimit = limit;
            }
        }
        /// <summary>
        /// Mirror of SetHighAlertLimit: rejects a value above the high alert limit and raises any
        /// clear limit below the new value up to it.
        /// </summary>
        public void SetLowAlertLimit(float limit)
        {
            if (limit <= _highAlertLimit)
            {
                _lowAlertLimit = limit;
                if (_lowClearLimit < _lowAlertLimit)
                {
                    _lowClearLimit = limit;
                }
                if (_highClearLimit < _lowAlertLimit)
                {
                    _highClearLimit = limit;
                }
            }
        }
        /// <summary>
        /// Same inclusive range check as SetHighClearLimit.
        /// </summary>
        public void SetLowClearLimit(float limit)
        {
            if ((limit <= _highAlertLimit) && (limit >= _lowAlertLimit))
            {
                _lowClearLimit = limit;
            }
        }
        /// <summary>
        /// Acts only when the mode actually changes. Switching to Low sets both high limits to 9500
        /// and clears a latched high alert. Switching to High sets both low limits to 0.5 and
        /// clears a latched low alert. Switching to Both changes no limit. These assignments skip
        /// the setters' range checks, and the clears are logged and raised like any other
        /// transition.
        /// </summary>
        public void SetAlertMode(AlertMode alertMode)
        {
            if (_alertMode != alertMode)
            {
                if (alertMode == AlertMode.Low)
                {
                    _highAlertLimit = 9500;
                    _highClearLimit = 9500;
                    if (_isStatusHighAlert)
                    {
                        Alert(false, true);
                        _isStatusHighAlert = false;
                    }
                }
                else if (alertMode == AlertMode.High)
                {
                    _lowAlertLimit = 0.5f;
                    _lowClearLimit = 0.5f;
                    if (_isStatusLowAlert)
                    {
                        Alert(false, false);
                        _isStatusLowAlert = false;
                    }
                }
            }
            _alertMode = alertMode;
        }

        public void UpdateValue(float value)
        {
            // Samples that arrive while checking is off are dropped.
            lock (this)
            {
                if (_isCheckLimit)
                {
                    CheckAlertLimit(value);
                }
            }
        }


        /// <summary>
        /// A call that does not change the on/off state does nothing, so logPath is read only when
        /// checking is switched on. The log header records the mode and limits in force at that
        /// moment.
        /// </summary>
        public void EnableCheckLimit(bool enable, string logPath)
        {
            lock (this)
            {
                if (_isCheckLimit && (!enable))
                {
                    // stop check alert limits
                    if (_isStatusHighAlert)
                    {
                        // These closing clear events go to the list and to AlertEvent but not to
                        // the log, which is closed right after.
                        Alert(false, true, false);
                        _isStatusHighAlert = false;
                    }
                    if (_isStatusLowAlert)
                    {
                        Alert(false, false, false);
                        _isStatusLowAlert = false;
                    }
                    _isCheckLimit = enable;
                    CloseLogFile();
                }
                else if ((!_isCheckLimit) && enable)
                {
                    // start check alert limits
                    AlertEventList.Clear();
                    // The log is opened before the flag is set, so the first checked sample
                    // already has a writer. If the folder cannot be created, checking still starts
                    // and events are simply not written.
                    CreateLogFile(logPath);
                    _isCheckLimit = enable;
                }
            }
        }

        /// <summary>
        /// In Both mode, both blocks run on the same sample. Example with high alert 100 and high
        /// clear 90: 101 latches the alert, 95 keeps it and 89 clears it. The comparisons are
        /// strict, so a value equal to a limit changes nothing.
        /// </summary>
        private void CheckAlertLimit(float value)
        {
            if (_alertMode != AlertMode.Low)
            {
                if (_isStatusHighAlert)
                {
                    // waiting from exceed to lower than clear limit
                    if (value < _highClearLimit)
                    {
                        _isStatusHighAlert = false;
                        Alert(false, true);
                    }
                }
                else
                {
                    // waiting from normal to exceed alert limit
                    if (value > _highAlertLimit)
                    {
                        _isStatusHighAlert = true;
                        Alert(true, true);
                    }
                }
            }
            if (_alertMode != AlertMode.High)
            {
                if (_isStatusLowAlert)
                {
                    // waiting from over to higher than low clear limit
                    if (value > _lowClearLimit)
                    {
                        _isStatusLowAlert = false;
                        Alert(false, false);
                    }
                }
                else
                {
                    // waiting from normal to lower than low alert limit
                    if (value < _lowAlertLimit)
                    {
                        _isStatusLowAlert = true;
                        Alert(true, false);
                    }
                }
            }
        }

        /// <summary>
        /// The list entry, window refresh and log line all exist before AlertEvent is raised.
        /// isWriteLog is false only on the switch-off path of EnableCheckLimit.
        /// </summary>
        private void Alert(bool isAlert, bool isHigh, bool isWriteLog = true)
        {
            AlertInfo info = new AlertInfo
            {
                Time = DateTime.Now,
                Event = isAlert ? AlertEventType.Alert : AlertEventType.Clear,
                Mode = isHigh ? AlertMode.High : AlertMode.Low
            };
            AlertEventList.Add(info);

            if (_alertWindow != null) // _alertWindow != null refresh and scroll view
            {
                // Invoke runs the scroll on the UI thread and waits for it to finish, so the
                // calling thread blocks until the UI thread has handled it.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _alertWindow.SelectToNewItem();
                }));
            }

            if (isWriteLog)
            {
                WriteLog(info);
            }

            AlertEvent?.Invoke(this, new AlertEventArgs { IsAlert = isAlert, IsHigh = isHigh });
        }

        /// <summary>
        /// Creates the window once and then reuses it, binding it to this service so that it lists
        /// AlertEventList. It then shows or closes the window according to IsDisplayAlertEvents.
        /// </summary>
        public void DisplayAlertWindow()
        {
            if (_alertWindow == null)
            {
                _alertWindow = new AlertEventWindow
                {
                    Header = "Alert Events -QEPAS-CH4 " + DeviceSN,
                    Owner = Application.Current.MainWindow,
                    DataContext = this
                };
                _alertWindow.Closed += AlertWindow_Closed;
            }

            if (isDisplayAlertEvents)
            {
                _alertWindow.Show();
            }
            else
            {
                _alertWindow.Close();
            }
        }

        /// <summary>
        /// Writes the backing field directly and raises the change itself, so the bound toggle
        /// follows when the user closes the window.
        /// </summary>
        private void AlertWindow_Closed(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            isDisplayAlertEvents = false;
            OnPropertyChanged(nameof(IsDisplayAlertEvents));
        }

        /// <summary>
        /// Selects which sides CheckAlertLimit watches: High watches only the upper limit, Low only
        /// the lower, Both each of them.
        /// </summary>
        public enum AlertMode
        {
            High,
            Low,
            Both
        }

        /// <summary>
        /// Returns false, after alerting the user, only when the folder cannot be created. Each
        /// call makes a new file, named with the serial number and the local time to the second,
        /// opened for append. Limits are written in invariant culture, so the decimal separator is
        /// always a dot, and only the sides the mode watches appear. Example for High mode with
        /// limits 100 and 90: "Mode,High alert limit,High clear limit" then "High,100,90".
        /// </summary>
        private bool CreateLogFile(string loggingFilePath)
        {
            if (!Directory.Exists(loggingFilePath))
            {
                try
                {
                    Directory.CreateDirectory(loggingFilePath);
                }
                catch (Exception e)
                {
                    Utils.Alert(
                        $"Folder \"{loggingFilePath}\" create failed, measurement data will not be logged. Exception: {e.Message}");
                    return false;
                }
            }

            _streamWriter = new StreamWriter(
                Path.Combine(loggingFilePath, $"{DeviceSN}_{DateTime.Now.ToString("yyyyMMddHHmmss")}_alert.csv"), true);

            string header = "Mode";
            string value = $"{_alertMode}";
            if (_alertMode != AlertMode.High)
            {
                header += ",Low alert limit,Low clear limit";
                value += FormattableString.Invariant($",{_lowAlertLimit},{_lowClearLimit}");
            }
            if (_alertMode != AlertMode.Low)
            {
                header += ",High alert limit,High clear limit";
                value += FormattableString.Invariant($",{_highAlertLimit},{_highClearLimit}");
            }

            _streamWriter.WriteLine(header);
            _streamWriter.WriteLine(value);

            _streamWriter.WriteLine();

            _streamWriter.WriteLine($"Start logging alerts, Time: {DateTime.Now}");
            _streamWriter.WriteLine("Time,Alert event type,Alert mode");
            return true;
        }

        /// <summary>
        /// Does nothing while no log is open.
        /// </summary>
        private bool WriteLog(AlertInfo info)
        {
            _streamWriter?.WriteLine($"{info.Time},{info.Event},{info.Mode}");
            return true;
        }

        public enum AlertEventType
        {
            Alert,
            Clear
        }


        /// <summary>
        /// Nulling the writer turns later WriteLog calls into no-ops and lets the next switch-on
        /// open a fresh file.
        /// </summary>
        private bool CloseLogFile()
        {
            _streamWriter?.WriteLine($"End logging alerts, Time: {DateTime.Now}");
            _streamWriter?.Close();
            _streamWriter = null;
            return true;
        }

        /// <summary>
        /// One row of the alert list; it is bindable so the window can display it.
        /// </summary>
        public class AlertInfo : BindableBase
        {
            private DateTime _time;

            public DateTime Time
            {
                get { return _time; }
                set { SetProperty(ref _time, value); }
            }
            private AlertEventType _event;
            public AlertEventType Event
            {
                get { return _event; }
                set { SetProperty(ref _event, value); }
            }
            private AlertMode _mode;
            public AlertMode Mode
            {
                get { return _mode; }
                set { SetProperty(ref _mode, value); }
            }
        }
    }
}
