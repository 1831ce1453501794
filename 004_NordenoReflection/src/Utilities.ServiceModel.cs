namespace Zendeno {
    public static partial class Utilities {
        /// <summary>
        /// Closes the channel, host or factory gracefully, aborting it when that fails or it has faulted.
        /// </summary>
        public static void CloseConnection(this System.ServiceModel.ICommunicationObject communicationObject) {
            if (communicationObject.State == System.ServiceModel.CommunicationState.Faulted) {
                communicationObject.Abort();
                return;
            }
            if (communicationObject is System.ServiceModel.IClientChannel && System.Type.GetType("Mono.Runtime") != null) {
                // Mono's service never answers the end of a session (Close waits out its timeout), and Abort disposes the
                // factory's shared channel factory: send the end of the session and don't wait for the answer.
                try {
                    communicationObject.Close(System.TimeSpan.FromMilliseconds(100));
                }
                catch (System.Exception e) when (e is System.ServiceModel.CommunicationException || e is System.TimeoutException) {
                }
                return;
            }
            try {
                communicationObject.Close();
            }
            catch (System.Exception e) when (e is System.ServiceModel.CommunicationException || e is System.TimeoutException) {
                communicationObject.Abort();
            }
        }

        /// <summary>
        /// Closes a channel given as its contract.
        /// </summary>
        public static void CloseConnection(object channel) {
            CloseConnection((System.ServiceModel.ICommunicationObject)channel);
        }

        /// <summary>
        /// Tells whether the channel can still carry calls.
        /// </summary>
        public static bool IsConnectionAlive(this System.ServiceModel.ICommunicationObject communicationObject) {
            System.ServiceModel.CommunicationState state = communicationObject.State;
            return state == System.ServiceModel.CommunicationState.Created || state == System.ServiceModel.CommunicationState.Opening || state == System.ServiceModel.CommunicationState.Opened;
        }

        /// <summary>
        /// Tells whether the error comes from the connection rather than from the other side's answer.
        /// </summary>
        public static bool IsConnectionError(this System.Exception exception) {
            exception = Nordeno.Threading.TaskHelper.GetBaseException(exception);
            return (exception is System.ServiceModel.CommunicationException && !(exception is System.ServiceModel.FaultException))
                || exception is System.TimeoutException;
        }
    }
}
