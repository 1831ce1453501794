/*
 * Event data that offers a queue's suitable drivers to a handler and takes back the chosen driver
 * id.
 */
using System;
using System.Collections.Generic;

namespace CommonUI
{
  public sealed class ChooseQueueDriverEventArgs : EventArgs
  {
    public string QueueName { get; set; }

    public IEnumerable<ChooseDriverViewModel.Driver> SuitableDrivers { get; set; }

    public Guid ChosenDriverId { get; set; }
  }
}
