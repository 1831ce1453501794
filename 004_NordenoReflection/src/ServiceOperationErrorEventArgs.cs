/*
 * Carries the exception of a failed service operation to OperationFailed handlers.
 */
namespace Nordeno.ServiceModel {
    public sealed class ServiceOperationErrorEventArgs : System.EventArgs {
        public ServiceOperationErrorEventArgs(System.Exception error) {
            Error = error;
        }

        public System.Exception Error { get; private set; }
    }
}
