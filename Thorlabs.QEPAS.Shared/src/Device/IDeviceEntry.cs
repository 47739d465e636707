/*
 * Declares the device-facing contracts. IDeviceEntry lists reachable devices as IDeviceInfo
 * records (serial number, COM port, IP) and turns one into an IDevice, either over USB or over
 * Ethernet. The resulting IDevice supplies its own UI control and settings commands and has its
 * own Close.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Thorlabs.QEPAS.Shared.Events;

namespace Thorlabs.QEPAS.Shared.Device
{
    public enum ConnectMode
    {
        USB,
        Ethernet
    }

    public interface IDevice
    {
        string SN { get; }
        ConnectMode ConnectMode { get; set; }
        string ConnectionString { get; set; }
        string DeviceName { get; }

        string FriendlyName { get; set; }

        Control GetMainContent();

        ICommand ImportSettingsCommand { get; }
        ICommand ExportSettingsCommand { get; }
        ICommand SkipWarmUpCommand { get; }

        void Close();
    }

    public interface IDeviceInfo
    {
        string SN { get; }
        string COM { get; }
        string IP { get; }
    }

    public interface IDeviceEntry
    {
        void Init(bool isSimulator);
        void Release();
        IDeviceInfo[] List();
        /// <summary>
        /// Looks up a single device by an IP string rather than from the List results.
        /// </summary>
        IDeviceInfo GetDeviceInfo(string IP);
        IDevice OpenViaUSB(IDeviceInfo info, string friendlyName);
        IDevice OpenViaEthernet(IDeviceInfo info, string friendlyName);

        /// <summary>
        /// Returns a control for a logged-data file path without needing an open IDevice.
        /// </summary>
        Control OpenLoggedData(string filePath);
    }
}
