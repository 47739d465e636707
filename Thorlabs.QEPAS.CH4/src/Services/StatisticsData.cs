/*
 * Holds six statistics of a measurement together with text versions for display. Each numeric
 * setter stores its value through SetProperty and then also raises a change for the matching text
 * property, because the text properties are computed on every read and have no setter. Digits sets
 * the decimal places for all six texts and re-raises every one of them.
 */
using Prism.Mvvm;

namespace Thorlabs.QEPAS.CH4.Services
{
    public class StatisticsData : BindableBase
    {
        private float _latest;

        public float Latest
        {
            get => _latest;
            set
            {
                SetProperty(ref _latest, value);
                OnPropertyChanged(nameof(LatestStr)); 
            }
        }

        public string LatestStr
        {
            // Fixed-point with Digits decimals in the current culture; with the default of 3, a
            // value of 1.5 reads "1.500".
            get => _latest.ToString($"F{_digits}");
        }

        private float _min;

        public float Min
        {
            get => _min;
            set
            {
                SetProperty(ref _min, value); 
                OnPropertyChanged(nameof(MinStr));
            }
        }

        public string MinStr
        {
            get => _min.ToString($"F{_digits}");
        }

        private float _max;

        public float Max
        {
            get => _max;
            set
            {
                SetProperty(ref _max, value); 
                OnPropertyChanged(nameof(MaxStr));
            }
        }
        public string MaxStr
        {
            get => _max.ToString($"F{_digits}");
        }

        private float _mean;

        public float Mean
        {
            get => _mean;
            set
            {
                SetProperty(ref _mean, value); 
                OnPropertyChanged(nameof(MeanStr));
            }
        }
        public string MeanStr
        {
            get => _mean.ToString($"F{_digits}");
        }

        private float _stdDev;
        public float StdDev
        {
            get => _stdDev;
            set
            {
                SetProperty(ref _stdDev, value); 
                OnPropertyChanged(nameof(StdDevStr));
            }
        }
        public string StdDevStr
        {
            get => _stdDev.ToString($"F{_digits}");
        }

        private float _slope;
        public float Slope
        {
            get => _slope;
            set
            {
                SetProperty(ref _slope, value); 
                OnPropertyChanged(nameof(SlopeStr));
            }
        }
        /// <summary>
        /// Scientific notation with Digits decimals in the mantissa and a two-digit exponent. With
        /// 3 digits the format is {0:0.000E00}, so 0.000125 reads "1.250E-04".
        /// </summary>
        public string SlopeStr
        {
            get
            {
                string zeroStr = string.Empty;
                for (int i = 0; i < _digits; i++)
                {
                    zeroStr += "0";
                }

                return string.Format($"{{0:0.{zeroStr}E00}}", _slope);
            }
        }

        private int _digits = 3;
        public int Digits
        {
            get => _digits;
            // Assigns the field without SetProperty, so no change is raised for Digits itself.
            set {
                _digits = value;
                OnPropertyChanged(nameof(LatestStr));
                OnPropertyChanged(nameof(MinStr));
                OnPropertyChanged(nameof(MaxStr));
                OnPropertyChanged(nameof(MeanStr));
                OnPropertyChanged(nameof(StdDevStr));
                OnPropertyChanged(nameof(SlopeStr));
            }
        }
    }
}
