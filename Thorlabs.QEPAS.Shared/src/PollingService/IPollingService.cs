/*
 * Declares a disposable polling service. Callers subscribe to the execute and execute-failed
 * events, drive it with Start, Pause, Resume and Stop, and can cancel one poll or change the
 * interval.
 */
using System;

namespace Thorlabs.QEPAS.Shared.PollingService
{
    public interface IPollingService : IDisposable
    {
        bool StopServiceWhenExecuteFailed { get; set; }

        event EventHandler<PollingExecuteEventArgs> PollingExecuteEvent;

        event EventHandler<PollingExecuteFailedEventArgs> PollingExecuteFailedEvent;

        /// <summary>
        /// Start polling.
        /// </summary>
        void Start();

        void Pause();

        void Resume();

        void Stop();

        void CancelSinglePolling();

        /// <summary>
        /// Update the PollingInterval.
        /// </summary>
        void SetInterval(int interval);
    }
}
