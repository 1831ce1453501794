namespace Nordeno.Threading {
    public static class TaskHelper {
        /// <summary>
        /// Unwraps the aggregate and invocation wrappers around the exception that actually happened.
        /// </summary>
        public static System.Exception GetBaseException(System.Exception exception) {
            while (true) {
                System.AggregateException aggregate = exception as System.AggregateException;
                if (aggregate != null) {
                    System.Collections.ObjectModel.ReadOnlyCollection<System.Exception> inner = aggregate.Flatten().InnerExceptions;
                    if (inner.Count != 1) {
                        return aggregate;
                    }
                    exception = inner[0];
                }
                else if (exception is System.Reflection.TargetInvocationException && exception.InnerException != null) {
                    exception = exception.InnerException;
                }
                else {
                    return exception;
                }
            }
        }

        /// <summary>
        /// Tells whether the exception is the cancellation requested through the token.
        /// </summary>
        public static bool IsCancellation(System.Exception exception, System.Threading.CancellationToken cancellationToken) {
            return cancellationToken.IsCancellationRequested && GetBaseException(exception) is System.OperationCanceledException;
        }

        /// <summary>
        /// Tells whether the error consists of cancellations only.
        /// </summary>
        public static bool SolelyOperationCanceledException(this System.Exception exception) {
            System.AggregateException aggregate = exception as System.AggregateException;
            if (aggregate != null) {
                foreach (System.Exception inner in aggregate.Flatten().InnerExceptions) {
                    if (!(inner is System.OperationCanceledException)) {
                        return false;
                    }
                }
                return true;
            }
            return exception is System.OperationCanceledException;
        }

        /// <summary>
        /// Tells whether a cancellation of the combined token came from the caller's token, to be rethrown with it.
        /// </summary>
        public static bool RequiresRethrow(System.OperationCanceledException exception, System.Threading.CancellationToken finalCancellationToken, System.Threading.CancellationToken cancellationToken) {
            return exception.CancellationToken == finalCancellationToken && finalCancellationToken != cancellationToken && cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Waits for the delay; throws <see cref="System.OperationCanceledException"/> when cancelled first.
        /// </summary>
        public static void Wait(System.Threading.CancellationToken cancellationToken, System.TimeSpan delay) {
            cancellationToken.WaitHandle.WaitOne(delay);
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Waits for the task to end, whatever its outcome, then disposes of it.
        /// </summary>
        public static void WaitThenDispose(this System.Threading.Tasks.Task task) {
            if (task == null) {
                return;
            }
            try {
                task.Wait();
            }
            catch (System.AggregateException) {
            }
            task.Dispose();
        }

        /// <summary>
        /// Cancels the task, waits for it to end and disposes of both.
        /// </summary>
        public static void CancelThenDispose(ref System.Threading.CancellationTokenSource cancellation, ref System.Threading.Tasks.Task task) {
            if (cancellation != null) {
                cancellation.Cancel();
            }
            WaitThenDispose(task);
            task = null;
            if (cancellation != null) {
                cancellation.Dispose();
                cancellation = null;
            }
        }
    }
}
