using Telerik.Windows.Controls;
using Thorlabs.QEPAS.Shell.ViewModels;

namespace Thorlabs.QEPAS.Shell.Views;

public partial class ConnectionWindow : RadWindow
{
    public ConnectionWindow()
    {
        InitializeComponent();

        DataContext = new ConnectionWindowViewModel();
    }

    private void Cancel_Click (object sender, System.Windows.RoutedEventArgs e)
    {
        // Reports cancellation to the ShowDialog caller before the window closes.
        DialogResult = false;
        Close();
    }
}
