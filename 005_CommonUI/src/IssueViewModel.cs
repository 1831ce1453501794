/*
 * Describes one detected issue for display: its type, the queue it belongs to, its texts and the
 * command that fixes it. Setters are internal, and SuitableDrivers is filled only for NoDriver
 * issues.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows.Input;
using Zendeno;

namespace CommonUI
{
    public sealed class IssueViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public QueueIssueType IssueType { get; internal set; }
        public Guid QueueId { get; internal set; }
        public string QueueName { get; internal set; }
        public string IssueName { get; internal set; }
        public string IssueDescription { get; internal set; }
        public ICommand Resolve { get; internal set; }
        public string ResolveTitle { get; internal set; }
        public IEnumerable<ChooseDriverViewModel.Driver> SuitableDrivers { get; internal set; }
    }
}
