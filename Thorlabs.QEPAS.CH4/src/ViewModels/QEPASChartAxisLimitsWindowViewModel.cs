/*
 * Backs a dialog that edits the visible time range of the main chart. LoadInitialData turns the
 * main view model's range, held as offsets from the measurement start, into absolute times. While
 * a live measurement runs, it uses the Latest marker for the upper end. The two range setters
 * silently drop inputs that fall outside the data or cross each other. OkCommand converts the
 * chosen times back into offsets and writes them to the main view model, and both commands close
 * the active window.
 */
using Prism.Commands;
using Prism.Mvvm;
using SciChart.Data.Model;
using System;
using System.Linq;
using System.Windows;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Controls;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class QEPASChartAxisLimitsWindowViewModel : BindableBase
    {
        private MainContentViewModel _mainContentVM;

        public DelegateCommand OkCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        private UserInputDateTime _timeVisibleRangeMin;
        public UserInputDateTime TimeVisibleRangeMin
        {
            get { return _timeVisibleRangeMin; }
            set 
            {
                // With no data there is no XMax to check against, so every edit is rejected.
                if (_mainContentVM.DataSeriesCH4.Count == 0)
                {
                    return;
                }
                // Rejected without any change notification: a start before the measurement unless
                // it is the First marker, a start at or after a fixed end, and a start at or past
                // the last data point when the end follows the latest data. Example: with a start
                // of 10:00, data to 00:30 and the end set to Latest, a start of 10:35 is refused.
                if (value.Time < StartTime && !value.IsFirst)
                {
                    return;
                }
                if ((value.Time >= _timeVisibleRangeMax.Time) && !_timeVisibleRangeMax.IsLatest)
                {
                    return;
                }
                if (value.Time >= (StartTime + (TimeSpan)_mainContentVM.DataSeriesCH4.XMax) && _timeVisibleRangeMax.IsLatest)
                {
                    return;
                }
                SetProperty(ref _timeVisibleRangeMin, value); 
            }
        }
        private UserInputDateTime _timeVisibleRangeMax;
        public UserInputDateTime TimeVisibleRangeMax
        {
            get { return _timeVisibleRangeMax; }
            set 
            {
                if (_mainContentVM.DataSeriesCH4.Count == 0)
                {
                    return;
                }

                // The Latest marker skips both checks; any other end must lie after the start and
                // before the last data point.
                if ((value.Time <= _timeVisibleRangeMin.Time) && !value.IsLatest)
                {
                    return;
                }
                if (value.Time >= (StartTime + (TimeSpan)_mainContentVM.DataSeriesCH4.XMax) && !value.IsLatest)
                {
                    return;
                }
                SetProperty(ref _timeVisibleRangeMax, value); 
            }
        }

        public string DisplayedTimeFormat { get; set; }

        public TimeIndication TimeIndication { get; set; }
        public DateTime StartTime { get; set; }

        public QEPASChartAxisLimitsWindowViewModel(MainContentViewModel vm)
        {
            _mainContentVM = vm;
            this.OkCommand = new DelegateCommand(this.OkCommandExecute);
            this.CancelCommand = new DelegateCommand(this.CancelCommandExecute);

            LoadInitialData();
        }

        public void LoadInitialData()
        {
            this.TimeIndication = _mainContentVM.XAxisTimeIndication;
            StartTime = _mainContentVM.GetStartTime();
            TimeSpanRange range = _mainContentVM.MeasurementVisibleRange;
            // The fields are set directly, so these initial values bypass the setter checks.
            _timeVisibleRangeMin = new UserInputDateTime(StartTime + range.Min);

            // A fixed end is used while reviewing or whenever the hardware is not measuring;
            // otherwise the end follows incoming data.
            if (_mainContentVM.IsReviewMode || (_mainContentVM.HardwareState != HardwareState.Measure))
            {
                _timeVisibleRangeMax = new UserInputDateTime(StartTime + range.Max);
            }
            else
            {
                _timeVisibleRangeMax = UserInputDateTime.Latest;
            }

            if (TimeIndication == TimeIndication.TimeSpan)
            {
                DisplayedTimeFormat = "hh:mm:ss";
            }
            else if (TimeIndication == TimeIndication.DateTime)
            {
                DisplayedTimeFormat = "YYYY-MM-DD hh:mm:ss";
            }
        }

        private void OkCommandExecute()
        {
            // Choosing the First marker as the start is passed on as a request to show all data.
            _mainContentVM.IsAllDataDisplay = _timeVisibleRangeMin.IsFirst;

            if (_timeVisibleRangeMax.IsLatest)
            {
                // With Latest, the end becomes the last data offset at the moment OK is pressed.
                _mainContentVM.MeasurementVisibleRange = new TimeSpanRange(_timeVisibleRangeMin.Time - StartTime, (TimeSpan)_mainContentVM.DataSeriesCH4.XMax);
            }
            else
            {
                _mainContentVM.MeasurementVisibleRange = new TimeSpanRange(_timeVisibleRangeMin.Time - StartTime, _timeVisibleRangeMax.Time - StartTime);
            }
            // Closes whichever application window is active at this moment.
            Application.Current.Windows.OfType<Window>().FirstOrDefault(a => a.IsActive)?.Close();
        }

        private void CancelCommandExecute()
        {
            Application.Current.Windows.OfType<Window>().FirstOrDefault(a => a.IsActive)?.Close();
        }

    }
}
