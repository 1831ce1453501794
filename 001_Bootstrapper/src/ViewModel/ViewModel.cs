/*
 * View models behind the help and main windows. MainWindowBase holds the stage objects and
 * whichever one is current, plus an Exit command whose availability depends on the Installation
 * stage's cancel state. Installation carries progress and error text, phase flags, shortcut and
 * launch options, and commands: Proceed raises ProceedExecuted for whatever drives the install,
 * and InstalledCommands open a management tool or Control Panel afterwards. Setters raise change
 * notifications through ViewModelBase; the phase setters and Stage raise them for every property
 * and refresh command availability.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using Microsoft.Win32;
using Nordeno.BuildProcessor.Client;
using System.Windows.Interop;

namespace Bootstrapper.ViewModel
{
    /// <summary>
    /// Plain data with no change notification, so values must be set before binding, as Run does.
    /// </summary>
    public sealed class HelpWindow
    {
        public string Title { get; set; }
        public RelayCommand Close { get; set; }
    }

    public abstract class MainWindowBase : ViewModelBase
    {
        private ViewModelBase _currentStage;
        private string _exitTitle;

        /// <summary>
        /// Exit is disabled only while the current stage is the Installation object, it is
        /// canceling and it has not completed; Canceling true with Completed false disables it, and
        /// Completed true enables it again.
        /// </summary>
        protected MainWindowBase() => Exit = new RelayCommand(
            a => ExitExecuted?.Invoke(),
            a => Stage != Installation || (!Installation.Canceling || Installation.Completed));

        public string Title { get; set; }

        public string ExitTitle
        {
            get => _exitTitle;
            protected set
            {
                _exitTitle = value;
                RaisePropertyChanged(() => ExitTitle);
            }
        }

        /// <summary>
        /// Same field as Stage; Stage's setter raises notifications for all properties, so bindings
        /// to CurrentStage update too.
        /// </summary>
        public ViewModelBase CurrentStage => _currentStage;

        public Detection Detection { get; set; }

        public LicenseAgreement LicenseAgreement { get; set; }

        public Installation Installation { get; set; }

        public Maintenance Maintenance { get; set; }

        public ViewModelBase Stage
        {
            get => _currentStage;
            protected set
            {
                _currentStage = value;
                // Raises every property and calls CommandManager.InvalidateRequerySuggested, so
                // Exit's availability is rechecked when the stage changes.
                RaisePropertiesChanged();
            }
        }

        public ICommand Exit { get; private set; }

        public event Action ExitExecuted;

        public virtual void ExecutePostInstallationTasks()
        {

        }
    }

    public sealed class Detection : ViewModelBase
    {
        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }
    }

    public sealed class Installation : ViewModelBase
    {
        /// <summary>
        /// Filled by the constructor in a fixed order: first the command that opens the management
        /// tool, then the one that opens Control Panel.
        /// </summary>
        private readonly ICollection<ICommand> _installedCommands = new List<ICommand>();
        private readonly ObservableCollectionAndItems<Package> _packages = new ObservableCollectionAndItems<Package>();
        private bool _proceeding;
        private bool _completed;
        private bool _configuring;
        private bool _installed;
        private int _progress;
        private string _progressMessage;
        private string _errorMessage;
        private string _description;
        private readonly ICollection<ICommand> _descriptionCommands = new List<ICommand>();

        public Installation()
        {
            // Proceeding is set before the event fires, so CanExecute already returns false while
            // handlers run; after Completed is set it stays false because Completed is then true.
            Proceed = new RelayCommand(a =>
            {
                Proceeding = true;
                ProceedExecuted?.Invoke();
            }, a => !Proceeding && !Completed);

            InstalledCommands.Add(new RelayCommand(a =>
            {
                // On Windows Vista or later the tool is opened as a Control Panel item via
                // control.exe /name; on earlier versions its install directory is read from the
                // 32-bit registry view of HKEY_LOCAL_MACHINE and the first executable whose name
                // contains Manager is started.
                if (IsWindowsVistaOrLater)
                {
                    ProcessLauncher.LaunchProcess(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "control.exe"), "/name Nordeno.BuildProcessor.Manager", ProcessLaunchOptions.None);
                }
                else
                {
                    using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (var system = key.OpenSubKey("Software\\Nordeno\\BuildProcessorSystem"))
                    {
                        // A missing key, missing directory or no matching executable leaves the
                        // command doing nothing.
                        if (system != null)
                        {
                            var directory = (string)system.GetValue("InstallationDirectory");
                            if (Directory.Exists(directory))
                            {
                                var exe = Directory.EnumerateFiles(directory, "*Manager*.exe");
                                if (exe.Any())
                                {
                                    ProcessLauncher.LaunchProcess(exe.First(), null, ProcessLaunchOptions.None);
                                }
                            }
                        }
                    }
                }
            }));
            InstalledCommands.Add(new RelayCommand(a =>
            {
                ProcessLauncher.LaunchProcess(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "control.exe"), null, ProcessLaunchOptions.None);
            }));
        }

        /// <summary>
        /// An ObservableCollectionAndItems, so a change to any package property is also reported as
        /// a Replace of that package.
        /// </summary>
        public ObservableCollectionAndItems<Package> Packages => this._packages;

        public int Progress
        {
            get => this._progress;
            set
            {
                this._progress = value;
                this.RaisePropertyChanged(() => this.Progress);
            }
        }

        public string ProgressMessage
        {
            get => this._progressMessage;
            set
            {
                this._progressMessage = value;
                this.RaisePropertyChanged(() => this.ProgressMessage);
            }
        }

        public string Description
        {
            get => this._description;
            set
            {
                this._description = value;
                this.RaisePropertyChanged(() => this.Description);
            }
        }

        public ICollection<ICommand> DescriptionCommands => _descriptionCommands;

        public string ErrorMessage
        {
            get => this._errorMessage;
            set
            {
                this._errorMessage = value;
                this.RaisePropertyChanged(() => this.ErrorMessage);
            }
        }

        public ICommand Proceed { get; private set; }

        public event Action ProceedExecuted;

        /// <summary>
        /// Only visible inside this assembly, where MainWindowBase's Exit predicate reads it; it is
        /// not one of the phase flags reset by Proceeding or Completed.
        /// </summary>
        internal bool Canceling
        {
            get => this._canceling;
            set
            {
                _canceling = value;
                RaisePropertyChanged(() => Canceling);
            }
        }

        public bool Proceeding
        {
            get => this._proceeding;
            // Setting true also clears Configuring directly on its field; RaisePropertiesChanged
            // then notifies for Configuring too, so bindings see both changes.
            private set
            {
                this._proceeding = value;

                if (value) this._configuring = false;

                this.RaisePropertiesChanged();
            }
        }

        public bool Completed
        {
            get => this._completed;
            set
            {
                // Completing clears Proceeding through its field, so Proceeding's setter and its
                // Configuring reset do not run; together with Proceed's predicate this keeps
                // Proceed disabled after completion.
                this._completed = value;

                if (value) this._proceeding = false;

                this.RaisePropertiesChanged();
            }
        }

        public bool Configuring
        {
            get => this._configuring;
            set
            {
                this._configuring = value;
                this.RaisePropertiesChanged();
            }
        }

        public bool Installed
        {
            get => this._installed;
            set
            {
                this._installed = value;
                this.RaisePropertiesChanged();
            }
        }

        public ICollection<ICommand> InstalledCommands => this._installedCommands;

        /// <summary>
        /// Major version 6 is Vista; 5.x versions such as XP take the registry fallback.
        /// </summary>
        private static bool IsWindowsVistaOrLater => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;

        private bool _createDesktopShortcut;
        /// <summary>
        /// Each shortcut option has a paired Enabled flag, and each of these setters raises only
        /// its own notification.
        /// </summary>
        public bool CreateDesktopShortcut
        {
            get => _createDesktopShortcut;
            set
            {
                _createDesktopShortcut = value;
                RaisePropertyChanged(() => CreateDesktopShortcut);
            }
        }

        private bool _createDesktopShortcutEnabled;
        public bool CreateDesktopShortcutEnabled
        {
            get => _createDesktopShortcutEnabled;
            set
            {
                _createDesktopShortcutEnabled = value;
                RaisePropertyChanged(() => CreateDesktopShortcutEnabled);
            }
        }

        private bool _createProgramMenuEntry;
        public bool CreateProgramMenuEntry
        {
            get => _createProgramMenuEntry;
            set
            {
                _createProgramMenuEntry = value;
                RaisePropertyChanged(() => CreateProgramMenuEntry);
            }
        }

        private bool _createProgramMenuEntryEnabled;
        public bool CreateProgramMenuEntryEnabled
        {
            get => _createProgramMenuEntryEnabled;
            set
            {
                _createProgramMenuEntryEnabled = value;
                RaisePropertyChanged(() => CreateProgramMenuEntryEnabled);
            }
        }

        private bool _createStartMenuEntry;
        public bool CreateStartMenuEntry
        {
            get => _createStartMenuEntry;
            set
            {
                _createStartMenuEntry = value;
                RaisePropertyChanged(() => CreateStartMenuEntry);
            }
        }

        private bool _createStartMenuEntryEnabled;
        public bool CreateStartMenuEntryEnabled
        {
            get => _createStartMenuEntryEnabled;
            set
            {
                _createStartMenuEntryEnabled = value;
                RaisePropertyChanged(() => CreateStartMenuEntryEnabled);
            }
        }

        /// <summary>
        /// These auto-properties raise no notification of their own; a change only reaches bindings
        /// when another Installation setter calls RaisePropertiesChanged.
        /// </summary>
        public bool LaunchApplicationEnabled { get; set; }
        public string LaunchApplicationName { get; set; }
        public bool LaunchApplication { get; set; }
        public bool LaunchApplicationEnabled2 { get; set; }

        public string LaunchApplicationName2 { get; set; }
        public bool LaunchApplication2 { get; set; }
        private bool _canceling;
    }
}
