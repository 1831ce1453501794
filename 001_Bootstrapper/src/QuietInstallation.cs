/*
 * Drives the engine through detect, plan and apply without UI, each completion event starting the
 * next step or ending the run through Completed. The constructor wires every handler before it
 * calls Detect, so no event is missed. Before applying, the queues that depend on the director's
 * drivers are paused. After applying they are resumed unless the action was an uninstall, and a
 * failure to resume is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// Installs, repairs or uninstalls the bundle as the command line asks, without UI; pauses the queues of the updated drivers meanwhile.
    /// </summary>
    internal sealed class QuietInstallation
    {
        private readonly Director _director;
        private LaunchAction _action;
        private IEnumerable<Guid> _pausedQueues = Enumerable.Empty<Guid>();

        public QuietInstallation(Director director)
        {
            _director = director;
            var application = director.Application;
            // A restart is allowed unless the command line says never.
            director.RebootRequired += () => application.Command.Restart != Restart.Never;

            application.DetectComplete += (sender, e) =>
            {
                // A failed detection yields Unknown, which ends the run without planning.
                _action = director.Success ? director.GetPlanAction() : LaunchAction.Unknown;
                if (_action != LaunchAction.Unknown)
                    application.Engine.Plan(_action);
                else
                    RaiseCompleted();
            };
            application.PlanComplete += (sender, e) =>
            {
                // A failed pause ends the run without applying; its HRESULT has already been
                // recorded in the director.
                if (director.Success && PauseDependentQueues())
                    application.Engine.Apply(IntPtr.Zero);
                else
                    RaiseCompleted();
            };
            application.ApplyComplete += (sender, e) =>
            {
                // The queues stay paused after an uninstall; _pausedQueues stays empty when
                // nothing was paused.
                if (_pausedQueues.Any() && _action != LaunchAction.Uninstall)
                {
                    _director.LogInfo("Resuming temporary paused queues...");
                    try
                    {
                        BuildProcessorSystem.ResumeDependentQueues(_pausedQueues);
                    }
                    catch (Exception ex)
                    {
                        _director.LogError(ex.ToString());
                    }
                }

                RaiseCompleted();
            };

            application.Engine.Detect();
        }

        /// <summary>
        /// Raised when the bundle is applied or failed (see <see cref="Director.Status"/>).
        /// </summary>
        public event Action Completed;

        private void RaiseCompleted() => Completed?.Invoke();

        /// <summary>
        /// Pauses the queues that depend on the bundle's drivers; with nobody to ask, running jobs go on.
        /// </summary>
        private bool PauseDependentQueues()
        {
            // There is nothing to pause when the director has no driver ids or the build processor
            // system is not running, and this counts as success.
            if (_director.DriverIds == null || !BuildProcessorSystem.Running)
                return true;

            try
            {
                _director.LogInfo("Temporary pausing queues...");
                var queues = BuildProcessorSystem.PauseDependentQueues(_director.DriverIds, BuildProcessorSystem.PauseDependentQueuesOptions.None).ToArray();
                foreach (var queue in queues)
                    _director.LogInfo(queue.HasRunningJobs ? "Paused dependent queue '{0}' with running jobs." : "Paused dependent queue '{0}'.", queue.Name);

                // Only the ids are kept, for the resume after apply.
                _pausedQueues = queues.Select(q => q.Id).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                _director.LogError(ex.ToString());
                // The HRESULT of the innermost exception becomes the director's result.
                _director.SetHResult(Marshal.GetHRForException(ex.GetBaseException()));
                return false;
            }
        }
    }
}
