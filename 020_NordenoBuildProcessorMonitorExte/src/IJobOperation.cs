using System;

namespace Nordeno.BuildProcessor.Monitor.Extensibility
{
    /// <summary>
    /// Custom commands to be executed by the operations panel.
    /// </summary>
    public interface IJobOperation
    {
        /// <summary>
        /// Gets the display Name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets a description of this command.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Executes the command inside a custom context;
        /// </summary>
        /// <param name="context">Information about the command.</param>
        void Execute(IJobOperationContext context);

        /// <summary>
        /// Determines whether the command in the specified context can run.
        /// </summary>
        /// <param name="context">Information about the command</param>
        /// <returns>
        ///   <see langword="true"/> if the command can run; otherwise, <see langword="false"/>.
        /// </returns>
        bool CanExecute(IJobOperationContext context);

        /// <summary>
        /// Occurs when the progress status is updated.
        /// </summary>
        event EventHandler<OperationProgressEventArgs> ExecuteProgress;
    }
}
