using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Thorlabs.QEPAS.CH4;
using Thorlabs.QEPAS.CH4.Hardware;
using Thorlabs.QEPAS.Shared.Device;
using Thorlabs.QEPAS.Tests.Support;

namespace Thorlabs.QEPAS.Tests.CH4
{
    /// <summary>
    /// Two simulated analysers of the device stand-in for one test: the library is initialised
    /// over them (it reads its environment on the first Init, through the C runtime, so the
    /// variables are set with setenv) and released afterwards, with every opened connection
    /// closed.
    /// </summary>
    internal sealed class Simulator : IDisposable
    {
        public const string SN1 = "M00000011", COM1 = "COM11", IP1 = "127.0.0.11";
        public const string SN2 = "M00000012", COM2 = "COM12", IP2 = "127.0.0.12";

        private readonly List<Action> _closers = new List<Action>();

        [DllImport("QEPAS.CommandLibrary.dll")]
        public static extern int QEPAS_SimulateFault(string sn, int failCalls, int hangMs);

        public CH4DeviceEntry Entry { get; } = new CH4DeviceEntry();

        public Simulator()
        {
            TestEnvironment.Initialize();
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_DEVICES", $"{SN1},{COM1},{IP1};{SN2},{COM2},{IP2}");
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_CONFIG", "f_0=32761.5;divider=4;t_int=3000");
            Entry.Init(false);
        }

        public CH4Device OpenDevice()
        {
            var device = (CH4Device)Entry.OpenViaUSB(Entry.List()[0], "first");
            _closers.Add(device.Close);
            return device;
        }

        public QEPAS_CH4 Open(ConnectMode mode)
        {
            var qepasCh4 = new QEPAS_CH4();
            _closers.Add(qepasCh4.Close);
            if (mode == ConnectMode.USB)
                qepasCh4.OpenViaUSB(COM1, SN1);
            else
                qepasCh4.OpenViaEthernet(IP1);
            return qepasCh4;
        }

        public void Dispose()
        {
            _closers.ForEach(close => close());
            Entry.Release();
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_DEVICES", null);
            TestEnvironment.SetNativeEnvironment("QEPAS_SIMULATED_CONFIG", null);
        }
    }
}
