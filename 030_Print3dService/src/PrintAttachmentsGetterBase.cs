namespace Print3dService
{
    using System;
    using System.Threading;

    using DriverWrapperContracts;

    /// <summary>
    /// Gets the print attachments of a job: from the local driver or from the remote server.
    /// </summary>
    internal abstract class PrintAttachmentsGetterBase : PrintDetailsGetterBase
    {
        protected PrintAttachmentsGetterBase(GlobalJob job)
            : base(job, KnownFileBatch.PrintAttachments)
        {
        }

        protected override bool Available
        {
            get { return this.Job.PrintAttachmentsAvailable; }
            set { this.Job.PrintAttachmentsAvailable = value; }
        }

        protected override bool Complete
        {
            get { return this.Job.PrintAttachmentsComplete; }
            set { this.Job.PrintAttachmentsComplete = value; }
        }

        /// <summary>Gets the current state without starting to get the attachments.</summary>
        public virtual PrintAttachmentsState Peek(TimeSpan timeout)
        {
            this.GetState(out bool? available, out bool? complete, out string log, out IFileBatch fileBatch);
            return new PrintAttachmentsState { Available = available, Complete = complete, Log = log, FileBatch = fileBatch };
        }

        /// <summary>Starts getting the attachments (once) and waits for it up to the timeout if asked to.</summary>
        public PrintAttachmentsState Get(bool waitForCompletion, TimeSpan timeout)
        {
            this.StartGet(waitForCompletion, timeout);
            return this.Peek(timeout);
        }

        /// <summary>Handles a driver's report that the attachments of the job are (partially) available or complete.</summary>
        public void HandleStateChanged(PrintDetailsState state, CancellationToken cancellationToken)
        {
            if (state.Complete)
            {
                this.HandleAttachmentsComplete(state.Log, cancellationToken);
            }
            else if (state.Attachments)
            {
                this.HandleAttachmentsAvailable(state.Log);
            }
        }

        public abstract void HandleAttachmentsAvailable(string log);

        protected abstract void HandleAttachmentsComplete(string log, CancellationToken cancellationToken);
    }
}
