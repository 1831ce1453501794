/*
 * Runs a derived class's RefreshItems on a background task and fills an observable item list, with
 * commands to refresh and to accept the selected items. Items arrive one at a time through the
 * dispatcher, so the list grows while the scan runs. IsRefreshing disables both commands until the
 * task's finally block clears it. Failures other than cancellation are passed to the Error event
 * on the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Zendeno;
using Print3dViewModel;

namespace CommonUI
{
    public abstract class PrinterListViewModel : ObservableObject, IDisposable
    {
        private readonly ObservableCollection<PrinterListItemViewModel> _items = new ObservableCollection<PrinterListItemViewModel>();

        private PrinterListViewMode _viewMode;

        private CancellableTask _refreshTask;
        private RelayCommand _accept;
        private RelayCommand _refresh;
        private bool _isRefreshing = false;

        protected PrinterListViewModel()
        {
            ViewMode = PrinterListViewMode.Details;
        }

        /// <summary>
        /// Disposes a refresh that is still in progress; once a refresh completes, _refreshTask is
        /// already null.
        /// </summary>
        public void Dispose()
        {
            if (_refreshTask != null)
            {
                _refreshTask.Dispose();
                _refreshTask = null;
            }
        }

        /// <summary>
        /// Called on a worker thread and consumed lazily, so a long enumeration keeps IsRefreshing
        /// true until it ends.
        /// </summary>
        protected abstract IEnumerable<PrinterListItemViewModel> RefreshItems();

        public PrinterListViewMode ViewMode
        {
            get { return _viewMode; }
            set
            {
                _viewMode = value;
                RaisePropertyChanged(() => ViewMode);
            }
        }

        public IEnumerable<PrinterListItemViewModel> Items
        {
            get { return _items; }
        }

        public IEnumerable<PrinterListItemViewModel> SelectedItems
        {
            get { return _items.Where(i => i.IsSelected); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public ICommand Refresh
        {
            get
            {
                if (_refresh == null)
                {
                    // Created on first read and re-evaluated whenever IsRefreshing changes.
                    _refresh = new RelayCommand(() => DoRefresh(), () => !IsRefreshing, false);
                    _refresh.UpdateOnPropertyChanged(this, "IsRefreshing");
                }
                return _refresh;
            }
        }

        private void DoRefresh()
        {
            Action<CancellationToken> refreshMachines = cancel =>
            {
                try
                {
                    // Cancellation is checked after each item is produced and before it is queued
                    // for the list.
                    foreach (var item in RefreshItems())
                    {
                        cancel.ThrowIfCancellationRequested();

                        DispatcherHelper.RunAsync(() =>
                        {
                            _items.Add(item);
                            // Each new item's IsSelected changes re-trigger Accept's check. This
                            // uses _accept, so the Accept getter must have been read before a
                            // refresh adds items.
                            _accept.UpdateOnPropertyChanged(item, "IsSelected");
                        });
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    DispatcherHelper.RunAsync(() => RaiseError(e));
                }
                finally
                {
                    // Runs for success, failure and cancellation alike, so IsRefreshing is reset
                    // in every case.
                    DispatcherHelper.RunAsync(() =>
                    {
                        _refreshTask = null;
                        IsRefreshing = false;
                    });
                }
            };

            // Items from an earlier refresh are cleared before the new task starts.
            _items.Clear();
            _refreshTask = new CancellableTask(refreshMachines, TaskCreationOptions.LongRunning);
            _refreshTask.Start();
            IsRefreshing = true;
        }

        public event Action<Exception> Error;

        private void RaiseError(Exception e)
        {
            var handler = Error;
            if (handler != null)
                handler(e);
        }

        public ICommand Accept
        {
            get
            {
                if (_accept == null)
                {
                    _accept = new RelayCommand(() => Accepted(SelectedItems),
                        () => !IsRefreshing && SelectedItems.Any());
                    _accept.UpdateOnPropertyChanged(this, "IsRefreshing");
                }
                return _accept;
            }
        }

        public event Action<IEnumerable<PrinterListItemViewModel>> Accepted;

        public string Title { get; set; }
        public string HeaderText { get; set; }
    }
}
