/*
 * Tests the CH4 device entry, the CH4Device screen model and the QEPAS_CH4 connection against the
 * two analysers that Simulator sets up for each test and closes in Dispose. QEPAS_SimulateFault
 * makes the given number of calls to a device fail, which drives the timeout, reconnect and abort
 * paths. Its return value is read as the number of handles still open on the device.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Thorlabs.QEPAS.CH4;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.CH4.ViewModels;
using Thorlabs.QEPAS.Shared.Device;
using Xunit;

namespace Thorlabs.QEPAS.Tests.CH4
{
    /// <summary>
    /// The device entry, the device and QEPAS_CH4 against the device stand-in.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Simulator, and
        /// Dispose releases the library after it.
        /// </summary>
        private readonly Simulator _simulator = new Simulator();

        public void Dispose()
        {
            _simulator.Dispose();
        }

        [Fact]
        public void Entry_finds_a_device_by_address_only_while_no_one_occupies_it()
        {
            var entry = _simulator.Entry;
            Assert.Null(entry.GetDeviceInfo("127.0.0.99"));
            var usb = (CH4Device)entry.OpenViaUSB(entry.List()[0], "first");
            // While the USB connection holds the first device, asking for it by address throws
            // instead of returning null.
            Assert.Throws<HardwareException>(() => entry.GetDeviceInfo(Simulator.IP1));

            // Closing gives the device up, so it answers again.
            usb.Close();
            Assert.Equal(Simulator.SN1, entry.GetDeviceInfo(Simulator.IP1).SN);
        }

        [Fact]
        public void Settings_export_then_import_restores_the_choices()
        {
            var device = _simulator.OpenDevice();
            var config = device.MainContentViewModel.ConfigViewModel;
            config.UpdateRate = UpdateRate.TenSec;
            config.O2Idx = 1;
            config.IsAutoRange = false;
            config.IsHighSensitivity = true;
            config.AlertMode = AlertService.AlertMode.Both;
            config.HighAlertLimit = 100;
            config.LowAlertLimit = 10;
            config.HighClearLimit = 90;
            config.LowClearLimit = 20;
            string logs = Path.Combine(Path.GetTempPath(), "qepas-logs");
            config.LoggingFilePath = logs;
            var file = Path.Combine(Path.GetTempPath(), "qepas-settings-" + Guid.NewGuid() + ".xml");
            device.ExportSettings(file);

            // Settings are changed after the export so that the asserted values can only come from
            // the import. The high limits and the low clear limit keep their values, so for them
            // the check shows only that the import leaves them intact.
            config.UpdateRate = UpdateRate.OneSec;
            config.O2Idx = 0;
            config.IsAutoRange = true;
            config.IsHighSensitivity = false;
            config.AlertMode = AlertService.AlertMode.Low;
            config.LowAlertLimit = 200;
            config.LoggingFilePath = Path.Combine(Path.GetTempPath(), "other");
            device.ImportSettings(file);
            File.Delete(file);

            Assert.Equal((UpdateRate.TenSec, 1, false, true, AlertService.AlertMode.Both, logs),
                (config.UpdateRate, config.O2Idx, config.IsAutoRange, config.IsHighSensitivity, config.AlertMode, config.LoggingFilePath));
            Assert.Equal((100f, 90f, 10f, 20f), (config.HighAlertLimit, config.HighClearLimit, config.LowAlertLimit, config.LowClearLimit));
        }

        [Fact]
        public void Opening_a_device_that_another_owner_occupies_fails_with_the_device_text()
        {
            // This connection holds COM1 and SN1, so a second QEPAS_CH4 on the same port is
            // refused, with the device's text in the message.
            _simulator.Open(ConnectMode.USB);

            var exception = Assert.Throws<HardwareException>(() => new QEPAS_CH4().OpenViaUSB(Simulator.COM1, Simulator.SN1));
            Assert.Contains("occupied by another application", exception.Message);
        }

        [Theory]
        [InlineData(ConnectMode.USB, typeof(AbortException))]
        [InlineData(ConnectMode.Ethernet, typeof(HardwareException))]
        public void A_device_error_is_an_abort_over_USB_and_a_hardware_error_over_Ethernet(ConnectMode mode, Type exceptionType)
        {
            var qepasCh4 = _simulator.Open(mode);

            // No QTF scan has run, so QFit fails. Over USB the failure arrives as AbortException
            // with no message checked, and over Ethernet as HardwareException carrying the
            // device's text.
            var exception = Assert.Throws(exceptionType, () => qepasCh4.QFit());

            if (mode == ConnectMode.Ethernet)
                Assert.Contains("No completed QTF scan to fit.", exception.Message);
        }

        [Fact]
        public void A_lost_USB_link_raises_TimeOut_reconnects_by_serial_number_and_replays_the_call()
        {
            var qepasCh4 = _simulator.Open(ConnectMode.USB);
            var events = "";
            // The handlers append in the order the events fire, so the final string also proves
            // that TimeOut came before Reconnected.
            qepasCh4.TimeOut += (s, e) => events += "TimeOut ";
            qepasCh4.Reconnected += (s, e) => events += "Reconnected";
            // With one failing call, GetIPAddress meets the lost link. The connection reconnects
            // by SN1 and replays the call, which then returns the address with its /24 prefix.
            Simulator.QEPAS_SimulateFault(Simulator.SN1, 1, 0);

            Assert.Equal(Simulator.IP1 + "/24", qepasCh4.GetIPAddress());
            Assert.Equal("TimeOut Reconnected", events);
        }

        [Fact]
        public void StopReconnect_ends_a_reconnect_with_an_abort()
        {
            var qepasCh4 = _simulator.Open(ConnectMode.USB);
            // Setting StopReconnect inside TimeOut ends the reconnect, so Status throws
            // AbortException and Reconnected must never fire.
            qepasCh4.TimeOut += (s, e) => qepasCh4.StopReconnect = true;
            qepasCh4.Reconnected += (s, e) => Assert.Fail("no reconnect");
            Simulator.QEPAS_SimulateFault(Simulator.SN1, 1, 0);

            Assert.Throws<AbortException>(() => qepasCh4.Status());
        }

        [Fact]
        public void Closing_a_device_whose_link_is_cut_returns_and_closes_its_handle()
        {
            var entry = _simulator.Entry;
            var device = (CH4Device)entry.OpenViaUSB(entry.List()[0], "cut");
            var timedOut = new ManualResetEventSlim();
            device.QEPAS_CH4.TimeOut += (s, e) => timedOut.Set();
            // With a million failing calls the link stays cut. The test waits up to 10 s for
            // TimeOut so that Close runs while reconnecting keeps failing.
            Simulator.QEPAS_SimulateFault(Simulator.SN1, 1000000, 0);
            Assert.True(timedOut.Wait(10000));

            // Close has to return here despite the cut link and release its handle.
            device.Close();

            // Lifting the fault gives the number of handles still open on the device.
            Assert.Equal(0, Simulator.QEPAS_SimulateFault(Simulator.SN1, 0, 0));
        }

        [Fact]
        public void SwitchPeak_and_AutoRange_send_nothing_while_no_measurement_runs()
        {
            var qepasCh4 = _simulator.Open(ConnectMode.USB);
            // StopReconnect turns the pending failure into an abort instead of a reconnect, so the
            // first call that reaches the device shows up as a throw.
            qepasCh4.StopReconnect = true;
            Simulator.QEPAS_SimulateFault(Simulator.SN1, 1, 0);

            // Neither call may be sent while no measurement runs. Had one been sent, it would have
            // used up the single failing call and Status would have succeeded.
            qepasCh4.SwitchPeak(true);
            qepasCh4.AutoRange(false);

            // The lost link is still pending for the next command that is sent.
            Assert.Throws<AbortException>(() => qepasCh4.Status());
        }

        [Fact]
        public void IP_address_set_then_get_round_trips()
        {
            var qepasCh4 = _simulator.Open(ConnectMode.Ethernet);

            // The address carries its prefix length, /8 here, which GetIPAddress returns as it was
            // set.
            qepasCh4.SetIPAddress("127.0.0.9/8");

            Assert.Equal("127.0.0.9/8", qepasCh4.GetIPAddress());
        }
    }
}
