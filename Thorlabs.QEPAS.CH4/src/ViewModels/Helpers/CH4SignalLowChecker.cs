/*
 * Keeps the last ten x and y samples and flags the signal as low when, in both series, the
 * absolute mean is smaller than the sample standard deviation, that is, when the values scatter
 * around zero more than they sit away from it. Reset empties both windows and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.QEPAS.CH4.ViewModels.Helpers
{
    public class CH4SignalLowChecker
    {
        public bool IsSignalLow { get; private set; }

        public void Reset()
        {
            _xValues.Clear();
            _yValues.Clear();
            IsSignalLow = false;
        }
        public void AddNewValues(float x, float y)
        {
            _xValues.Add(x);
            if (_xValues.Count > 10)
            {
                _xValues.RemoveAt(0);
            }
            _yValues.Add(y);
            if (_yValues.Count > 10)
            {
                _yValues.RemoveAt(0);
            }
            // With a single sample, the n−1 division gives 0/0, a NaN deviation and a false
            // comparison, so the flag cannot be set until at least two samples exist.
            IsSignalLow = _xValues.IsSignalLow() && _yValues.IsSignalLow();
        }

        private List<float> _xValues = new List<float>();
        private List<float> _yValues = new List<float>();
    }

    static class ListFloatExtension
    {
        private static float Mean(this List<float> values)
        {
            return values.Sum() / values.Count;
        }
        private static float StdDev(this List<float> values)
        {
            float mean = values.Mean();
            float sum = 0.0f;
            foreach (float value in values)
            {
                float delta = value - mean;
                sum += delta * delta;
            }
            // Dividing by n−1 gives the sample standard deviation. Example: 1 and -1 give mean 0
            // and a deviation of about 1.414, so IsSignalLow is true.
            sum /= values.Count - 1;
            return (float)Math.Sqrt(sum);
        }

        public static bool IsSignalLow(this List<float> values)
        {
            return Math.Abs(values.Mean()) < values.StdDev();
        }
    }
}
