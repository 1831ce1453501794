/*
 * Gets print attachments for a local job by running a driver operation on the queue, which writes
 * into an incomplete attachments batch. That batch is promoted to the final one when the driver
 * reports completion. CreateGetTask makes sure the print job exists and printing has started, then
 * returns an unstarted long-running task that records Failed, Completed or PartiallyCompleted
 * state through the base class. CommitAttachments serves both the task and
 * HandleAttachmentsComplete. It commits the incomplete batch, deletes the existing complete batch
 * and moves the directory into its place.
 */
using System;
using System.Threading.Tasks;

namespace Print3dService
{
    using Microsoft;
    using Nordeno.Threading;

    internal sealed class LocalPrintAttachmentsGetter : PrintAttachmentsGetterBase
    {
        public LocalPrintAttachmentsGetter(GlobalJob job)
            : base(job)
        {
        }

        public override PrintAttachmentsState Peek(TimeSpan timeout)
        {
            // The print job must exist before the base class reads state.
            this.EnsurePrintJob();

            return base.Peek(timeout);
        }

        protected override Task CreateGetTask(System.Threading.CancellationToken cancellationToken)
        {
            this.EnsurePrintJob();

            this.EnsurePrintStarted();

            // Built with new Task, so it is not started here; the caller has to start it.
            return new Task(
                () =>
                    {
                        // Test-only hook, passed the task's cancellation token and the job id.
                        if (TestHelper.IsEnabled)
                        {
                            TestHelper.DetectThrombus(
                                cancellationToken,
                                "Server",
                                this.Job.Id,
                                "GetAttachments",
                                "Enter");
                        }

                        using (this.Configuration.CreateTaskActionWrapper())
                        {
                            // Assigned inside the driver callback and read after
                            // ExecuteDriverOperation returns.
                            var status = new DriverContext.PrintAttachmentsStatus();

                            try
                            {
                                // Opened for writing; its BaseDirectory is the destination the
                                // driver writes attachments into.
                                var incompleteAttachments = this.Job.GetFileBatch(
                                    KnownFileBatch.IncompletePrintAttachments,
                                    FileBatchAccess.Write);

                                this.Queue.ExecuteDriverOperation(
                                    operationContext =>
                                        {
                                            // The callback uses the operation context's own
                                            // cancellation token, not the task's token.
                                            status = operationContext.DriverContext.GetPrintAttachments(
                                                operationContext.CancellationToken,
                                                true,
                                                TimeSpan.MaxValue,
                                                this.Job.UploadId,
                                                incompleteAttachments.BaseDirectory);
                                        },
                                    operationContext => operationContext.CanGetPrintDetails,
                                    cancellationToken);

                                // Committing inside the try means that a failure while promoting
                                // the files also records Failed.
                                if (status.Complete)
                                {
                                    this.CommitAttachments(cancellationToken);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception is recorded as Failed, with the message of the
                                // base exception, then rethrown so the task faults.
                                this.UpdateState(
                                    GetStatus.Failed,
                                    PrintDetailsGetterBase.GenerateErrorLog(
                                        TaskHelper.GetBaseException(e).Message));
                                throw;
                            }

                            // Reached only without an exception; the driver's log is stored with
                            // either outcome.
                            if (status.Complete)
                            {
                                this.UpdateState(GetStatus.Completed, status.Log);
                            }
                            else
                            {
                                this.UpdateState(GetStatus.PartiallyCompleted, status.Log);
                            }
                        }
                    },
                cancellationToken,
                TaskCreationOptions.LongRunning);
        }

        private void CommitAttachments(System.Threading.CancellationToken cancellationToken)
        {
            var incompleteAttachments = this.Job.GetFileBatch(
                KnownFileBatch.IncompletePrintAttachments,
                FileBatchAccess.Write);
            // The incomplete batch is committed before the move, so the moved directory holds a
            // committed batch.
            incompleteAttachments.Commit(cancellationToken);

            var completeAttachments = this.Job.GetFileBatch(
                KnownFileBatch.PrintAttachments,
                FileBatchAccess.Delete);
            // The old complete batch is removed first because Directory.Move throws an IOException
            // when the destination already exists.
            completeAttachments.Delete();

            System.IO.Directory.Move(incompleteAttachments.BaseDirectory, completeAttachments.BaseDirectory);
        }

        public override void HandleAttachmentsAvailable(string log)
        {
            // Available but not complete: the state is set to partial and nothing is committed.
            this.UpdateState(GetStatus.PartiallyCompleted, log);
        }

        protected override void HandleAttachmentsComplete(string log, System.Threading.CancellationToken cancellationToken)
        {
            // Files are promoted before the state reports Completed, so Completed is never visible
            // while the files are still in the incomplete batch.
            this.CommitAttachments(cancellationToken);

            this.UpdateState(GetStatus.Completed, log);
        }
    }
}
