using System.Threading;
using System.Windows;
using Telerik.Windows.Controls;
using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.Shared.Controls
{
    /// <summary>
    /// A desktop alert whose buttons set DesktopAlertResult and close it; ResetEvent is set by
    /// CustomDesktopAlertManager once it has closed.
    /// </summary>
    public partial class CustomDesktopAlert : RadDesktopAlert
    {
        public ManualResetEvent ResetEvent { get; } = new ManualResetEvent(false);

        /// <summary>
        /// None until a button is pressed; closing the alert otherwise leaves it None.
        /// </summary>
        public DesktopAlertResult DesktopAlertResult { get; private set; } = DesktopAlertResult.None;

        public DesktopAlertType DesktopAlertType { get; }

        public CustomDesktopAlert(DesktopAlertType alertType, string header, string message, ButtonOptions buttonOptions)
        {
            InitializeComponent();

            DesktopAlertType = alertType;
            Header = header;
            messageTextBlock.Text = message;
            okButton.Visibility = buttonOptions == ButtonOptions.Ok || buttonOptions == ButtonOptions.OkCancel ? Visibility.Visible : Visibility.Collapsed;
            cancelButton.Visibility = buttonOptions == ButtonOptions.Cancel || buttonOptions == ButtonOptions.OkCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DesktopAlertResult = DesktopAlertResult.Ok;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DesktopAlertResult = DesktopAlertResult.Cancel;
            Close();
        }
    }
}
