// Stand-in for AsyncEnumerator of the Power Threading library (Wintellect.Threading.AsyncProgModel),
// which is not served here. Only what the project calls: an iterator yields how many operations it
// started; each operation's completion callback comes from End(); the iterator resumes once that many
// have finished, and takes their results with DequeueAsyncResult().
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Wintellect.Threading.AsyncProgModel
{
    public class AsyncEnumerator
    {
        private readonly object _sync = new object();
        private readonly Queue<IAsyncResult> _finished = new Queue<IAsyncResult>();
        private IEnumerator<int> _enumerator;
        private ExecuteResult _executeResult;
        private int _finishedSinceResume;
        // How many finished operations the suspended iterator waits for; -1 while it runs.
        private int _awaited = -1;

        public IAsyncResult BeginExecute(IEnumerator<int> enumerator, AsyncCallback callback, object state)
        {
            if (enumerator == null) throw new ArgumentNullException("enumerator");
            lock (_sync)
            {
                if (_enumerator != null) throw new InvalidOperationException("The enumerator is already executing.");
                _enumerator = enumerator;
                _executeResult = new ExecuteResult(callback, state);
            }
            var result = _executeResult;
            // The iterator runs on the calling thread up to its first yield.
            Resume();
            return result;
        }

        public void EndExecute(IAsyncResult result)
        {
            EndExecuteCore(result);
        }

        /// <summary>A callback for one operation: queues it and resumes the iterator when its turn comes.</summary>
        public AsyncCallback End()
        {
            return OnOperationFinished;
        }

        public IAsyncResult DequeueAsyncResult()
        {
            lock (_sync)
                return _finished.Dequeue();
        }

        /// <summary>Nothing in this stand-in cancels an enumerator (callers cancel through their tokens).</summary>
        public bool IsCanceled()
        {
            return false;
        }

        internal ExecuteResult EndExecuteCore(IAsyncResult result)
        {
            var executeResult = result as ExecuteResult;
            if (executeResult == null || executeResult != _executeResult) throw new ArgumentException("Not the result of this enumerator's BeginExecute.", "result");
            executeResult.AsyncWaitHandle.WaitOne();
            if (executeResult.Error != null) executeResult.Error.Throw();
            return executeResult;
        }

        private void OnOperationFinished(IAsyncResult operation)
        {
            lock (_sync)
            {
                _finished.Enqueue(operation);
                _finishedSinceResume++;
                // An operation may finish before its yield returns: then the iterator is still
                // running (_awaited == -1) and Resume checks the count when the yield comes.
                if (_awaited < 0 || _finishedSinceResume < _awaited) return;
                _finishedSinceResume -= _awaited;
                _awaited = -1;
            }
            Resume();
        }

        private void Resume()
        {
            while (true)
            {
                bool hasNext;
                try
                {
                    hasNext = _enumerator.MoveNext();
                }
                catch (Exception error)
                {
                    Complete(ExceptionDispatchInfo.Capture(error));
                    return;
                }
                if (!hasNext)
                {
                    Complete(null);
                    return;
                }
                lock (_sync)
                {
                    var count = _enumerator.Current;
                    if (_finishedSinceResume < count)
                    {
                        _awaited = count;
                        return;
                    }
                    _finishedSinceResume -= count;
                }
            }
        }

        private void Complete(ExceptionDispatchInfo error)
        {
            _enumerator.Dispose();
            _executeResult.Complete(error);
        }

        internal sealed class ExecuteResult : IAsyncResult
        {
            private readonly AsyncCallback _callback;
            private readonly ManualResetEvent _done = new ManualResetEvent(false);
            private volatile bool _isCompleted;

            public ExecuteResult(AsyncCallback callback, object state)
            {
                _callback = callback;
                AsyncState = state;
            }

            public ExceptionDispatchInfo Error { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return _done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return _isCompleted; } }

            public void Complete(ExceptionDispatchInfo error)
            {
                Error = error;
                _isCompleted = true;
                _done.Set();
                if (_callback != null) _callback(this);
            }
        }
    }

    public class AsyncEnumerator<TResult> : AsyncEnumerator
    {
        /// <summary>Set by the iterator before it ends; EndExecute returns it.</summary>
        public TResult Result { get; set; }

        public new TResult EndExecute(IAsyncResult result)
        {
            EndExecuteCore(result);
            return Result;
        }
    }
}
