/*
 * Extension methods on Configuration for three jobs: opening file logs under the storage's log
 * directories, reading a custom parameter as a TimeSpan, and deleting storage objects or file
 * batches while retrying or logging I/O failures instead of throwing them. The rest runs delegates
 * with the thread culture and UI culture temporarily set to the configuration's CurrentUICulture.
 * TaskActionWrapper swaps and restores the cultures, Execute wraps a call in it, and
 * ExecuteDeferred delays that wrapping until the returned delegate runs. The obsolete ExecuteAsync
 * family builds tasks around those deferred delegates.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.CodeMaintenance;
using Zendeno;

namespace Print3dService
{
    internal static class ConfigurationHelper
    {
        /// <summary>
        /// One millisecond is 10,000 ticks of 100 ns; this turns integer parameter values, read as
        /// milliseconds, into TimeSpan ticks.
        /// </summary>
        private const int TicksInMillisecond = 10000;

        /// <summary>
        /// Creates the service log in the server log directory of the storage.
        /// </summary>
        public static Log CreateServiceLog(this Configuration configuration)
        {
            return CreateLog(configuration, System.IO.Path.Combine(configuration.Storage.GetServerLogDirectory(), "Service.log"));
        }

        /// <summary>
        /// Creates the log of a queue in its log directory of the storage.
        /// </summary>
        public static Log CreateQueueLog(this Configuration configuration, IStorageEntity queueEntity)
        {
            return CreateLog(configuration, System.IO.Path.Combine(configuration.Storage.GetQueueLogDirectory(queueEntity), "Queue.log"));
        }

        private static Log CreateLog(Configuration configuration, string path)
        {
            // The log file's folder may not exist yet; CreateDirectory does nothing if it already
            // does.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            // The log name is the full path with separators and colons replaced, so each file gets
            // a distinct name; e.g. C:\logs\Service.log becomes
            // Print3dServiceLog_C__logs_Service.log.
            var log = new Log("Print3dServiceLog_" + System.IO.Path.GetFullPath(path).Replace('\\', '_').Replace('/', '_').Replace(':', '_')) { FlushToDisk = configuration.FlushToDisk };
            log.OpenFile(path);
            return log;
        }

        public static TimeSpan? TryGetCustomParameterTimeSpanValue(this Configuration configuration, string name)
        {
            var value = configuration.TryGetCustomParameterValue(name);
            if (value == null)
                return null;
            // Integers count milliseconds: 1500 gives 1500 × 10,000 = 15,000,000 ticks, i.e. 1.5
            // s.
            if (value is int i32)
                return new TimeSpan(checked((long)i32 * TicksInMillisecond));
            // A long is scaled the same way; anything above long.MaxValue / 10,000 throws
            // OverflowException rather than wrapping.
            if (value is long i64)
                return new TimeSpan(checked(i64 * TicksInMillisecond));

            // Strings use the invariant TimeSpan format, such as 00:00:05 for five seconds.
            if (value is string s && TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out var ts))
                return ts;

            // Any other type, or a string that does not parse, is traced as a warning and treated
            // as absent.
            Trace.TraceWarning($"BPS: custom parameter \"{name}\" has unexpected value: {value} ({value.GetType()})");
            return null;
        }
        private static void DeleteFromStorageSafely(LogBase log, Action deleter)
        {
            // Up to ten attempts are made. An IOException is retried after a one-second pause, and
            // on the tenth attempt it is logged and dropped. An UnauthorizedAccessException is
            // logged and ends the loop at once, and any other exception propagates to the caller.
            for (var attempt = 1; attempt <= 10; attempt++)
            {
                try
                {
                    deleter();
                }
                catch (UnauthorizedAccessException ex) // asked for deletion but already deleted?
                {
                    log.Warning(ex.ToString());
                }
                catch (System.IO.IOException ex)
                {
                    if (attempt == 10)
                    {
                        log.Warning(ex.ToString());
                        break;
                    }
                    Thread.Sleep(1000);
                    continue;
                }
                // Reached after a successful delete or an UnauthorizedAccessException, so no
                // further attempts are made.
                break;
            }
        }
        //
        // Safe wrappers around the raw ones -- they swallow exceptions that occur when deleting an
        // orphaned object or file batch.
        //
        public static void DeleteSafely(IObjectContext context, IPersistentObject obj)
        {
            // Each wrapper captures its context's log and storage in a closure so
            // DeleteFromStorageSafely can rerun the same delete on each attempt.
            DeleteFromStorageSafely(context.Log, () => context.Configuration.Storage.Delete(obj.StorageEntity));
        }

        public static void DeleteFileBatchSafely(Job job, Guid fileBatchId)
        {
            IObjectContext context = job.Queue;
            DeleteFromStorageSafely(context.Log, () => context.Configuration.Storage.DeleteFileBatch(job.StorageEntity, fileBatchId));
        }

        public static void DeleteFileBatchReplicasSafely(Queue queue, Guid jobId)
        {
            IObjectContext context = queue;
            DeleteFromStorageSafely(context.Log, () => context.Configuration.Storage.DeleteFileBatchReplicas(queue.StorageEntity, jobId));
        }

        /// <summary>
        /// Sets the current thread's culture and UI culture on construction and restores the saved
        /// ones on Dispose; it reads Thread.CurrentThread both times, so it has to be disposed on
        /// the thread that created it.
        /// </summary>
        private sealed class TaskActionWrapper : IDisposable
        {
            private readonly CultureInfo _oldCulture;
            private readonly CultureInfo _oldUICulture;

            public TaskActionWrapper(CultureInfo culture)
            {
                var thread = Thread.CurrentThread;
                _oldCulture = thread.CurrentCulture;
                _oldUICulture = thread.CurrentUICulture;
                thread.CurrentCulture = culture;
                thread.CurrentUICulture = culture;
            }

            public void Dispose()
            {
                var thread = Thread.CurrentThread;
                thread.CurrentCulture = _oldCulture;
                thread.CurrentUICulture = _oldUICulture;
            }
        }

        private static Func<object> AsFunc(Action action) => () =>
        {
            action();
            return null;
        };

        private static void Execute(Action action, CultureInfo culture)
        {
            Execute(AsFunc(action), culture);
        }

        /// <summary>
        /// Both the formatting culture and the UI culture are set to the configuration's
        /// CurrentUICulture; the caller must dispose the result to restore the previous cultures.
        /// </summary>
        public static IDisposable CreateTaskActionWrapper(this Configuration configuration)
        {
            return new TaskActionWrapper(configuration.CurrentUICulture);
        }

        private static TResult Execute<TResult>(Func<TResult> action, CultureInfo culture)
        {
            using (var wrapper = new TaskActionWrapper(culture))
                return action();
        }

        /// <summary>
        /// The culture is applied only when the returned delegate runs, and on whichever thread
        /// runs it, not on the caller's thread.
        /// </summary>
        private static Action ExecuteDeferred(Action action, CultureInfo culture) => () => Execute(action, culture);
        private static Func<TResult> ExecuteDeferred<TResult>(Func<TResult> action, CultureInfo culture) => () => Execute(action, culture);

        [Obsolete("use CreateTaskActionWrapper")]
        public static void Execute(this Configuration configuration, Action action) => Execute(action, configuration.CurrentUICulture);

        [Obsolete("use CreateTaskActionWrapper")]
        public static Task ExecuteAsync(this Configuration configuration, Action action)
             => ExecuteAsync<object>(configuration, AsFunc(action), CancellationToken.None);

        [Obsolete("use CreateTaskActionWrapper")]
        public static Task ExecuteAsync(this Configuration configuration, Action action, CancellationToken cancellationToken)
            => ExecuteAsync<object>(configuration, AsFunc(action), cancellationToken);

        [Obsolete("use CreateTaskActionWrapper")]
        public static Task<TResult> ExecuteAsync<TResult>(this Configuration configuration, Func<TResult> action)
            => ExecuteAsync(configuration, action, CancellationToken.None);

        [Obsolete("use CreateTaskActionWrapper")]
        private static Task<TResult> ExecuteAsync<TResult>(this Configuration configuration, Func<TResult> action, CancellationToken cancellationToken)
        {
            var task = ExecuteAsyncDeferred(configuration, action);
            task.Start(TaskScheduler.Default);
            return task;
        }

        [Obsolete("use CreateTaskActionWrapper")]
        public static Task ExecuteAsyncDeferred(this Configuration configuration, Action action)
            => ExecuteAsyncDeferred(configuration, action, CancellationToken.None);

        [Obsolete("use CreateTaskActionWrapper")]
        public static Task<TResult> ExecuteAsyncDeferred<TResult>(this Configuration configuration, Func<TResult> action)
            => ExecuteAsyncDeferred(configuration, action, CancellationToken.None);

        [Obsolete("use CreateTaskActionWrapper")]
        public static Task ExecuteAsyncDeferred(this Configuration configuration, Action action, CancellationToken cancellationToken)
             => ExecuteAsyncDeferred<object>(configuration, AsFunc(action), cancellationToken);

        [Obsolete("use CreateTaskActionWrapper")]
        private static Task<TResult> ExecuteAsyncDeferred<TResult>(this Configuration configuration, Func<TResult> action, CancellationToken cancellationToken)
        {
            // Returns an unstarted task that the caller must Start; if the token is cancelled
            // before the task starts, it ends cancelled without running the action.
            return new Task<TResult>(ExecuteDeferred(action, configuration.CurrentUICulture), cancellationToken);
        }
    }
}
