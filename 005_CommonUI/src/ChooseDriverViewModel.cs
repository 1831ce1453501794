/*
 * Holds the data for a driver-choice prompt: the queue name, the candidate drivers and the one
 * that was picked. NoSuitableDrivers is true when Drivers is empty and throws if Drivers is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zendeno;

namespace CommonUI
{
    public sealed class ChooseDriverViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public sealed class Driver
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Version { get; set; }
        }

        public string QueueName { get; set; }
        public IEnumerable<Driver> Drivers { get; set; }

        public bool NoSuitableDrivers
        {
            get { return !Drivers.Any(); }
        }

        public Driver ChosenDriver { get; set; }
    }
}
