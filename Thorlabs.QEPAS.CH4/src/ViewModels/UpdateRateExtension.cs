/*
 * Maps update-rate enum values to display labels and to their period in milliseconds, and defines
 * a plain set of flags for extra measurement info.
 */
using Prism.Mvvm;
using Thorlabs.QEPAS.CH4.Common;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public static class UpdateRateExtension
    {
        /// <summary>
        /// Any value not listed gives an empty label.
        /// </summary>
        public static string GetDisplayString(this UpdateRate value)
        {
            switch (value)
            {
                case UpdateRate.OneSec:
                    return "1 s";
                case UpdateRate.OneSecWithAverage:
                    return "1s + Avg";
                case UpdateRate.TenSec:
                    return "10 s";
                case UpdateRate.ThirtySec:
                    return "30 s";
                case UpdateRate.HundredSec:
                    return "100 s";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The with-average rate has the same 1 s period as the plain 1 s rate; any value not
        /// listed returns -1 instead of throwing, so callers must check for a negative period.
        /// </summary>
        public static int GetTimeInMillSecond(this UpdateRate value)
        {
            switch (value)
            {
                case UpdateRate.OneSec:
                case UpdateRate.OneSecWithAverage:
                    return 1000;
                case UpdateRate.TenSec:
                    return 10000;
                case UpdateRate.ThirtySec:
                    return 30000;
                case UpdateRate.HundredSec:
                    return 100000;
                default:
                    return -1;
            }
        }
    }

    /// <summary>
    /// Holds four independent on/off flags with no logic of their own.
    /// </summary>
    public class ExtraMeasurementInfo
    {
        public bool ADMTemperature { get; set; }
        public bool H2O { get; set; }
        public bool Sensitivity { get; set; }
        public bool CH4 { get; set;}
    }
}
