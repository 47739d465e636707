using System;
using System.Windows.Controls;
using System.Windows.Input;
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Commands;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.CH4.Services;
using Thorlabs.QEPAS.CH4.ViewModels;
using Thorlabs.QEPAS.CH4.Views;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Device;

namespace Thorlabs.QEPAS.CH4
{
    /// <summary>
    /// An opened CH4 device: its connection, its alert service and its screen.
    /// </summary>
    public class CH4Device : IDevice
    {
        private readonly ThorLogger _logger = ServiceLocator.Current.GetInstance<ThorLogger>();

        private Control _mainContent;

        public string DeviceName => "CH4";

        public string SN { get; }

        public string FriendlyName { get; set; }

        public ConnectMode ConnectMode { get; set; }

        /// <summary>
        /// The COM port over USB, the IP address over Ethernet.
        /// </summary>
        public string ConnectionString { get; set; }

        public QEPAS_CH4 QEPAS_CH4 { get; }

        public AlertService DeviceAlertService { get; }

        public MainContentViewModel MainContentViewModel { get; }

        public ICommand ImportSettingsCommand { get; }

        public ICommand ExportSettingsCommand { get; }

        public ICommand SkipWarmUpCommand { get; }

        /// <summary>
        /// The main view model is created last: its ConfigViewModel reads the other members.
        /// </summary>
        public CH4Device(QEPAS_CH4 qepasCh4, string sn, string friendlyName, ConnectMode connectMode, string connectionString)
        {
            QEPAS_CH4 = qepasCh4;
            SN = sn;
            FriendlyName = friendlyName;
            ConnectMode = connectMode;
            ConnectionString = connectionString;
            DeviceAlertService = new AlertService { DeviceSN = sn };
            MainContentViewModel = new MainContentViewModel(this);

            ImportSettingsCommand = new DelegateCommand(ImportSettingsCommandExecute);
            ExportSettingsCommand = new DelegateCommand(ExportSettingsCommandExecute);
            SkipWarmUpCommand = new DelegateCommand(SkipWarmUpCommandExecute);
        }

        public Control GetMainContent()
        {
            if (_mainContent == null)
            {
                _mainContent = new MainContentView { DataContext = MainContentViewModel };
            }
            return _mainContent;
        }

        /// <summary>
        /// Stops polling and closes the log files, then gives the device up; a release that fails,
        /// as after a lost link, is logged and the handle is closed all the same.
        /// </summary>
        public void Close()
        {
            MainContentViewModel.Close();
            try
            {
                QEPAS_CH4.ReleaseOccupy();
            }
            catch (Exception e)
            {
                _logger.Log("Failed to release the device.", e);
            }
            QEPAS_CH4.Close();
        }

        #region Settings

        /// <summary>
        /// Writes the user's choices of the settings panel to the file.
        /// </summary>
        public void ExportSettings(string fileName)
        {
            var config = MainContentViewModel.ConfigViewModel;
            SerializeHelper.Serialize(fileName, new CH4Settings
            {
                UpdateRate = config.UpdateRate,
                O2Idx = config.O2Idx,
                IsAutoRange = config.IsAutoRange,
                IsHighSensitivity = config.IsHighSensitivity,
                AlertMode = config.AlertMode,
                HighAlertLimit = config.HighAlertLimit,
                HighClearLimit = config.HighClearLimit,
                LowAlertLimit = config.LowAlertLimit,
                LowClearLimit = config.LowClearLimit,
                LoggingFilePath = config.LoggingFilePath
            });
        }

        /// <summary>
        /// Applies the choices of the file to the settings panel. The mode comes first, since it
        /// parks the limits it hides; the high alert limit is set again after the low one, since
        /// the alert service refuses a high limit below the low limit it holds.
        /// </summary>
        public void ImportSettings(string fileName)
        {
            var settings = new CH4Settings();
            SerializeHelper.Deserialize(fileName, ref settings);
            var config = MainContentViewModel.ConfigViewModel;
            config.UpdateRate = settings.UpdateRate;
            config.O2Idx = settings.O2Idx;
            config.IsAutoRange = settings.IsAutoRange;
            config.IsHighSensitivity = settings.IsHighSensitivity;
            config.AlertMode = settings.AlertMode;
            config.HighAlertLimit = settings.HighAlertLimit;
            config.LowAlertLimit = settings.LowAlertLimit;
            config.HighAlertLimit = settings.HighAlertLimit;
            config.HighClearLimit = settings.HighClearLimit;
            config.LowClearLimit = settings.LowClearLimit;
            config.LoggingFilePath = settings.LoggingFilePath;
        }

        #endregion

        #region Commands

        private void ImportSettingsCommandExecute()
        {
            var dialog = new OpenFileDialog { Filter = "Settings files|*.xml" };
            if (dialog.ShowDialog() != true)
                return;
            try
            {
                ImportSettings(dialog.FileName);
            }
            catch (Exception e)
            {
                _logger.Log("Failed to import settings.", e);
                Utils.Alert("Failed to import settings. You can find more error details in Support window.");
            }
        }

        private void ExportSettingsCommandExecute()
        {
            var dialog = new SaveFileDialog { Filter = "Settings files|*.xml" };
            if (dialog.ShowDialog() != true)
                return;
            try
            {
                ExportSettings(dialog.FileName);
            }
            catch (Exception e)
            {
                _logger.Log("Failed to export settings.", e);
                Utils.Alert("Failed to export settings. You can find more error details in Support window.");
            }
        }

        private void SkipWarmUpCommandExecute()
        {
            try
            {
                QEPAS_CH4.SkipWarmup();
            }
            catch (Exception e)
            {
                _logger.Log("Failed to skip warm-up.", e);
                Utils.Alert("Failed to skip warm-up. You can find more error details in Support window.");
            }
        }

        #endregion
    }
}
