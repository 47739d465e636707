using System;
using System.Globalization;
using System.Windows.Data;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Controls;

namespace Thorlabs.QEPAS.CH4.Converter
{
    /// <summary>
    /// Shows a time of the axis limits window as text and reads it back: "first", "latest", the
    /// time from the start (hh:mm:ss) or the date and time, as the time indication says. The values
    /// are the time, StartTime and TimeIndication.
    /// </summary>
    public class UserInputDateTimeToStringConverter : IMultiValueConverter
    {
        private DateTime _startTime;
        private TimeIndication _timeIndication;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is UserInputDateTime time) || !(values[1] is DateTime startTime) || !(values[2] is TimeIndication timeIndication))
            {
                return string.Empty;
            }
            _startTime = startTime;
            _timeIndication = timeIndication;
            if (time.IsFirst)
            {
                return "first";
            }
            if (time.IsLatest)
            {
                return "latest";
            }
            if (timeIndication == TimeIndication.TimeSpan)
            {
                TimeSpan span = time.Time - startTime;
                return string.Format(@"{0:d2}:{1:d2}:{2:d2}", (int)Math.Floor(span.TotalHours), span.Minutes, span.Seconds);
            }
            return time.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text that reads as none of these leaves the time unchanged.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            string text = ((string)value ?? string.Empty).Trim();
            object time = Binding.DoNothing;
            if (string.Equals(text, "first", StringComparison.OrdinalIgnoreCase))
            {
                time = UserInputDateTime.First;
            }
            else if (string.Equals(text, "latest", StringComparison.OrdinalIgnoreCase))
            {
                time = UserInputDateTime.Latest;
            }
            else if (_timeIndication == TimeIndication.TimeSpan)
            {
                string[] parts = text.Split(':');
                if (parts.Length == 3 && int.TryParse(parts[0], out int hours) && int.TryParse(parts[1], out int minutes) && int.TryParse(parts[2], out int seconds))
                {
                    time = new UserInputDateTime(_startTime + new TimeSpan(hours, minutes, seconds));
                }
            }
            else if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
            {
                time = new UserInputDateTime(dateTime);
            }
            return new[] { time, Binding.DoNothing, Binding.DoNothing };
        }
    }
}
