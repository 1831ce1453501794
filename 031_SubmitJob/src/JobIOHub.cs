using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using Zendeno;

namespace SubmitJob
{
    /// <summary>
    /// Links a job being submitted to the I/O service of the application that started SubmitJob (<c>-ioService</c>, the name of its pipe):
    /// when the hub is released after the job was submitted, the service learns the queue and the id of the job, to follow it and collect its output.
    /// </summary>
    internal sealed class JobIOHub : IDisposable
    {
        private static readonly int ConnectTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;

        private readonly Job _job;
        private readonly string _ioServiceId;

        public JobIOHub(Job job, string ioServiceId)
        {
            _job = job;
            _ioServiceId = ioServiceId;
        }

        public void Dispose()
        {
            // A job that was not submitted has no submitter yet: the service tells it.
            if (null == _job.Submitter)
            {
                return;
            }

            using (var pipe = new NamedPipeClientStream(".", _ioServiceId, PipeDirection.Out))
            {
                pipe.Connect(ConnectTimeout);
                using (var writer = new StreamWriter(pipe))
                {
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}", _job.Queue.Id, _job.Id));
                }
            }
        }
    }
}
