/*
 * Gets the print information of a local job from its driver. The task handed to the base class's
 * StartGet writes the driver's output into the job's print-information file batch, commits the
 * batch, and records the outcome through UpdateState.
 */
namespace Print3dService
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Nordeno.Threading;

    internal sealed class LocalPrintInformationGetter : PrintInformationGetterBase
    {
        public LocalPrintInformationGetter(GlobalJob job)
            : base(job)
        {
        }

        protected override Task CreateGetTask(CancellationToken cancellationToken)
        {
            // Both checks run before any task exists. They throw straight away if the job has no
            // print task or has no upload id yet.
            this.EnsurePrintJob();

            this.EnsurePrintStarted();

            // The task is returned unstarted; StartGet starts it.
            return new Task(
                () =>
                    {
                        using (this.Configuration.CreateTaskActionWrapper())
                        {
                            try
                            {
                                var information = this.Job.GetFileBatch(KnownFileBatch.PrintInformation, FileBatchAccess.Write);

                                // TimeSpan.MaxValue puts no time limit on the driver call, which
                                // writes into the batch's base directory for the job's upload id.
                                this.Queue.ExecuteDriverOperation(
                                    operationContext => operationContext.DriverContext.GetPrintInformation(
                                        operationContext.CancellationToken,
                                        TimeSpan.MaxValue,
                                        this.Job.UploadId,
                                        information.BaseDirectory),
                                    operationContext => operationContext.CanGetPrintDetails,
                                    cancellationToken);

                                information.Commit(cancellationToken);
                            }
                            catch (Exception e)
                            {
                                this.UpdateState(GetStatus.Failed, GenerateErrorLog(TaskHelper.GetBaseException(e).Message));
                                // Rethrowing faults the task. A faulted task with a Failed status
                                // lets a later StartGet start a new attempt.
                                throw;
                            }

                            this.UpdateState(GetStatus.Completed);
                        }
                    },
                cancellationToken,
                TaskCreationOptions.LongRunning);
        }
    }
}
