/*
 * Gives a monitor its view of the host, mirroring the driver context. Version, device identity and
 * log come from the monitor wrapper context, and events are built by EventFactory with it as
 * notifier. Unlike a driver, a monitor can look up print contexts by upload id through a
 * PrintContextProvider, and it may not report property changes.
 */
using System;
using System.Collections.Generic;
using DriverWrapperContracts;
using Zendeno;
using Zendeno.Drivers;

namespace DriverClrWrapper
{
    internal sealed class MonitorContext : IDriverContext, IEventFactory
    {
        private readonly IMonitorWrapperContext _monitorWrapperContext;
        private readonly PrintContextProvider _printContextProvider;

        public MonitorContext(IMonitorWrapperContext monitorWrapperContext)
        {
            _monitorWrapperContext = monitorWrapperContext;
            _printContextProvider = new PrintContextProvider(monitorWrapperContext);
        }

        Version IDriverContext.ApiVersion => _monitorWrapperContext.ApiVersion;

        Guid IDriverContext.DeviceId => _monitorWrapperContext.DeviceId;

        Guid IDriverContext.DeviceModelId => _monitorWrapperContext.DeviceModelId;

        LogBase IDriverContext.Log => _monitorWrapperContext.Log;

        IPrintContext IDriverContext.TryGetPrintContext(string uploadId)
        {
            return _printContextProvider.TryGetPrintContext(uploadId);
        }

        void IDriverContext.NotifyPropertiesChanged(IEnumerable<Zendeno.Drivers.Property> properties)
        {
            // Property change notifications are refused for monitors by throwing
            // NotSupportedException.
            throw new NotSupportedException("This method should only be called by a driver.");
        }

        Zendeno.Drivers.Event IEventFactory.CreateEvent(Type eventType)
        {
            return EventFactory.CreateEvent(eventType, _monitorWrapperContext);
        }
    }
}
