/*
 * Backs the configuration screen of a CH4 device: it reads identity and network settings from the
 * device once, at construction, and then sends user edits on to the device or to the alert service
 * as bound properties change. Alert limits are rounded to two decimals and pushed to AlertService
 * in each setter. The alert-mode and show-limit setters cascade into those limit setters, so
 * AlertService must be assigned before any of them run. Network settings are edited through a copy
 * held in the Temp properties, which the edit, confirm and cancel commands fill, validate and
 * write to the device. Sensitivity and logging toggles raise cancellable events before they
 * commit. The parameter methods build the structs for measurement and peak sweeps from the current
 * settings and values read from the device object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Mvvm;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class ConfigViewModel : BindableBase
    {
        #region Parameters

        /// <summary>
        /// Resolved through the service locator when the field is initialised, so a ThorLogger must
        /// be registered before this view model is created; only the IP confirm failure paths use
        /// it.
        /// </summary>
        private readonly ThorLogger _logger = ServiceLocator.Current.GetInstance<ThorLogger>();

        /// <summary>
        /// Assigned in the constructor from the device; the auto-range and sensitivity setters and
        /// every parameter method read through it.
        /// </summary>
        private QEPAS_CH4 _qepasCh4;

        /// <summary>
        /// Device Identification and Initialization
        /// </summary>
        public string NameStr { get; } = "QEPAS-CH4";

        public string TypeStr { get; }

        public string FriendlyStr { get; }

        public string SerNumStr { get; }

        public string FirmVerStr { get; }

        public string ConnModelStr { get; }

        public string CaliDateStr { get; }

        /// <summary>
        /// A new list is built on every read, with values in the order Enum.GetValues returns them,
        /// which is sorted by underlying numeric value.
        /// </summary>
        public List<IntegrationTime> IntegrationTimeItemsSource =>
            Enum.GetValues(typeof(IntegrationTime)).OfType<IntegrationTime>().ToList();

        /// <summary>
        /// Time Constant
        /// </summary>
        private UpdateRate _updateRate;

        public UpdateRate UpdateRate
        {
            get => _updateRate;
            set => SetProperty(ref _updateRate, value);
        }

        /// <summary>
        /// Built the same way on every read, one entry per UpdateRate value, for a selector bound
        /// to UpdateRate.
        /// </summary>
        public List<UpdateRate> UpdateRateItemsSource
        {
            get
            {
                List<UpdateRate> items = new List<UpdateRate>();
                foreach (UpdateRate item in Enum.GetValues(typeof(UpdateRate)))
                {
                    items.Add(item);
                }

                return items;
            }
        }

        /// <summary>
        /// Measure Parameters
        /// </summary>
        private int _o2Idx;

        /// <summary>
        /// In GetMeasureParameter a value of 1 selects the device's F_0_O2 frequency and any other
        /// value selects F_0; the raw index is also passed as the oxygen field.
        /// </summary>
        public int O2Idx
        {
            get => _o2Idx;
            set => SetProperty(ref _o2Idx, value);
        }

        private bool _isAutoRange = true;

        public bool IsAutoRange
        {
            get => _isAutoRange;
            set
            {
                // SetProperty's result is ignored, so the device's AutoRange is called on every
                // assignment, even when the value does not change.
                SetProperty(ref _isAutoRange, value);
                _qepasCh4.AutoRange(_isAutoRange);
            }
        }

        private bool _isHighSensitivity;

        public bool IsHighSensitivity
        {
            get => _isHighSensitivity;
            set
            {
                // Subscribers see the requested value in the args and can set Cancel to veto it
                // before anything is stored or sent.
                var eventArgs = new IsHighSensitivityChangingEventArgs(value);
                IsHighSensitivityChanging?.Invoke(this, eventArgs);

                // On a veto the field keeps its old value, and raising PropertyChanged anyway
                // makes a bound toggle snap back to it.
                if (eventArgs.Cancel == true)
                {
                    OnPropertyChanged(nameof(IsHighSensitivity));
                    return;
                }

                SetProperty(ref _isHighSensitivity, value);
                // With auto range on, the value is only stored and reaches the device through
                // GetMeasureParameter's sensitivity field; with it off, SwitchPeak is also called
                // at once. Turning auto range off does not itself call SwitchPeak.
                if (_isAutoRange == false)
                {
                    _qepasCh4.SwitchPeak(_isHighSensitivity);
                }
            }
        }

        public event EventHandler<IsHighSensitivityChangingEventArgs> IsHighSensitivityChanging;

        public class IsHighSensitivityChangingEventArgs : EventArgs
        {
            public bool NewValue { get; }
            public bool Cancel { get; set; }

            public IsHighSensitivityChangingEventArgs(bool newValue)
            {
                NewValue = newValue;
            }
        }


        /// <summary>
        /// Measurement Alert Limits
        /// </summary>
        public AlertService AlertService { get; }

        private float _highAlertLimit;

        public float HighAlertLimit
        {
            get => _highAlertLimit;
            set
            {
                // The value is rounded to two decimals before it is stored and sent, so 12.3456
                // becomes 12.35.
                SetProperty(ref _highAlertLimit, (float)Math.Round(value, 2));
                AlertService.SetHighAlertLimit(_highAlertLimit);


                // Pulls clear limits down so none exceeds the new high alert limit; for example, a
                // high alert of 100 with a high clear limit of 150 leaves the clear limit at 100.
                if (_highClearLimit > _highAlertLimit)
                {
                    // The field is written directly, so the clamped clear limit is not sent to
                    // AlertService; its SetHighAlertLimit above clamps its own the same way.
                    _highClearLimit = _highAlertLimit;
                    OnPropertyChanged(nameof(HighClearLimit));
                }

                // The same downward clamp applies to the low clear limit, so lowering the high
                // alert below it (for example to 0.3 with a low clear of 0.5) makes the low clear
                // 0.3.
                if (_lowClearLimit > _highAlertLimit)
                {
                    _lowClearLimit = _highAlertLimit;
                    OnPropertyChanged(nameof(LowClearLimit));
                }
            }
        }

        private float _highClearLimit;

        public float HighClearLimit
        {
            get => _highClearLimit;
            set
            {
                // Rounded to two decimals like the alert limits, but no other limit is adjusted
                // here.
                SetProperty(ref _highClearLimit, (float)Math.Round(value, 2));
                AlertService.SetHighClearLimit(_highClearLimit);
            }
        }

        private float _lowAlertLimit;

        public float LowAlertLimit
        {
            get => _lowAlertLimit;
            set
            {
                SetProperty(ref _lowAlertLimit, (float)Math.Round(value, 2));
                AlertService.SetLowAlertLimit(_lowAlertLimit);

                // Mirror of the high-side clamp: clear limits below the new low alert limit are
                // raised to it. The fields are written directly, so these clamped values are not
                // sent to AlertService from here.
                if (_highClearLimit < _lowAlertLimit)
                {
                    _highClearLimit = _lowAlertLimit;
                    OnPropertyChanged(nameof(HighClearLimit));
                }

                if (_lowClearLimit < _lowAlertLimit)
                {
                    _lowClearLimit = _lowAlertLimit;
                    OnPropertyChanged(nameof(LowClearLimit));
                }
            }
        }

        private float _lowClearLimit;

        public float LowClearLimit
        {
            get => _lowClearLimit;
            set
            {
                // Rounded and forwarded like the other limits; no clamping against the alert
                // limits is done on this path.
                SetProperty(ref _lowClearLimit, (float)Math.Round(value, 2));
                AlertService.SetLowClearLimit(_lowClearLimit);
            }
        }


        private bool _isShowHighLimit = true;

        public bool IsShowHighLimit
        {
            get => _isShowHighLimit;
            set
            {
                SetProperty(ref _isShowHighLimit, value);

                // Resets go through the property setters, so AlertService is updated and clamping
                // runs; setting the alert limit first means any clear limit above 9500 is pulled
                // down to it before the clear limit itself is set.
                if (_isShowHighLimit == false)
                {
                    HighAlertLimit = 9500f;
                    HighClearLimit = 9500f;
                }
            }
        }

        private bool _isShowLowLimit = true;

        public bool IsShowLowLimit
        {
            get => _isShowLowLimit;
            set
            {
                SetProperty(ref _isShowLowLimit, value);


                // Hiding the low limits resets both to 0.5 through the setters; the low alert goes
                // first, which raises any clear limit below 0.5 to it.
                if (_isShowLowLimit == false)
                {
                    LowAlertLimit = 0.5f;
                    LowClearLimit = 0.5f;
                }
            }
        }

        /// <summary>
        /// Alert Mode
        /// </summary>
        public List<AlertService.AlertMode> AlertModes =>
           Enum.GetValues(typeof(AlertService.AlertMode)).Cast<AlertService.AlertMode>().ToList();


        private AlertService.AlertMode _alertMode;

        public AlertService.AlertMode AlertMode
        {
            get => _alertMode;
            set
            {
                // The mode is stored, the limit visibility is updated (which may reset limits
                // through the show-limit setters), and only then is the mode sent to AlertService.
                SetProperty(ref _alertMode, value);
                // High mode hides and resets the low limits, Low mode hides and resets the high
                // limits, and any other mode shows both.
                IsShowLowLimit = _alertMode != AlertService.AlertMode.High;
                IsShowHighLimit = _alertMode != AlertService.AlertMode.Low;
                AlertService.SetAlertMode(_alertMode);
            }
        }


        private bool _isEnableAlerts;

        public bool IsEnableAlerts
        {
            get => _isEnableAlerts;
            set
            {
                // The event fires after the value is stored and on every assignment, repeated
                // values included, carrying the stored value.
                SetProperty(ref _isEnableAlerts, value);
                IsEnableAlertsChanging?.Invoke(this, _isEnableAlerts);
            }
        }

        public event EventHandler<bool> IsEnableAlertsChanging;


        /// <summary>
        /// Log Data
        /// </summary>
        private string _loggingFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Defaults to the user's personal documents folder from
        /// Environment.SpecialFolder.Personal.
        /// </summary>
        public string LoggingFilePath
        {
            get => _loggingFilePath;
            set => SetProperty(ref _loggingFilePath, value);
        }


        private bool _isLogDataOn;

        public bool IsLogDataOn
        {
            get => _isLogDataOn;
            set
            {
                // A fresh args object is made per assignment, so a handler's Cancelled flag cannot
                // leak into a later toggle.
                var eventArgs = new IsLogDataOnChangingArgs { Cancelled = false, NewValue = value };
                IsLogDataOnChanging?.Invoke(this, eventArgs);

                // A cancelled change does not raise IsLogDataOnChanged, and the re-raised
                // notification makes a bound toggle return to the old value.
                if (eventArgs.Cancelled)
                {
                    OnPropertyChanged(nameof(IsLogDataOn));
                    return;
                }

                // Once no handler has cancelled, the value is stored and IsLogDataOnChanged
                // reports it.
                SetProperty(ref _isLogDataOn, value);
                IsLogDataOnChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<IsLogDataOnChangingArgs> IsLogDataOnChanging;
        public event EventHandler<bool> IsLogDataOnChanged;

        /// <summary>
        /// NewValue is settable, but the setter never reads it back, so a handler that changes it
        /// does not change the value that gets stored.
        /// </summary>
        public class IsLogDataOnChangingArgs : EventArgs
        {
            public bool Cancelled { get; set; }
            public bool NewValue { get; set; }

            public IsLogDataOnChangingArgs()
            {
            }
        }


        /// <summary>
        /// Network
        /// </summary>
        private bool _isDHCPEnabled;

        public bool IsDHCPEnabled
        {
            get => _isDHCPEnabled;
            set
            {
                // IsDHCPEnabledStr is derived from this field, so its change notification is
                // raised alongside.
                SetProperty(ref _isDHCPEnabled, value);
                OnPropertyChanged(nameof(IsDHCPEnabledStr));
            }
        }

        /// <summary>
        /// Maps the DHCP flag to "ON" or "OFF" for display.
        /// </summary>
        public string IsDHCPEnabledStr
        {
            get
            {
                if (_isDHCPEnabled == false)
                {
                    return "OFF";
                }
                return "ON";
            }
        }


        /// <summary>
        /// The Temp properties hold the edit copy of the network settings; IPEditCommandExecute
        /// fills them, and IPConfirmCommandExecute compares them with the current values and writes
        /// the differences.
        /// </summary>
        private bool _isDHCPEnabledTemp;

        public bool IsDHCPEnabledTemp
        {
            get => _isDHCPEnabledTemp;
            set => SetProperty(ref _isDHCPEnabledTemp, value);
        }


        /// <summary>
        /// The initial value is replaced in the constructor by the address read from the device.
        /// </summary>
        private string _iPAddressStr = "10.10.10.00";

        public string IPAddressStr
        {
            get => _iPAddressStr;
            set => SetProperty(ref _iPAddressStr, value);
        }


        private string _iPAddressStrTemp;

        public string IPAddressStrTemp
        {
            get => _iPAddressStrTemp;
            set => SetProperty(ref _iPAddressStrTemp, value);
        }


        private string _iPGatewayStr = "255.255.255.0";

        public string IPGatewayStr
        {
            get => _iPGatewayStr;
            set => SetProperty(ref _iPGatewayStr, value);
        }


        private string _iPGatewayStrTemp;

        public string IPGatewayStrTemp
        {
            get => _iPGatewayStrTemp;
            set => SetProperty(ref _iPGatewayStrTemp, value);
        }


        private string _ipdnsStr = "10.10.10.1";

        public string IPDNSStr
        {
            get => _ipdnsStr;
            set => SetProperty(ref _ipdnsStr, value);
        }


        private string _ipdnsStrTemp;

        public string IPDNSStrTemp
        {
            get => _ipdnsStrTemp;
            set => SetProperty(ref _ipdnsStrTemp, value);
        }


        /// <summary>
        /// Toggled by the edit command and cleared by confirm and cancel; while true the Temp
        /// values are the ones being edited.
        /// </summary>
        private bool _isIPEditStatus;

        public bool IsIPEditStatus
        {
            get => _isIPEditStatus;
            set => SetProperty(ref _isIPEditStatus, value);
        }


        /// <summary>
        /// Package Commands
        /// </summary>
        public DelegateCommand IPEditCommand { get; private set; }

        public DelegateCommand IPConfirmCommand { get; private set; }

        public DelegateCommand IPCancelCommand { get; private set; }

        public DelegateCommand DisplayAlertCommand { get; private set; }

        #endregion Parameters

        #region Constructor

        public ConfigViewModel(CH4Device device)
        {
            // Identity strings are read once here and never refreshed, because their properties
            // are get-only.
            TypeStr = device.DeviceName;
            FriendlyStr = device.FriendlyName;
            SerNumStr = device.SN;
            ConnModelStr = device.ConnectMode + " " + device.ConnectionString;
            _qepasCh4 = device.QEPAS_CH4;

            // The device is queried during construction, so it must already be reachable when this
            // view model is created.
            CH4DeviceInfo deviceInfo = _qepasCh4.GetCH4DeviceInfo();

            FirmVerStr = deviceInfo.firmwareVersion;
            CaliDateStr = deviceInfo.calibrationDate;

            // The field is written directly, so no change notification is raised for IsDHCPEnabled
            // or IsDHCPEnabledStr.
            _isDHCPEnabled = _qepasCh4.GetDHCP();
            IPAddressStr = _qepasCh4.GetIPAddress();
            IPGatewayStr = _qepasCh4.GetIPGateway();
            IPDNSStr = _qepasCh4.GetIPDNS();

            // AlertService must be assigned before AlertMode, whose setter calls AlertService,
            // including through the low-limit resets High mode triggers.
            AlertService = device.DeviceAlertService;
            AlertMode = CH4.Services.AlertService.AlertMode.High;
            // The mode setter may already have changed the limits through clamping; these direct
            // writes then fix all four limits at their defaults, both in the fields and in
            // AlertService.
            _highAlertLimit = 9500f;
            AlertService.SetHighAlertLimit(9500f);
            _highClearLimit = 9500f;
            AlertService.SetHighClearLimit(9500f);

            _lowAlertLimit = 0.5f;
            AlertService.SetLowAlertLimit(0.5f);
            _lowClearLimit = 0.5f;
            AlertService.SetLowClearLimit(0.5f);

            IPEditCommand = new DelegateCommand(IPEditCommandExecute);
            IPConfirmCommand = new DelegateCommand(IPConfirmCommandExecute);
            IPCancelCommand = new DelegateCommand(IPCancelCommandExecute);
            DisplayAlertCommand = new DelegateCommand(DisplayAlertCommandExecute);
        }

        private void DisplayAlertCommandExecute()
        {
            AlertService.DisplayAlertWindow();
        }

        #endregion Constructor


        private bool _isConfigViewEnabled;

        public bool IsConfigViewEnabled
        {
            get => _isConfigViewEnabled;
            set => SetProperty(ref _isConfigViewEnabled, value);
        }

        #region Function

        private void IPEditCommandExecute()
        {
            // Each execution flips edit mode; entering it copies the current values into the Temp
            // fields, while leaving it this way discards the edits without writing anything.
            IsIPEditStatus = !IsIPEditStatus;

            if (IsIPEditStatus == true)
            {
                IsDHCPEnabledTemp = _isDHCPEnabled;
                IPAddressStrTemp = _iPAddressStr;
                IPGatewayStrTemp = _iPGatewayStr;
                IPDNSStrTemp = _ipdnsStr;
            }
        }

        private void IPConfirmCommandExecute()
        {
            if (_iPAddressStr != _iPAddressStrTemp)
            {
                string[] ipArr = _iPAddressStrTemp.Split('/');
                // Every validation failure resets only the bad Temp field and returns while still
                // in edit mode, so the other pending edits are kept.
                if (ipArr.Length != 2)
                {
                    Utils.Alert("IP Address is invalid.");
                    IPAddressStrTemp = _iPAddressStr;
                    return;
                }

                // The mask must parse as an integer from 0 to 32; "x" and "33" both fail with the
                // same message.
                if (int.TryParse(ipArr[1], out var mask))
                {
                    if (mask < 0 || mask > 32)
                    {
                        Utils.Alert("Mask value must be an integer within range 0~32.");
                        IPAddressStrTemp = _iPAddressStr;
                        return;
                    }
                }
                else
                {
                    Utils.Alert("Mask value must be an integer within range 0~32.");
                    IPAddressStrTemp = _iPAddressStr;
                    return;
                }

                // IPAddress.TryParse also accepts IPv6 text, so the address part is not limited to
                // IPv4.
                if (!IPAddress.TryParse(ipArr[0], out _))
                {
                    Utils.Alert("IP Address is invalid.");
                    IPAddressStrTemp = _iPAddressStr;
                    return;
                }
            }

            if (_iPGatewayStr != _iPGatewayStrTemp)
            {
                // Gateway and DNS are plain addresses, with no mask part.
                if (!IPAddress.TryParse(_iPGatewayStrTemp, out _))
                {
                    Utils.Alert("Gateway is invalid.");
                    IPGatewayStrTemp = _iPGatewayStr;
                    return;
                }
            }

            if (_ipdnsStr != _ipdnsStrTemp)
            {
                if (!IPAddress.TryParse(_ipdnsStrTemp, out _))
                {
                    Utils.Alert("DNS is invalid.");
                    IPDNSStrTemp = _ipdnsStr;
                    return;
                }
            }


            // Edit mode is closed before the device writes, so it stays closed even if a write
            // fails.
            IsIPEditStatus = false;
            try
            {
                // Writes go in the order DHCP, address, gateway, DNS, and only for changed values;
                // an exception skips the remaining writes and reaches the catch below.
                if (_isDHCPEnabledTemp != _isDHCPEnabled)
                {
                    _qepasCh4.SetDHCP(_isDHCPEnabledTemp);
                }

                if (_iPAddressStrTemp != _iPAddressStr)
                {
                    _qepasCh4.SetIPAddress(_iPAddressStrTemp);
                }

                if (_iPGatewayStrTemp != _iPGatewayStr)
                {
                    _qepasCh4.SetIPGateway(_iPGatewayStrTemp);
                }

                if (_ipdnsStrTemp != _ipdnsStr)
                {
                    _qepasCh4.SetIPDNS(_ipdnsStrTemp);
                }
            }
            catch (Exception e)
            {
                _logger.Log("Failed to set IP information.", e);
                Utils.Alert("Failed to set IP information. Please check your data format. You can find more error details in Support window.");
            }
            finally
            {
                try
                {
                    // Each changed value is read back from the device through its property, so the
                    // display shows what the device reports even after a partial failure. The Temp
                    // fields are compared with the pre-refresh values, and each read-back changes
                    // only its own field, so later checks are not affected.
                    if (_isDHCPEnabledTemp != _isDHCPEnabled)
                    {
                        IsDHCPEnabled = _qepasCh4.GetDHCP();
                    }

                    if (_iPAddressStrTemp != _iPAddressStr)
                    {
                        IPAddressStr = _qepasCh4.GetIPAddress();
                    }

                    if (_iPGatewayStrTemp != _iPGatewayStr)
                    {
                        IPGatewayStr = _qepasCh4.GetIPGateway();
                    }

                    if (_ipdnsStrTemp != _ipdnsStr)
                    {
                        IPDNSStr = _qepasCh4.GetIPDNS();
                    }
                }
                catch (Exception e)
                {
                    _logger.Log("Failed to get new IP information.", e);
                    Utils.Alert("Failed to get new IP information. The display data might be out of date. You can find more error details in Support window.");
                }
            }

            // Reached whenever validation passed, including after a write or read-back failure.
            Utils.Alert("The settings will take effect after you reboot the device.");
        }

        private void IPCancelCommandExecute()
        {
            // Only leaves edit mode; the Temp values stay until the next edit copies the current
            // values over them.
            IsIPEditStatus = false;
        }

        #endregion Function

        public Thorlabs.QEPAS.CH4.Hardware.OnpeakParams GetMeasureParameter()
        {
            // OneSec uses 1, the three middle rates use Alpha1 and HundredSec uses Alpha2; an
            // UpdateRate value not listed keeps the initial 1.
            float alpha = 1;

            switch (UpdateRate)
            {
                case UpdateRate.OneSec:
                    alpha = 1;
                    break;

                case UpdateRate.OneSecWithAverage:
                case UpdateRate.TenSec:
                case UpdateRate.ThirtySec:
                    alpha = _qepasCh4.Alpha1;
                    break;

                case UpdateRate.HundredSec:
                    alpha = _qepasCh4.Alpha2;
                    break;
            }

            // Booleans become 1 or 0, so high sensitivity with auto range off gives sensitivity 1
            // and autorange 0.
            return new Thorlabs.QEPAS.CH4.Hardware.OnpeakParams
            {
                sensitivity = IsHighSensitivity == true ? 1 : 0,
                amplitude = _qepasCh4.Amplitude,
                f_0 = O2Idx == 1 ? _qepasCh4.F_0_O2 : _qepasCh4.F_0,
                t_int = _qepasCh4.T_int,
                phaseoffset = _qepasCh4.PhaseOffset,
                divider = _qepasCh4.Divider,
                oxygen = O2Idx,
                autorange = _isAutoRange == true ? 1 : 0,
                xvalue = _qepasCh4.Xvalue,
                alpha = alpha
            };
        }

        public Thorlabs.QEPAS.CH4.Hardware.PeakSweepParams GetInitPeakSweepParameter()
        {
            // Differs from GetPeakSweepParameter only in its center, which here is
            // MeasureLaserSetHigh rather than the tracked value.
            return new Thorlabs.QEPAS.CH4.Hardware.PeakSweepParams
            {
                amplitude = _qepasCh4.Amplitude_track,
                f_0 = _qepasCh4.F_track,
                wait_0 = _qepasCh4.Wait_0,
                wait = _qepasCh4.Wait_track,
                t_int = _qepasCh4.T_int_track,
                phaseoffset = _qepasCh4.PhaseOffset,
                stepsize = _qepasCh4.Stepsize_track,
                center = _qepasCh4.MeasureLaserSetHigh,
                half_range = _qepasCh4.Half_range,
                divider = _qepasCh4.Divider
            };
        }

        public Thorlabs.QEPAS.CH4.Hardware.PeakSweepParams GetPeakSweepParameter()
        {
            // Same fields as the initial sweep, but centred on MeasureLaserSetHigh_Tracked.
            return new Thorlabs.QEPAS.CH4.Hardware.PeakSweepParams
            {
                amplitude = _qepasCh4.Amplitude_track,
                f_0 = _qepasCh4.F_track,
                wait_0 = _qepasCh4.Wait_0,
                wait = _qepasCh4.Wait_track,
                t_int = _qepasCh4.T_int_track,
                phaseoffset = _qepasCh4.PhaseOffset,
                stepsize = _qepasCh4.Stepsize_track,
                center = _qepasCh4.MeasureLaserSetHigh_Tracked,
                half_range = _qepasCh4.Half_range,
                divider = _qepasCh4.Divider
            };
        }

        /// <summary>
        /// Starts as Init until something outside this class assigns HardwareState.
        /// </summary>
        private HardwareState _deviceStatus = HardwareState.Init;

        public HardwareState HardwareState
        {
            get => _deviceStatus;
            set => SetProperty(ref _deviceStatus, value);
        }
    }
}
