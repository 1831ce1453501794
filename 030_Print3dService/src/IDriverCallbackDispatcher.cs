/*
 * Contract through which driver callbacks reach the service: delegated operations and event
 * notifications return responses, while device-state and property changes are one-way.
 */
using System.Collections.Generic;
using DriverHost;
using DriverWrapperContracts;

namespace Print3dService
{
   internal interface IDriverCallbackDispatcher
   {
      OperationResponse     DelegateOperation(OperationRequest request);
      void                  NotifyDeviceStateChanged(DriverHost.DeviceStateDto deviceState);
      NotifyEventResponse   NotifyEvent(NotifyEventRequest request);
      void                  NotifyPropertyChanged(IEnumerable<Property> properties);
   }
}
