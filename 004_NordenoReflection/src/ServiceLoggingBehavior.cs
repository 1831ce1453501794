/*
 * Plugs into WCF as a service behavior: when the host applies dispatch behaviors, it adds itself
 * as an error handler to each channel dispatcher. Every error those dispatchers pass to it is
 * raised as the OperationFailed event. It leaves the faults sent to clients unchanged and adds no
 * binding parameters or checks.
 */
namespace Nordeno.ServiceModel {
    /// <summary>
    /// A service behavior that reports the errors of the service's operations.
    /// </summary>
    public sealed class ServiceLoggingBehavior : System.ServiceModel.Description.IServiceBehavior, System.ServiceModel.Dispatcher.IErrorHandler {
        public event System.EventHandler<ServiceOperationErrorEventArgs> OperationFailed;

        void System.ServiceModel.Description.IServiceBehavior.AddBindingParameters(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<System.ServiceModel.Description.ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection bindingParameters) {
        }

        void System.ServiceModel.Description.IServiceBehavior.ApplyDispatchBehavior(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase) {
            // Only ChannelDispatcher instances carry an ErrorHandlers collection, so other
            // dispatcher kinds are skipped.
            foreach (System.ServiceModel.Dispatcher.ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers) {
                System.ServiceModel.Dispatcher.ChannelDispatcher channelDispatcher = dispatcher as System.ServiceModel.Dispatcher.ChannelDispatcher;
                if (channelDispatcher != null) {
                    channelDispatcher.ErrorHandlers.Add(this);
                }
            }
        }

        void System.ServiceModel.Description.IServiceBehavior.Validate(System.ServiceModel.Description.ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase) {
        }

        bool System.ServiceModel.Dispatcher.IErrorHandler.HandleError(System.Exception error) {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call can't cause a NullReferenceException.
            System.EventHandler<ServiceOperationErrorEventArgs> handler = OperationFailed;
            if (handler != null) {
                handler(this, new ServiceOperationErrorEventArgs(error));
            }
            // Returning false tells WCF that the error is not handled, so WCF's own handling goes
            // on as it would without this behavior.
            return false;
        }

        void System.ServiceModel.Dispatcher.IErrorHandler.ProvideFault(System.Exception error, System.ServiceModel.Channels.MessageVersion version, ref System.ServiceModel.Channels.Message fault) {
        }
    }
}
