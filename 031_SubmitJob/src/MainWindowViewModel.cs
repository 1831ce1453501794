/*
 * Backs the job-submission window: it tracks the available print queues, lets the user pick one
 * along with files, an output directory, a job name and options, and commits a job to the chosen
 * queue. Initialize subscribes to the Manager's queue events and fills Printers; choosing a
 * printer builds a ConfigureUIManager and a pending Job, and recomputes the allowed processing
 * types. UpdateJobFromUI copies the form into that pending Job, PreSubmitJob adds a processor, and
 * SubmitJob prepares the output folder and starts CommitAsync, whose continuation raises Submitted
 * and drops the job on success. Commands re-query CanExecute whenever the state they test changes.
 */
using Nordeno.BuildProcessor.Client;
using Nordeno.BuildProcessor.System.Helpers;
using Nordeno.Globalization;
using Nordeno.IO;
using Nordeno.Linq;
using Nordeno.Threading;
using Nordeno.TelemetryServices.Tracking;
using Microsoft.Win32;
using Zendeno;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Print3dViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Localization = Nordeno.Globalization.Localization;
using Utilities = Print3dViewModel.Utilities;

namespace SubmitJob
{
    public sealed class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies task scheduling, async dispatch and telemetry; its TaskStatusChanged event
        /// drives IsBusy.
        /// </summary>
        private readonly IView _view;
        private bool _isBusy;
        private string _busyReason = Localization.LOCALIZE("Connecting...");
        /// <summary>
        /// Created in Initialize and disconnected in Cleanup; null before Initialize and after
        /// Cleanup.
        /// </summary>
        private Manager _printManager;
        /// <summary>
        /// When null or empty, created jobs get no JobIOHub.
        /// </summary>
        private readonly string _ioServiceId;
        /// <summary>
        /// Rebuilt for every non-null SelectedPrinter and set to null otherwise, so it is non-null
        /// exactly when a printer is selected; the command predicates rely on that.
        /// </summary>
        private ConfigureUIManager _configureUI;

        public ObservableCollection<TagViewModel> TagsCollection { get; } = new ObservableCollection<TagViewModel>();

        internal MainWindowViewModel(IView view, string ioServiceId)
        {
            _view = view;
            // Any scheduler status other than Idle counts as busy; the IsBusy getter also reports
            // true while a commit is running.
            _view.TaskScheduler.TaskStatusChanged +=
                (sender, e) => IsBusy = ViewTaskStatus.Idle != e.TaskStatus;
            _ioServiceId = ioServiceId;
            RemoveWhenDone = false;
            VisibleRemotely = true;
            Paused = false;
            _name = Resources.MainWindow.Unnamed;
            ShowFiles = true;
            OverwriteFiles = false;
            // The predicate checks SelectedPrinter before touching _configureUI, which is null
            // only while no printer is selected; submitting also needs a processing type other
            // than None and a valid name.
            Execute = new RelayCommand(
                () => _view.Execute(SubmitJob),
                () => null != SelectedPrinter && !_configureUI.AnyUIActive
                    && JobProcessingType.None != SelectedJobProcessingType
                    && null == NameValidationError);

            // _submitTaskCancel is assigned before _submitTask, so it exists whenever Submitting
            // is true; once Cancel has been called the command disables itself.
            CancelExecute = new RelayCommand(
                () => CancelSubmitJob(),
                () => Submitting && !_submitTaskCancel.IsCancellationRequested);
            // Ties CancelExecute to notifications for Submitting, which SubmitJob and its
            // continuation raise by hand because the property is computed.
            ViewModelHelper.UpdateOnPropertyChanged(CancelExecute, this, nameof(Submitting));

            // The CanExecute predicate calls UpdateJobFromUI, so merely querying it can add the
            // pending Job to the selected queue and rewrite its name, files and flags; the action
            // passes PreSubmitJob's result, which also carries processor ids.
            ConfigureJob = new RelayCommand(
                () => _configureUI.ActivateJobUIAsync(PreSubmitJob()),
                () => null != _configureUI && _configureUI.CanActivateJobUI(UpdateJobFromUI()));
            ConfigureDriver = new RelayCommand(
                () => _configureUI.ActivateDriverUIAsync(),
                () => null != _configureUI && _configureUI.CanActivateDriverUI);
            ConfigureDevice = new RelayCommand(
                () => _configureUI.ActivateDeviceUIAsync(),
                () => null != _configureUI && _configureUI.CanActivateDeviceUI);

            Printers = new ObservableCollection<PrinterViewModel>();
            // Runs before any printer is selected, so it leaves an empty type list and None as the
            // selection.
            UpdateJobProcessingTypes();
            UpdateJobNameTags();

            BrowseForFiles = new RelayCommand(() =>
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = true,
                    Filter = Resources.MainWindow.AllFilesFilter
                };

                var dlgResult = openFileDialog.ShowDialog();

                // ShowDialog returns a nullable bool; only an explicit true replaces Files, and
                // the setter then refreshes the processing types and possibly the output
                // directory.
                if (dlgResult.HasValue && dlgResult.Value)
                {
                    Files = openFileDialog.FileNames;
                }
            });

            BrowseForOutputDirectory = new RelayCommand(() =>
            {
                // The browser starts at the current OutputDirectory; a cancelled dialog leaves it
                // unchanged.
                var folderBrowserDialog = new FolderBrowserDialog
                {
                    RootFolder = Environment.SpecialFolder.MyComputer,
                    SelectedPath = OutputDirectory,
                    ShowNewFolderButton = true,
                };

                var result = folderBrowserDialog.ShowDialog();
                if (DialogResult.OK == result)
                {
                    OutputDirectory = folderBrowserDialog.SelectedPath;
                }
            });

            ClearFiles = new RelayCommand(() =>
            {
                // OutputDirectory is kept, since the Files setter only fills it from a non-empty
                // list.
                Files = null;
            });
        }

        /// <summary>
        /// Must run after construction. Handlers are attached before the queue listing, so a queue
        /// added between the two still arrives through QueueAdded, and the Id checks on both paths
        /// keep it from appearing twice. The listing then selects initialQueueId; if no listed
        /// queue has that id, SelectedPrinter becomes null even if QueueAdded had already picked
        /// one.
        /// </summary>
        internal void Initialize(CancellationToken cancellationToken, Guid initialQueueId)
        {
            _printManager = new Manager();

            _printManager.QueueAdded += (sender, args) =>
              {
                  var queue = args.Queue;

                // We need to update the details of the passed queue because
                // it could've been added before we set
                // QueueCollection::IncludeDetails = true, resulting in
                // simpler information, which is insufficient.
                queue.Refresh();

                 // Printers is only changed inside _view.RunAsync callbacks. The first queue added
                 // to an empty list becomes the selection.
                 _view.RunAsync(() =>
                 {
                     if (!Printers.Any(i => i.SystemQueue.Id == queue.Id))
                     {
                         Printers.Add(new PrinterViewModel(queue));
                         if (1 == Printers.Count)
                         {
                             SelectedPrinter = Printers.First();
                         }
                     }
                 });
              };

            _printManager.QueueRemoved += (sender, args) =>
            {
                var queue = args.Queue;

                // Removes the first entry with the same Id; SelectedPrinter is left as it is.
                _view.RunAsync(() =>
                  {
                      for (var i = 0; i < Printers.Count; i++)
                      {
                          if (Printers[i].SystemQueue.Id == queue.Id)
                          {
                              Printers.RemoveAt(i);
                              break;
                          }
                      }
                  });
            };

            var queues = new QueueCollection(_printManager) { IncludeDetails = true };
            queues.Refresh();

            _view.RunAsync(() =>
            {
                foreach (var queue in queues)
                {
                    if (!Printers.Any(p => p.SystemQueue.Id == queue.Id))
                    {
                        Printers.Add(new PrinterViewModel(queue));
                    }
                }

                // Example: with queues A and B listed and initialQueueId equal to B's Id, B is
                // selected; with Guid.Empty or an unknown id the selection becomes null.
                SelectedPrinter = Printers.FirstOrDefault(p => p.SystemQueue.Id == initialQueueId);
            });
        }

        /// <summary>
        /// Cancels and disposes any running commit first, then disposes the IO hub and disconnects
        /// the manager, nulling both fields so a second call skips them.
        /// </summary>
        public override void Cleanup()
        {
            TaskHelper.CancelThenDispose(ref _submitTaskCancel, ref _submitTask);

            if (null != _jobIOHub)
            {
                _jobIOHub.Dispose();
                _jobIOHub = null;
            }

            if (null != _printManager)
            {
                _printManager.Disconnect();
                _printManager = null;
            }

            base.Cleanup();
        }

        public bool RemoveWhenDone { get; set; }

        public bool VisibleRemotely { get; set; }
        /// <summary>
        /// Remote visibility can be chosen for local queues, or for any queue when the job is only
        /// preprocessed.
        /// </summary>
        public bool VisibleRemotelyEnabled => IsLocalPrinter || JobProcessingType.Preprocess == SelectedJobProcessingType;

        public bool Paused { get; set; }

        /// <summary>
        /// Characters Windows forbids in file names; a job name containing any of them fails
        /// validation.
        /// </summary>
        private static readonly char[] _nameIllegalCharacters = new[] { '\\', '/', ':', '*', '?', '\"', '<', '>', '|' };

        /// <summary>
        /// Rebuilds the tags offered for the job name: the known tags, the printer tags, and the
        /// selected queue's build-processor tags when it has a driver. Each tag's command inserts
        /// the escaped name into Name at the index TagInsertionIndex returns, so the view must set
        /// that first.
        /// </summary>
        private void UpdateJobNameTags()
        {
            var insertTagCommand = new RelayCommandV3<object>(
                obj =>
                {
                    var insertionIndex = TagInsertionIndex();
                    Name = Name.Insert(insertionIndex, obj.ToString());
                });

            var tags = Tags.KnownTags.Concat(PrinterTagValueProvider.Tags);
            if ((null != SelectedPrinter) && (null != SelectedPrinter.SystemQueue.Driver))
            {
                tags = tags.Concat(Tags.GetBuildProcessorTags(SelectedPrinter.SystemQueue));
            }
            TagsCollection.Clear();
            TagsCollection.AddRange(tags.Select(t => new TagViewModel { Name = Tags.EscapeTag(t.Name), Description = t.Description, InsertTag = insertTagCommand }));
        }

        private string _name;
        /// <summary>
        /// Every assignment, even of the same value, raises PropertyChanged and runs validation
        /// again.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
                UpdateJobNameValidationError();
            }
        }

        private string _nameValidationError;
        /// <summary>
        /// Setting it re-queries Execute, whose predicate requires this to be null.
        /// </summary>
        public string NameValidationError
        {
            get => _nameValidationError;
            private set
            {
                _nameValidationError = value;
                RaisePropertyChanged(nameof(NameValidationError));
                Execute.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Null or empty names and names with any reserved character get an error message; anything
        /// else clears it. Example: "part?1" fails on '?'.
        /// </summary>
        private void UpdateJobNameValidationError()
        {
            if (string.IsNullOrEmpty(Name))
            {
                NameValidationError = Resources.MainWindow.JobNameCannotBeEmpty;
            }
            else if (Name.IndexOfAny(_nameIllegalCharacters) >= 0)
            {
                NameValidationError = Resources.MainWindow.JobNameLimitations;
            }
            else
            {
                NameValidationError = null;
            }
        }

        private String[] _files;
        public String[] Files
        {
            get => _files;
            // Processing types are recomputed because the suitable preprocessor depends on the
            // files. If no output directory is set yet, it defaults to the folder of the first
            // file, e.g. C:\jobs\a.stl gives C:\jobs; a later file change does not replace it.
            set
            {
                _files = value;
                RaisePropertyChanged(nameof(Files));
                UpdateJobProcessingTypes();
                Execute.RaiseCanExecuteChanged();
                if (string.IsNullOrEmpty(OutputDirectory) && null != _files && _files.Any())
                {
                    OutputDirectory = Path.GetDirectoryName(_files[0]);
                }
            }
        }

        public bool ShowFiles { get; set; }

        private string _outputDirectory;
        public String OutputDirectory
        {
            get => _outputDirectory;
            set
            {
                _outputDirectory = value;
                RaisePropertyChanged(nameof(OutputDirectory));
            }
        }

        private JobProcessingType _selectedJobProcessingType;

        public JobProcessingType SelectedJobProcessingType
        {
            get => _selectedJobProcessingType;
            // VisibleRemotelyEnabled and OverwriteFilesEnabled derive from this value, so their
            // notifications are raised here too.
            set
            {
                _selectedJobProcessingType = value;
                RaisePropertyChanged(nameof(SelectedJobProcessingType));
                RaisePropertyChanged(nameof(VisibleRemotelyEnabled));
                RaisePropertyChanged(nameof(OverwriteFilesEnabled));
            }
        }

        private List<JobProcessingType> _jobProcessingTypes;

        public List<JobProcessingType> JobProcessingTypes
        {
            get => _jobProcessingTypes;
            private set
            {
                _jobProcessingTypes = value;
                RaisePropertyChanged(nameof(JobProcessingTypes));
                RaisePropertyChanged(nameof(JobProcessingTypesEnabled));
            }
        }

        /// <summary>
        /// The choice is only offered when at least two types exist; the constructor's call to
        /// UpdateJobProcessingTypes sets the list before this can be read.
        /// </summary>
        public bool JobProcessingTypesEnabled => _jobProcessingTypes.Count > 1;

        /// <summary>
        /// Recomputes which of Preprocess and Print the selected queue allows, and picks one.
        /// Preprocess is offered when a preprocessor suits the queue and current files without
        /// needing a printer driver; Print is offered when the driver's entry for the device's
        /// model can upload or print. The preferred type is the current choice, or Print if that is
        /// None, overridden by a PreferredJobProcessingType property on the printer entry, or else
        /// on the driver. Example: types [Preprocess] with Print preferred selects Preprocess
        /// through FirstOrDefault.
        /// </summary>
        private void UpdateJobProcessingTypes()
        {
            if (null == SelectedPrinter || null == SelectedPrinter.SystemQueue.Driver)
            {
                SelectedJobProcessingType = JobProcessingType.None;
                JobProcessingTypes = new List<JobProcessingType>();
                return;
            }

            var types = new List<JobProcessingType>(2);

            var preferred = JobProcessingType.None == SelectedJobProcessingType ? JobProcessingType.Print : SelectedJobProcessingType;

            if (null != SelectedPrinter)
            {
                var bps = SelectedPrinter.SystemQueue;
                var preprocessor = ObjectLocator.TryFindSuitablePreprocessor(bps, Files ?? Enumerable.Empty<string>());
                if ((null != preprocessor) && !preprocessor.Flags.HasFlag(ProcessorFlags.IsPrinterDriverRequired))
                {
                    types.Add(JobProcessingType.Preprocess);
                }
            }

            if (null != SelectedPrinter)
            {
                var device = SelectedPrinter.SystemQueue.Device;
                // Device and driver are refreshed before the model id and the supported printers
                // are read.
                device.Refresh();
                var driver = SelectedPrinter.SystemQueue.Driver;
                driver.Refresh();
                var supportedPrinters = driver.GetSupportedPrinters();
                // First throws InvalidOperationException when the driver lists no printer with the
                // device's model id.
                var printer = supportedPrinters.First(p => p.ModelId == device.ModelId);
                if (printer.DriverCapabilities.CanUpload || printer.DriverCapabilities.CanPrint)
                {
                    types.Add(JobProcessingType.Print);
                }

                var preferredJobProcessingType = printer.Properties.FirstOrDefault(p => "PreferredJobProcessingType" == p.Name);
                if (null == preferredJobProcessingType)
                {
                    preferredJobProcessingType = driver.Properties.FirstOrDefault(p => "PreferredJobProcessingType" == p.Name);
                }

                if (null != preferredJobProcessingType)
                {
                    // On a failed parse TryParse sets preferred to the enum's default value, which
                    // then wins only if it is in the list.
                    Enum.TryParse(preferredJobProcessingType.Value.ToString(), out preferred);
                }
            }

            JobProcessingTypes = types;

            if (JobProcessingTypes.Contains(preferred))
            {
                SelectedJobProcessingType = preferred;
            }
            else
            {
                // An empty list yields the enum's default value.
                SelectedJobProcessingType = JobProcessingTypes.FirstOrDefault();
            }
        }

        public ObservableCollection<PrinterViewModel> Printers { get; private set; }

        private PrinterViewModel _selectedPrinter;

        /// <summary>
        /// Only a different instance triggers the update. A non-null printer gets a new
        /// ConfigureUIManager whose activation events re-query Execute and the matching configure
        /// command; null drops the manager and the pending Job. Processing types and tags are then
        /// recomputed, because both depend on the queue's driver.
        /// </summary>
        public PrinterViewModel SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                if (_selectedPrinter != value)
                {
                    _selectedPrinter = value;
                    if (null != _selectedPrinter)
                    {
                        _configureUI = new ConfigureUIManager(_selectedPrinter.SystemQueue);
                        _configureUI.DeviceUIActivation += c =>
                        {
                            Execute.RaiseCanExecuteChanged();
                            ConfigureDevice.RaiseCanExecuteChanged();
                        };
                        _configureUI.DriverUIActivation += c =>
                        {
                            Execute.RaiseCanExecuteChanged();
                            ConfigureDriver.RaiseCanExecuteChanged();
                        };
                        _configureUI.JobUIActivation += (c, e) =>
                        {
                            Execute.RaiseCanExecuteChanged();
                            ConfigureJob.RaiseCanExecuteChanged();
                        };

                        // When the old job belongs to another queue, or there is none, this
                        // disposes the old IO hub and adds a fresh job to the new queue.
                        UpdateJobFromUI();
                    }
                    else
                    {
                        _configureUI = null;
                        ResetJob();
                    }

                    UpdateJobProcessingTypes();
                    UpdateJobNameTags();

                    // Both are plain auto-properties, so their notifications are raised by hand
                    // below.
                    ConfigureDriverAvailable = null != _configureUI && _configureUI.DriverUIAvailable;
                    ConfigureDeviceAvailable = null != _configureUI && _configureUI.DeviceUIAvailable;
                    RaisePropertyChanged(nameof(ConfigureDriverAvailable));
                    RaisePropertyChanged(nameof(ConfigureDeviceAvailable));
                    RaisePropertyChanged(nameof(SelectedPrinter));
                    RaisePropertyChanged(nameof(IsLocalPrinter));
                    RaisePropertyChanged(nameof(VisibleRemotelyEnabled));
                    Execute.RaiseCanExecuteChanged();
                    ConfigureJob.RaiseCanExecuteChanged();
                    ConfigureDriver.RaiseCanExecuteChanged();
                    ConfigureDevice.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Treated as local when nothing is selected.
        /// </summary>
        public bool IsLocalPrinter => null == SelectedPrinter || !Utilities.IsRemoteQueue(SelectedPrinter.SystemQueue);

        public RelayCommand Execute { get; private set; }
        public RelayCommand CancelExecute { get; private set; }

        public RelayCommand BrowseForFiles { get; private set; }

        public RelayCommand BrowseForOutputDirectory { get; private set; }

        public RelayCommand ConfigureJob { get; private set; }

        public RelayCommand ConfigureDriver { get; private set; }

        public bool ConfigureDriverAvailable { get; private set; }

        public RelayCommand ConfigureDevice { get; private set; }

        public bool ConfigureDeviceAvailable { get; private set; }

        public event Action<Exception> Submitted;

        private Job _job;
        private JobIOHub _jobIOHub;
        private CancellationTokenSource _submitTaskCancel;
        private Task _submitTask;

        /// <summary>
        /// True from the moment SubmitJob stores the commit task until the continuation clears it.
        /// </summary>
        public bool Submitting => null != _submitTask && !_submitTask.IsCompleted;

        public bool IsBusy
        {
            get => _isBusy || Submitting;
            private set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string BusyReason
        {
            get { return _busyReason; }
            private set
            {
                _busyReason = value;
                RaisePropertyChanged(nameof(BusyReason));
            }
        }

        /// <summary>
        /// Synchronizes the pending Job with the form and returns it. While a commit runs, the
        /// in-flight job is returned untouched. A missing job, or one on a different queue, is
        /// replaced by a new job on the selected queue, with its own IO hub when an IO service id
        /// was given. The name is expanded twice, first with the known tags and then with the
        /// printer-name tag; because the stored name is the expanded text, a tagged Name differs
        /// from it on the next call and is re-expanded from the raw text.
        /// </summary>
        private Job UpdateJobFromUI()
        {
            if (Submitting)
            {
                return _job;
            }

            if (null == _job || SelectedPrinter.SystemQueue.Id != _job.Queue.Id)
            {
                if (null != _jobIOHub)
                {
                    _jobIOHub.Dispose();
                    _jobIOHub = null;
                }
                _job = SelectedPrinter.SystemQueue.AddJob(Name);
                if (!string.IsNullOrEmpty(_ioServiceId))
                {
                    _jobIOHub = new JobIOHub(_job, _ioServiceId);
                }
            }
            else if (_job.Name != Name)
            {
                _job.Name = Name;
            }

            _job.Name = Tags.ExpandTags(_job.Name);
            _job.Name = Tags.ExpandTags(_job.Name, new PrinterTagValueProvider { PrinterName = _selectedPrinter.Name });

            _job.Files = Files;
            // PurgeFilesWhenDone is always set; KeepWhenDone is the inverse of RemoveWhenDone;
            // VisibleRemotely and Overwrite need both the option and its Enabled flag. Example:
            // Preprocess with RemoveWhenDone false and the other options off gives PreprocessFiles
            // | PurgeFilesWhenDone | KeepWhenDone.
            _job.Flags = 0
                    | ((JobProcessingType.Preprocess == SelectedJobProcessingType) ? JobFlag.PreprocessFiles : 0)
                    | JobFlag.PurgeFilesWhenDone
                    | ((VisibleRemotely && VisibleRemotelyEnabled) ? JobFlag.VisibleRemotely : 0)
                    | (RemoveWhenDone ? 0 : JobFlag.KeepWhenDone)
                    | (OverwriteFiles && OverwriteFilesEnabled ? JobFlag.Overwrite : 0x0);
            // Only preprocessing jobs carry an output directory; SubmitJob later narrows it to a
            // per-job subfolder.
            if (_job.Flags.HasFlag(JobFlag.PreprocessFiles))
            {
                _job.OutputDirectory = OutputDirectory;
            }
            else
            {
                _job.OutputDirectory = null;
            }

            return _job;
        }

        /// <summary>
        /// Fills in processor ids only when the job has none, choosing a preprocessor for the queue
        /// and files; ids already present are kept.
        /// </summary>
        private Job PreSubmitJob()
        {
            var bpsJob = UpdateJobFromUI();

            if (null == bpsJob.ProcessorIds)
            {
                var queue = SelectedPrinter.SystemQueue;
                var processor = ObjectLocator.FindSuitablePreprocessor(queue, Files ?? Enumerable.Empty<string>());
                bpsJob.ProcessorIds = new[] { processor.Id };
            }

            return bpsJob;
        }

        /// <summary>
        /// Runs through _view.Execute. For preprocessing it requires OutputDirectory, turns the job
        /// name into a folder name and creates that subfolder; it then pauses the job if asked,
        /// starts telemetry and begins the commit with an unlimited timeout and a token from
        /// _submitTaskCancel.
        /// </summary>
        private void SubmitJob()
        {
            var bpsJob = PreSubmitJob();

            if (bpsJob.Flags.HasFlag(JobFlag.PreprocessFiles))
            {
                if (string.IsNullOrEmpty(OutputDirectory))
                    throw new InvalidOperationException(Resources.MainWindow.MissedOutputDirectory);
                // Drops characters invalid in paths or file names, e.g. "Part:1*" becomes "Part1".
                var name = new string(bpsJob.Name.Where(c => !Path.GetInvalidPathChars().Contains(c) && !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
                Directory.CreateDirectory(OutputDirectory);
                // With overwrite the job always uses that name under OutputDirectory, reusing the
                // folder if it exists; otherwise new names are generated until CreateOnce reports
                // that it made a new directory.
                if (OverwriteFiles)
                {
                    bpsJob.OutputDirectory = Path.Combine(OutputDirectory, name);
                    Directory.CreateDirectory(bpsJob.OutputDirectory);
                }
                else
                {
                    var generator = new UniqueNameGenerator();
                    // Not the best solution, we'd prefer to have a single
                    // "ensuring creation" operation, but there's a race here.
                    do
                    {
                        bpsJob.OutputDirectory = generator.MakeUnique(Path.Combine(OutputDirectory, name));
                    } while (DirectoryEx.CreateOnce(bpsJob.OutputDirectory) == CreateDirectoryResult.AlreadyExists);
                }
            }

            if (Paused)
            {
                bpsJob.Pause();
            }

            BusyReason = Localization.LOCALIZE("Submitting...");

            // Created here because it compares _job.Name with Name, which requires PreSubmitJob to
            // have run.
            var operationTelemetry = CreateOperationTelemetry();

            _submitTaskCancel = new CancellationTokenSource();
            _submitTask = bpsJob.CommitAsync(new CommitJobOptions { CancellationToken = _submitTaskCancel.Token, Timeout = TimeSpan.MaxValue });

            // FromCurrentSynchronizationContext throws InvalidOperationException when the calling
            // thread has no synchronization context; the continuation runs on that context, clears
            // _submitTask and reports the outcome. The job is dropped only after success, so it is
            // kept after a failure or cancellation.
            _submitTask.ContinueWith(task =>
            {
                _submitTask = null;
                RaisePropertyChanged(nameof(Submitting));
                RaisePropertyChanged(nameof(IsBusy));

                // Subscribers get null on success, OperationCanceledException on cancellation, or
                // the task's AggregateException on failure.
                var exception = task.IsCanceled ? new OperationCanceledException() : (Exception)task.Exception;
                Submitted(exception);
                FinalizeOperationTelemetry(operationTelemetry, task);

                if (null == exception)
                {
                    ResetJob();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Raised after _submitTask is stored, so bindings see Submitting and IsBusy turn true.
            RaisePropertyChanged(nameof(Submitting));
            RaisePropertyChanged(nameof(IsBusy));
        }

        public RelayCommand ClearFiles { get; private set; }

        /// <summary>
        /// Only requests cancellation; the commit task's continuation does the cleanup. Re-querying
        /// CancelExecute disables it, now that IsCancellationRequested is true.
        /// </summary>
        private void CancelSubmitJob()
        {
            BusyReason = Localization.LOCALIZE("Canceling...");
            _submitTaskCancel.Cancel();
            CancelExecute.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Disposes the job's IO hub and forgets the job, so the next UpdateJobFromUI creates a
        /// fresh one.
        /// </summary>
        private void ResetJob()
        {
            if (null != _jobIOHub)
            {
                _jobIOHub.Dispose();
                _jobIOHub = null;
            }

            _job = null;
        }

        /// <summary>
        /// Returns null when telemetry is off. The metrics record the file count and total byte
        /// size, whether tag expansion changed the name, and each option as 0 or 1; FileInfo.Length
        /// throws FileNotFoundException for a missing file.
        /// </summary>
        private IOperationTelemetryTracker CreateOperationTelemetry()
        {
            if (!_view.Telemetry.IsEnabled)
            {
                return null;
            }

            var result = _view.Telemetry.Tracker.TrackOperation(nameof(SubmitJob));

            result.Metrics.Add("FilesCount", null == Files ? 0 : Files.Count());
            result.Metrics.Add("FilesSize", null == Files ? 0 : Files.Select(f => new FileInfo(f).Length).Sum());
            result.Metrics.Add("IsNameTagUsed", _job.Name == Name ? 0 : 1);
            result.Metrics.Add("IsNetworkMachine", IsLocalPrinter ? 0 : 1);
            result.Metrics.Add("IsPaused", Paused ? 1 : 0);
            result.Metrics.Add("IsProcessOnly", JobProcessingType.Preprocess == SelectedJobProcessingType ? 1 : 0);
            result.Metrics.Add("IsVisibleRemotely", VisibleRemotely ? 1 : 0);
            result.Metrics.Add("OverwriteFiles", OverwriteFiles ? 1 : 0);
            result.Metrics.Add("RemoveWhenDone", RemoveWhenDone ? 1 : 0);

            return result;
        }

        /// <summary>
        /// Returns early when telemetry is off, which is also when CreateOperationTelemetry
        /// returned null. Faults and cancellations are reported as exceptions, the operation counts
        /// as a success only on RanToCompletion, and the tracker is disposed at the end.
        /// </summary>
        private void FinalizeOperationTelemetry(IOperationTelemetryTracker tracker, Task submitTask)
        {
            if (!_view.Telemetry.IsEnabled)
            {
                return;
            }

            if (submitTask.IsFaulted)
            {
                _view.Telemetry.Tracker.TrackException(submitTask.Exception);
            }
            else if (submitTask.IsCanceled)
            {
                _view.Telemetry.Tracker.TrackException(new OperationCanceledException());
            }

            tracker.Success = (submitTask.Status == TaskStatus.RanToCompletion);
            tracker.Dispose();
        }

        /// <summary>
        /// Set by the view; returns the index in Name where a tag is inserted, and must be set
        /// before a tag command runs.
        /// </summary>
        internal Func<int> TagInsertionIndex { get; set; }

        public bool OverwriteFiles { get; set; }

        /// <summary>
        /// Overwrite is offered when no printer is selected or when the job is only preprocessed.
        /// </summary>
        public bool OverwriteFilesEnabled => null == _selectedPrinter || _selectedJobProcessingType == JobProcessingType.Preprocess;

        public bool PrinterSelectionEnabled { get; set; }
    }
}
