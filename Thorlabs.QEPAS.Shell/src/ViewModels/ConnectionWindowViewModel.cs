using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Mvvm;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Device;

namespace Thorlabs.QEPAS.Shell.ViewModels;

/// <summary>
/// The connection window's choice of USB or Ethernet, and the device it opened.
/// </summary>
public class ConnectionWindowViewModel : BindableBase
{
    private readonly ThorLogger _logger = ServiceLocator.Current.GetInstance<ThorLogger>();

    #region Properties

    public USBConnectionViewModel USBConnection { get; } = new USBConnectionViewModel();

    public EthernetConnectionViewModel EthernetConnection { get; } = new EthernetConnectionViewModel();

    public IReadOnlyList<ConnectMode> ConnectModes { get; } = new[] { ConnectMode.USB, ConnectMode.Ethernet };

    private ConnectMode _connectMode;

    public ConnectMode ConnectMode
    {
        get => _connectMode;
        set
        {
            if (SetProperty(ref _connectMode, value))
            {
                OnPropertyChanged(nameof(SelectedConnection));
            }
        }
    }

    /// <summary>
    /// The view model of the chosen connection, which the window's template selector shows.
    /// </summary>
    public BindableBase SelectedConnection => ConnectMode == ConnectMode.USB ? USBConnection : EthernetConnection;

    /// <summary>
    /// The device that Connect opened.
    /// </summary>
    public IDevice Device { get; private set; }

    #endregion

    /// <summary>
    /// Opens the device through the chosen connection; false when none was opened.
    /// </summary>
    public bool Connect()
    {
        try
        {
            Device = ConnectMode == ConnectMode.USB ? USBConnection.Connect() : EthernetConnection.Connect();
        }
        catch (Exception e)
        {
            _logger.Log("Failed to connect the device.", e);
            Utils.Alert("Failed to connect the device. " + e.Message);
            return false;
        }

        return Device != null;
    }
}
