/*
 * Rotates status-bar messages on a background task: callers queue one-shot or persistent messages
 * into a circular linked list, and a long-running worker wakes each interval to publish the head
 * message through the bindable StatusMessage property. Abiding messages stay in the ring and are
 * cycled through, while Once messages are unlinked after being shown. Error and warning counters
 * feed the aggregated Status property. All list edits happen under _linkLock, and adding or
 * removing a message wakes the worker so the change shows without waiting out the interval.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Prism.Mvvm;

using Thorlabs.QEPAS.Shared.Controls;

namespace Thorlabs.QEPAS.Shared.Common
{
    public class StatusBarManager : BindableBase, IDisposable
    {
        #region StatusMessageOnce

        /// <summary>
        /// StatusDuration is never assigned, so it keeps Once, the enum's first member; the worker
        /// relies on that to drop the message after showing it.
        /// </summary>
        private class StatusMessageOnce : IStatusMessage
        {
            #region Public Properties

            public Controls.StatusMessage
    StatusMessage
            { get; } = 
        new Controls.StatusMessage();
            public Status Status { get; }

            public StatusDuration StatusDuration { get; }

            #endregion Public Properties

            #region Public Constructors

            public StatusMessageOnce(Status status, string statusMessage)
            {
                Status = status;
                StatusMessage.Message = statusMessage;
            }

            #endregion Public Constructors
        }

        #endregion StatusMessageOnce

        #region LinkNode

        /// <summary>
        /// Node of the circular singly linked ring; while in the ring Next is never null, and a
        /// lone node points to itself.
        /// </summary>
        private class LinkNode
        {
            #region Public Properties

            public IStatusMessage StatusMessage { get; set; }

            public LinkNode Next { get; set; }

            #endregion Public Properties

            #region Public Constructors

            public LinkNode()
            {
            }

            #endregion Public Constructors
        }

        #endregion LinkNode

        #region Private Fields

        private IStatusMessage _statusMessage;
        private int _interval;
        private readonly Sleeper _sleeper = new Sleeper(int.MaxValue);
        private CancellationTokenSource _cancellationTokenSource;
        private readonly object _linkLock = new object();
        /// <summary>
        /// Incremented by ShowMessage and decremented by RemoveMessageAbiding; Status derives the
        /// overall severity from them.
        /// </summary>
        private int _errorCount;
        private int _warningCount;

        private bool _disposed;

        /// <summary>
        /// _linkNode is the next message to show and _tailNode its predecessor, so _tailNode.Next
        /// == _linkNode whenever the ring is non-empty; both are null when it is empty.
        /// </summary>
        private LinkNode _linkNode, _tailNode;

        #endregion Private Fields

        #region Public Properties

        public IStatusMessage StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// The worker starts at once; its token is checked only at the top of each loop pass.
        /// </summary>
        public StatusBarManager(int interval)
        {
            _interval = interval;
            _cancellationTokenSource = new CancellationTokenSource();
            Task.Factory.StartNew(DoRollingWork, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Example: ring A (abiding) plus once B gives head B, B.Next = A, A.Next = B; a pass shows
        /// B, sets A.Next = A and head A, leaving A alone, and later passes show A again.
        /// </summary>
        private void DoRollingWork()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                _sleeper.Sleep(_interval);
                lock (_linkLock)
                {
                    // With an empty ring StatusMessage keeps its last value; continue leaves the
                    // lock before the next wait.
                    if (_linkNode == null)
                        continue;
                    // The setter raises PropertyChanged on this worker thread while the lock is
                    // held.
                    StatusMessage = _linkNode.StatusMessage;
                    if (StatusMessage.StatusDuration == StatusDuration.Abiding)
                    {
                        _tailNode = _linkNode;
                        _linkNode = _linkNode.Next;
                    }
                    else if (_linkNode == _tailNode)
                    {
                        _linkNode = _tailNode = null;
                    }
                    else
                    {
                        _tailNode.Next = _linkNode.Next;
                        _linkNode = _linkNode.Next;
                    }
                }
            }
        }

        /// <summary>
        /// The message becomes the new head so it is shown next, and the tail is relinked to it to
        /// keep the ring closed; the sleeper is woken only after the lock is released.
        /// </summary>
        private void ShowMessage(IStatusMessage message)
        {
            lock (_linkLock)
            {
                if (_linkNode == null)
                {
                    _tailNode = _linkNode =new LinkNode() { StatusMessage=message};
                    _linkNode.Next = _linkNode;
                }
                else
                {
                    _linkNode = new LinkNode() {StatusMessage=message, Next = _linkNode };
                    _tailNode.Next = _linkNode;
                }
                if (message.Status == Status.Error)
                    _errorCount++;
                else if (message.Status == Status.Warning)
                    _warningCount++;
                
                OnPropertyChanged("Status");
            }
            _sleeper.Awake();
        }

        #endregion Private Methods

        #region Public Methods

        public void ShowMessageOnce(Status status, string message)
        {
            ShowMessage(new StatusMessageOnce(status, message));
        }

        /// <summary>
        /// Error outranks warning: one queued error reports Error even when warnings are also
        /// queued.
        /// </summary>
        public Status Status
        {
            get
            {
                if (_errorCount > 0)
                    return Status.Error;
                if (_warningCount > 0)
                    return Status.Warning;
                return Status.Normal;
            }
        }

        /// <summary>
        /// A pending one-shot message at the head is discarded first, so the new abiding message is
        /// shown next; the returned object is the handle RemoveMessageAbiding matches by reference.
        /// </summary>
        public StatusMessageAbiding ShowMessageAbiding(Status status, string message)
        {
            lock (_linkLock)
            {
                if (_linkNode != null && _linkNode.StatusMessage.StatusDuration == StatusDuration.Once)
                {
                    if(_linkNode == _tailNode)
                    {
                        _linkNode=_tailNode=null;
                    }
                    else
                    {
                        _tailNode.Next = _linkNode.Next;
                        _linkNode = _linkNode.Next;
                    }
                   
                }
            }
            StatusMessageAbiding statusMessage = new StatusMessageAbiding(status, message);
            ShowMessage(statusMessage);
            return statusMessage;
        }

        /// <summary>
        /// An empty ring or a message not in the ring leaves the list and both counters untouched.
        /// </summary>
        public void RemoveMessageAbiding(StatusMessageAbiding message)
        {
            lock (_linkLock)
            {
                if(_linkNode==null)
                {
                    return;
                }
                // The walk starts at the head with previousNode one step behind and stops after
                // one full lap back to _linkNode.
                var previousNode = _tailNode;
                var node = _linkNode;
                // Sole-node case: the ring empties and a displayed abiding message is cleared from
                // the bar at once.
                if(_linkNode==_tailNode && _linkNode.StatusMessage==message)
                {
                    _linkNode = _tailNode = null;
                    _sleeper.Awake();
                    if (StatusMessage != null && StatusMessage.StatusDuration == StatusDuration.Abiding)
                    {
                        StatusMessage = null;
                    }
                    if (message.Status == Status.Error)
                        _errorCount--;
                    else if (message.Status == Status.Warning)
                        _warningCount--;

                    OnPropertyChanged("Status");
                    return;
                }
                do
                {
                    if (node.StatusMessage == message)
                    {
                        previousNode.Next = node.Next;
                        // Removing the head advances it to the following node and recloses the
                        // ring through the tail.
                        if (node == _linkNode)
                        {
                            _linkNode = _linkNode.Next;
                            _tailNode.Next = _linkNode;
                        }
                        // Removing the tail makes its predecessor the new tail, already linked
                        // past the removed node above.
                        if (_tailNode == node)
                        {
                            _tailNode = previousNode;
                        }
                        // Here StatusMessage is left as is; the worker replaces it on its next
                        // pass.
                        _sleeper.Awake();
                        if (message.Status == Status.Error)
                            _errorCount--;
                        else if (message.Status == Status.Warning)
                            _warningCount--;

                        OnPropertyChanged("Status");
                        return;
                    }
                    previousNode = node;
                    node = node.Next;
                } while (_linkNode != node);
            }
        }

        /// <summary>
        /// Cancellation is seen by the worker at the top of its next pass; the ring is then broken
        /// and each node unlinked under the lock, and repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _cancellationTokenSource.Cancel();
                lock (_linkLock)
                {
                    if (_tailNode != null)
                    {
                        _tailNode.Next = null;
                    }
                    if (_linkNode != null)
                    {
                        while (_linkNode.Next != null)
                        {
                            var next = _linkNode.Next;
                            _linkNode.Next = null;
                            _linkNode = next;
                        }
                    }
                }

                _disposed = true;
            }
        }

        #endregion Public Methods
    }
}
