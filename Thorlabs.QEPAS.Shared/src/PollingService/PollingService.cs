/*
 * Runs a repeating poll on one long-running background task. Start launches DoPolling, and each
 * cycle waits while paused, raises PollingExecuteEvent with a fresh per-cycle token, then sleeps
 * the interval. Stop cancels the loop's token, which ends both the pause wait and the sleep;
 * CancelSinglePolling cancels only the running cycle's token. An exception from a handler raises
 * PollingExecuteFailedEvent and, when StopServiceWhenExecuteFailed is set, ends the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Thorlabs.QEPAS.Shared.PollingService
{
    /// <summary>
    /// Carries the token that CancelSinglePolling cancels for the running cycle.
    /// </summary>
    public class PollingExecuteEventArgs : EventArgs
    {
        public CancellationToken CancellationToken { get; }

        public PollingExecuteEventArgs(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }
    }

    public class PollingExecuteFailedEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public PollingExecuteFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }

    /// <summary>
    /// Raises PollingExecuteEvent on a background loop, waiting the interval after each cycle.
    /// </summary>
    public class PollingService : IPollingService
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Starts signalled so the first cycle runs at once; Pause resets it, so DoPolling blocks
        /// before the next cycle while the running cycle still finishes.
        /// </summary>
        private readonly ManualResetEventSlim _resumeEvent = new ManualResetEventSlim(true);
        private int _interval;
        private CancellationTokenSource _stopSource;
        private CancellationTokenSource _singleSource;

        public bool StopServiceWhenExecuteFailed { get; set; }

        public event EventHandler<PollingExecuteEventArgs> PollingExecuteEvent;

        public event EventHandler<PollingExecuteFailedEventArgs> PollingExecuteFailedEvent;

        public PollingService(int interval)
        {
            _interval = interval;
        }

        public void Start()
        {
            lock (_lock)
            {
                // A non-null source means a loop is running, so repeated Start calls create no
                // second loop.
                if (_stopSource != null)
                {
                    return;
                }
                _stopSource = new CancellationTokenSource();
                var token = _stopSource.Token;
                Task.Factory.StartNew(() => DoPolling(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        public void Pause()
        {
            _resumeEvent.Reset();
        }

        public void Resume()
        {
            _resumeEvent.Set();
        }

        public void Stop()
        {
            lock (_lock)
            {
                _stopSource?.Cancel();
                // Nulling lets a later Start run a fresh loop, while the old loop still sees its
                // own cancelled token and exits.
                _stopSource = null;
            }
        }

        public void CancelSinglePolling()
        {
            lock (_lock)
            {
                _singleSource?.Cancel();
            }
        }

        public void SetInterval(int interval)
        {
            _interval = interval;
        }

        public void Dispose()
        {
            Stop();
        }

        private void DoPolling(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Passing the token lets Stop end a paused loop instead of leaving it blocked
                    // on the event.
                    _resumeEvent.Wait(token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                var singleSource = new CancellationTokenSource();
                lock (_lock)
                {
                    // Set under the lock so CancelSinglePolling reaches only the cycle in
                    // progress.
                    _singleSource = singleSource;
                }
                try
                {
                    PollingExecuteEvent?.Invoke(this, new PollingExecuteEventArgs(singleSource.Token));
                }
                catch (Exception ex)
                {
                    PollingExecuteFailedEvent?.Invoke(this, new PollingExecuteFailedEventArgs(ex));
                    if (StopServiceWhenExecuteFailed)
                    {
                        lock (_lock)
                        {
                            // If Stop was requested, a later Start may already have stored a new
                            // source, and clearing it would let Start run a second loop.
                            if (!token.IsCancellationRequested)
                            {
                                _stopSource = null;
                            }
                        }
                        return;
                    }
                }
                finally
                {
                    lock (_lock)
                    {
                        // Also runs on the failure return, so CancelSinglePolling never reaches a
                        // disposed source.
                        _singleSource = null;
                    }
                    singleSource.Dispose();
                }

                // Returns early when Stop cancels the token; _interval is read each cycle, so
                // SetInterval applies from the next wait.
                token.WaitHandle.WaitOne(_interval);
            }
        }
    }
}
