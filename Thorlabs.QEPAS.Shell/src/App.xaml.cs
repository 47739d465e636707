using System.Windows;

namespace Thorlabs.QEPAS.Shell;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        new CustomBootstrapper().Run();
    }
}
