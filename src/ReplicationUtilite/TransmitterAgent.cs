/*
 * Wraps a transmitter and tracks whether its port is open, so that work which needs the port
 * closed can be put off until then. RegisterLazyAction runs an action immediately while the port
 * is closed, or queues it while the port is open. ClosePort closes the inner port if it was open,
 * then posts a drain of the queue to the synchronization context captured at construction. Dispose
 * empties the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TransportLevel;

namespace ReplicationUtilite
{
    /// <summary>
    ///     Потокобезопасный транспорт данных
    /// </summary>
    /// <remarks>Тебует обеспечения synchronizationContext</remarks>
    public sealed class TransmitterAgent : ITransmitter, IDisposable
    {
        private readonly ITransmitter _transmitter;
        private readonly Queue<Action> _actions;
        /// <summary>
        /// 1 while open, 0 while closed; it is changed only through Interlocked so that an open or
        /// close runs once.
        /// </summary>
        private int _isOpenPort;
        private readonly SynchronizationContext _syncContext;
        private bool _disposed;

        public TransmitterAgent(ITransmitter transmitter)
        {
            _transmitter = transmitter;
            _actions = new Queue<Action>();
            // Without a current context, the default SynchronizationContext is used, whose Post
            // queues the drain to the thread pool.
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public void RegisterLazyAction(Action action)
        {
            // The check and the enqueue are one step against ClosePort's drain, under the queue's lock.
            lock (_actions)
            {
                if (Thread.VolatileRead(ref _isOpenPort) == 0)
                    action();
                else
                    _actions.Enqueue(action);
            }
        }

        public void OpenPort()
        {
            // A second OpenPort while open returns without reopening.
            if (Interlocked.Exchange(ref _isOpenPort, 1) == 1) return;
            _transmitter.OpenPort();
        }

        public void ClosePort()
        {
            // Closes the inner port only on the open-to-closed change, but the drain is posted on
            // every call.
            if (Interlocked.Exchange(ref _isOpenPort, 0) != 0) _transmitter.ClosePort();
            // Queued actions run in the order they were registered, under the queue lock, on the
            // captured context.
            _syncContext.Post(a =>
            {
                lock (_actions)
                    while (_actions.Count > 0) _actions.Dequeue()();
            }, null);
        }

        /// <summary>
        /// Passed straight to the inner transmitter; the open flag is not checked.
        /// </summary>
        public IList<byte> Transmite(IEnumerable<byte> dataSend, byte endByte)
        {
            return _transmitter.Transmite(dataSend, endByte);
        }

        public void Dispose()
        {
            if (_disposed) return;
            // Actions still queued are dropped and never run.
            lock (_actions)
                _actions.Clear();
            _disposed = true;
        }
    }
}
