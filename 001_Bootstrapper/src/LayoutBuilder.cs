using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// Copies the bundle and all its packages to the layout directory, without UI.
    /// </summary>
    internal sealed class LayoutBuilder
    {
        public LayoutBuilder(Director director)
        {
            var application = director.Application;

            application.DetectComplete += (sender, e) =>
            {
                if (director.Success)
                    application.Engine.Plan(LaunchAction.Layout);
                else
                    RaiseCompleted();
            };
            application.PlanComplete += (sender, e) =>
            {
                if (director.Success)
                    application.Engine.Apply(IntPtr.Zero);
                else
                    RaiseCompleted();
            };
            application.ApplyComplete += (sender, e) => RaiseCompleted();

            application.Engine.Detect();
        }

        /// <summary>
        /// Raised when the layout is done or failed (see <see cref="Director.Status"/>).
        /// </summary>
        public event Action Completed;

        private void RaiseCompleted() => Completed?.Invoke();
    }
}
