/*
 * An endpoint behavior that, when dispatch behaviors are applied, registers itself as a
 * call-context initializer on every operation of the endpoint. Around each call, the thread's UI
 * culture is swapped for the configured one and then restored. The other behavior hooks do
 * nothing, so client runtimes are left untouched.
 */
namespace Zendeno {
    /// <summary>
    /// Runs each operation of an endpoint with the given UI culture.
    /// </summary>
    public sealed class UICultureAwareServiceOperation : System.ServiceModel.Description.IEndpointBehavior, System.ServiceModel.Dispatcher.ICallContextInitializer {
        private readonly System.Globalization.CultureInfo _culture;

        public UICultureAwareServiceOperation(System.Globalization.CultureInfo culture) {
            _culture = culture;
        }

        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters) {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime) {
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher) {
            foreach (System.ServiceModel.Dispatcher.DispatchOperation operation in endpointDispatcher.DispatchRuntime.Operations) {
                // One instance serves every operation and call; its only state is the culture
                // fixed at construction.
                operation.CallContextInitializers.Add(this);
            }
        }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint) {
        }

        object System.ServiceModel.Dispatcher.ICallContextInitializer.BeforeInvoke(System.ServiceModel.InstanceContext instanceContext, System.ServiceModel.IClientChannel channel, System.ServiceModel.Channels.Message message) {
            System.Globalization.CultureInfo previous = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = _culture;
            // The returned culture comes back as correlationState to AfterInvoke for the same
            // call, so the thread regains its earlier UI culture once the operation ends.
            return previous;
        }

        void System.ServiceModel.Dispatcher.ICallContextInitializer.AfterInvoke(object correlationState) {
            System.Threading.Thread.CurrentThread.CurrentUICulture = (System.Globalization.CultureInfo)correlationState;
        }
    }
}
