/*
 * Keeps, per job id, one device state recorder, one attachments getter and one information getter,
 * creating each on first request and reusing it afterwards. A single lock guards all three
 * dictionaries and the cancellation source, so concurrent callers for the same job get the same
 * instance. Driver reports flow through HandleStateChanged into the getters together with the
 * current cancellation token. HandleJobDeletion releases one job's objects. Abort cancels that
 * token, aborts every getter and starts again with a new source, leaving the recorders in place.
 */
namespace Print3dService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using DriverWrapperContracts;

    /// <summary>
    /// Holds the print details of the jobs of a queue: their device state recorders and the getters of their attachments and information.
    /// </summary>
    internal sealed class PrintDetailsProvider
    {
        private readonly object _thisLock = new object();
        private readonly Dictionary<Guid, DeviceStateRecorder> _recorders = new Dictionary<Guid, DeviceStateRecorder>();
        private readonly Dictionary<Guid, PrintAttachmentsGetterBase> _attachmentsGetters = new Dictionary<Guid, PrintAttachmentsGetterBase>();
        private readonly Dictionary<Guid, PrintInformationGetterBase> _informationGetters = new Dictionary<Guid, PrintInformationGetterBase>();
        /// <summary>
        /// Replaced on every Abort, so a token handed to a getter reports cancellation only for
        /// work that started before that Abort.
        /// </summary>
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        public DeviceStateRecorder GetDeviceStateRecorder(Job job)
        {
            lock (this._thisLock)
            {
                if (!this._recorders.TryGetValue(job.Id, out var recorder))
                {
                    recorder = new DeviceStateRecorder(job);
                    this._recorders.Add(job.Id, recorder);
                }
                return recorder;
            }
        }

        public PrintAttachmentsGetterBase GetAttachmentsGetter(GlobalJob job)
        {
            lock (this._thisLock)
            {
                if (!this._attachmentsGetters.TryGetValue(job.Id, out var getter))
                {
                    // The getter kind is fixed when the getter is first created: a remote job
                    // reads from the remote server, any other job from the local driver.
                    getter = job.IsRemote ? (PrintAttachmentsGetterBase)new RemotePrintAttachmentsGetter(job) : new LocalPrintAttachmentsGetter(job);
                    this._attachmentsGetters.Add(job.Id, getter);
                }
                return getter;
            }
        }

        public PrintInformationGetterBase GetInformationGetter(GlobalJob job)
        {
            lock (this._thisLock)
            {
                if (!this._informationGetters.TryGetValue(job.Id, out var getter))
                {
                    getter = job.IsRemote ? (PrintInformationGetterBase)new RemotePrintInformationGetter(job) : new LocalPrintInformationGetter(job);
                    this._informationGetters.Add(job.Id, getter);
                }
                return getter;
            }
        }

        /// <summary>Handles a driver's report on the print details of a local job.</summary>
        public void HandleStateChanged(Job job, PrintDetailsState state)
        {
            CancellationToken cancellationToken;
            // The token is read under the lock because Abort swaps the source. The getter is then
            // called outside the lock, so a slow commit does not block other callers.
            lock (this._thisLock)
            {
                cancellationToken = this._cancellation.Token;
            }
            // The flag decides which getter receives the report, so a single report never goes to
            // both.
            if (state.Attachments)
            {
                this.GetAttachmentsGetter(new GlobalJob(job)).HandleStateChanged(state, cancellationToken);
            }
            else
            {
                this.GetInformationGetter(new GlobalJob(job)).HandleStateChanged(state, cancellationToken);
            }
        }

        public void HandleJobDeletion(Job job)
        {
            lock (this._thisLock)
            {
                // Each object is disposed or aborted before its entry is removed. A job with none
                // of these objects leaves the provider unchanged.
                if (this._recorders.TryGetValue(job.Id, out var recorder))
                {
                    recorder.Dispose();
                    this._recorders.Remove(job.Id);
                }
                if (this._attachmentsGetters.TryGetValue(job.Id, out var attachmentsGetter))
                {
                    attachmentsGetter.Abort();
                    this._attachmentsGetters.Remove(job.Id);
                }
                if (this._informationGetters.TryGetValue(job.Id, out var informationGetter))
                {
                    informationGetter.Abort();
                    this._informationGetters.Remove(job.Id);
                }
            }
        }

        /// <summary>Aborts getting the print details of all jobs, as the driver stops.</summary>
        public void Abort()
        {
            lock (this._thisLock)
            {
                // Cancelling before replacing the source signals all work that holds the old
                // token, while reports arriving afterwards get a live token from the new source.
                // Only the getters are aborted and forgotten, so the next request for a job
                // creates a fresh getter; recorders stay as they are.
                this._cancellation.Cancel();
                this._cancellation = new CancellationTokenSource();
                foreach (var getter in this._attachmentsGetters.Values.Cast<PrintDetailsGetterBase>().Concat(this._informationGetters.Values))
                {
                    getter.Abort();
                }
                this._attachmentsGetters.Clear();
                this._informationGetters.Clear();
            }
        }
    }
}
