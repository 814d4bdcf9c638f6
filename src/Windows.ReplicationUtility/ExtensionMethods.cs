/*
 * Helper extensions for walking and disposing a chain of wizard pages, for timer-based delays that
 * honour cancellation, and for stripping HTML tags. Others unwrap nested exceptions and bridge
 * Wintellect AsyncEnumerator iterators with TPL tasks. The AsyncEnumerator helpers work as a pair:
 * WithAwaiter hands a task's completion to the enumerator, and after the iterator resumes,
 * GetTaskResult dequeues that task and rethrows its fault or cancellation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.ReplicationUtility.InfrastructureLayer.Adapters;
using Wintellect.Threading.AsyncProgModel;
using Timer = System.Threading.Timer;

namespace Windows.ReplicationUtility
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Lazily yields the given page and then each page reached through ViewModel.NextPage until
        /// one is null; a null start yields nothing.
        /// </summary>
        internal static IEnumerable<IPage> GetPages(this IPage firstPage)
        {
            while (firstPage != null)
            {
                yield return firstPage;
                firstPage = firstPage.ViewModel.NextPage;
            }
        }

        internal static void Dispose(this IEnumerable<IPage> pages)
        {
            foreach (var page in pages)
                page.Dispose();
        }

        /// <summary>
        /// Returns a task that is not yet started; the one-shot timer starts it on the scheduler
        /// after delay milliseconds, provided the token is still uncancelled.
        /// </summary>
        internal static Task Delay(this TaskScheduler scheduler, Int32 delay, CancellationToken cancellationToken, Action callback)
        {
            var task = new Task(callback, cancellationToken);
            Timer timer = null;
            var registration = new CancellationTokenRegistration();
            timer = new Timer(param =>
                                  {
                                      // The timer is one-shot (period Infinite), so it is disposed
                                      // as soon as it fires; with a very short delay it can fire
                                      // before the variable is assigned.
                                      if (timer != null)
                                          timer.Dispose();
                                      // A default registration means Register has not returned
                                      // yet, so there is nothing to dispose.
                                      if (registration != default(CancellationTokenRegistration))
                                          registration.Dispose();

                                      // Cancellation can race with the timer, so the token is
                                      // checked again here before starting the task.
                                      if (cancellationToken.IsCancellationRequested)
                                          return;

                                      task.Start(scheduler);
                                  },
                              null, delay, Timeout.Infinite);

            // Cancelling disposes the pending timer and the registration itself.
            registration = cancellationToken.Register(() =>
                                                      {
                                                          if (timer != null)
                                                              timer.Dispose();

                                                          registration.Dispose();
                                                      });
            return task;
        }

        /// <summary>
        /// Same timer scheme, but returns a promise-style task that completes after the delay, or
        /// ends Canceled if the token is cancelled first. Because the timer and the cancel callback
        /// can both run, TrySet* keeps only the first outcome.
        /// </summary>
        internal static Task Delay(this TaskScheduler scheduler, Int32 delay, CancellationToken cancellationToken)
        {
            var taskSource = new TaskCompletionSource<Boolean>();
            Timer timer = null;
            var registration = new CancellationTokenRegistration();
            timer = new Timer(param =>
                                  {
                                      if (timer != null)
                                          timer.Dispose();

                                      if (registration != default(CancellationTokenRegistration))
                                          registration.Dispose();

                                      taskSource.TrySetResult(true);
                                  },
                              null, delay, Timeout.Infinite);

            registration = cancellationToken.Register(() =>
                                                      {
                                                          if (timer != null)
                                                              timer.Dispose();

                                                          registration.Dispose();
                                                          taskSource.TrySetCanceled();
                                                      });
            return taskSource.Task;
        }

        /// <summary>
        /// Removes every tag not starting with "br", then turns the exact form &lt;br/&gt; into a
        /// newline, so "&lt;b&gt;a&lt;/b&gt;&lt;br/&gt;b" becomes "a", newline, "b". Forms such as
        /// &lt;br&gt; or &lt;br /&gt; stay unchanged, and null or empty input returns an empty
        /// string.
        /// </summary>
        public static string FromHtml(this string html)
        {
            string stripped = string.IsNullOrEmpty(html) ? string.Empty : Regex.Replace(html, @"<(?!br)[^>]*>", string.Empty, RegexOptions.Compiled);
            return stripped.Replace("<br/>", Environment.NewLine);
        }

        public static void SetDefaultCultureForAllThreads(this Thread thread, CultureInfo culture)
        {
            // Sets the process-wide defaults so that threads with no culture of their own use this
            // one.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// Follows InnerException links and returns the innermost exception, or the exception
        /// itself if it has none.
        /// </summary>
        public static Exception GetBaseInnerException(this Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");
            for (;;)
            {
                Exception innerException = exception.InnerException;
                if (innerException == null)
                    return exception;
                exception = innerException;
            }
        }

        /// <summary>
        /// The ae receiver only enables extension syntax; a fresh enumerator runs the iterator made
        /// by asyncMethod, and its Begin/EndExecute pair is adapted into a task.
        /// </summary>
        public static Task FromAsyncEnumerator(this AsyncEnumerator ae, Func<AsyncEnumerator, IEnumerator<Int32>> asyncMethod)
        {
            var asyncEnumerator = new AsyncEnumerator();
            return Task.Factory.FromAsync(asyncEnumerator.BeginExecute, asyncEnumerator.EndExecute, asyncMethod.Invoke(asyncEnumerator), null);
        }

        public static Task<T> FromAsyncEnumerator<T>(this AsyncEnumerator ae, Func<AsyncEnumerator<T>, IEnumerator<Int32>> asyncMethod)
        {
            var asyncEnumerator = new AsyncEnumerator<T>();
            return Task.Factory.FromAsync(asyncEnumerator.BeginExecute, ar => asyncEnumerator.EndExecute(ar), asyncMethod.Invoke(asyncEnumerator), null);
        }

        public static Int32 WithAwaiter(this Task task, AsyncEnumerator ae)
        {
            if (task == null)
                throw new ArgumentNullException("task");
            // The task reaches the enumerator as its next async result through an End callback,
            // and returning 1 makes the iterator wait for that one result before resuming.
            task.ContinueWith(t => ae.End()(t), TaskContinuationOptions.ExecuteSynchronously);
            return 1;
        }

        public static Int32 WithAwaiter<T>(this Task<T> task, AsyncEnumerator<T> ae)
        {
            task.ContinueWith(t => ae.End()(t), TaskContinuationOptions.ExecuteSynchronously);
            return 1;
        }

        public static void GetTaskResult(this AsyncEnumerator ae)
        {
            if (ae.IsCanceled())
                throw new OperationCanceledException();

            // Rethrows the first inner exception of a faulted task, and turns a cancelled task
            // into OperationCanceledException.
            var task = (Task)ae.DequeueAsyncResult();
            if (task.IsFaulted)
                throw task.Exception.Flatten().InnerException;

            if (task.IsCanceled)
                throw new OperationCanceledException();
        }

        public static T GetTaskResult<T>(this AsyncEnumerator ae)
        {
            // Dequeues the task queued by WithAwaiter and returns its result, with the same fault
            // and cancel handling.
            var task = (Task<T>)ae.DequeueAsyncResult();
            if (task.IsFaulted)
                throw task.Exception.Flatten().InnerException;
            if (task.IsCanceled)
                throw new OperationCanceledException();
            return task.Result;
        }
    }
}
