using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// Play bootstrapper director: orchestrates actions required to perform bundle installation, repair or removal.
    /// </summary>
    internal sealed class Director
    {
        private readonly BootstrapperApplication _application;
        private readonly BootstrapperAppData _applicationData;

        /// <summary>
        /// Null means the CRT check has not run yet; the result is cached after the first check.
        /// </summary>
        private bool? _universalCrtInstalled;
        /// <summary>
        /// Null means RebootRequired has not been raised yet; otherwise it holds the answer.
        /// RebootRequested reports only whether the question was asked.
        /// </summary>
        private bool? _rebootRequired;

        /// <summary>
        /// Starts as the success HRESULT, so Success stays true until a failing code is captured.
        /// </summary>
        private int _status = WinApi.HRESULT_FROM_WIN32(0);

        /// <summary>
        /// Set after the first probe of the original bundle location, so that probe is never
        /// repeated.
        /// </summary>
        private bool _originalSourceProbed;

        /// <summary>
        /// Only read when resuming after a reboot. While set, planning is limited to the package
        /// that forced the restart.
        /// </summary>
        private string _forcedRestartPackage;

        private List<BootstrapperAppData.Package> _createDesktopShortcutForPackages;
        private List<BootstrapperAppData.Package> _createProgramMenuEntryForPackages;
        private List<BootstrapperAppData.Package> _createStartMenuEntryForPackages;

        /// <summary>
        /// Creates bootstrapper director.
        /// </summary>
        /// <param name="application">WiX bootstrapper application.</param>
        /// <param name="applicationData">Bundle application data.</param>
        public Director(BootstrapperApplication application, BootstrapperAppData applicationData)
        {
            _application = application;
            _applicationData = applicationData;

            // The forced-restart package is only relevant when this run resumes a reboot.
            if (_application.Command.Resume == ResumeType.Reboot)
            {
                WixHelper.TryGetStringVariable(_application.Engine, "WixBundleForcedRestartPackage", out _forcedRestartPackage);
            }

            _application.DetectPackageComplete += (sender, e) =>
            {
            };

            _application.DetectComplete += (sender, e) =>
            {
                // SetHResult ignores success codes, so only a failure changes Status.
                SetHResult(e.Status);
            };

            _application.ResolveSource += (sender, e) =>
            {
                LogTrace("DownloadSource={0}, LocalSource={1}, PackageOrContainerId={2}, PayloadId={3}, Result={4}",
                    e.DownloadSource ?? "<n/a>", e.LocalSource, e.PackageOrContainerId ?? "<n/a>", e.PayloadId ?? "<n/a>", e.Result);

                // When a download source is known, the engine downloads the payload itself.
                if (!string.IsNullOrEmpty(e.DownloadSource))
                {
                    e.Result = Result.Download;
                }
                else
                {
                    if (e.PackageOrContainerId == "WixAttachedContainer" && !_originalSourceProbed)
                    {
                        // One time probe for original source container in case it was removed from original installation source

                        LogInfo("User={0}\\{1}, Interactive={2}, Session={3}, Logical drives={4}",
                            Environment.UserDomainName, Environment.UserName, Environment.UserInteractive,
                            Process.GetCurrentProcess().SessionId, string.Join(" ", Environment.GetLogicalDrives()));

                        var source = WixHelper.GetStringVariable(_application.Engine, "WixBundleOriginalSource");

                        // Points the engine at the location the bundle was originally started
                        // from, then asks it to retry resolving the source.
                        _application.Engine.SetLocalSource(e.PackageOrContainerId, e.PayloadId, source);
                        // Marked before returning Retry, so a second failure for the attached
                        // container goes to the SourceRequested branch instead.
                        _originalSourceProbed = true;

                        // Bootstrapper will repeat this stage with updated local source
                        e.Result = Result.Retry;
                    }
                    else if (SourceRequested != null)
                    {
                        // Generic application specific source probe

                        var path = SourceRequested(e.LocalSource);
                        // The handler may return null or a missing path; File.Exists is false for
                        // both, and the source request is cancelled.
                        if (File.Exists(path))
                        {
                            _application.Engine.SetLocalSource(e.PackageOrContainerId, e.PayloadId, path);
                            e.Result = Result.Retry;
                        }
                        else
                        {
                            e.Result = Result.Cancel;
                        }
                    }
                }
            };

            _application.Error += (sender, e) =>
            {
                LogError("ErrorCode={0}, ErrorType={1}, PackageId={2}, UIHint={3}, Result={4}: {5}",
                    e.ErrorCode, e.ErrorType, e.PackageId ?? "<n/a>", e.UIHint, e.Result, e.ErrorMessage);
                if (e.Data != null)
                {
                    for (var i = 0; i < e.Data.Count; ++i)
                    {
                        LogInfo("Data[{0}]={1}", i, e.Data[i] ?? "<null>");
                    }
                }

                // In embedded mode the error is forwarded to the parent process. If forwarding
                // fails, the result is forced to Error so the failure is not lost.
                if (_application.Command.Display == Display.Embedded)
                {
                    var sendResult = _application.Engine.SendEmbeddedError(e.ErrorCode, e.ErrorMessage, e.UIHint);
                    if (!WinApi.SUCCEEDED(sendResult))
                    {
                        e.Result = Result.Error;
                        LogError("SendEmbeddedError(...) returned {0}", sendResult);
                    }
                }
            };

            _application.PlanPackageBegin += (sender, e) =>
            {
                // Packages listed in DoNotRepair are skipped instead of repaired.
                if (e.State == RequestState.Repair && PackagesExcludedFromRepair != null && PackagesExcludedFromRepair.Contains(e.PackageId))
                {
                    e.State = RequestState.None;
                }

                // On reboot resume, every package before the one that forced the restart is set to
                // None. Once that package is reached the field is cleared, and the packages after
                // it plan normally. A repair request on that package is reduced to Present.
                if (!string.IsNullOrEmpty(_forcedRestartPackage))
                {
                    if (_forcedRestartPackage == e.PackageId)
                    {
                        if (e.State == RequestState.Repair)
                        {
                            e.State = RequestState.Present;
                        }

                        _forcedRestartPackage = null;
                    }
                    else
                    {
                        e.State = RequestState.None;
                    }
                }
            };

            _application.PlanPackageComplete += (sender, e) =>
            {
                SetHResult(e.Status);

                // Keeps in the shortcut lists only packages that are absent and requested Present,
                // that is, packages about to be installed.
                if (e.State == PackageState.Present || e.Requested != RequestState.Present)
                {
                    _createDesktopShortcutForPackages.RemoveAll(p => p.Id == e.PackageId);
                    _createProgramMenuEntryForPackages.RemoveAll(p => p.Id == e.PackageId);
                    _createStartMenuEntryForPackages.RemoveAll(p => p.Id == e.PackageId);
                }
            };

            _application.PlanComplete += (sender, e) =>
            {
                SetHResult(e.Status);

                // Expected MSI behavior
                if (CreateDesktopShortcut && !_createDesktopShortcutForPackages.Any())
                {
                    LogInfo("Disabled Desktop shortcuts creation because none of relevant packages is going to be installed.");
                    CreateDesktopShortcut = false;
                }

                if (CreateProgramMenuEntry && !_createProgramMenuEntryForPackages.Any())
                {
                    LogInfo("Disabled Program Menu entries creation because none of relevant packages is going to be installed.");
                    CreateProgramMenuEntry = false;
                }

                if (CreateStartMenuEntry && !_createStartMenuEntryForPackages.Any())
                {
                    LogInfo("Disabled Start Menu entries creation because none of relevant packages is going to be installed.");
                    CreateStartMenuEntry = false;
                }
            };

            _application.ExecutePackageComplete += (sender, e) =>
            {
                SetHResult(e.Status);

                // The reboot question is asked at most once; Restart is only returned when a
                // handler agreed.
                if (e.Restart != ApplyRestart.None)
                {
                    if (RaiseRebootRequired())
                    {
                        e.Result = Result.Restart;
                    }
                }
            };

            _application.ApplyComplete += (sender, e) =>
            {
                SetHResult(e.Status);

                if (e.Restart != ApplyRestart.None)
                {
                    if (RaiseRebootRequired())
                    {
                        e.Result = Result.Restart;
                    }
                }
            };

            _application.Shutdown += (sender, e) =>
            {
                // Restart at shutdown only when a RebootRequired handler answered true, not merely
                // when it was asked.
                if (_rebootRequired == true)
                {
                    e.Result = Result.Restart;
                }
            };

            _application.ExecuteProgress += (sender, e) =>
            {
                if (_application.Command.Display == Display.Embedded)
                {
                    _application.Engine.SendEmbeddedProgress(e.ProgressPercentage, e.OverallPercentage);
                }
            };

            // Defined before processing, so variable values expanded with FormatString in
            // ProcessVariables can refer to PayloadFolder.
            DefineVariables();
            ProcessVariables();
        }

        #region Public method, properties and events

        /// <summary>
        /// WiX bootstrapper application instance.
        /// </summary>
        public BootstrapperApplication Application
        {
            get { return _application; }
        }

        /// <summary>
        /// Bundle application data.
        /// </summary>
        public BootstrapperAppData ApplicationData
        {
            get { return _applicationData; }
        }

        /// <summary>
        /// Captures the last installation error using System Error Code.
        /// </summary>
        /// <param name="errorCode">System Error Code.</param>
        public void SetWindowsError(int errorCode)
        {
            SetHResult(WinApi.HRESULT_FROM_WIN32(errorCode));
        }

        /// <summary>
        /// Captures the last installation error using HRESULT.
        /// </summary>
        /// <param name="hResult">Last played bundle installation HRESULT.</param>
        public void SetHResult(int hResult)
        {
            // Success codes never overwrite a captured failure, so Status holds the last failing
            // HRESULT.
            if (!WinApi.SUCCEEDED(hResult))
            {
                _status = hResult;

                // The reboot-required code is stored as the status, so Success turns false, but
                // ErrorOccurred is not raised for it.
                if (hResult != WinApi.HRESULT_FROM_WIN32(WinApi.ERROR_SUCCESS_REBOOT_REQUIRED))
                {
                    RaiseErrorOccurred();
                }
            }
        }

        /// <summary>
        /// Last installation error HRESULT.
        /// </summary>
        public int Status { get { return _status; } }

        /// <summary>
        /// Raised when failure to apply application result to the bundle is captured.
        /// </summary>
        public event Action ErrorOccurred;

        private void RaiseErrorOccurred()
        {
            // Copies the delegate so an unsubscribe between the check and the call cannot leave a
            // null to invoke.
            var local = ErrorOccurred;
            if (local != null)
            {
                local();
            }
        }

        /// <summary>
        /// Short error description (if any) for the last installation error.
        /// </summary>
        public string StatusMessage
        {
            // Uses the system message text for the stored code.
            get { return new Win32Exception(_status).Message; }
        }
        
        /// <summary>
        /// Indicates whether result returned from the bundle installation engine is successful.
        /// </summary>
        public bool Success
        {
            get { return WinApi.SUCCEEDED(_status); }
        }

        /// <summary>
        /// Raised when bundle needs reboot of the system to apply application result.
        /// </summary>
        public event Func<bool> RebootRequired;

        private bool RaiseRebootRequired()
        {
            // Without subscribers the answer is false. Either way the answer is cached, so later
            // packages get the same decision.
            if (_rebootRequired == null)
            {
                var local = RebootRequired;
                _rebootRequired = local == null ? false : local();
            }

            return _rebootRequired.Value;
        }

        /// <summary>
        /// Indicates whether reboot of the system has to be performed to apply application result.
        /// </summary>
        public bool RebootRequested
        {
            get { return _rebootRequired != null; }
        }

        /// <summary>
        /// Indicates whether bundle is already installed.
        /// </summary>
        public bool BundleInstalled
        {
            get { return _application.Engine.NumericVariables["WixBundleInstalled"] != 0L; }
        }

        /// <summary>
        /// Raised when probing the source path. Returns the path of the file discoverable in the probing path.
        /// </summary>
        public event Func<string, string> SourceRequested;

        /// <summary>
        /// Converts requested launch action to the action required to affect the bundle.
        /// </summary>
        public LaunchAction GetPlanAction()
        {
            // Uninstall, Modify and Repair require an installed bundle. Install on an installed
            // bundle becomes Modify. Every failing path records an error and returns Unknown.
            switch (_application.Command.Action)
            {
                // uninstall
                case LaunchAction.Uninstall:
                // modify
                case LaunchAction.Modify:
                // repair
                case LaunchAction.Repair:
                    if (!BundleInstalled)
                    {
                        SetWindowsError(1614);
                        break;
                    }

                    return _application.Command.Action;

                // install
                case LaunchAction.Install:
                    return BundleInstalled ? LaunchAction.Modify : LaunchAction.Install;

                // invalid action
                default:
                    SetWindowsError(WinApi.ERROR_INSTALL_FAILURE);
                    break;
            }

            return LaunchAction.Unknown;
        }

        #endregion

        #region Private methods

        private static string AppendDirectorySeparator(string path)
        {
            // Null or empty paths are returned unchanged.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (path.LastOrDefault() == Path.DirectorySeparatorChar || path.LastOrDefault() == Path.AltDirectorySeparatorChar)
            {
                return path;
            }

            // For example "C:\app" becomes "C:\app\"; a path already ending in either separator is
            // left as is.
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// GetCallingAssembly depends on the calling frame. Inlining this method would change which
        /// frame counts as the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetThisAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }

        /// <summary>
        /// Defines predefined variables.
        /// </summary>
        private void DefineVariables()
        {
            _application.Engine.StringVariables["PayloadFolder"] = AppendDirectorySeparator(GetThisAssemblyDirectory());
        }

        /// <summary>
        /// Processes well-known bootstrapper variables.
        /// </summary>
        private void ProcessVariables()
        {
            if (_application.Engine.StringVariables.Contains("DoNotRepair"))
            {
                // Raw value, not expanded with FormatString. Split keeps empty entries, so "A;;B"
                // yields "A", "", "B".
                PackagesExcludedFromRepair = _application.Engine.StringVariables["DoNotRepair"].Split(';');
            }

            ProcessShortcutVariables();
            ProcessLaunchVariables();

            ProcessBuildProcessorSystemVariables();
        }

        private List<BootstrapperAppData.Package> GetPackagesFromIdentifierList(string list)
        {
            // Empty entries are skipped, so "A;;B;" gives two packages and an empty string gives
            // an empty list.
            return (from id in list.Split(';')
                    where !string.IsNullOrEmpty(id)
                    select _applicationData.GetPackageById(id)).ToList();
        }

        /// <summary>
        /// Processes variables relevant to shortcuts creation.
        /// </summary>
        private void ProcessShortcutVariables()
        {
            // native variables

            CreateDesktopShortcut = TryGetStringVariable("CreateDesktopShortcut") == "1";
            // Only the exact value "1" enables an option; a missing variable gives false.
            CreateProgramMenuEntry = TryGetStringVariable("CreateProgramMenuEntry") == "1";
            CreateStartMenuEntry = TryGetStringVariable("CreateStartMenuEntry") == "1";

            // A missing variable becomes an empty string. The lists are therefore never null,
            // which the plan handlers' RemoveAll and Any calls require.
            _createDesktopShortcutForPackages = GetPackagesFromIdentifierList(TryGetStringVariable("CreateDesktopShortcutForPackages") ?? string.Empty);
            _createProgramMenuEntryForPackages = GetPackagesFromIdentifierList(TryGetStringVariable("CreateProgramMenuEntryForPackages") ?? string.Empty);
            _createStartMenuEntryForPackages = GetPackagesFromIdentifierList(TryGetStringVariable("CreateStartMenuEntryForPackages") ?? string.Empty);
        }

        /// <summary>
        /// Processes variables relevant to post-installation launch.
        /// </summary>
        private void ProcessLaunchVariables()
        {
            // native variables

            LaunchApplicationName = TryGetStringVariable("LaunchApplicationName");
            LaunchApplicationTargetPath = TryGetStringVariable("LaunchApplicationTargetPath");
            LaunchApplicationArguments = TryGetStringVariable("LaunchApplicationArguments");

            // As with the shortcut flags, only "1" turns waiting on.
            LaunchApplicationAndWait  = TryGetStringVariable("LaunchApplicationAndWait") == "1";

            LaunchApplicationName2 = TryGetStringVariable("LaunchApplicationName2");
            LaunchApplicationTargetPath2 = TryGetStringVariable("LaunchApplicationTargetPath2");
            LaunchApplicationArguments2 = TryGetStringVariable("LaunchApplicationArguments2");

            LaunchApplicationAndWait2 = TryGetStringVariable("LaunchApplicationAndWait2") == "1";
        }

        private void ProcessBuildProcessorSystemVariables()
        {
            DriverIds = GetDriverIdsFromList(TryGetStringVariable("DriverId"));
        }

        private static IEnumerable<Guid> GetDriverIdsFromList(string list)
        {
            // Null means no driver is affected and an empty sequence means every driver is, so
            // these two results must stay distinct.
            if (string.IsNullOrEmpty(list))
            {
                // not a driver
                return null;
            }

            if (list == "*")
            {
                // any driver
                return Enumerable.Empty<Guid>();
            }

            // Guid.Parse throws FormatException for a malformed entry. Empty entries between
            // separators are skipped.
            return (from id in list.Split(';')
                    where !string.IsNullOrEmpty(id)
                    select Guid.Parse(id)).ToArray();
        }

        /// <summary>
        /// Identifiers of Build Processor drivers that have to be affected by this bundle.<br />
        /// No drivers are affected if <see langword="null"/>.<br />
        /// All drivers are affected if empty.
        /// </summary>
        public IEnumerable<Guid> DriverIds { get; private set; }

        /// <summary>
        /// Returns string bundle variable value resolved by the bootstrapper engine.
        /// </summary>
        /// <param name="name">Name of the bundle variable.</param>
        /// <returns>Variable value if defined or <see langword="null"/> otherwise.</returns>
        [Obsolete("use a suitable method from WixHelper unless variable will be replaced by a WIX extension")]
        private string TryGetStringVariable(string name)
        {
            // FormatString expands variable references inside the stored value. Undefined
            // variables give null rather than an empty string.
            return _application.Engine.StringVariables.Contains(name)
                       ? _application.Engine.FormatString(_application.Engine.StringVariables[name])
                       : null;
        }

        private static Version ToWixFriendlyVersion(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision));
        }
            
        #endregion
        #region Public configuration members
        /// <summary>
        /// Product identifiers of the packages that has be excluded from any repair.
        /// </summary>
        public IEnumerable<string> PackagesExcludedFromRepair { get; set; }

        /// <summary>
        /// Sets current language for bundle engine and all the Play classes.
        /// </summary>
        /// <param name="culture">Culture info.</param>
        public void ActivateLanguage(CultureInfo culture)
        {
            Localization.ActivateLanguage(culture);

            // Exposes the culture name, e.g. "en-US", to the bundle as UserLanguage.
            _application.Engine.StringVariables["UserLanguage"] = culture.Name;
        }
            
        #endregion

        /// <summary>
        /// Checks whether universal CRT of compatible version is installed in the system.
        /// </summary>
        /// <remarks>
        /// Detects the universal CRT in the system folder starting from version 10.0.10240.16384.
        /// </remarks>
        /// <returns><see langword="true" /> if universal CRT is detected.</returns>
        private bool DetectedUniversalCrtInstalled()
        {
            var dllPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "ucrtbase.dll");
            FileVersionInfo info;

            try
            {
                info = FileVersionInfo.GetVersionInfo(dllPath);
            }
            catch (FileNotFoundException e)
            {
                LogError(e.ToString());
                return false;
            }

            // Built from the numeric file parts rather than the FileVersion string, so the
            // comparison does not depend on text formatting. For example, 10.0.10240.0 is below
            // the minimum 10.0.10240.16384.
            var dllVersion = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            var minimumVersion = new Version("10.0.10240.16384");

            var result = dllVersion >= minimumVersion;

            // A version that is too old is logged at Error level; an acceptable version is logged
            // at Standard level.
            Log(result ? LogLevel.Standard : LogLevel.Error, "\"{0}\" has version {1} and minimum required one is {2}", dllPath, info.FileVersion, minimumVersion);

            return result;
        }

        /// <summary>
        /// Checks whether universal CRT of compatible version is installed in the system.
        /// </summary>
        /// <remarks>
        /// <see cref="DetectedUniversalCrtInstalled"/>
        /// </remarks>
        /// <returns><see langword="true" /> if universal CRT is detected.</returns>
        public bool UniversalCrtInstalled
        {
            get
            {
                // Detection touches the file system, so it runs once and the result is reused.
                if (_universalCrtInstalled == null)
                {
                    _universalCrtInstalled = DetectedUniversalCrtInstalled();
                }

                return _universalCrtInstalled.Value;
            }
        }

        #region Launch actions

        /// <summary>
        /// Indicates whether the bundle has to create desktop shortcuts.
        /// </summary>
        public bool CreateDesktopShortcut { get; private set; }

        /// <summary>
        /// Indicates whether the bundle has to create Program Menu records.
        /// </summary>
        public bool CreateProgramMenuEntry { get; private set; }

        /// <summary>
        /// Indicates whether the bundle has to create Start Menu shortcuts.
        /// </summary>
        public bool CreateStartMenuEntry { get; private set; }

        /// <summary>
        /// Native application title to create shortcut for.
        /// </summary>
        public string LaunchApplicationName { get; private set; }

        /// <summary>
        /// Native application path.
        /// </summary>
        public string LaunchApplicationTargetPath { get; private set; }
            
        /// <summary>
        /// Native application arguments.
        /// </summary>
        public string LaunchApplicationArguments { get; private set; }
                                   
        /// <summary>
        /// <see langword="true" /> if the bundle should block installation activity until launched application exits.
        /// </summary>
        public bool LaunchApplicationAndWait { get; private set; }
            
        /// <summary>
        /// Secondary native application title to create shortcut for.
        /// </summary>
        public string LaunchApplicationName2 { get; private set; }

        /// <summary>
        /// Native application path.
        /// </summary>
        public string LaunchApplicationTargetPath2 { get; private set; }
            
        /// <summary>
        /// Native application arguments.
        /// </summary>
        public string LaunchApplicationArguments2 { get; private set; }
                                   
        /// <summary>
        /// <see langword="true" /> if the bundle should block installation activity until launched application exits.
        /// </summary>
        public bool LaunchApplicationAndWait2 { get; private set; }

        #endregion
            
        #region Logger

        private void Log(LogLevel level, string message)
        {
            // Written without formatting, so braces in the message, as in exception text, need no
            // escaping.
            Application.Engine.Log(level, message);
        }

        private void Log(LogLevel level, string message, params object[] args)
        {
            // Invariant culture keeps log text independent of the language activated for the UI.
            Application.Engine.Log(level, string.Format(CultureInfo.InvariantCulture, message, args));
        }

        /// <summary>
        /// Writes the error message to the bootstrapper log.
        /// </summary>
        /// <param name="message">Message to write.</param>
        public void LogError(string message)
        {
            Log(LogLevel.Error, message);
        }

        /// <summary>
        /// Formats and writes the error message to the bootstrapper log.
        /// </summary>
        /// <param name="message">
        /// A composite format string.
        /// </param>
        /// <param name="args">
        /// An object array that contains zero or more objects to format.
        /// </param>
        public void LogError(string message, params object[] args)
        {
            Log(LogLevel.Error, message, args);
        }
        /// <summary>
        /// Writes the information message to the bootstrapper log.
        /// </summary>
        /// <param name="message">Message to write.</param>
        public void LogInfo(string message)
        {
            Log(LogLevel.Standard, message);
        }

        /// <summary>
        /// Formats and writes the information message to the bootstrapper log.
        /// </summary>
        /// <param name="message">
        /// A composite format string.
        /// </param>
        /// <param name="args">
        /// An object array that contains zero or more objects to format.
        /// </param>
        public void LogInfo(string message, params object[] args)
        {
            Log(LogLevel.Standard, message, args);
        }
        /// <summary>
        /// Writes the trace message to the bootstrapper log.
        /// </summary>
        /// <param name="message">Message to write.</param>
        public void LogTrace(string message)
        {
            Log(LogLevel.Verbose, message);
        }

        /// <summary>
        /// Formats and writes the trace message to the bootstrapper log.
        /// </summary>
        /// <param name="message">
        /// A composite format string.
        /// </param>
        /// <param name="args">
        /// An object array that contains zero or more objects to format.
        /// </param>
        public void LogTrace(string message, params object[] args)
        {
            Log(LogLevel.Verbose, message, args);
        }
        #endregion
    }
}
