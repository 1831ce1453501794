using System;
using System.IO;
using System.ServiceModel;

namespace Print3dService
{
    /// <summary>
    /// Calls each file transfer operation of a remote server on a channel of its own: a streamed net.tcp
    /// channel serves one request under Mono.
    /// </summary>
    internal sealed class FileTransferPerCallChannel : IFileTransferContract
    {
        readonly ChannelFactory<IFileTransferContract> _factory;

        public FileTransferPerCallChannel(ChannelFactory<IFileTransferContract> factory)
        {
            _factory = factory;
        }

        // Closing a channel under Mono disposes the factory's inner factory: the channels are left to end with their call.
        public Stream DownloadJobFile(Guid jobId, Guid batchId, string relativePath) =>
            _factory.CreateChannel().DownloadJobFile(jobId, batchId, relativePath);

        public void UploadJobFile(JobFileUploadMessage msg) => _factory.CreateChannel().UploadJobFile(msg);

        public JobFileBatchDto GetJobFiles(Guid jobId, Guid batchId) => _factory.CreateChannel().GetJobFiles(jobId, batchId);
    }
}
