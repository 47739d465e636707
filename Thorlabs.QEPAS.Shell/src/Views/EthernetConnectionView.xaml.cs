using System.Windows.Controls;
using System.Windows.Input;
using CommonServiceLocator;
using Prism.Events;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Thorlabs.QEPAS.Shared.Events;

namespace Thorlabs.QEPAS.Shell.Views;

/// <summary>
/// Interaction logic for EthernetConnectionView.xaml
/// </summary>
public partial class EthernetConnectionView : UserControl
{
    /// <summary>
    /// Resolved when the view is constructed, so the service locator must already be configured.
    /// </summary>
    IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
    public EthernetConnectionView()
    {
        InitializeComponent();
    }

    #region Private Functions

    private void Grid_CellValidating (object sender, GridViewCellValidatingEventArgs e)
    {
        if (e.NewValue == null)
        {
            return;
        }

        e.ErrorMessage = "Validation failed. ";
        e.IsValid = true;
    }

    private void RadGridView_PreviewKeyDown (object sender, KeyEventArgs e)
    {
        var dataControl = sender as RadGridView;

        // Delete outside a cell's text editor publishes the selected row, which may be null, and
        // RemoveIPDeviceEvent subscribers perform the actual removal.
        if (e.Key is Key.Delete && e.OriginalSource is not TextBox)
        {
            var selectItem = dataControl.SelectedItem;

            _eventAggregator.GetEvent<RemoveIPDeviceEvent>().Publish (selectItem);
        }
    }

    #endregion
}
