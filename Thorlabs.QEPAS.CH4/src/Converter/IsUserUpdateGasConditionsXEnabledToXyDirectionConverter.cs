/*
 * One-way WPF converter that turns a boolean into a SciChart axis direction: true gives
 * YDirection, false gives XDirection, and any non-boolean value gives null. Converting back
 * throws, so bindings that use it must be one-way.
 */
using SciChart.Charting;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Thorlabs.QEPAS.CH4.Converter
{
    public class IsUserUpdateGasConditionsXEnabledToXyDirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is bool isEnabled)
            {
                return isEnabled ? XyDirection.YDirection : XyDirection.XDirection;
            }
            else { return null; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
