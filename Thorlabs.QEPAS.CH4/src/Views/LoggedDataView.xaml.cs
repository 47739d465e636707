using System.Windows.Controls;

namespace Thorlabs.QEPAS.CH4.Views
{
    /// <summary>
    /// A logged data file, bound to LoggedDataViewModel.
    /// </summary>
    public partial class LoggedDataView : UserControl
    {
        public LoggedDataView()
        {
            InitializeComponent();
        }
    }
}
