/*
 * Contract for passing on a driver event request and returning its response.
 */
using DriverWrapperContracts;

namespace Print3dService
{
   internal interface IDriverEventDispatcher
   {
      NotifyEventResponse NotifyEvent(NotifyEventRequest request);
   }
}
