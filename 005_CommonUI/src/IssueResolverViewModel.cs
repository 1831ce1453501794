/*
 * Builds the list of issues shown for one queue, or for every queue when the id is Guid.Empty, and
 * runs the chosen fix for each. Refresh gathers server-wide and per-queue issues on worker threads
 * and hands each IssueViewModel to the view thread through RunAsync. Each issue's Resolve command
 * calls ResolveIssue, which picks the fixing action, runs it on the view's task scheduler and then
 * removes the issue. Once the list is empty it raises IssuesResolved. Busy mirrors whether a view
 * task is running.
 */
using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Nordeno.CodeMaintenance;
using Nordeno.Globalization;
using Nordeno.Reflection;
using Zendeno;
using Print3dService;
using Print3dViewModel;

namespace CommonUI
{
    internal sealed class IssueResolverViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Changed only through _view.RunAsync, because Refresh and the resolving tasks run off the
        /// view thread.
        /// </summary>
        public ObservableCollection<IssueViewModel> Issues { get; } = new ObservableCollectionAndItems<IssueViewModel>();

        private readonly IView _view;
        private readonly Guid _queueId;
        private readonly Configurator _serverConfigurator;
        private bool _busy;

        public IssueResolverViewModel(IView view, Guid queueId)
        {
            _view = view;
            _queueId = queueId;

            // One configurator serves the whole view model for server health queries, driver
            // assignment and monitor start.
            _serverConfigurator = new Configurator(view.ServerHost, view.ServerPort);

            // Every status change of any task on the view's scheduler updates Busy, not only the
            // tasks started here.
            _view.TaskScheduler.TaskStatusChanged += (sender, e) =>
            {
                Busy = e.TaskStatus == ViewTaskStatus.Running;
            };
        }

        public void Refresh(CancellationToken cancellationToken)
        {
            var manager = new Manager(_view.ServerHost, _view.ServerPort);
            try
            {
                // ToImmutableArray forces every driver to be refreshed once, up front, so the
                // parallel queue loop below only reads them.
                var drivers = manager.GetDrivers().Select(d =>
                {
                    d.Refresh();
                    return d;
                }).ToImmutableArray();

                // Server-wide issues carry no queue id and get their own texts and an Acknowledge
                // title, because GetIssueName and GetIssueDescription reject these types.
                QueueIssueType serverIssues = IssueResolver.DetectServerIssues(_serverConfigurator);
                if (serverIssues.HasFlag(QueueIssueType.StorageCorruption))
                {
                    var issue = new IssueViewModel()
                    {
                        IssueType = QueueIssueType.StorageCorruption,
                        IssueName = Localization.LOCALIZE("Corrupted Storage"),
                        IssueDescription = Localization.LOCALIZE("Detected that some of machines and/or jobs are corrupted."),
                    };
                    issue.Resolve = ViewModelHelper.CreateCommand(_view, () => ResolveIssue(issue));
                    issue.ResolveTitle = Localization.LOCALIZE("Acknowledge");
                    _view.RunAsync(() => Issues.Add(issue));
                }
                if (serverIssues.HasFlag(QueueIssueType.UnexpectedShutdown))
                {
                    var issue = new IssueViewModel()
                    {
                        IssueType = QueueIssueType.UnexpectedShutdown,
                        IssueName = Localization.LOCALIZE("Unexpected Shutdown"),
                        IssueDescription = Localization.LOCALIZE("Detected that a previous instance of the Build Processor System shut down unexpectedly. That could happen due to a power failure."),
                    };
                    issue.Resolve = ViewModelHelper.CreateCommand(_view, () => ResolveIssue(issue));
                    issue.ResolveTitle = Localization.LOCALIZE("Acknowledge");
                    _view.RunAsync(() => Issues.Add(issue));
                }

                // Queues are examined in parallel, so issues from different queues can reach the
                // list in any order. Cancellation stops the loop with OperationCanceledException.
                manager.GetQueues().Where(q => _queueId == Guid.Empty || _queueId == q.Id).AsParallel().WithCancellation(cancellationToken).ForAll(queue =>
                {
                    queue.Refresh();
                    var device = queue.Device;
                    device.Refresh();
                    var driver = queue.Driver; // can be null
                    driver?.Refresh();

                    QueueIssueType issues = IssueResolver.Detect(queue, device, driver);
                    if (issues == QueueIssueType.None)
                        return;

                    // Each set flag becomes its own row, so a paused queue with no driver yields
                    // two issues with the same QueueId.
                    foreach (QueueIssueType issueType in issues.GetIndividualFlags())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var issue = new IssueViewModel()
                        {
                            IssueType = issueType,
                            IssueName = GetIssueName(issueType),
                            IssueDescription = GetIssueDescription(issueType),
                            QueueId = queue.Id,
                            QueueName = queue.Name,
                        };
                        issue.Resolve = ViewModelHelper.CreateCommand(_view, () => ResolveIssue(issue));

                        if (issueType == QueueIssueType.NoDriver)
                        {
                            // Only drivers that list a printer with the device's ModelId are
                            // offered, and this list may be empty.
                            issue.SuitableDrivers = drivers
                                .Where(d => d.GetSupportedPrinters().Any(p => p.ModelId == device.ModelId))
                                .Select(d => new ChooseDriverViewModel.Driver { Id = d.Id, Name = d.Name, Version = d.Version }).ToImmutableArray();
                        }

                        _view.RunAsync(() => Issues.Add(issue));
                    }
                });
            }
            finally
            {
                // Runs even when cancellation or a failure ends the scan, so the connection is
                // released either way.
                manager.Disconnect();
            }
        }

        public event EventHandler<ChooseQueueDriverEventArgs> ChooseQueueDriver;

        /// <summary>
        /// Runs when an issue's Resolve command fires. For NoDriver it first asks a
        /// ChooseQueueDriver handler for a driver, synchronously. The handler must set
        /// ChosenDriverId; Guid.Empty leaves the issue in place and nothing runs.
        /// </summary>
        private void ResolveIssue(IssueViewModel issue)
        {
            Action resolvingAction;
            switch (issue.IssueType)
            {
                case QueueIssueType.Paused:
                    resolvingAction = () => IssueResolver.ResumeQueue(_view, issue.QueueId);
                    break;
                case QueueIssueType.NoDriver:
                    var chooseDriverArgs = new ChooseQueueDriverEventArgs { QueueName = issue.QueueName, SuitableDrivers = issue.SuitableDrivers };
                    ChooseQueueDriver(this, chooseDriverArgs);
                    if (chooseDriverArgs.ChosenDriverId == Guid.Empty)
                    {
                        // no driver chosen means user canceled the operation
                        return;
                    }

                    resolvingAction = () => IssueResolver.AssignDriver(_view, _serverConfigurator, issue.QueueId, chooseDriverArgs.ChosenDriverId);
                    break;
                case QueueIssueType.MonitorDown:
                    resolvingAction = () => IssueResolver.StartMonitor(_serverConfigurator, issue.QueueId);
                    break;
                case QueueIssueType.StorageCorruption:
                case QueueIssueType.UnexpectedShutdown:
                    // Both server issue types share one acknowledgement call, but only the issue
                    // whose command ran is removed from the list.
                    resolvingAction = () => IssueResolver.ResolveServerIssues(_serverConfigurator);
                    break;
                default:
                    throw new LogicErrorException("Unexpected issue type.");
            }

            // The list is updated only after the action returns. If the action throws, the issue
            // stays listed.
            _view.TaskScheduler.Run(cancellationToken =>
            {
                resolvingAction();
                _view.RunAsync(() =>
                {
                    Issues.Remove(issue);

                    // IssuesResolved fires each time a removal leaves the list empty.
                    if (!Issues.Any())
                    {
                        IssuesResolved(this, EventArgs.Empty);
                    }
                });
            });
        }

        /// <summary>
        /// Only the three per-queue types have names here. Server issue texts are set in Refresh,
        /// and any other type throws LogicErrorException.
        /// </summary>
        private static string GetIssueName(QueueIssueType issueType)
        {
            switch (issueType)
            {
                case QueueIssueType.Paused:
                    return Resources.IssueResolverWindow.QueuePausedIssue;
                case QueueIssueType.NoDriver:
                    return Resources.IssueResolverWindow.QueueWithoutDriverIssue;
                case QueueIssueType.MonitorDown:
                    return Localization.LOCALIZE("No Machine Monitoring");
                default:
                    throw new LogicErrorException("Unexpected issue type.");
            }
        }

        /// <summary>
        /// Follows the same case split as GetIssueName.
        /// </summary>
        private static string GetIssueDescription(QueueIssueType issueType)
        {
            switch (issueType)
            {
                case QueueIssueType.Paused:
                    return Resources.IssueResolverWindow.QueuePausedDescription;
                case QueueIssueType.NoDriver:
                    return Resources.IssueResolverWindow.QueueWithoutDriverDescription;
                case QueueIssueType.MonitorDown:
                    return Localization.LOCALIZE("Machine monitoring isn't running.");
                default:
                    throw new LogicErrorException("Unexpected issue type.");
            }
        }

        public event EventHandler IssuesResolved;

        public bool Busy
        {
            get { return _busy; }
            // Raises PropertyChanged on every set, even when the value has not changed.
            private set { _busy = value; RaisePropertyChanged(() => Busy); }
        }
    }
}
