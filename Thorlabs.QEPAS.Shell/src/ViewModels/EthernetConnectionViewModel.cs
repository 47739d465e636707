using System.Collections.ObjectModel;
using CommonServiceLocator;
using Prism.Events;
using Prism.Mvvm;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Device;
using Thorlabs.QEPAS.Shared.Events;

namespace Thorlabs.QEPAS.Shell.ViewModels;

/// <summary>
/// One row of the Ethernet device list, edited in the grid.
/// </summary>
public class IPDeviceRow
{
    public string IP { get; set; }

    public string FriendlyName { get; set; }
}

/// <summary>
/// The addresses the user enters, and the one picked to connect to.
/// </summary>
public class EthernetConnectionViewModel : BindableBase
{
    private readonly IDeviceEntry _deviceEntry = ServiceLocator.Current.GetInstance<IDeviceEntry>();
    private readonly IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

    #region Properties

    public ObservableCollection<IPDeviceRow> IPDevices { get; } = new ObservableCollection<IPDeviceRow>();

    private IPDeviceRow _selectedIPDevice;

    /// <summary>
    /// Typed as object: the grid's row for new entries is selectable too, and is no IPDeviceRow.
    /// </summary>
    public object SelectedIPDevice
    {
        get => _selectedIPDevice;
        set => SetProperty(ref _selectedIPDevice, value as IPDeviceRow);
    }

    #endregion

    public EthernetConnectionViewModel()
    {
        // The view publishes the selected row when the user presses Delete.
        _eventAggregator.GetEvent<RemoveIPDeviceEvent>().Subscribe(OnRemoveIPDevice);
    }

    /// <summary>
    /// Opens the device at the selected row's address; null when no row is selected or no device
    /// answers there (the user is told then).
    /// </summary>
    public IDevice Connect()
    {
        if (_selectedIPDevice == null)
        {
            return null;
        }

        var info = _deviceEntry.GetDeviceInfo(_selectedIPDevice.IP);
        if (info == null)
        {
            Utils.Alert("No device was found at " + _selectedIPDevice.IP + ".");
            return null;
        }

        return _deviceEntry.OpenViaEthernet(info, _selectedIPDevice.FriendlyName);
    }

    #region Private Functions

    private void OnRemoveIPDevice(object row)
    {
        if (row is IPDeviceRow ipDevice)
        {
            IPDevices.Remove(ipDevice);
        }
    }

    #endregion
}
