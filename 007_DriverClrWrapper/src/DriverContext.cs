/*
 * Gives a loaded driver its view of the host. Version, device identity and log are read straight
 * from the wrapper context, and property changes are forwarded to it. Events are built by
 * EventFactory with the wrapper context as their notifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriverWrapperContracts;
using Zendeno;
using Zendeno.Drivers;

namespace DriverClrWrapper
{
    internal sealed class DriverContext : IDriverContext, IEventFactory
    {
        private readonly IDriverWrapperContext _wrapperContext;

        public DriverContext(IDriverWrapperContext wrapperContext)
        {
            _wrapperContext = wrapperContext;
        }

        Version IDriverContext.ApiVersion => _wrapperContext.ApiVersion;

        Guid IDriverContext.DeviceId => _wrapperContext.DeviceId;

        Guid IDriverContext.DeviceModelId => _wrapperContext.DeviceModelId;

        LogBase IDriverContext.Log => _wrapperContext.Log;

        IPrintContext IDriverContext.TryGetPrintContext(string uploadId)
        {
            // Drivers get no print contexts; this always returns null.
            return null;
        }

        void IDriverContext.NotifyPropertiesChanged(IEnumerable<Zendeno.Drivers.Property> properties)
        {
            if (properties == null)
                throw new ArgumentNullException(nameof(properties));

            // Converts to contract properties eagerly, so the driver's sequence is enumerated
            // once, here.
            _wrapperContext.NotifyPropertiesChanged(properties.Select(p => new DriverWrapperContracts.Property {Name = p.Name, Value = p.Value}).ToArray());
        }

        Zendeno.Drivers.Event IEventFactory.CreateEvent(Type eventType)
        {
            return EventFactory.CreateEvent(eventType, _wrapperContext);
        }
    }
}
