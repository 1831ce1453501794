namespace Nordeno.Threading {
    public static class TaskExtensions {
        /// <summary>
        /// Waits for the task and rethrows its own exception (not an <see cref="System.AggregateException"/>).
        /// </summary>
        public static void AwaitBlocking(this System.Threading.Tasks.Task task) {
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits for the task and returns its result, rethrowing its own exception.
        /// </summary>
        public static T AwaitBlocking<T>(this System.Threading.Tasks.Task<T> task) {
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the action for each item in its own long-running task and waits for all of them; the first failure
        /// cancels the others and is rethrown.
        /// </summary>
        public static void ParallelForLongRunning<T>(this System.Collections.Generic.IEnumerable<T> items, System.Action<T, System.Threading.CancellationToken> action, System.Threading.CancellationToken cancellationToken) {
            using (var cancellation = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)) {
                var tasks = new System.Collections.Generic.List<System.Threading.Tasks.Task>();
                foreach (T item in items) {
                    tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => {
                        try {
                            action(item, cancellation.Token);
                        }
                        catch {
                            cancellation.Cancel();
                            throw;
                        }
                    }, cancellation.Token, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default));
                }
                try {
                    System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                }
                catch (System.AggregateException e) {
                    System.Exception first = null;
                    foreach (System.Exception inner in e.Flatten().InnerExceptions) {
                        if (first == null || (first is System.OperationCanceledException && !(inner is System.OperationCanceledException))) {
                            first = inner;
                        }
                    }
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(first).Throw();
                }
            }
        }
    }
}
