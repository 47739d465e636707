/*
 * One-way WPF converter for a Status value whose output depends on the converter parameter: the
 * string "1" yields a colour brush, and any other string yields the status name. A non-Status
 * value, or a missing or non-string parameter, yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.CH4.Converter
{
    public class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is Status status)
            {
                if (parameter is string param)
                {
                    if(param == "1") { 
                        // A new brush is made on each conversion; statuses other than Normal, Warning
                        // and Error give null.
                        return status switch
                        {
                            Status.Normal => new SolidColorBrush(Colors.Green),
                            Status.Warning => new SolidColorBrush(Colors.Yellow),
                            Status.Error => new SolidColorBrush(Colors.Red),
                            _ => default
                        };
                    }
                    else
                    {
                        // For example, parameter "0" with Status.Warning returns the text
                        // "Warning".
                        return status.ToString();
                    }
                }        
            }
            return default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws, so bindings that use this converter must be one-way.
            throw new NotImplementedException();
        }
    }

}
