/*
 * Runs one named resource action with its parameters and input items and keeps the output
 * properties it returns. The driver context is tried first, and the monitor context is used when
 * the driver cannot do it. The queue overload hands Execute to the queue with a predicate that
 * accepts only contexts able to control a resource one way or the other. Progress from either
 * context flows to ProgressChanged.
 */
using Print3d.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DriverWrapperContracts;

namespace Print3dService
{
    internal sealed class DriverResourceController
    {
        public string ResourceName { get; set; }
        public string Action { get; set; }
        public IEnumerable<KeyValuePair<string, string>> InputParameters { get; set; }
        public IEnumerable<KeyValuePair<string, string>> InputItems { get; set; }
        public IFileBatch OutputItems { get; set; }
        public IEnumerable<PropertyDto> OutputProperties { get; private set; }

        public Action<string> ProgressChanged { get; set; }

        private void RaiseProgressChanged(string report)
        {
            ProgressChanged?.Invoke(report);
        }

        public void Execute(IDriverOperationContext operationContext)
        {
            bool shouldControlResourceByMonitor = false;
            if (operationContext.CanControlDriverResource())
            {
                try
                {
                    // The arrays snapshot the inputs; a null OutputItems passes a null base
                    // directory.
                    operationContext.DriverContext.ControlResource(RaiseProgressChanged, operationContext.CancellationToken, ResourceName, Action, InputParameters?.ToArray(), InputItems?.ToArray(), OutputItems?.BaseDirectory, out var outputProperties);
                    OutputProperties = outputProperties;
                }
                catch (NotSupportedOperationException) when (operationContext.CanControlMonitorResource)
                {
                    shouldControlResourceByMonitor = true;
                }
            }
            else
            {
                // The monitor is chosen here without checking CanControlMonitorResource; the
                // predicate in the queue overload requires one of the two abilities.
                shouldControlResourceByMonitor = true;
            }

            if (shouldControlResourceByMonitor)
            {
                operationContext.MonitorContext.ControlResource(RaiseProgressChanged, operationContext.CancellationToken, ResourceName, Action, InputParameters?.ToArray(), InputItems?.ToArray(), OutputItems?.BaseDirectory, out var outputProperties);
                OutputProperties = outputProperties;
            }
        }

        public void Execute(Queue queue, CancellationToken cancellationToken)
        {
            queue.ExecuteDriverOperation(Execute, operationContext => operationContext.CanControlDriverResource() || operationContext.CanControlMonitorResource, cancellationToken);
        }
    }
}
