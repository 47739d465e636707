using Telerik.Windows.Controls;

namespace Thorlabs.QEPAS.CH4.Views
{
    /// <summary>
    /// The visible time window of the CH4 chart, bound to QEPASChartAxisLimitsWindowViewModel.
    /// </summary>
    public partial class QEPASChartAxisLimitsWindow : RadWindow
    {
        public QEPASChartAxisLimitsWindow()
        {
            InitializeComponent();
        }
    }
}
