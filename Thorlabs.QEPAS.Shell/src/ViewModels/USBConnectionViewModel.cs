using CommonServiceLocator;
using Prism.Commands;
using Prism.Mvvm;
using Thorlabs.QEPAS.Shared.Device;

namespace Thorlabs.QEPAS.Shell.ViewModels;

/// <summary>
/// The devices found on USB, and the one the user picks with the name to give it.
/// </summary>
public class USBConnectionViewModel : BindableBase
{
    private readonly IDeviceEntry _deviceEntry = ServiceLocator.Current.GetInstance<IDeviceEntry>();

    #region Properties

    private IDeviceInfo[] _devices;

    public IDeviceInfo[] Devices
    {
        get => _devices;
        private set => SetProperty(ref _devices, value);
    }

    private IDeviceInfo _selectedDevice;

    public IDeviceInfo SelectedDevice
    {
        get => _selectedDevice;
        set => SetProperty(ref _selectedDevice, value);
    }

    private string _friendlyName;

    public string FriendlyName
    {
        get => _friendlyName;
        set => SetProperty(ref _friendlyName, value);
    }

    public DelegateCommand RefreshCommand { get; private set; }

    #endregion

    public USBConnectionViewModel()
    {
        RefreshCommand = new DelegateCommand(RefreshCommandExecute);

        RefreshCommandExecute();
    }

    /// <summary>
    /// Opens the selected device; null when none is selected.
    /// </summary>
    public IDevice Connect()
    {
        if (SelectedDevice == null)
        {
            return null;
        }

        return _deviceEntry.OpenViaUSB(SelectedDevice, FriendlyName);
    }

    #region Private Functions

    private void RefreshCommandExecute()
    {
        Devices = _deviceEntry.List();
        SelectedDevice = Devices.Length > 0 ? Devices[0] : null;
    }

    #endregion
}
