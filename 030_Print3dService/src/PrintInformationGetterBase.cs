namespace Print3dService
{
    using System;
    using System.Threading;

    using DriverWrapperContracts;

    /// <summary>
    /// Gets the print information of a job: from the local driver or from the remote server.
    /// </summary>
    internal abstract class PrintInformationGetterBase : PrintDetailsGetterBase
    {
        protected PrintInformationGetterBase(GlobalJob job)
            : base(job, KnownFileBatch.PrintInformation)
        {
        }

        protected override bool Available
        {
            get { return this.Job.PrintInformationAvailable; }
            set { this.Job.PrintInformationAvailable = value; }
        }

        protected override bool Complete
        {
            get { return this.Job.PrintInformationComplete; }
            set { this.Job.PrintInformationComplete = value; }
        }

        /// <summary>Gets the current state without starting to get the information.</summary>
        public PrintInformationState Peek()
        {
            this.GetState(out bool? available, out bool? complete, out string log, out IFileBatch fileBatch);
            return new PrintInformationState { Available = available, Complete = complete, Log = log, FileBatch = fileBatch };
        }

        /// <summary>Starts getting the information (once) and waits for it up to the timeout if asked to.</summary>
        public PrintInformationState Get(bool waitForCompletion, TimeSpan timeout)
        {
            this.StartGet(waitForCompletion, timeout);
            return this.Peek();
        }

        /// <summary>Handles a driver's report that the information of the job is (partially) available or complete.</summary>
        public void HandleStateChanged(PrintDetailsState state, CancellationToken cancellationToken)
        {
            if (state.Complete)
            {
                this.Job.GetFileBatch(KnownFileBatch.PrintInformation, FileBatchAccess.Write).Commit(cancellationToken);
            }
            this.UpdateState(state.Complete ? GetStatus.Completed : GetStatus.PartiallyCompleted, state.Log);
        }
    }
}
