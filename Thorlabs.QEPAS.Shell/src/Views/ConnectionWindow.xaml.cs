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

    private void Connect_Click (object sender, System.Windows.RoutedEventArgs e)
    {
        // The window stays open when no device was opened, so the user can pick again.
        if ((DataContext as ConnectionWindowViewModel).Connect ())
        {
            DialogResult = true;
            Close();
        }
    }

    private void Cancel_Click (object sender, System.Windows.RoutedEventArgs e)
    {
        // Reports cancellation to the ShowDialog caller before the window closes.
        DialogResult = false;
        Close();
    }
}
