using System.Windows.Controls;
using Thorlabs.QEPAS.CH4.ViewModels;

namespace Thorlabs.QEPAS.CH4.Views
{
    /// <summary>
    /// The screen of one device. Its view model shows desktop alerts only once the screen exists.
    /// </summary>
    public partial class MainContentView : UserControl
    {
        public MainContentView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => (e.NewValue as MainContentViewModel)?.EnableDesktopAlerts();
        }
    }
}
