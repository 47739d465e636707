// Stand-in for Telerik UI for WPF (not served here): only the members this program calls.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A small notice that RadDesktopAlertManager shows in a window of its own at the lower right
    /// of the screen.
    /// </summary>
    public class RadDesktopAlert : HeaderedContentControl
    {
        internal Window Host { get; set; }

        public event EventHandler Closed;

        public void Close()
        {
            if (Host != null)
            {
                Host.Close();
            }
        }

        internal void OnHostClosed()
        {
            Host.Content = null;
            Host = null;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RadDesktopAlertManager
    {
        public void ShowAlert(RadDesktopAlert alert, bool useAnimations = true)
        {
            var host = new Window
            {
                Content = alert,
                Title = alert.Header?.ToString(),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowActivated = false
            };
            alert.Host = host;
            host.Closed += (sender, e) => alert.OnHostClosed();
            host.Loaded += (sender, e) =>
            {
                host.Left = SystemParameters.WorkArea.Right - host.ActualWidth;
                host.Top = SystemParameters.WorkArea.Bottom - host.ActualHeight;
            };
            host.Show();
        }
    }
}
