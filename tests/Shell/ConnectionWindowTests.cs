/*
 * Runs the connection window's USB and Ethernet connect paths against a device simulator, which is
 * registered as IDeviceEntry in the shared test container. Each test picks a device in the view
 * model, calls Connect and checks the identity, connection settings and measurement parameters of
 * the resulting CH4Device. The opened device is kept in a field so that Dispose can close it
 * before the simulator goes away.
 */
using System;
using System.Globalization;
using System.Linq;
using Prism.Events;
using Thorlabs.QEPAS.CH4;
using Thorlabs.QEPAS.Shared.Device;
using Thorlabs.QEPAS.Shared.Events;
using Thorlabs.QEPAS.Shell.ViewModels;
using Thorlabs.QEPAS.Tests.CH4;
using Thorlabs.QEPAS.Tests.Support;
using Unity;
using Xunit;

namespace Thorlabs.QEPAS.Tests.Shell
{
    /// <summary>
    /// The connection window's jobs against the device stand-in, with the program's device entry
    /// registered as the bootstrapper registers it.
    /// </summary>
    public class ConnectionWindowTests : IDisposable
    {
        private readonly Simulator _simulator = new Simulator();
        private CH4Device _device;

        public ConnectionWindowTests()
        {
            // Registering in the constructor replaces any earlier simulator's entry, since xUnit
            // builds a new instance of the class for each test.
            TestEnvironment.Container.RegisterInstance<IDeviceEntry>(_simulator.Entry);
        }

        public void Dispose()
        {
            // The device is closed while the simulator still exists. _device stays null if a test
            // failed before Connect.
            _device?.Close();
            _simulator.Dispose();
        }

        [Fact]
        public void USB_Connect_opens_the_analyser_picked_from_the_list()
        {
            var window = new ConnectionWindowViewModel { ConnectMode = ConnectMode.USB };
            var usb = window.USBConnection;
            Assert.Same(usb, window.SelectedConnection);
            // The simulator lists two analysers in this order, so index 1 below picks the second
            // one.
            Assert.Equal(new[] { (Simulator.SN1, Simulator.COM1), (Simulator.SN2, Simulator.COM2) }, usb.Devices.Select(i => (i.SN, i.COM)));
            usb.SelectedDevice = usb.Devices[1];
            usb.FriendlyName = "second";

            // Connect reports success with true and exposes the opened device through Device.
            Assert.True(window.Connect());

            _device = (CH4Device)window.Device;
            Assert.Equal(("CH4", Simulator.SN2, "second", ConnectMode.USB, Simulator.COM2), (_device.DeviceName, _device.SN, _device.FriendlyName, _device.ConnectMode, _device.ConnectionString));
            // Checks that connecting also loaded the measurement parameters from the device.
            Assert.Equal((32761.5f, 4, 3000), (_device.QEPAS_CH4.F_0, _device.QEPAS_CH4.Divider, _device.QEPAS_CH4.T_int));
            // The alert service is tied to the serial number of the device that was picked.
            Assert.Equal(Simulator.SN2, _device.DeviceAlertService.DeviceSN);
        }

        [Fact]
        public void Ethernet_Connect_opens_the_analyser_at_the_address_of_the_picked_row()
        {
            var window = new ConnectionWindowViewModel { ConnectMode = ConnectMode.Ethernet };
            var ethernet = window.EthernetConnection;
            var first = new IPDeviceRow { IP = Simulator.IP1, FriendlyName = "first" };
            var second = new IPDeviceRow { IP = Simulator.IP2, FriendlyName = "second" };
            ethernet.IPDevices.Add(first);
            ethernet.IPDevices.Add(second);

            // The view publishes the selected row when the user presses Delete.
            TestEnvironment.Container.Resolve<IEventAggregator>().GetEvent<RemoveIPDeviceEvent>().Publish(first);
            Assert.Equal(new[] { second }, ethernet.IPDevices);
            ethernet.SelectedIPDevice = second;

            // The device's decimal points are read as such where the culture uses a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(window.Connect());
            }
            finally
            {
                // Restoring the culture in finally keeps a failed Connect from leaving later tests
                // running under de-DE.
                CultureInfo.CurrentCulture = culture;
            }

            _device = (CH4Device)window.Device;
            Assert.Equal((Simulator.SN2, "second", ConnectMode.Ethernet, Simulator.IP2), (_device.SN, _device.FriendlyName, _device.ConnectMode, _device.ConnectionString));
            // F_0 read under de-DE must still come out as 32761.5.
            Assert.Equal(32761.5f, _device.QEPAS_CH4.F_0);
        }
    }
}
