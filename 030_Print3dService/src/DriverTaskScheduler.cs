/*
 * Runs actions on a ConcurrentExclusiveSchedulerPair, where concurrent tasks may overlap and an
 * exclusive task runs only while no other task of the pair runs. Each call picks its scheduler and
 * cancellation token from the options. It then wraps the action to count running tasks and apply
 * the configuration scope, and may delay the start. Two shared token sources reach every
 * cancelable task: the shutdown source, cancelled by Dispose, and the concurrent source. The
 * concurrent source is cancelled when an exclusive task asks to pre-empt concurrent work, and
 * renewed when an exclusive task starts. The async overloads return the task, while the obsolete
 * ones block until it ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.Threading;

namespace Print3dService
{
  /// <summary>
  /// This class executes tasks either exclusively or concurrently
  /// If an exclusive task is being run it waits for all concurrent tasks
  /// </summary>
  internal sealed class DriverTaskScheduler : IDisposable
  {
    private readonly Configuration _configuration;

    public DriverTaskScheduler(Configuration configuration)
    {
      _configuration = configuration;
    }

    
    /// <summary>
    /// The order matters. Cancelling first lets queued tasks that honour the token end as
    /// cancelled. Complete stops the pair from taking new work, and Wait blocks until the queued
    /// and running tasks are done. Only then are the token sources disposed.
    /// </summary>
    public void Dispose()
    {
      if (_taskScheduler != null)
      {
        // cancel pending tasks so that they start faster
        // we don't dump the pending tasks to avoid losing threads in the thread pool
        _shutdownCts?.Cancel();

        _taskScheduler.Complete();

        // Non-cancelable tasks still run to their end, so this wait can last their full duration.
        _taskScheduler.Completion.Wait();

        _taskScheduler = null;
      }
      if (_shutdownCts != null)
      {
        _shutdownCts.Dispose();
        _shutdownCts = null;
      }
      if (_concurrentCts != null)
      {
        _concurrentCts.Dispose();
        _concurrentCts = null;
      }
    }


    private CancellationTokenSource _shutdownCts = new CancellationTokenSource(); // only taken into account for tasks that aren't non-cancelable
    private CancellationTokenSource _concurrentCts = new CancellationTokenSource(); // only taken into account for tasks that aren't non-cancelable, and only when exclusive tasks use cancelConcurrent
    private ConcurrentExclusiveSchedulerPair _taskScheduler = new ConcurrentExclusiveSchedulerPair();

    
    /// <summary>
    /// Counts only tasks whose action is executing. Queued or delayed tasks are not counted, so
    /// IsBusy can be false while work is still pending.
    /// </summary>
    private int _taskCount;

    public bool IsBusy => _taskCount > 0;

    [Obsolete("use ExecuteTaskAsync(...) instead")]
    public void ExecuteTask(Action action, DriverTaskOptions options)
    {
      // Uses the private overload with async false, so the call blocks until the task ends.
      ExecuteTaskAsync(delegate { action(); }, CancellationToken.None, TimeSpan.Zero, options, false);
    }

    [Obsolete("use ExecuteTaskAsync(...) instead")]
    public void ExecuteTask(Action<CancellationToken> action, CancellationToken cancellationToken, DriverTaskOptions options)
    {
      ExecuteTaskAsync(delegate (CancellationToken ct) { action(ct); }, cancellationToken, TimeSpan.Zero, options, false);
    }

    public Task ExecuteTaskAsync(Action action, DriverTaskOptions options)
    {
      return ExecuteTaskAsync(delegate { action(); }, CancellationToken.None, TimeSpan.Zero, options);
    }

    public Task ExecuteTaskAsync(Action action, TimeSpan delay, DriverTaskOptions options)
    {
      return ExecuteTaskAsync(delegate { action(); }, CancellationToken.None, delay, options);
    }

    public Task ExecuteTaskAsync(Action<CancellationToken> action, CancellationToken cancellationToken, DriverTaskOptions options)
    {
      return ExecuteTaskAsync(delegate (CancellationToken ct) { action(ct); }, cancellationToken, TimeSpan.Zero, options);
    }

    public Task ExecuteTaskAsync(Action<CancellationToken> action, CancellationToken cancellationToken, TimeSpan delay, DriverTaskOptions options)
    {
      return ExecuteTaskAsync(delegate (CancellationToken ct) { action(ct); }, cancellationToken, delay, options, true);
    }
        

    private Task ExecuteTaskAsync(Action<CancellationToken> action, CancellationToken cancellationToken, TimeSpan delay, DriverTaskOptions options, bool async)
    {
      // Only the Exclusive flag selects the exclusive scheduler; every other combination runs
      // concurrently.
      var scheduler = options.HasFlag(DriverTaskOptions.Exclusive)
        ? _taskScheduler.ExclusiveScheduler
        : _taskScheduler.ConcurrentScheduler;

      CancellationToken finalCancellationToken;
      CancellationTokenSource linkedCts = null;
      if (options.HasFlag(DriverTaskOptions.NonCancelable)) // not even at shutdown or detach
        finalCancellationToken = cancellationToken;
      else if (options.HasFlag(DriverTaskOptions.Exclusive))
      {
        // Cancelling at submission reaches concurrent tasks already queued or running that watch
        // their token. It also reaches concurrent tasks submitted before the exclusive task
        // starts, since linking to an already cancelled source yields a cancelled token.
        if (options.HasFlag(DriverTaskOptions.CancelConcurrent))
          _concurrentCts.Cancel(); // cancel all pending concurrent tasks before waiting for exclusive task

        // The exclusive token leaves out the concurrent source, so an exclusive task's own
        // CancelConcurrent never cancels it.
        linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _shutdownCts.Token);
        finalCancellationToken = linkedCts.Token;
      }
      else
      {
        linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _shutdownCts.Token, _concurrentCts.Token);
        finalCancellationToken = linkedCts.Token;
      }

      Action wrappedAction = () => 
      {
        // The count rises only once the scheduler actually runs the action, not at submission.
        Interlocked.Increment(ref _taskCount);
        try
        {
          // Every exclusive task renews the source when it starts, whether or not it asked for
          // CancelConcurrent.
          if (options.HasFlag(DriverTaskOptions.Exclusive))
            _concurrentCts = new CancellationTokenSource(); // reset concurrent cts for allowing concurrent tasks again

          // The action runs inside the scope returned by
          // ConfigurationHelper.CreateTaskActionWrapper for this scheduler's configuration, and
          // the scope is disposed when the action returns or throws.
          using (ConfigurationHelper.CreateTaskActionWrapper(_configuration))
            action(finalCancellationToken);
        }
        finally
        {
          Interlocked.Decrement(ref _taskCount);
        }
      };

      Task task;
      if (delay > TimeSpan.Zero)
      {
        // LazyCancellation keeps the continuation from being cancelled before the delay task has
        // ended. For example, with a 5 s delay cancelled after 1 s, Task.Delay ends cancelled, the
        // continuation is then cancelled, and the action never runs.
        var continuationOptions = options.HasFlag(DriverTaskOptions.NonCancelable)
        ? TaskContinuationOptions.None
        : TaskContinuationOptions.LazyCancellation;

        task = Task.Delay(delay, finalCancellationToken)
          .ContinueWith(a => wrappedAction(), finalCancellationToken, continuationOptions, scheduler);
      }
      else
      {
        // A zero or negative delay queues the action at once; if the token is already cancelled,
        // the action never runs.
        task = Task.Factory.StartNew(wrappedAction, finalCancellationToken, TaskCreationOptions.None, scheduler);
      }

      // The linked source is disposed once the task ends in any state, on the default scheduler
      // outside the pair.
      if (linkedCts != null)
        task.ContinueWith(t => linkedCts.Dispose(), TaskScheduler.Default);

      if (async)
        return task;

      try
      {
        // Blocks the caller; this synchronous path always returns null.
        task.AwaitBlocking();
        return null;
      }
      catch (OperationCanceledException ex) when (TaskHelper.RequiresRethrow(ex, finalCancellationToken, cancellationToken))
      {
        // When TaskHelper.RequiresRethrow decides so for the linked and caller tokens, the
        // cancellation is rethrown with the caller's token and the original exception as inner, so
        // callers see their own token rather than the linked one.
        throw new OperationCanceledException(ex.Message, ex, cancellationToken); // rethrow  with original token
      }
    }
  }
}
