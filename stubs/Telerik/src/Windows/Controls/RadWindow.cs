// Stand-in for Telerik UI for WPF (not served here): only the members this program calls.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class WindowClosedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Not a Window itself: Show and ShowDialog put it into a host Window, so that
    /// ParentOfType&lt;Window&gt;() finds that window.
    /// </summary>
    public class RadWindow : HeaderedContentControl
    {
        private Window _host;

        public Window Owner { get; set; }

        public bool? DialogResult { get; set; }

        public event EventHandler<WindowClosedEventArgs> Closed;

        public void Show()
        {
            CreateHost().Show();
        }

        public void ShowDialog()
        {
            CreateHost().ShowDialog();
        }

        public void Close()
        {
            _host?.Close();
        }

        /// <summary>
        /// Returns true to let the window close, false to keep it open.
        /// </summary>
        protected virtual bool OnClosing()
        {
            return true;
        }

        private Window CreateHost()
        {
            if (_host == null)
            {
                _host = new Window
                {
                    Content = this,
                    Title = Header?.ToString(),
                    SizeToContent = double.IsNaN(Width) ? SizeToContent.WidthAndHeight : SizeToContent.Manual,
                    Width = Width,
                    Height = Height
                };
                // The size is the window's outer size: the element fills the client area within it.
                ClearValue(WidthProperty);
                ClearValue(HeightProperty);
                if (Owner != null && Owner.IsLoaded)
                {
                    _host.Owner = Owner;
                }
                _host.Closing += Host_Closing;
                _host.Closed += Host_Closed;
            }
            return _host;
        }

        private void Host_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !OnClosing();
        }

        private void Host_Closed(object sender, EventArgs e)
        {
            // The content is detached so that a later Show builds a new host around it.
            _host.Content = null;
            _host = null;
            Closed?.Invoke(this, new WindowClosedEventArgs());
        }
    }
}
