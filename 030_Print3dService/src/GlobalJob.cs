/*
 * Wraps a job that is either held locally as a Job object or known only by its queue and id, and
 * IsRemote is true when no Job was supplied. File batch lookups go through the queue's file
 * server, which returns a remote replica for a remote job and the local batch otherwise. The four
 * boolean flags are stored as the existence of well-known file batches. Reading a flag checks
 * whether its batch exists. Setting one to true commits a write batch once and logs the name of
 * the matching KnownFileBatch field.
 */
using System;

namespace Print3dService
{
    using Microsoft;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using Zendeno;

    /// <summary>
    /// The job associated to an attachment getter.
    /// </summary>
    /// <remarks>
    /// May internally be either a local or remote job.
    /// </remarks>
    internal sealed class GlobalJob
    {
        readonly Queue _queue;
        /// <summary>
        /// Null when the instance was built from a queue and id; IsRemote depends on this.
        /// </summary>
        readonly Job _job;
        readonly Guid _jobId;

        public GlobalJob(Job job)
        {
            _queue = job.Queue;
            _job = job;
            _jobId = job.Id;
        }

        /// <summary>
        /// Remote form: no Job is held, so InnerJob and UploadId throw, and file batches come from
        /// remote replicas.
        /// </summary>
        public GlobalJob(Queue queue, Guid jobId)
        {
            _queue = queue;
            _jobId = jobId;
        }

        LogBase Log
        {
            // Log and FileServer come from the queue cast to IObjectContext; the cast throws
            // InvalidCastException if the queue does not implement that interface.
            get { return ((IObjectContext)_queue).Log; }
        }

        IFileServer FileServer
        {
            get { return ((IObjectContext)_queue).FileServer; }
        }

        public IFileBatch GetFileBatch(Guid fileBatchId, FileBatchAccess access)
        {
            // The remote branch keys the lookup on queue and job id because no Job object is
            // available.
            var fileBatch = this.IsRemote
                ? this.FileServer.GetJobFileBatchRemoteReplica(_queue, _jobId, fileBatchId, access)
                : this.FileServer.GetFileBatch(_job, fileBatchId, access);
            return fileBatch;
        }

        public Guid Id
        {
            get { return _jobId; }
        }

        public Queue Queue
        {
            get { return _queue; }
        }

        public Job InnerJob
        {
            get
            {
                // Guards callers that need the real Job, since _job is null for remote jobs.
                if (this.IsRemote)
                {
                    throw new InvalidOperationException("Not a local job.");
                }
                return _job;
            }
        }

        public string UploadId
        {
            // Goes through InnerJob, so reading UploadId on a remote job throws
            // InvalidOperationException.
            get { return this.InnerJob.UploadId; }
        }

        public override string ToString()
        {
            return this.IsRemote
                ? string.Format(CultureInfo.InvariantCulture, "remote job {0}", _jobId)
                : _job.ToString();
        }

        public bool IsRemote
        {
            get { return _job == null; }
        }

        /// <summary>
        /// A flag is true exactly when its batch exists; read access is enough to check that.
        /// </summary>
        private bool GetBooleanBackedByFileBatch(Guid fileBatchId)
        {
            var fileBatch = this.GetFileBatch(fileBatchId, FileBatchAccess.Read);
            var exists = fileBatch.Exists;
            return exists;
        }

        private void SetBooleanBackedByFileBatch(Guid fileBatchId, bool value)
        {
            // Flags can only be raised; passing false throws NotSupportedException.
            if (!value)
            {
                throw new NotSupportedException();
            }

            // Returning early when the batch already exists keeps repeated sets from committing
            // again or logging twice.
            var existing = this.GetBooleanBackedByFileBatch(fileBatchId);
            if (existing)
            {
                return;
            }

            var fileBatch = GetFileBatch(fileBatchId, FileBatchAccess.Write);
            fileBatch.Commit(CancellationToken.None);

            // Reverse lookup by reflection: finds the public KnownFileBatch field whose static
            // value equals the id, only to name it in the log. Single throws if no field or more
            // than one field matches, so the id must be exactly one KnownFileBatch value.
            var name = typeof(KnownFileBatch)
                .GetFields()
                .Where(f => Equals(f.GetValue(null), fileBatchId))
                .Select(f => f.Name)
                .Single();
            Log.Trace("Created '{0}' for {1}", name, this);
        }

        /// <summary>
        /// Each of the four flags maps to the KnownFileBatch entry of the same name.
        /// </summary>
        public bool PrintAttachmentsAvailable
        {
            get
            {
                return this.GetBooleanBackedByFileBatch(KnownFileBatch.PrintAttachmentsAvailable);
            }
            set
            {
                this.SetBooleanBackedByFileBatch(KnownFileBatch.PrintAttachmentsAvailable, value);
            }
        }

        public bool PrintAttachmentsComplete
        {
            get
            {
                return this.GetBooleanBackedByFileBatch(KnownFileBatch.PrintAttachmentsComplete);
            }
            set
            {
                this.SetBooleanBackedByFileBatch(KnownFileBatch.PrintAttachmentsComplete, value);
            }
        }

        public bool PrintInformationAvailable
        {
            get
            {
                return this.GetBooleanBackedByFileBatch(KnownFileBatch.PrintInformationAvailable);
            }
            set
            {
                this.SetBooleanBackedByFileBatch(KnownFileBatch.PrintInformationAvailable, value);
            }
        }

        public bool PrintInformationComplete
        {
            get
            {
                return this.GetBooleanBackedByFileBatch(KnownFileBatch.PrintInformationComplete);
            }
            set
            {
                this.SetBooleanBackedByFileBatch(KnownFileBatch.PrintInformationComplete, value);
            }
        }
    }
}
