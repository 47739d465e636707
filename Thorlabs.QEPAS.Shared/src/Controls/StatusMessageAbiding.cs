using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.Shared.Controls
{
    /// <summary>
    /// A status message that stays in the rotation until StatusBarManager.RemoveMessageAbiding
    /// removes it.
    /// </summary>
    public class StatusMessageAbiding : IStatusMessage
    {
        public Status Status { get; }

        public StatusDuration StatusDuration => StatusDuration.Abiding;

        public StatusMessage StatusMessage { get; } = new StatusMessage();

        public StatusMessageAbiding(Status status, string message)
        {
            Status = status;
            StatusMessage.Message = message;
        }
    }
}
