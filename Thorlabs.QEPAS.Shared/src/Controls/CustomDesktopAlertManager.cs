/*
 * Turns showing a CustomDesktopAlert into an awaitable result. A thread-pool task shows the alert
 * on the UI dispatcher, waits until the alert's Closed handler sets its ResetEvent, and then
 * returns the button result it recorded.
 */
using System;
using System.Threading.Tasks;
using Telerik.Windows.Controls;

namespace Thorlabs.QEPAS.Shared.Controls
{
    public class CustomDesktopAlertManager : RadDesktopAlertManager
    {
        public async Task<DesktopAlertResult> ShowAlertWithResult(CustomDesktopAlert alert, bool useAnimations = true)
        {
            return await Task.Run(() =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Attached before the alert is shown, so that an alert closed at once still
                    // releases the wait.
                    alert.Closed += DesktopAlertClosed;
                    base.ShowAlert(alert, useAnimations);
                });

                // This blocks a pool thread rather than the UI thread, so the dispatcher stays
                // free to run the alert's buttons and raise Closed.
                alert.ResetEvent.WaitOne();
                return alert.DesktopAlertResult;
            });
        }

        private void DesktopAlertClosed(object sender, EventArgs e)
        {
            (sender as CustomDesktopAlert).ResetEvent.Set();
        }

    }
}
