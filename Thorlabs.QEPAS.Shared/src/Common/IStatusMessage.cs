using Thorlabs.QEPAS.Shared.Controls;

namespace Thorlabs.QEPAS.Shared.Common
{
    public enum StatusChronergy
    {
        /// <summary>
        /// Once is shown a single time; Abiding repeats until RemoveMessageAbiding removes it.
        /// </summary>
        Once,
        Abiding
    }

    public interface IStatusMessage
    {
        Status Status { get; }

        StatusChronergy StatusChronergy { get; }

        StatusMessage StatusMessage { get; }
    }
}
