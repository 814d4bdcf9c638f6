/*
 * Helpers shared across the utility. The two TaskScheduler.Delay overloads build a delay from a
 * one-shot Timer and a cancellation registration, where each side disposes the other. One overload
 * returns a task that starts a callback when the delay ends. The other returns a task that
 * completes when the delay ends or is cancelled when the token fires. The remaining helpers strip
 * HTML tags, set the process default cultures through reflection, and find the innermost
 * exception.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ReplicationUtilite
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// The returned task is created but not started; it starts on the given scheduler only if
        /// the timer fires before cancellation. If cancellation comes first, the task is never
        /// started.
        /// </summary>
        internal static Task Delay(this TaskScheduler scheduler, int delay, CancellationToken cancellationToken,
            Action callback)
        {
            var task = new Task(callback, cancellationToken);
            Timer timer = null;
            var registration = new CancellationTokenRegistration();
            timer = new Timer(a =>
            {
                if (timer != null) timer.Dispose();
                // A default registration means Register has not been assigned yet, so there is
                // nothing to dispose.
                if (registration != default(CancellationTokenRegistration)) registration.Dispose();
                if (!cancellationToken.IsCancellationRequested) task.Start(scheduler);
            }, null, delay, -1);
            // If the token fires, the timer is disposed so the callback never runs, and the
            // returned task stays unstarted.
            registration = cancellationToken.Register(() =>
            {
                if (timer != null) timer.Dispose();
                registration.Dispose();
            });
            return task;
        }

        /// <summary>
        /// Completes with true after the given number of milliseconds, or ends as cancelled if the
        /// token fires first; TrySet avoids an exception if both happen.
        /// </summary>
        internal static Task Delay(this TaskScheduler scheduler, int delay, CancellationToken cancellationToken)
        {
            var taskSource = new TaskCompletionSource<bool>();
            Timer timer = null;
            var registration = new CancellationTokenRegistration();
            timer = new Timer(a =>
            {
                if (timer != null) timer.Dispose();
                if (registration != default(CancellationTokenRegistration)) registration.Dispose();
                taskSource.TrySetResult(true);
            }, null, delay, -1);
            registration = cancellationToken.Register(() =>
            {
                if (timer != null) timer.Dispose();
                registration.Dispose();
                taskSource.TrySetCanceled();
            });
            return taskSource.Task;
        }

        public static string FromHtml(this string html)
        {
            // Removes every tag that does not start with "br"; a null or empty input gives an
            // empty string.
            var htmlWithoutTag = string.IsNullOrEmpty(html)
                ? string.Empty
                : Regex.Replace(html, "<(?!br)[^>]*>", string.Empty, RegexOptions.Compiled);
            // Only the exact form "<br/>" becomes a newline. For example "a<b>x</b><br/>y" turns
            // into "ax" and "y" on two lines, while "<br>" or "<br />" stay as written.
            return htmlWithoutTag.Replace("<br/>", Environment.NewLine);
        }

        public static void SetDefaultCultureForAllThreads(this Thread thread, CultureInfo culture)
        {
            var type = typeof(CultureInfo);
            // Sets non-public static fields of CultureInfo by name, making the culture the default
            // for threads that have no culture of their own.
            type.InvokeMember("s_userDefaultCulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, culture, new object[] {culture});
            type.InvokeMember("s_userDefaultUICulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, culture, new object[] {culture});
        }

        public static Exception GetBaseInnerException(this Exception exception)
        {
            if (exception == null) throw new ArgumentNullException("exception");
            // Follows InnerException until one is null; an exception with no inner exception is
            // returned as it is.
            while (true)
            {
                var innerException = exception.InnerException;
                if (innerException == null) return exception;
                exception = innerException;
            }
        }
    }
}
