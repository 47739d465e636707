using Prism.Mvvm;

namespace Thorlabs.QEPAS.Shared.Controls
{
    /// <summary>
    /// The text of a status bar message, bindable so that StatusMessageDisplayer follows changes.
    /// </summary>
    public class StatusMessage : BindableBase
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }
    }
}
