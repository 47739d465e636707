/*
 * Contract for a status-bar entry: its severity, whether it is shown once or kept on display, and
 * the StatusMessage control data that carries its text.
 */
using Thorlabs.QEPAS.Shared.Controls;

namespace Thorlabs.QEPAS.Shared.Common
{
    public enum StatusDuration
    {
        Once,
        Abiding
    }

    public interface IStatusMessage
    {
        Status Status { get; }

        StatusDuration StatusDuration { get; }

        StatusMessage StatusMessage { get; }
    }
}
