/*
 * View of the driver that a driver operation runs against: a cancellation token, the driver,
 * monitor and device-monitor objects, permission checks that gate what the operation may do, and
 * the list of processors. CanProcess takes the processor ids to test, and the other checks need no
 * input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using DriverHost;
using DriverWrapperContracts;

namespace Print3dService
{
   internal interface IDriverOperationContext
   {
      CancellationToken  CancellationToken { get; }

      DriverContext      DriverContext { get; }
      MonitorContext     MonitorContext { get; }
      DeviceMonitor      DeviceMonitor { get; }

      bool CanControlDriverResource();
      bool CanControlMonitorResource { get; }
      bool CanProcessRequest();
      bool CanGetPrintDetails { get; }
      bool CanProcess(IEnumerable<Guid> processorIds);
      bool CanPrint { get; }
      bool CanUpload { get; }

      IEnumerable<ProcessorInformationDto> GetProcessors();
   }
}
