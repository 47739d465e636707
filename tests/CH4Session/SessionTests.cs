/*
 * Runs the CH4 screen model of one simulated analyser through whole sessions: warm-up,
 * measurement, purge, data and alert logging, and the axis limits window. Open sets the
 * simulator's environment variables, initialises the entry, opens the device over USB with logs
 * going to a per-instance folder, and polls until the wanted hardware state. Dispose closes the
 * device, releases the entry, clears the variables and removes the folder. State changes and
 * readings arrive asynchronously, so every check polls through WaitFor. Values drops the NaN
 * breaks so that counts and comparisons see readings only.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SciChart.Charting.Model.DataSeries;
using Thorlabs.QEPAS.CH4;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.CH4.ViewModels;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Controls;
using Thorlabs.QEPAS.Tests.Support;
using Xunit;

namespace Thorlabs.QEPAS.Tests.CH4Session
{
    /// <summary>
    /// The device screen's session against one analyser of the device stand-in, opened as the
    /// Shell opens it, with a warm-up of one second.
    /// </summary>
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// Log and alert file names start with this serial number, and the tests find the files by
        /// it.
        /// </summary>
        private const string SN = "M00000051";

        private readonly CH4DeviceEntry _entry = new CH4DeviceEntry();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "qepas-session-" + Guid.NewGuid());
        /// <summary>
        /// Set by Open. It stays null when a test fails before opening, which is why Dispose closes
        /// it with a null-conditional call.
        /// </summary>
        private CH4Device _device;

        public SessionTests()
        {
            TestEnvironment.Initialize();
        }

        public void Dispose()
        {
            _device?.Close();
            _entry.Release();
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_DEVICES", null);
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_WARMUP_S", null);
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_CONFIG", null);
            // The folder exists only if something was logged or created there, so it is deleted
            // only when present.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// Opens the analyser with the given configuration and warm-up of the stand-in, and waits
        /// until the screen shows the given state.
        /// </summary>
        private MainContentViewModel Open(string config = "", string warmUpSeconds = "1", HardwareState state = HardwareState.Idle)
        {
            // The variables are set before Init, so the library is initialised over this analyser,
            // its warm-up seconds and the given configuration.
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_DEVICES", SN + ",COM51,127.0.0.51");
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_WARMUP_S", warmUpSeconds);
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_CONFIG", config);
            _entry.Init(false);
            _device = (CH4Device)_entry.OpenViaUSB(_entry.List()[0], "session");
            var vm = _device.MainContentViewModel;
            // Logs go to the per-instance folder so that Dispose can remove them.
            vm.ConfigViewModel.LoggingFilePath = _folder;
            // Waiting for the state keeps a test from commanding a device that is still warming
            // up.
            WaitFor(() => vm.HardwareState == state);
            return vm;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms for at most 30 s, and fails the test with "Timed out." once the
            // deadline passes.
            var until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "Timed out.");
                Thread.Sleep(100);
            }
        }

        private static float[] Values(XyDataSeries<TimeSpan, float> series)
        {
            return series.YValues.Where(value => !float.IsNaN(value)).ToArray();
        }

        private static async Task Measure(MainContentViewModel vm, int readings)
        {
            await vm.StartMeasurementAsync();
            // Only non-NaN values count, so the breaks are not taken for readings.
            WaitFor(() => Values(vm.DataSeriesCH4).Length >= readings);
            vm.StopMeasurementCommand.Execute();
            // Stop works asynchronously, and waiting for Idle ensures the measurement has ended
            // before the caller inspects its results.
            WaitFor(() => vm.HardwareState == HardwareState.Idle);
        }

        [Fact]
        public async Task A_measurement_shows_readings_after_the_laser_settle_break_and_stop_returns_to_idle()
        {
            var vm = Open();

            await vm.StartMeasurementAsync();
            WaitFor(() => Values(vm.DataSeriesCH4).Length >= 2);

            // The series starts with a NaN because the laser-settle break comes before the first
            // reading, and the pressure series starts the same way.
            Assert.True(float.IsNaN(vm.DataSeriesCH4.YValues[0]));
            // Simulated readings lie between 1.8 and 2.2 ppm, and the pressure reads a constant
            // 300.
            Assert.All(Values(vm.DataSeriesCH4), value => Assert.InRange(value, 1.8f, 2.2f));
            Assert.True(float.IsNaN(vm.DataSeriesPressure.YValues[0]));
            Assert.All(Values(vm.DataSeriesPressure), value => Assert.Equal(300f, value));
            Assert.NotNull(vm.StatisticsData);
            // The 10 s window stays at the start while the data is shorter, then runs from the
            // first reading once all data is to be shown, and stands still in review mode.
            Assert.Equal((TimeSpan.Zero, TimeSpan.FromSeconds(10)), (vm.MeasurementVisibleRange.Min, vm.MeasurementVisibleRange.Max));
            vm.IsAllDataDisplay = true;
            WaitFor(() => vm.MeasurementVisibleRange.Max == (TimeSpan)vm.DataSeriesCH4.XMax);
            Assert.Equal(TimeSpan.Zero, vm.MeasurementVisibleRange.Min);
            vm.IsReviewMode = true;
            // count is taken at the switch to review mode. The range seen after one more reading
            // is kept, and after a further reading the property must still hold that same object,
            // not just an equal one.
            int count = vm.DataSeriesCH4.Count;
            WaitFor(() => vm.DataSeriesCH4.Count > count);
            var frozen = vm.MeasurementVisibleRange;
            WaitFor(() => vm.DataSeriesCH4.Count > count + 1);
            Assert.Same(frozen, vm.MeasurementVisibleRange);

            vm.StopMeasurementCommand.Execute();
            WaitFor(() => vm.HardwareState == HardwareState.Idle);
            // The config model follows the hardware state, and Start becomes available again.
            Assert.Equal(HardwareState.Idle, vm.ConfigViewModel.HardwareState);
            Assert.True(vm.StartMeasurementCommand.CanExecute());
        }

        [Fact]
        public void Skip_warm_up_ends_the_warm_up()
        {
            // A 600 s warm-up keeps the device in Warmup, so only the skip can bring it to Idle
            // within WaitFor's 30 s.
            var vm = Open(warmUpSeconds: "600", state: HardwareState.Warmup);

            _device.SkipWarmUpCommand.Execute(null);

            WaitFor(() => vm.HardwareState == HardwareState.Idle);
        }

        [Fact]
        public void Purge_starts_purging_and_a_second_Purge_returns_to_idle()
        {
            var vm = Open();

            vm.PurgeCommand.Execute();
            WaitFor(() => vm.HardwareState == HardwareState.Purge);
            // A second Purge while purging ends it.
            vm.PurgeCommand.Execute();

            WaitFor(() => vm.HardwareState == HardwareState.Idle);
        }

        [Fact]
        public async Task The_data_log_at_10_s_keeps_every_tenth_reading_and_the_pauses_and_loads_back()
        {
            var vm = Open("t_peaktrack=4");
            vm.ConfigViewModel.UpdateRate = UpdateRate.TenSec;
            vm.ConfigViewModel.IsLogDataOn = true;

            // Eleven readings with one logged per ten give log entries for readings 0 and 10.
            await Measure(vm, 11);
            vm.ConfigViewModel.IsLogDataOn = false;

            // Single fails if logging made no file or more than one.
            string file = Directory.GetFiles(_folder, SN + "_*.csv").Single();
            string[] lines = File.ReadAllLines(file);
            // The second file line records the device name, the serial number, integration time
            // s1, the 10 s rate text and No in the last field.
            Assert.Equal($"CH4,{SN},s1,10 s,No", lines[1]);
            Assert.Contains("Pause for gathering peak tracker data,", lines);
            // The laser pause is written right after the four header lines, before any reading.
            Assert.Equal("Pause for laser to be settled down,", lines[4]);
            // Pause lines are dropped, and the second field is parsed with the invariant culture
            // because the log writes a decimal point.
            float[] logged = lines.Skip(4).Where(line => !line.StartsWith("Pause"))
                .Select(line => float.Parse(line.Split(',')[1], CultureInfo.InvariantCulture)).ToArray();
            // Every tenth displayed reading, starting with the first, must match the logged values
            // one to one.
            Assert.Equal(Values(vm.DataSeriesCH4).Where((value, i) => i % 10 == 0), logged);

            var loaded = new LoggedDataViewModel(file);
            Assert.True(loaded.IsLogFileLoadSuccessful);
            // Loading the file back gives the same values, its pause lines becoming NaN breaks
            // that Values removes.
            Assert.Equal(logged, Values(loaded.DataSeriesCH4));
        }

        [Fact]
        public void Logging_is_refused_when_its_folder_cannot_be_created()
        {
            var vm = Open();
            Directory.CreateDirectory(_folder);
            string blocker = Path.Combine(_folder, "file");
            File.WriteAllText(blocker, "");
            // A plain file stands where a folder would have to be, so no logging folder can be
            // created under it.
            vm.ConfigViewModel.LoggingFilePath = Path.Combine(blocker, "logs");

            vm.ConfigViewModel.IsLogDataOn = true;

            // Turning logging on is undone, and the status bar shows an error.
            Assert.False(vm.ConfigViewModel.IsLogDataOn);
            Assert.Equal(Status.Error, vm.StatusBarManager.Status);
        }

        [Fact]
        public async Task A_failed_QTF_check_stops_the_start_with_an_error_and_leaves_the_device_idle()
        {
            var vm = Open("Q_check_min=100000");

            // With this configuration the start must end in an error before any reading. It leaves
            // the device idle and the commands as they were before the start.
            await vm.StartMeasurementAsync();

            Assert.Equal(Status.Error, vm.StatusBarManager.Status);
            Assert.Equal(0, vm.DataSeriesCH4.Count);
            Assert.Equal("Idle", _device.QEPAS_CH4.Status());
            Assert.False(vm.StopMeasurementCommand.CanExecute());
            Assert.True(vm.StartMeasurementCommand.CanExecute());
        }

        [Fact]
        public void Alerts_on_open_the_alert_log_with_the_limits_of_the_mode()
        {
            var config = Open().ConfigViewModel;
            config.AlertMode = AlertService.AlertMode.Both;
            config.HighAlertLimit = 5;
            config.HighClearLimit = 4;
            config.LowAlertLimit = 1;
            config.LowClearLimit = 1.5f;

            // Enabling alerts opens the alert log with its header and the limits, and disabling it
            // right away lets the file be read.
            config.IsEnableAlerts = true;
            config.IsEnableAlerts = false;

            string[] lines = File.ReadAllLines(Directory.GetFiles(_folder, SN + "_*_alert.csv").Single());
            Assert.Equal("Mode,Low alert limit,Low clear limit,High alert limit,High clear limit", lines[0]);
            // The row orders the limits as low alert, low clear, high alert and high clear, not in
            // the order they were set.
            Assert.Equal("Both,1,1.5,5,4", lines[1]);
        }

        [Fact]
        public async Task The_axis_limits_window_keeps_its_times_within_the_measured_data()
        {
            var vm = Open();
            // Before any data the window has no times to clamp to, and setting First leaves the
            // minimum unchanged.
            var beforeData = new QEPASChartAxisLimitsWindowViewModel(vm);
            var initial = beforeData.TimeVisibleRangeMin;
            beforeData.TimeVisibleRangeMin = UserInputDateTime.First;
            Assert.Equal(initial, beforeData.TimeVisibleRangeMin);

            // Three readings give a short time range, from start to latest, to test the clamping
            // against.
            await Measure(vm, 3);
            var window = new QEPASChartAxisLimitsWindowViewModel(vm);
            DateTime start = vm.GetStartTime();
            DateTime latest = start + (TimeSpan)vm.DataSeriesCH4.XMax;
            // A fresh window opens with its minimum at the start time and a fixed maximum rather
            // than Latest.
            Assert.Equal(new UserInputDateTime(start), window.TimeVisibleRangeMin);
            Assert.False(window.TimeVisibleRangeMax.IsLatest);

            void Min(DateTime time) => window.TimeVisibleRangeMin = new UserInputDateTime(time);
            void Max(DateTime time) => window.TimeVisibleRangeMax = new UserInputDateTime(time);

            // A minimum before the start is clamped to the start.
            Min(start.AddSeconds(-1));
            Assert.Equal(new UserInputDateTime(start), window.TimeVisibleRangeMin);
            window.TimeVisibleRangeMin = UserInputDateTime.First;
            Assert.True(window.TimeVisibleRangeMin.IsFirst);
            // A maximum past the latest reading is not taken as given, while one half a second
            // before it is.
            Max(latest.AddSeconds(1));
            Assert.NotEqual(new UserInputDateTime(latest.AddSeconds(1)), window.TimeVisibleRangeMax);
            Max(latest.AddSeconds(-0.5));
            Assert.Equal(new UserInputDateTime(latest.AddSeconds(-0.5)), window.TimeVisibleRangeMax);
            // A minimum at latest lies after the maximum of latest − 0.5 s, so the window falls
            // back to First.
            Min(latest);
            Assert.True(window.TimeVisibleRangeMin.IsFirst);
            window.TimeVisibleRangeMax = UserInputDateTime.Latest;
            // Even with the maximum at Latest, a minimum at the last reading leaves no range and
            // again falls back to First.
            Min(latest);
            Assert.True(window.TimeVisibleRangeMin.IsFirst);
            Min(start.AddSeconds(0.5));
            Assert.Equal(new UserInputDateTime(start.AddSeconds(0.5)), window.TimeVisibleRangeMin);
            // A maximum before the minimum at start + 0.5 s reverts the maximum to Latest.
            Max(start.AddSeconds(0.2));
            Assert.True(window.TimeVisibleRangeMax.IsLatest);
        }
    }
}
