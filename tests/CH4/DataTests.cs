/*
 * Checks the CH4 statistics service, its CSV exports, the logged-data viewer, the log sampling
 * picker, the low-signal checker and the axis label providers against small hand-made inputs. Most
 * tests share the five-point series that Series builds, whose NaN points mark breaks. WriteLog
 * writes a log file that loads into that same series, into a per-instance temporary folder that
 * Dispose removes. Floats are compared through FloatComparer with a tolerance, since means, slopes
 * and square roots are not exact.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.CH4.ViewModels;
using Thorlabs.QEPAS.CH4.ViewModels.Helpers;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Tests.Support;
using Xunit;

namespace Thorlabs.QEPAS.Tests.CH4
{
    /// <summary>
    /// Statistics, the logged data viewer and the helpers of the readings.
    /// </summary>
    public class DataTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid per test instance keeps the folders of tests that run in parallel apart,
        /// and Dispose deletes the folder recursively with every log and export file in it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "qepas-ch4-" + Guid.NewGuid());

        public DataTests()
        {
            TestEnvironment.Initialize();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// 1, 3, 5 ppm at 0, 1 and 2 s with a NaN break after each of the first two readings.
        /// </summary>
        private static XyDataSeries<TimeSpan, float> Series(float first = 1, float? second = null)
        {
            var series = new XyDataSeries<TimeSpan, float>();
            series.Append(TimeSpan.Zero, first);
            // The NaN 5 ms after a reading is the kind of break a pause leaves in a series, and
            // statistics and exports have to skip it.
            series.Append(TimeSpan.FromMilliseconds(5), float.NaN);
            // second replaces only the middle reading, so Series(760, float.NaN) gives 760, NaN
            // and 764, with the breaks left in place.
            series.Append(TimeSpan.FromSeconds(1), second ?? first + 2);
            series.Append(TimeSpan.FromMilliseconds(1005), float.NaN);
            series.Append(TimeSpan.FromSeconds(2), first + 4);
            return series;
        }

        [Fact]
        public void Statistics_drop_NaN_points_over_all_data_and_over_a_range()
        {
            var service = new StatisticsService(Series());

            var all = service.Statistic();
            // NaN points are ignored, so 1, 3 and 5 give mean 3, sample standard deviation sqrt((4
            // + 0 + 4) / 2) = 2 and slope (5 − 1) / 2000 ms = 0.002 per millisecond.
            Assert.Equal(new[] { 3f, 2f, 0.002f, 1f, 5f, 5f }, new[] { all.Mean, all.StdDev, all.Slope, all.Min, all.Max, all.Latest }, new FloatComparer());
            // Without a range, the statistics span from the first point in time to the last.
            Assert.Equal((TimeSpan.Zero, TimeSpan.FromSeconds(2)), (service.StatisticsStartPos, service.StatisticsEndPos));

            var range = service.Statistic(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3));
            // From 1 s to 3 s only 3 and 5 remain, because the NaN at 1005 ms is dropped. That
            // gives mean 4, standard deviation sqrt((1 + 1) / 1) = sqrt 2 and slope 2 / 1000 ms =
            // 0.002. An end past the last point is accepted.
            Assert.Equal(new[] { 4f, (float)Math.Sqrt(2), 0.002f, 3f, 5f }, new[] { range.Mean, range.StdDev, range.Slope, range.Min, range.Max }, new FloatComparer());
            // Latest is left NaN when the statistics cover a range.
            Assert.True(float.IsNaN(range.Latest));
        }

        [Fact]
        public void Exports_write_the_statistics_and_the_points_of_the_range_with_converted_units()
        {
            var service = new StatisticsService(Series());
            // The range statistics computed here are what the later Export calls write.
            service.Statistic(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2));
            var start = new DateTime(2024, 1, 2, 3, 4, 5);
            var file = Path.Combine(_folder, "statistics.csv");

            // Before any statistics the summary is written at its defaults.
            new StatisticsService(Series()).Export(start, file);
            // The file's first line is the header, so its second line is the summary row.
            Assert.Equal("0,0,0,0,0,2024-01-02 03:04:05.000", File.ReadAllLines(file)[1]);

            // The 1 s to 2 s range gives rows at 1000 and 2000 ms counted from the start time, and
            // the break at 1005 ms gets no row.
            service.Export(start, file);
            Assert.Equal(new[] { "Min,Max,Mean,StdDev,Slope,StartTime", "3,5,4," + (float)Math.Sqrt(2) + ",0.002,2024-01-02 03:04:05.000", "",
                "Time(ms from the start time),CH4 Concentration(ppm)", "1000,3", "2000,5" }, File.ReadAllLines(file));

            // Pressure 760 Torr with no value at 1 s, flow 50 sccm and humidity 200..204 ppm, with
            // the same NaN breaks: each row keeps the values of its own time.
            service.Export(Series(760, float.NaN), Series(50), Series(200), start, file, PressureUnit.hPa, FlowUnit.mlpermin);
            var lines = File.ReadAllLines(file);
            Assert.Equal("Time(ms from the start time),CH4_Concentration(ppm),Pressure(hPa),Flow(ml/min),Water_Concentration(ppm)", lines[3]);
            // At 2 s the pressure of 764 Torr becomes 764 × 101325 / 76000 ≈ 1018.58 hPa. The flow
            // is written unchanged as ml/min, and the missing pressure at 1 s stays NaN in its own
            // row.
            Assert.Equal(new[] { "1000,3,NaN,52,202", "2000,5," + 764 * 101325d / 76000 + ",54,204" }, lines.Skip(4));
        }

        /// <summary>
        /// The log has a title line, a device line whose first field is the device name, then
        /// column names and formats. Readings follow at 1 s steps, with a pause line after each of
        /// the first two.
        /// </summary>
        private string WriteLog(string deviceName, string first = "1")
        {
            var file = Path.Combine(_folder, deviceName + ".csv");
            File.WriteAllLines(file, new[]
            {
                "QEPAS log, started 2024-01-02 03:04:05", deviceName + ",M00000001,s1,1 s,Ambient", "Time,CH4", "yyyy-MM-dd HH:mm:ss.fff,ppm",
                "2024-01-02 03:04:05.000," + first, "Pause for laser to be settled down,",
                "2024-01-02 03:04:06.000,3", "Pause for gathering peak tracker data,",
                "2024-01-02 03:04:07.000,5"
            });
            return file;
        }

        [Fact]
        public void Logged_data_loads_with_NaN_breaks_and_refreshes_over_the_clamped_visible_range()
        {
            var vm = new LoggedDataViewModel(WriteLog("CH4"));

            Assert.True(vm.IsLogFileLoadSuccessful);
            // The device line supplies the serial number, the integration time and the rate text,
            // and the test expects O2Idx 1 from its last field.
            Assert.Equal(("M00000001", IntegrationTime.s1, "1 s", 1), (vm.DeviceSN, vm.IntegrationTime, vm.UpdateRate, vm.O2Idx));
            // Readings at 05, 06 and 07 s become 0, 1 and 2 s from the first one, and each pause
            // line becomes a NaN 5 ms after the reading before it, exactly as Series() builds.
            Assert.Equal(Series().XValues, vm.DataSeriesCH4.XValues);
            Assert.Equal(Series().YValues, vm.DataSeriesCH4.YValues);
            Assert.Equal(3f, vm.StatisticsData.Mean);
            Assert.Equal((TimeSpan.Zero, TimeSpan.FromSeconds(2)), (vm.MeasurementVisibleRange.Min, vm.MeasurementVisibleRange.Max));
            Assert.True(vm.StatisticsExportCommand.CanExecute());

            // Asking for 1 s to 9 s clamps the maximum to the last point at 2 s. The export is
            // then disabled until the statistics are refreshed for the new range.
            vm.MeasurementVisibleRange = new TimeSpanRange(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(9));
            Assert.Equal((TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)), (vm.MeasurementVisibleRange.Min, vm.MeasurementVisibleRange.Max));
            Assert.False(vm.StatisticsExportCommand.CanExecute());

            vm.RefreshCommand.Execute();
            // Refresh recomputes over 1 s to 2 s, so the mean is (3 + 5) / 2 = 4.
            Assert.Equal(4f, vm.StatisticsData.Mean);
            Assert.True(vm.StatisticsExportCommand.CanExecute());

            // The file's decimal point is read as such where the culture uses a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, a culture-bound parse would take the point as a group separator, but
            // the viewer must still yield 1.5. The finally block restores the culture for later
            // tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5f, new LoggedDataViewModel(WriteLog("CH4", "1.5")).DataSeriesCH4.YValues[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Logged_data_of_another_device_fails_to_load()
        {
            // The device line names O2, so the CH4 viewer refuses the file.
            Assert.False(new LoggedDataViewModel(WriteLog("O2")).IsLogFileLoadSuccessful);
        }

        [Theory]
        [InlineData(UpdateRate.OneSecWithAverage, 1)]
        public void Log_data_picker_keeps_the_first_sample_and_then_one_in_each_period(UpdateRate rate, int period)
        {
            var picker = new LogDataPicker();
            picker.SetLogMode(rate);

            // Each Pick call stands for one incoming sample.
            var picks = Enumerable.Range(0, 21).Select(_ => picker.Pick()).ToArray();

            // Call i is expected to pick when i % period is 0. With period 1 all 21 calls pick,
            // and a period of 10 would expect calls 0, 10 and 20.
            Assert.Equal(Enumerable.Range(0, 21).Select(i => i % period == 0), picks);
        }

        [Fact]
        public void Signal_low_checker_needs_both_channels_noisy_over_the_last_ten_samples()
        {
            var checker = new CH4SignalLowChecker();
            checker.AddNewValues(0, 0);
            Assert.False(checker.IsSignalLow);

            checker.AddNewValues(2, 10);
            checker.AddNewValues(-1, 11);
            Assert.False(checker.IsSignalLow);

            // Reset clears the earlier samples, so the next three alone decide: the mirrored
            // values 1, −1, 2 against −1, 1, −2 set IsSignalLow.
            checker.Reset();
            foreach (var v in new[] { 1f, -1f, 2f })
            {
                checker.AddNewValues(v, -v);
            }
            Assert.True(checker.IsSignalLow);

            // Ten further samples alternating 100 and 101 on both channels are expected to clear
            // IsSignalLow, the earlier values then lying outside the last ten.
            for (var i = 0; i < 10; i++)
            {
                checker.AddNewValues(100 + i % 2, 100 + i % 2);
            }
            Assert.False(checker.IsSignalLow);
        }

        [Fact]
        public void Label_providers_format_time_and_pressure()
        {
            var span = new TimeSpan(1, 2, 5, 3, 400);
            // The span is 1 d 2 h 5 min 3.4 s. The label counts total hours, 26, and drops the
            // milliseconds.
            Assert.Equal("26:05:03", new XAxisLabelProviderTimeSpan().FormatLabel(span));
            // The cursor label adds Offset, so 26 + 1 = 27 hours.
            Assert.Equal("27:05:03", new XAxisLabelProviderTimeSpan { Offset = TimeSpan.FromHours(1) }.FormatCursorLabel(span));
            var dateTime = new XAxisLabelProviderDateTime { StartTime = new DateTime(2024, 1, 2, 3, 4, 5), Offset = TimeSpan.FromSeconds(1) };
            // Start 03:04:05 plus Offset 1 s plus 26:05:03.4 gives 05:09:09.4 on the next day,
            // shown as a clock time with tenths.
            Assert.Equal("05:09:09.4", dateTime.FormatLabel(span));

            Assert.Equal("760.00", new PressureLabelProviderTorr().FormatLabel(760.0));
            // Pressure labels have two decimals, and the hPa and mbar providers give the same text
            // for the same value.
            Assert.Equal("506.60", new PressureLabelProviderHPa().FormatLabel(380.0));
            Assert.Equal("506.60", new PressureLabelProviderMbar().FormatCursorLabel(380.0));
        }

        private class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            /// <summary>
            /// Two floats count as equal within 1e-4, which absorbs rounding in the means, slopes
            /// and sqrt 2.
            /// </summary>
            public bool Equals(float x, float y) => Math.Abs(x - y) < 1e-4;

            /// <summary>
            /// A constant hash puts all values in one bucket, so Equals alone decides and nearly
            /// equal floats are never separated by differing hashes.
            /// </summary>
            public int GetHashCode(float obj) => 0;
        }
    }
}
