// Stand-in for SciChart's XyDataSeries (SciChart is not served here): only the members this program
// calls. It holds the points; it touches no WPF type.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// A series of X,Y points in append order. Appends may come from a polling thread, so every
    /// member takes the lock.
    /// </summary>
    public class XyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();
        private readonly object _lock = new object();

        public int Count
        {
            get { lock (_lock) { return _xValues.Count; } }
        }

        public SeriesValues<TX> XValues { get; }

        public SeriesValues<TY> YValues { get; }

        public XyDataSeries()
        {
            XValues = new SeriesValues<TX>(_xValues, _lock);
            YValues = new SeriesValues<TY>(_yValues, _lock);
        }

        public IComparable LatestYValue
        {
            get { lock (_lock) { return _yValues.Count == 0 ? null : (IComparable)_yValues[_yValues.Count - 1]; } }
        }

        public IComparable XMax
        {
            get { lock (_lock) { return Extreme(_xValues, 1); } }
        }

        public IComparable YMin
        {
            get { lock (_lock) { return Extreme(_yValues, -1); } }
        }

        public IComparable YMax
        {
            get { lock (_lock) { return Extreme(_yValues, 1); } }
        }

        public void Append(TX x, TY y)
        {
            lock (_lock)
            {
                _xValues.Add(x);
                _yValues.Add(y);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _xValues.Clear();
                _yValues.Clear();
            }
        }

        /// <summary>
        /// The smallest (sign -1) or largest (sign 1) value, leaving NaN out; null when none.
        /// </summary>
        private static IComparable Extreme<T>(List<T> values, int sign) where T : IComparable
        {
            IComparable result = null;
            foreach (var value in values)
            {
                if (IsNaN(value))
                {
                    continue;
                }
                if (result == null || Math.Sign(value.CompareTo(result)) == sign)
                {
                    result = value;
                }
            }
            return result;
        }

        private static bool IsNaN<T>(T value)
        {
            return (value is float f && float.IsNaN(f)) || (value is double d && double.IsNaN(d));
        }
    }

    /// <summary>
    /// Indexed reads of one column of a series, under the series' lock; enumeration goes over a
    /// copy.
    /// </summary>
    public class SeriesValues<T> : IReadOnlyList<T>
    {
        private readonly List<T> _values;
        private readonly object _lock;

        internal SeriesValues(List<T> values, object seriesLock)
        {
            _values = values;
            _lock = seriesLock;
        }

        public int Count
        {
            get { lock (_lock) { return _values.Count; } }
        }

        public T this[int index]
        {
            get { lock (_lock) { return _values[index]; } }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_lock)
            {
                return ((IEnumerable<T>)_values.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
