using System;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.CH4.ViewModels;
using Xunit;

namespace Thorlabs.QEPAS.Tests.CH4
{
    /// <summary>
    /// The settings panel of an opened simulated device.
    /// </summary>
    public class ConfigViewModelTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own simulator, and Dispose disposes it, so no opened device carries
        /// over into the next test.
        /// </summary>
        private readonly Simulator _simulator = new Simulator();
        private readonly QEPAS_CH4 _qepasCh4;
        private readonly ConfigViewModel _config;

        public ConfigViewModelTests()
        {
            var device = _simulator.OpenDevice();
            _qepasCh4 = device.QEPAS_CH4;
            _config = device.MainContentViewModel.ConfigViewModel;
        }

        public void Dispose()
        {
            _simulator.Dispose();
        }

        private (float, float, float, float) Limits()
        {
            return (_config.HighAlertLimit, _config.HighClearLimit, _config.LowAlertLimit, _config.LowClearLimit);
        }

        /// <summary>
        /// The alert limits go first so that each clear limit is clamped against the new alert
        /// limits rather than the previous ones.
        /// </summary>
        private void SetLimits(float highAlert, float highClear, float lowAlert, float lowClear)
        {
            _config.HighAlertLimit = highAlert;
            _config.LowAlertLimit = lowAlert;
            _config.HighClearLimit = highClear;
            _config.LowClearLimit = lowClear;
        }

        [Fact]
        public void Alert_limits_are_rounded_and_the_clear_limits_clamped_between_the_alert_limits()
        {
            // Both mode keeps the limits where they are set, so none are parked.
            _config.AlertMode = AlertService.AlertMode.Both;
            // 100.004 is rounded to two decimals, giving 100.
            SetLimits(100.004f, 90, 10, 20);
            Assert.Equal((100f, 90f, 10f, 20f), Limits());

            // The clear limits must stay within low alert 10 and high alert 15, so 90 and 20 both
            // drop to 15.
            _config.HighAlertLimit = 15;
            Assert.Equal((15f, 15f, 10f, 15f), Limits());

            // 12.345 rounds to 12.35, and both clear limits at 15 already lie within 12.35..15.
            _config.LowAlertLimit = 12.345f;
            Assert.Equal((15f, 15f, 12.35f, 15f), Limits());

            SetLimits(100, 90, 10, 20);
            // A low alert of 95 lies above both clear limits (90 and 20), so both rise to 95 while
            // the high alert stays at 100.
            _config.LowAlertLimit = 95;
            Assert.Equal((100f, 95f, 95f, 95f), Limits());
        }

        [Theory]
        [InlineData(AlertService.AlertMode.High, 100f, 90f, 0.5f, 0.5f)]
        [InlineData(AlertService.AlertMode.Low, 9500f, 9500f, 10f, 20f)]
        public void Alert_mode_parks_the_limits_it_does_not_check(AlertService.AlertMode mode, float highAlert, float highClear, float lowAlert, float lowClear)
        {
            _config.AlertMode = AlertService.AlertMode.Both;
            SetLimits(100, 90, 10, 20);

            // Leaving Both parks the unchecked pair: High mode puts the low pair at 0.5, and Low
            // mode puts the high pair at 9500.
            _config.AlertMode = mode;

            Assert.Equal((highAlert, highClear, lowAlert, lowClear), Limits());
            Assert.Equal((mode != AlertService.AlertMode.Low, mode != AlertService.AlertMode.High), (_config.IsShowHighLimit, _config.IsShowLowLimit));
        }

        [Fact]
        public void Measure_parameter_follows_the_update_rate_oxygen_sensitivity_and_auto_range()
        {
            // Defaults: alpha 1, the plain F_0, no oxygen, normal sensitivity, auto range on,
            // t_int 3000 and divider 4.
            var parameter = _config.GetMeasureParameter();
            Assert.Equal((1f, _qepasCh4.F_0, 0, 0, 1), (parameter.alpha, parameter.f_0, parameter.oxygen, parameter.sensitivity, parameter.autorange));
            Assert.Equal((_qepasCh4.Amplitude, 3000, _qepasCh4.PhaseOffset, 4, _qepasCh4.Xvalue),
                (parameter.amplitude, parameter.t_int, parameter.phaseoffset, parameter.divider, parameter.xvalue));

            _config.UpdateRate = UpdateRate.ThirtySec;
            _config.O2Idx = 1;
            _config.IsAutoRange = false;
            _config.IsHighSensitivity = true;
            parameter = _config.GetMeasureParameter();
            Assert.Equal((_qepasCh4.Alpha1, _qepasCh4.F_0_O2, 1, 1, 0), (parameter.alpha, parameter.f_0, parameter.oxygen, parameter.sensitivity, parameter.autorange));

            _config.UpdateRate = UpdateRate.HundredSec;
            // This check only means something because Alpha1 and Alpha2 differ.
            Assert.Equal(_qepasCh4.Alpha2, _config.GetMeasureParameter().alpha);
            Assert.NotEqual(_qepasCh4.Alpha1, _qepasCh4.Alpha2);
        }

        [Fact]
        public void Peak_sweep_centres_on_the_configured_then_on_the_tracked_laser_current()
        {
            // The tracked current is set so that the two centres can be told apart.
            _qepasCh4.MeasureLaserSetHigh_Tracked = 60.3f;

            var initial = _config.GetInitPeakSweepParameter();
            var tracked = _config.GetPeakSweepParameter();

            Assert.Equal((_qepasCh4.MeasureLaserSetHigh, 60.3f), (initial.center, tracked.center));
            // Both sweeps differ only in their centre.
            foreach (var parameter in new[] { initial, tracked })
            {
                Assert.Equal((_qepasCh4.Amplitude_track, _qepasCh4.F_track, _qepasCh4.Wait_0, _qepasCh4.Wait_track, _qepasCh4.T_int_track),
                    (parameter.amplitude, parameter.f_0, parameter.wait_0, parameter.wait, parameter.t_int));
                Assert.Equal((_qepasCh4.PhaseOffset, _qepasCh4.Stepsize_track, _qepasCh4.Half_range, 4),
                    (parameter.phaseoffset, parameter.stepsize, parameter.half_range, parameter.divider));
            }
        }
    }
}
