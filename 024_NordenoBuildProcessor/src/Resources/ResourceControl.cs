/*
 * Runs a named action on a resource of a queue's driver through the print service and copies the
 * action's output files into a new temporary folder. ExecuteAction opens a service channel to the
 * queue's manager and calls ControlDriverResource, then Download fetches the listed files from the
 * file server the result names. The returned ResourceActionResult owns that folder and deletes it
 * when disposed. Cancelling aborts the channel, and the failure that follows surfaces as
 * OperationCanceledException. Dispose only marks the control so later calls throw; no connection
 * is kept between actions.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Print3dService;
using Zendeno;

namespace Nordeno.BuildProcessor.Resources
{
    /// <summary>
    /// Carries out actions with the resources of the driver of a queue, through the service's ControlDriverResource.
    /// </summary>
    public sealed class ResourceControl : IDisposable
    {
        public ResourceControl(Zendeno.Queue queue)
        {
            _queue = queue ?? throw new ArgumentNullException(nameof(queue));
        }

        public void Dispose()
        {
            _disposed = true;
        }

        /// <summary>
        /// Carries out the action and brings its output files into a local folder.
        /// </summary>
        public ResourceActionResult ExecuteAction(ResourceActionOptions options)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // One factory per action: Mono disposes a channel factory when its channel closes.
            var factory = Configuration.CreateServiceChannelFactory(_queue.Manager.Host, _queue.Manager.Port, new NoNotifications());
            var service = factory.CreateChannel();
            try
            {
                ControlDriverResourceResult result;
                // The registration covers only the service call: aborting the channel makes the
                // blocking call fail with a CommunicationException, which the catch below turns
                // into cancellation. During Download, cancellation is checked between files
                // instead.
                using (options.CancellationToken.Register(() => ((ICommunicationObject)service).Abort()))
                {
                    result = service.ControlDriverResource(new ControlLocalDriverResourceParameters
                    {
                        RequestId = Guid.NewGuid(),
                        QueueId = _queue.Id,
                        ResourceName = options.ResourceName,
                        Action = options.Action,
                        InputParameters = options.InputParameters?.Select(p => new DriverResourceActionParameter { Name = p.Name, Value = p.Value }).ToArray(),
                        LocalResource = options.LocalResource,
                    });
                }
                return Download(result, options);
            }
            catch (CommunicationException) when (options.CancellationToken.IsCancellationRequested)
            {
                // Only when cancellation was requested; other communication failures propagate
                // unchanged.
                throw new OperationCanceledException(options.CancellationToken);
            }
            finally
            {
                // Runs on success, failure and cancellation, closing the channel before its
                // factory.
                Utilities.CloseConnection(service);
                factory.CloseConnection();
            }
        }

        ResourceActionResult Download(ControlDriverResourceResult result, ResourceActionOptions options)
        {
            // A new GUID per call gives each action its own folder under the temp path, so
            // concurrent actions never share files.
            var directory = Path.Combine(Path.GetTempPath(), "Nordeno.BuildProcessor.Resources", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // The file server is reached on the manager's host, at the port the action's result
            // reports.
            var fileTransferFactory = Configuration.CreateFileTransferChannelFactory(_queue.Manager.Host, result.FileServerAddress.Port);
            try
            {
                // One channel per call: on Mono a streamed net.tcp channel carries one request.
                var items = fileTransferFactory.CreateChannel().GetJobFiles(Guid.Empty, result.OutputFileBatchId).Items ?? new JobFileBatchItemDto[0];
                foreach (var item in items)
                {
                    options.CancellationToken.ThrowIfCancellationRequested();
                    var path = Path.GetFullPath(Path.Combine(directory, item.RelativePath));
                    // Rejects relative paths that escape the folder: "..\x.bin" resolves beside
                    // the folder and fails the prefix check, and the trailing separator also
                    // rejects a sibling whose name merely starts with the same GUID.
                    if (!path.StartsWith(Path.GetFullPath(directory) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException("The output file path lies outside the folder: " + item.RelativePath);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var source = fileTransferFactory.CreateChannel().DownloadJobFile(Guid.Empty, result.OutputFileBatchId, item.RelativePath))
                    using (var target = File.Create(path))
                    {
                        source.CopyTo(target);
                    }
                    // Keeps the server's modification time, so ResourceActionItem.TimeModified
                    // reports it rather than the download time.
                    File.SetLastWriteTimeUtc(path, item.TimeModified);
                }
                // ToArray fixes the items now, so enumerating the result never re-runs the
                // projection.
                return new ResourceActionResult(directory, items.Select(i => new ResourceActionItem(i.RelativePath, Path.Combine(directory, i.RelativePath))).ToArray());
            }
            catch
            {
                // Any failure, cancellation included, removes the partial download, since no
                // result exists to delete the folder later.
                Directory.Delete(directory, true);
                throw;
            }
            finally
            {
                fileTransferFactory.CloseConnection();
            }
        }

        /// <summary>
        /// The callback of the duplex channel: the control subscribes to no notifications.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        sealed class NoNotifications : IServiceCallbackContract
        {
            public void HandleNotifications(NotificationListDto notificationList)
            {
            }
        }

        readonly Zendeno.Queue _queue;
        bool _disposed;
    }
}
