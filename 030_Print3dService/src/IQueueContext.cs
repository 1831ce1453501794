/*
 * Object context scoped to one queue, adding its id, its device, filtered jobs and driver
 * extensions.
 */
using System;
using System.Collections.Generic;

namespace Print3dService
{
   internal interface IQueueContext : IObjectContext
   {
      Guid             QueueId { get; }
      Device           Device { get; }

      IEnumerable<Job> GetJobs(Func<Job, bool> filter);

      IEnumerable<Driver> GetExtensions();
   }
}
