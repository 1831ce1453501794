/*
 * Specializes a job's print task. Device states are queried for the job within the caller's
 * limits, and the log comes from the print information request instead of the generic task
 * attachments. That response is copied into the common attachments shape so the shared log code
 * can read it.
 */
using System.Collections.Generic;
using System.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// The print task of a job: its print information comes from the device.
    /// </summary>
    public sealed class JobPrintTask : JobTask
    {
        internal JobPrintTask(Job job, JobTaskDto dto)
            : base(job, dto)
        {
        }

        /// <summary>
        /// Gets the device states recorded while the job was printed.
        /// </summary>
        public IEnumerable<DeviceState> GetDeviceStates(GetDeviceStatesOptions options)
        {
            // The optional time limits are converted from local time to UTC before they are sent.
            var request = new QueryDeviceStateParameters
            {
                QueueId = Job.Queue.Id,
                JobId = Job.Id,
                MaxAmount = options.MaxAmount,
                StartTime = options.StartTime?.ToUniversalTime(),
                EndTime = options.EndTime?.ToUniversalTime(),
                StartIndex = options.StartIndex,
                EndIndex = options.EndIndex,
            };
            // The begin and end calls run back to back, so this blocks until the states arrive.
            var result = Job.Connection.Call(service => service.EndQueryDeviceState(service.BeginQueryDeviceState(request, null, null)));
            // A missing list gives an empty array, and each state is built with the job's queue.
            return (result.DeviceStates ?? new DeviceStateDto[0]).Select(d => new DeviceState(Job.Queue, d)).ToArray();
        }

        internal override TaskAttachmentsResponse QueryLog(bool peekOnly, bool waitForCompletion)
        {
            var request = new PrintInformationRequest
            {
                QueueId = Job.Queue.Id,
                JobId = Job.Id,
                PeekOnly = peekOnly,
                WaitForCompletion = waitForCompletion,
                OperationTimeout = Configuration.ServiceOperationDefaultTimeout,
            };
            var response = Job.Connection.Call(service => service.EndGetPrintInformation(service.BeginGetPrintInformation(request, null, null)));
            return new TaskAttachmentsResponse
            {
                Available = response.Available,
                Complete = response.Complete,
                FileBatchId = response.FileBatchId,
                Directory = response.Directory,
                Log = response.Log,
            };
        }
    }
}
