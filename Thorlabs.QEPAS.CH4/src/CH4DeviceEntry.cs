using System;
using System.Linq;
using System.Windows.Controls;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.CH4.ViewModels;
using Thorlabs.QEPAS.CH4.Views;
using Thorlabs.QEPAS.Shared.Device;

namespace Thorlabs.QEPAS.CH4
{
    /// <summary>
    /// A device found by listing (SN and COM) or by asking an address (SN and IP).
    /// </summary>
    public class DeviceInfo : IDeviceInfo
    {
        public string SN { get; set; }
        public string COM { get; set; }
        public string IP { get; set; }
    }

    /// <summary>
    /// The entry of the CH4 module: lists and opens CH4 devices and opens logged data files.
    /// </summary>
    public class CH4DeviceEntry : IDeviceEntry
    {
        public void Init(bool isSimulator)
        {
            QEPAS_CH4.Init(isSimulator);
        }

        public void Release()
        {
            QEPAS_CH4.Release();
        }

        /// <summary>
        /// The library lists the devices as "SN,COM" entries separated by ';'.
        /// </summary>
        public IDeviceInfo[] List()
        {
            return QEPAS_CH4.List()
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(','))
                .Select(parts => (IDeviceInfo)new DeviceInfo { SN = parts[0], COM = parts[1] })
                .ToArray();
        }

        /// <summary>
        /// Returns null when no device answers at that address.
        /// </summary>
        public IDeviceInfo GetDeviceInfo(string IP)
        {
            var sn = QEPAS_CH4.GetSNWithIP(IP);
            return sn == null ? null : new DeviceInfo { SN = sn, IP = IP };
        }

        public IDevice OpenViaUSB(IDeviceInfo info, string friendlyName)
        {
            var qepasCh4 = new QEPAS_CH4();
            qepasCh4.OpenViaUSB(info.COM, info.SN);
            return new CH4Device(qepasCh4, info.SN, friendlyName, ConnectMode.USB, info.COM);
        }

        public IDevice OpenViaEthernet(IDeviceInfo info, string friendlyName)
        {
            var qepasCh4 = new QEPAS_CH4();
            qepasCh4.OpenViaEthernet(info.IP);
            return new CH4Device(qepasCh4, info.SN, friendlyName, ConnectMode.Ethernet, info.IP);
        }

        /// <summary>
        /// Returns null when the file did not load.
        /// </summary>
        public Control OpenLoggedData(string filePath)
        {
            var vm = new LoggedDataViewModel(filePath);
            return vm.IsLogFileLoadSuccessful ? new LoggedDataView { DataContext = vm } : null;
        }
    }
}
