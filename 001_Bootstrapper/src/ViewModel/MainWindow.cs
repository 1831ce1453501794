/*
 * Drives the installer window through its stages by reacting to bootstrapper engine events.
 * Detection picks the first interactive stage, and the user's choices on the license, maintenance
 * and installation stages plan and then apply a launch action, with progress and outcome shown on
 * the Installation stage. Engine callbacks are moved onto the UI thread before they touch
 * view-model state, and progress callbacks answer the engine with Cancel once
 * Installation.Canceling is set. Before apply, queues that depend on the director's driver ids may
 * be paused and the user asked about running jobs; the queues paused are remembered and resumed
 * when apply finishes. After a successful install, up to two configured applications can be
 * launched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Bootstrapper.Resources;
using Nordeno.BuildProcessor.Client;
using ResultEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ResultEventArgs;
using MainWindowResources = Bootstrapper.Resources.MainWindow;

namespace Bootstrapper.ViewModel
{
	/// <summary>
	/// The constructor wires every engine event before it starts detection. Stage commands then
	/// call PlanAction, Proceed applies the plan, and HandleApplyComplete sets up the finished
	/// screen for success, failure and cancel alike.
	/// </summary>
	public class MainWindow : MainWindowBase
	{
		private readonly Director _director;
		private readonly IntPtr _windowHandle;
		/// <summary>
		/// Ids of queues this window paused before apply. The set makes sure a queue reported on
		/// several retry passes is logged once and resumed once.
		/// </summary>
		private readonly ISet<Guid> _pausedQueues = new HashSet<Guid>();
		/// <summary>
		/// Set by PlanAction before Engine.Plan, because the plan, apply and completion handlers
		/// read it to choose texts and package states.
		/// </summary>
		private LaunchAction _plannedAction;
		
		internal MainWindow(Director director, IntPtr windowHandle)
		{
			_director = director;
			_windowHandle = windowHandle;

			// Any director error ends the Installation stage as cancelled and completed. An error
			// message already set by a more specific handler is kept in place of the generic
			// status message.
			_director.ErrorOccurred += new Action(() =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					if (string.IsNullOrEmpty(this.Installation.ErrorMessage))
					{
						this.Installation.ErrorMessage = _director.StatusMessage;
					}
					this.Installation.Canceling = true;
					this.Installation.Completed = true;
					this.Stage = this.Installation;
				}));
			});

			// With no subscriber the engine is told to reboot. Otherwise the subscriber runs
			// synchronously on the UI thread and its answer is returned to the engine.
			_director.RebootRequired += new Func<bool>(() =>
			{
				var result = true;
				var handler = this.RebootRequired;
				if (handler != null)
				{
					DispatcherHelper.CheckInvokeOnUI(new Action(() => { result = handler(); }));
				}
				return result;
			});

			_director.Application.DetectBegin += new EventHandler<DetectBeginEventArgs>((sender, e) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() => { this.Stage = this.Detection; }));
			});
			// A failed detection returns early and leaves the Detection stage on screen.
			_director.Application.DetectComplete += new EventHandler<DetectCompleteEventArgs>((sender, e) =>
			{
				if (!WinApi.SUCCEEDED(e.Status))
				{
					return;
				}
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					// Without the Universal CRT the setup cannot go on, so it is cancelled and
					// HandleApplyComplete shows the missing-component message.
					if (!_director.UniversalCrtInstalled)
					{
						this.CancelInstallation();
						this.Stage = this.Installation;
					}
					else if (_director.Application.Command.Resume == ResumeType.Reboot)
					{
						// On resume after a reboot, a pending install still goes through the
						// license stage; any other action is planned at once from the command-line
						// action.
						if (_director.GetPlanAction() == LaunchAction.Install)
						{
							this.Stage = this.LicenseAgreement;
						}
						else
						{						
							this.PlanAction(_director.Application.Command.Action);
						}
					}
					else
					{
						// Install starts at the license, while uninstall, modify and repair show
						// the maintenance choices. Any other action leaves the Detection stage
						// showing.
						switch (_director.GetPlanAction())
						{
							case LaunchAction.Install:
								this.Stage = this.LicenseAgreement;
								break;

							case LaunchAction.Uninstall:
							case LaunchAction.Modify:
							case LaunchAction.Repair:
								this.Stage = this.Maintenance;
								break;
						}
					}
				}));
			});

			_director.Application.ApplyBegin += new EventHandler<ApplyBeginEventArgs>((sender, args) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					// Modify has no case, so it keeps the current description.
					switch (_plannedAction)
					{
						case LaunchAction.Install:
							Installation.Description = MainWindowResources.Installing;
							break;
						case LaunchAction.Repair:
							Installation.Description = MainWindowResources.Repairing;
							break;
						case LaunchAction.Uninstall:
							Installation.Description = MainWindowResources.Uninstalling;
							break;
					}			
					// While apply runs, the exit button reads as a cancel button;
					// HandleApplyComplete turns it into a finish button.
					this.ExitTitle = MainWindowResources.CancelButton;
				}));
			});
			_director.Application.ApplyComplete += (s, e) => this.HandleApplyComplete();

			_director.Application.PlanBegin += new EventHandler<PlanBeginEventArgs>((sender, args) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					this.Installation.Description = MainWindowResources.Preparing;
					// The package list is rebuilt from PlanPackageComplete on every plan, so
					// planning again does not duplicate entries.
					this.Installation.Packages.Clear();
				}));
			});
			_director.Application.PlanPackageComplete += new EventHandler<PlanPackageCompleteEventArgs>(this.HandlePlanPackageComplete);
			_director.Application.PlanComplete += new EventHandler<PlanCompleteEventArgs>((sender, e) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					// Each shortcut option is offered only when the director enables it, and each
					// checkbox starts checked exactly when it is enabled.
					if (_director.Success)
					{
						this.Installation.Description = MainWindowResources.AskToProceed;
						this.Installation.CreateDesktopShortcutEnabled = _director.CreateDesktopShortcut;
						this.Installation.CreateDesktopShortcut = this.Installation.CreateDesktopShortcutEnabled;
						this.Installation.CreateProgramMenuEntryEnabled = _director.CreateProgramMenuEntry;
						this.Installation.CreateProgramMenuEntry = this.Installation.CreateProgramMenuEntryEnabled;
						this.Installation.CreateStartMenuEntryEnabled = _director.CreateStartMenuEntry;
						this.Installation.CreateStartMenuEntry = this.Installation.CreateStartMenuEntryEnabled;
						this.Installation.Configuring = (this._plannedAction == LaunchAction.Install);
					}
				}));
			});

			_director.Application.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>((sender, args) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					var package = this.Installation.Packages.FirstOrDefault(p => p.Id == args.PackageId);
					if (package != null)
					{
						package.State = PackageState.InProcess;
					}
				}));
			});
			_director.Application.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>((sender, e) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					// Packages the plan skipped were never added to the list, so the lookup can
					// find nothing.
					var package = this.Installation.Packages.FirstOrDefault(p => p.Id == e.PackageId);
					if (package != null)
					{
						package.State = _director.Success ? PackageState.Processed : PackageState.Failed;
					}
					// Clears the last MSI message so it does not carry over to the next package.
					this.Installation.ProgressMessage = null;
				}));
			});
			_director.Application.Error += new EventHandler<ErrorEventArgs>((sender, e) =>
			{
				// Failures are only marked while the Installation stage is shown; see
				// FailCurrentStage.
				this.FailCurrentStage(e.PackageId, e.ErrorMessage);
			});
			_director.Application.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>((sender, e) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					this.Installation.ProgressMessage = e.Message;
				}));
				// Returning Cancel makes the engine stop once the user has asked to cancel; the
				// progress callbacks below give the same answer.
				e.Result = this.Installation.Canceling ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
			});
			_director.Application.Progress += new EventHandler<ProgressEventArgs>((sender, e) =>
			{
				e.Result = this.Installation.Canceling ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
			});
			_director.Application.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>((sender, e) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					// Cache and execute progress both write Progress, so the bar follows whichever
					// phase is running.
					this.Installation.Progress = e.OverallPercentage;
				}));
				e.Result = this.Installation.Canceling ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
			});
			_director.Application.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>((sender, e) =>
			{
				DispatcherHelper.CheckInvokeOnUI(new Action(() =>
				{
					this.Installation.Progress = e.ProgressPercentage;
				}));
				e.Result = this.Installation.Canceling ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
			});

			this.Detection = new Detection();

			this.LicenseAgreement = new LicenseAgreement();
			// The license file name comes from an engine variable and is resolved through
			// Localization, which picks the file to show.
			this.LicenseAgreement.LicenseFile =
				Localization.LocateFile(WixHelper.GetStringVariable(_director.Application.Engine, "LicenseAgreementFileName"));
			this.LicenseAgreement.InstallExecuted += new Action(() => { this.PlanAction(LaunchAction.Install); });

			this.Installation = new Installation();
			this.Installation.ProceedExecuted += new Action(this.Proceed);
			this.Installation.LaunchApplicationEnabled = !string.IsNullOrEmpty(_director.LaunchApplicationName);
			this.Installation.LaunchApplicationName = _director.LaunchApplicationName;
			// The launch checkbox starts checked only when a display name is configured; the same
			// holds for the second application.
			this.Installation.LaunchApplication = this.Installation.LaunchApplicationEnabled;
			this.Installation.LaunchApplicationEnabled2 = !string.IsNullOrEmpty(_director.LaunchApplicationName2);
			this.Installation.LaunchApplicationName2 = _director.LaunchApplicationName2;
			this.Installation.LaunchApplication2 = this.Installation.LaunchApplicationEnabled2;


			this.Maintenance = new Maintenance();
			this.Maintenance.RepairExecuted += new Action(() => { this.PlanAction(LaunchAction.Repair); });
			this.Maintenance.UninstallExecuted += new Action(() => { this.PlanAction(LaunchAction.Uninstall); });

			// Detection starts only after all handlers and stage objects exist, because its events
			// assign those objects to Stage.
			_director.Application.Engine.CloseSplashScreen();
			_director.Application.Engine.Detect(this._windowHandle);
			InitializeTelemetry();
		}
		private void InitializeTelemetry()
		{
			// If the bundle is not telemetry-aware, the telemetry flag is never read and the
			// engine variable is left untouched.
			this.LicenseAgreement.IsTelemetryAware = WixHelper.GetBooleanVariableOrDefault(_director.Application.Engine,
				"IsTelemetryAware", false);
			if (!this.LicenseAgreement.IsTelemetryAware)
			{
				return;
			}

			this.LicenseAgreement.IsTelemetryEnabled = WixHelper.GetBooleanVariableOrDefault(_director.Application.Engine,
				"IsTelemetryEnabled", true);

			// Subscribed after the handler that plans the install, so it runs after that on each
			// click. It stores the user's choice in the engine as "1" or "0".
			this.LicenseAgreement.InstallExecuted += new Action(() =>
			{
				_director.Application.Engine.StringVariables["IsTelemetryEnabled"] =
					this.LicenseAgreement.IsTelemetryEnabled ? "1" : "0";
			});
		}

		public event Func<bool> RebootRequired;
		internal Director Director
		{
			get { return this._director; }
		}
		/// <summary>
		/// Raised with the names of queues that still have running jobs. The subscriber sets
		/// e.Result; Retry and Cancel repeat the pause, and Abort cancels the setup.
		/// </summary>
		public event EventHandler<Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecuteFilesInUseEventArgs> QueuesInUse;

		private void PlanAction(LaunchAction action)
		{
			// The stage switches before planning so the plan events fill a screen that is already
			// visible.
			this.Stage = this.Installation;
			this._plannedAction = action;
			this._director.Application.Engine.Plan(action);
		}
		private void HandlePlanPackageComplete(object sender, PlanPackageCompleteEventArgs args)
		{
			// Packages the engine will act on start as in process; the others start as skipped and
			// are hidden unless the cases below promote them.
			var state = args.Execute != ActionState.None ? PackageState.InProcess : PackageState.Skipped;

			switch (this._plannedAction)
			{
				case LaunchAction.Install:
					// Example: on install, a package with Execute None and State Present needs no
					// work, so it is listed as already processed. With State Absent it stays
					// skipped and is not listed.
					if (args.Execute == ActionState.None)
					{
						if (args.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
						    || args.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Obsolete)
						{
							state = PackageState.Processed;
						}
					}

					break;

				case LaunchAction.Repair:
					// On repair, a present package that needs no work is listed as processed
					// unless its id is in PackagesExcludedFromRepair; a null list excludes
					// nothing.
					if (args.Execute == ActionState.None &&
					    args.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present &&
					    (this._director.PackagesExcludedFromRepair == null || !this._director.PackagesExcludedFromRepair.Contains(args.PackageId)))
					{
						state = PackageState.Processed;
					}

					break;
			}

			if (state != PackageState.Skipped)
			{
				var package = this._director.ApplicationData.GetPackageById(args.PackageId);
				var packageVm = new Package
				{
					Id = package.Id,
					Name = package.DisplayName,
					State = state
				};

				// Queued to the UI thread without waiting, unlike the other handlers, which block
				// until the UI update runs.
				DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
				{
					this.Installation.Packages.Add(packageVm);
				}));
			}
		}

		private void Proceed()
		{
			try
			{
				// A non-Continue result means the user aborted and CancelInstallation has already
				// finished the UI, so apply is skipped.
				if (this.PrepareBuildProcessorSystemBeforeProceeding() != Result.Continue)
				{
					return;
				}

				// The shortcut choices reach the engine as "1" or "0" string variables and must be
				// set before Apply.
				this._director.Application.Engine.StringVariables["CreateDesktopShortcut"] = this.Installation.CreateDesktopShortcut ? "1" : "0";
				this._director.Application.Engine.StringVariables["CreateProgramMenuEntry"] = this.Installation.CreateProgramMenuEntry ? "1" : "0";
				this._director.Application.Engine.StringVariables["CreateStartMenuEntry"] = this.Installation.CreateStartMenuEntry ? "1" : "0";

				this._director.Application.Engine.Apply(this._windowHandle);				
			}
			catch (Exception e)
			{
				// Any exception here, including the InvalidOperationException for an unexpected
				// queue answer, ends the setup as failed.
				this.FailInstallation(e);
			}
		}
		
		/// <summary>
		/// Returns Continue to go on with apply, or Abort after cancelling the setup.
		/// </summary>
		private Result PrepareBuildProcessorSystemBeforeProceeding()
		{			
			// With no driver ids there is nothing to pause. If the queue system is not running,
			// the reason is only logged and apply continues.
			if (this._director.DriverIds != null)
			{
				if (!BuildProcessorSystem.Running)
				{
					this._director.LogInfo("Build Processor System is not running: {0}: {1}",
						BuildProcessorSystem.NotRunningReason.GetBaseException().GetType().Name,
						BuildProcessorSystem.NotRunningReason.GetBaseException().Message);
				}
				else
				{
					var result = Result.None;
					do
					{
						this._director.LogInfo("Temporary pausing queues...");

						// The first pass pauses without aborting jobs. After the user answers
						// Cancel, the next pass passes AbortJobs.
						var queues = BuildProcessorSystem.PauseDependentQueues(this._director.DriverIds,
							result == Result.Cancel ? BuildProcessorSystem.PauseDependentQueuesOptions.AbortJobs : BuildProcessorSystem.PauseDependentQueuesOptions.None);
						if (queues.Any())
						{
							foreach (var queue in queues)
							{
								// Add is true only the first time a queue id is seen, so repeated
								// passes log each queue once.
								if (this._pausedQueues.Add(queue.Id))
								{
									this._director.LogInfo("Paused dependent queue '{0}'.", queue.Name);
								}
							}

							// Example: if two paused queues report running jobs, both names go to
							// QueuesInUse in one event.
							if (queues.Any(q => q.HasRunningJobs))
							{
								this._director.LogInfo("Found running jobs.");
								var e = new Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecuteFilesInUseEventArgs(
									null,
									queues.Where(q => q.HasRunningJobs).Select(q => q.Name).ToArray());

								this.QueuesInUse(this, e);
								this._director.LogInfo("User has chosen '{0}'.", e.Result);

								result = e.Result;
								if (result == Result.Abort)
								{
									this.CancelInstallation();
									return Result.Abort;
								}

								// continue jumps to the while test. Retry or Cancel pause again;
								// any other answer leaves the loop and reaches the throw.
								continue;
							}
						}

						// No queues, or none with running jobs, means apply can go ahead.
						return Result.Continue;
					} while (result == Result.Retry || result == Result.Cancel);

					throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Invalid result '{0}'.", result));
				}
			}

			return Result.Continue;
		}

		/// <summary>
		/// Must run on the UI thread. It records the base exception's HRESULT and message, then
		/// reuses the apply-complete path to show the failure.
		/// </summary>
		private void FailInstallation(Exception e)
		{
			DispatcherHelper.EnsureUIThread();
			this._director.LogError(e.ToString());

			this._director.SetHResult(Marshal.GetHRForException(e.GetBaseException()));
			this.Installation.ErrorMessage = e.GetBaseException().Message;
			// Clearing Canceling makes HandleApplyComplete show the failed-action text rather than
			// the cancelled text.
			this.Installation.Canceling = false;
			this.HandleApplyComplete();
		}
		/// <summary>
		/// Must run on the UI thread. It marks the result as a cancelled operation and finishes the
		/// UI through HandleApplyComplete.
		/// </summary>
		private void CancelInstallation()
		{
			DispatcherHelper.EnsureUIThread();
			this._director.SetHResult(WinApi.HRESULT_FROM_WIN32(WinApi.ERROR_CANCELLED));
			this.Installation.ErrorMessage = this._director.StatusMessage;
			this.Installation.Canceling = true;
			this.HandleApplyComplete();
		}
		private void FailCurrentStage(string packageId, string errorMessage)
		{
			// Marks the package with the given id as failed and shows the error, but only while
			// Installation is the current stage.
			DispatcherHelper.CheckInvokeOnUI(new Action(() =>
			{
				if (ReferenceEquals(this.Stage, this.Installation))
				{
					var package = this.Installation.Packages.FirstOrDefault(p => p.Id == packageId);
					if (package != null)
					{
						package.State = PackageState.Failed;
					}
					this.Installation.ErrorMessage = errorMessage;
				}
			}));
		}
		/// <summary>
		/// Undoes FailCurrentStage for a package that is retried, and must be called on the UI
		/// thread.
		/// </summary>
		public void RetryCurrentStage(string packageId)
		{
			DispatcherHelper.EnsureUIThread();

			if (ReferenceEquals(Stage, this.Installation))
			{
				var package = this.Installation.Packages.FirstOrDefault(p => p.Id == packageId);
				if (package != null)
				{
					package.State = PackageState.InProcess;
				}
				this.Installation.ErrorMessage = null;
			}
		}
		
		private void HandleApplyComplete()
		{
			// Queues stay paused after an uninstall; for other actions, resume errors are only
			// logged so the outcome still gets shown.
			if (this._pausedQueues.Any() && this._plannedAction != LaunchAction.Uninstall)
			{
				this._director.LogInfo("Resuming temporary paused queues...");
				try
				{
					BuildProcessorSystem.ResumeDependentQueues(this._pausedQueues);
				}
				catch (Exception e)
				{
					this._director.LogError(e.ToString());
				}
			}

			DispatcherHelper.CheckInvokeOnUI(new Action(() =>
			{
				if (!this._director.Success)
				{
					if (this.Installation.Canceling)
					{
						// A cancel caused by the missing Universal CRT gets a link command and a
						// component-missing message, not the plain cancelled text.
						if (!this._director.UniversalCrtInstalled)
						{
							this.Installation.DescriptionCommands.Clear();
							this.Installation.DescriptionCommands.Add(new RelayCommand((a) => Process.Start("https://support.microsoft.com/help/2999226")));
							this.Installation.Description = MainWindowResources.UniversalCrtUpdateRequired;
							this.Installation.ErrorMessage = MainWindowResources.RequiredWindowsComponentMissing;
						}
						else
						{
							this.Installation.Description = MainWindowResources.SetupCanceled;
						}
					}
					else
					{
						switch (this._plannedAction)
						{
							case LaunchAction.Install:
								this.Installation.Description = MainWindowResources.FailedToInstall;
								break;
							case LaunchAction.Repair:
								this.Installation.Description = MainWindowResources.FailedToRepair;
								break;
							case LaunchAction.Uninstall:
								this.Installation.Description = MainWindowResources.FailedToUninstall;
								break;
						}
					}
				}
				else
				{
					if (this._director.RebootRequested)
					{
						// A requested reboot replaces the per-action success text with the system
						// message for that status.
						this.Installation.Description = new Win32Exception(WinApi.ERROR_SUCCESS_REBOOT_REQUIRED).Message;
					}
					else
					{
						switch (this._plannedAction)
						{
							case LaunchAction.Install:
								this.Installation.Description = MainWindowResources.Installed;
								// Only a successful install without a pending reboot sets
								// Installed, which ExecutePostInstallationTasks checks before
								// launching anything.
								this.Installation.Installed = true;
								break;
							case LaunchAction.Repair:
								this.Installation.Description = MainWindowResources.Repaired;
								break;
							case LaunchAction.Uninstall:
								this.Installation.Description = MainWindowResources.Uninstalled;
								break;
						}
					}
				}
				// These resets run for every outcome, so the finished screen never shows stale
				// progress.
				this.Installation.Progress = 0;
				this.Installation.ProgressMessage = null;
				this.Installation.Completed = true;
				this.ExitTitle = MainWindowResources.FinishButton;
			}));
		}

		public override void ExecutePostInstallationTasks()
		{
			base.ExecutePostInstallationTasks();

			if (this.Installation.Installed)
			{
				// Example: if the user unchecks launch, nothing starts; if no display name is
				// configured but a target path is, the application still starts, hidden.
				var shouldLaunchApplication = this.Installation.LaunchApplication ||
				                              (string.IsNullOrEmpty(this._director.LaunchApplicationName) &&
				                               !string.IsNullOrEmpty(this._director.LaunchApplicationTargetPath));
				if (shouldLaunchApplication)
				{
					this._director.LogInfo("Launching '{0}' with arguments '{1}'...", this._director.LaunchApplicationTargetPath, this._director.LaunchApplicationArguments);
					try
					{
						var options = ProcessLaunchOptions.None;
						if (string.IsNullOrEmpty(this._director.LaunchApplicationName))
						{
							options |= ProcessLaunchOptions.Hidden;
						}
						// With Wait, the exit code logged below comes from the finished process;
						// launch errors are only logged.
						if (this._director.LaunchApplicationAndWait)
						{
							options |= ProcessLaunchOptions.Wait;
						}

						var exitCode = ProcessLauncher.LaunchProcess(this._director.LaunchApplicationTargetPath, this._director.LaunchApplicationArguments, options);
						this._director.LogInfo("The process exited with the code {0}.", exitCode);
					}
					catch (Exception e)
					{
						this._director.LogError(e.ToString());
					}
				}

				// The second application follows the same rules with its own name, path, arguments
				// and wait setting.
				var shouldLaunchApplication2 = this.Installation.LaunchApplication2 ||
				                               (string.IsNullOrEmpty(this._director.LaunchApplicationName2) &&
				                                !string.IsNullOrEmpty(this._director.LaunchApplicationTargetPath2));
				if (shouldLaunchApplication2)
				{
					this._director.LogInfo("Launching '{0}' with arguments '{1}'...", this._director.LaunchApplicationTargetPath2, this._director.LaunchApplicationArguments2);
					try
					{
						var options = ProcessLaunchOptions.None;
						if (string.IsNullOrEmpty(this._director.LaunchApplicationName2))
						{
							options |= ProcessLaunchOptions.Hidden;
						}
						if (this._director.LaunchApplicationAndWait2)
						{
							options |= ProcessLaunchOptions.Wait;
						}

						var exitCode = ProcessLauncher.LaunchProcess(this._director.LaunchApplicationTargetPath2, this._director.LaunchApplicationArguments2, options);
						this._director.LogInfo("The process exited with the code {0}.", exitCode);
					}
					catch (Exception e)
					{
						this._director.LogError(e.ToString());
					}
				}
			}
		}
	}

	/// <summary>
	/// One row of the package list, shown as the plan reports packages and updated as they run.
	/// </summary>
	public sealed class Package : ViewModelBase
	{
		internal string Id { get; set; }
		public string Name { get; set; }
		private PackageState _state;
		public PackageState State
		{
			get { return this._state; }
			set
			{
				this._state = value;
				// Raises the change notice so the list row and its Completed and Succeded states
				// refresh.
				this.RaisePropertyChanged(() => this.State);
			}
		}
		/// <summary>
		/// True once a package is failed, processed or skipped; in process means not done yet.
		/// </summary>
		public bool Completed
		{
			get { return this.State == PackageState.Failed || this.State == PackageState.Processed || this.State == PackageState.Skipped; }
		}
		public bool Succeded
		{
			// Skipped counts as success, so only Failed makes a completed package unsuccessful.
			get { return this.State == PackageState.Processed || this.State == PackageState.Skipped; }
		}
	}
}
