using System;
using System.Globalization;
using System.IO;

using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.ViewModels;

using SciChart.Charting.Model.DataSeries;

namespace Thorlabs.QEPAS.CH4.Services
{
    /// <summary>
    /// Computes min, max, mean, sample standard deviation and least-squares slope over a series of
    /// readings keyed by elapsed time, and exports the last computed result with the raw points to
    /// CSV.
    /// </summary>
    public class StatisticsService
    {
        #region field
        /// <summary>
        /// Data series
        /// </summary>
        private readonly XyDataSeries<TimeSpan, Single> _dataSeries;
        /// <summary>
        /// Statistics start position
        /// </summary>
        private TimeSpan _statisticsStartPos;
        /// <summary>
        /// Statistics end position
        /// </summary>
        private TimeSpan _statisticsEndPos;
        /// <summary>
        /// Current statistics data
        /// </summary>
        private StatisticsData _currentStatisticsData = new StatisticsData();
        #endregion

        #region property
        /// <summary>
        /// Number of digits of the statistics data
        /// </summary>
        public int Digits { get; set; } = 3;
        #endregion
        #region method
        /// <summary>
        /// StatisticsService constructor
        /// </summary>
        public StatisticsService(XyDataSeries<TimeSpan, Single> dataSeries)
        {
            _dataSeries = dataSeries;
        }

        /// <summary>
        /// Statistics start position
        /// </summary>
        public TimeSpan StatisticsStartPos
        {
            get { return _statisticsStartPos; }
        }

        /// <summary>
        /// Statistics end position
        /// </summary>
        public TimeSpan StatisticsEndPos
        {
            get { return _statisticsEndPos; }
        }
        /// <summary>
        /// Remove NAAN  from the data series
        /// </summary>
        /// <param name="dataSeries"> The data source</param>
        /// <returns> data after remove NaN</returns>
        private XyDataSeries<TimeSpan, Single> GetDataSeriresWithNoNAN( XyDataSeries<TimeSpan, Single> dataSeries = null )
		{
            // A null argument means the service's own series, so the exports can reuse this for
            // their extra series, which hold a point for each point of the service's own series.
            if (dataSeries == null)
            {
                dataSeries = _dataSeries;
			}
            // Returns a new series; the source series is never modified. Points where the
            // service's own series has NaN Y are dropped, so indexes in the result no longer match
            // the source but an extra series lines up with the filtered own series.
            XyDataSeries<TimeSpan, Single> tempDataSeries = new XyDataSeries<TimeSpan, Single>();
			for ( var i = 0; i < dataSeries.Count; i++ )
			{
				if ( float.IsNaN( _dataSeries.YValues[i] ) == false )
				{
					tempDataSeries.Append( dataSeries.XValues[i], dataSeries.YValues[i] );
				}
			}
            return tempDataSeries;
		}
        /// <summary>
        /// Statistics the data
        /// </summary>
        public StatisticsData Statistic()
        {
            XyDataSeries<TimeSpan, Single> dataSeriresWithOutNAN = this.GetDataSeriresWithNoNAN();
            var statisticsData = new StatisticsData
            {
                Digits = Digits
            };
			// The series must hold at least one non-NaN point, or indexing at 0 throws. With one
			// point the deviation divides by zero and the slope is 0/0, both NaN.
			var size = dataSeriresWithOutNAN.Count;
			_statisticsStartPos = dataSeriresWithOutNAN.XValues[0];
			_statisticsEndPos = dataSeriresWithOutNAN.XValues[size - 1];
			ulong sumTimeStamp = 0;
			Single sumValue = 0;
			for ( int i = 0; i < size; i++ )
			{
				// Timestamps are truncated to whole milliseconds before summing.
				sumTimeStamp += (ulong)dataSeriresWithOutNAN.XValues[i].TotalMilliseconds;
				sumValue += dataSeriresWithOutNAN.YValues[i];
			}
			// Mean time in float, so with large sums it keeps only about seven significant digits;
			// e.g. 10,000,000 ms is held to about 1 ms.
			float mTimeStamp = (float)sumTimeStamp / size;
			statisticsData.Mean = sumValue / size;
			double ssxySum = 0;
			double ssxSum = 0;
			double ssySum = 0;
			for ( int i = 0; i < size; i++ )
			{
				// Both deviations are taken as mean minus value; the signs cancel in the products,
				// so the slope keeps its normal sign.
				double timeDeviation = mTimeStamp - (ulong)dataSeriresWithOutNAN.XValues[i].TotalMilliseconds;
				double valueDeviation = statisticsData.Mean - dataSeriresWithOutNAN.YValues[i];
				ssxySum += timeDeviation * valueDeviation;
				ssxSum += timeDeviation * timeDeviation;
				ssySum += valueDeviation * valueDeviation;
			}
			// Slope is in concentration units per millisecond. For points (0 ms, 1), (1000 ms, 3)
			// it gives 2/1000 = 0.002.
			statisticsData.Slope = (float)(ssxySum / ssxSum);
			// Sample standard deviation, dividing by n - 1.
			statisticsData.StdDev = (float)Math.Sqrt( ( ssySum ) / ( size - 1 ) );
            statisticsData.Latest = (float)dataSeriresWithOutNAN.LatestYValue;
			statisticsData.Min = (float)dataSeriresWithOutNAN.YMin;
			statisticsData.Max = (float)dataSeriresWithOutNAN.YMax;

            _currentStatisticsData = statisticsData;
            return statisticsData;
        }

		/// <summary>
		/// Statistics the data
		/// </summary>
		public StatisticsData Statistic( TimeSpan startPos, TimeSpan endPos )
		{
			XyDataSeries<TimeSpan, Single> dataSeriresWithOutNAN = this.GetDataSeriresWithNoNAN();
			var statisticsData = new StatisticsData
			{
				Digits = Digits
			};
			var size = dataSeriresWithOutNAN.Count;
			// The range is stored as given, not clamped to the data, and the exports later write
			// only points inside it.
			_statisticsStartPos = startPos;
			_statisticsEndPos = endPos;
			ulong sumTimeStamp = 0;
			Single sumValue = 0;
            Single minValue = Single.MaxValue;
			Single maxValue = Single.MinValue;
            int length = 0;
			// The early break assumes X values rise in time order; a later point out of order past
			// endPos would be missed.
			for ( int i = 0; i < size; i++ )
			{
				TimeSpan key = dataSeriresWithOutNAN.XValues[i];
				if ( key < startPos )
					continue;

				if ( key > endPos )
					break;

				sumTimeStamp += (ulong)key.TotalMilliseconds;
				float value = dataSeriresWithOutNAN.YValues[i];
				if ( value > maxValue )
				{
					maxValue = value;
				}
				if ( value < minValue )
				{
					minValue = value;
				}
				sumValue += value;
                length++;
			}
            // If no point falls in the range, length is 0 and mean, deviation and slope come out
            // NaN while Min and Max stay at the float extremes.
            float mTimeStamp = (float)sumTimeStamp / length;
            statisticsData.Mean = sumValue / length;
			double ssxySum = 0;
			double ssxSum = 0;
			double ssySum = 0;
			for ( int i = 0; i < size; i++ )
			{
				TimeSpan key = dataSeriresWithOutNAN.XValues[i];
				if ( key < startPos)
					continue;

				if ( key > endPos )
					break;

				double timeDeviation = mTimeStamp - (ulong)key.TotalMilliseconds;
				double valueDeviation = statisticsData.Mean - dataSeriresWithOutNAN.YValues[i];
				ssxySum += timeDeviation * valueDeviation;
				ssxSum += timeDeviation * timeDeviation;
				ssySum += valueDeviation * valueDeviation;
			}
			statisticsData.Slope = (float)(ssxySum / ssxSum);
			statisticsData.StdDev = (float)Math.Sqrt( ( ssySum ) / ( length - 1 ) );
			// A range has no single latest reading, so Latest is NaN here.
			statisticsData.Latest = Single.NaN;
			statisticsData.Min = minValue;
			statisticsData.Max = maxValue;

			// Kept so the exports write the summary of the most recent Statistic call; an export
			// before any call writes these fields at their defaults.
			_currentStatisticsData = statisticsData;
			return statisticsData;
		}
        /// <summary>
        /// Export
        /// </summary>
        /// <param name="startTime">Acquisition start time</param>
        /// <param name="fileName"> File name</param>
        public void Export(DateTime startTime , string fileName )
        {
            // FileMode.Create overwrites an existing file.
            using ( FileStream fs = File.Open( fileName, FileMode.Create, FileAccess.Write ) )
            {
                using ( var stream = new StreamWriter( fs ) )
                {
                    XyDataSeries<TimeSpan, Single> dataSeriresWithOutNAN = this.GetDataSeriresWithNoNAN();
                    stream.WriteLine( "Min,Max,Mean,StdDev,Slope,StartTime" );
                    stream.WriteLine( string.Format( CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", _currentStatisticsData.Min, _currentStatisticsData.Max, _currentStatisticsData.Mean, _currentStatisticsData.StdDev, _currentStatisticsData.Slope, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff") ) );
                    stream.WriteLine( "" );
                    stream.WriteLine( "Time(ms from the start time),CH4 Concentration(ppm)" );
                    var size = dataSeriresWithOutNAN.Count;
                    for ( int i = 0; i < size; i++ )
                    {
                        if (_statisticsStartPos > dataSeriresWithOutNAN.XValues[i])
                        {
                            continue;
                        }
                        if (_statisticsEndPos < dataSeriresWithOutNAN.XValues[i])
                        {
                            // Returning leaves the using blocks, so the writer is still flushed
                            // and closed.
                            return;
                        }
                        stream.WriteLine( string.Format( CultureInfo.InvariantCulture, "{0},{1}", (ulong)dataSeriresWithOutNAN.XValues[i].TotalMilliseconds, dataSeriresWithOutNAN.YValues[i] ) );
                    }
                }
            }
        }

        public void Export(XyDataSeries<TimeSpan, Single> dataSeriesPressure, XyDataSeries<TimeSpan, Single> dataSeriesFlow,XyDataSeries<TimeSpan, Single> dataSeriesHumidity, DateTime startTime, string fileName , PressureUnit pressureUnit , FlowUnit flowUnit)
        {
            using (FileStream fs = File.Open(fileName, FileMode.Create, FileAccess.Write))
            {
                using (var stream = new StreamWriter(fs))
                {
                    XyDataSeries<TimeSpan, Single> dataSeriresWithOutNAN = this.GetDataSeriresWithNoNAN();
                    XyDataSeries<TimeSpan, Single> dataSeriresWithOutNANPressure = this.GetDataSeriresWithNoNAN(dataSeriesPressure);
                    XyDataSeries<TimeSpan, Single> dataSeriresWithOutNANFlow = this.GetDataSeriresWithNoNAN(dataSeriesFlow);
                    XyDataSeries<TimeSpan, Single> dataSeriresWithOutNANHumidity = this.GetDataSeriresWithNoNAN(dataSeriesHumidity);
                    stream.WriteLine("Min,Max,Mean,StdDev,Slope,StartTime");
                    stream.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", _currentStatisticsData.Min, _currentStatisticsData.Max, _currentStatisticsData.Mean, _currentStatisticsData.StdDev, _currentStatisticsData.Slope, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                    stream.WriteLine("");
                    stream.WriteLine("Time(ms from the start time),CH4_Concentration(ppm),Pressure(" + pressureUnit.ToDisplayString() + "),Flow(" + flowUnit.ToDisplayString() + "),Water_Concentration(ppm)");
                    var size = dataSeriresWithOutNAN.Count;
                    for (int i = 0; i < size; i++)
                    {
                        if (_statisticsStartPos > dataSeriresWithOutNAN.XValues[i])
                        {
                            continue;
                        }
                        if (_statisticsEndPos < dataSeriresWithOutNAN.XValues[i])
                        {
                            return;
                        }
                        // The pressure, flow and humidity series are filtered at the concentration
                        // series' NaN points, so index i lines up with it while all four share the
                        // same points; a NaN of their own is written as NaN.
                        double pressure = pressureUnit.GetPressureUnitValuebyTorrUnitValue(dataSeriresWithOutNANPressure.YValues[i]);
                        double flow = flowUnit.GetFlowUnitValuebySccmUnitValue(dataSeriresWithOutNANFlow.YValues[i]);
                        stream.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", (ulong)dataSeriresWithOutNAN.XValues[i].TotalMilliseconds, dataSeriresWithOutNAN.YValues[i], pressure, flow, dataSeriresWithOutNANHumidity.YValues[i]));
                    }
                }
            }
        }
        #endregion
    }
}
