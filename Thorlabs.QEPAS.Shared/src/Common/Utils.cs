using System.Windows;

namespace Thorlabs.QEPAS.Shared.Common
{
    public static class Utils
    {
        /// <summary>
        /// Shows the message to the user in a message box on the UI thread.
        /// </summary>
        public static void Alert(string message)
        {
            Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, message));
        }
    }
}
