/*
 * Declares the WCF contracts between the service and a driver host. IServiceContract carries the
 * service's requests to the host, and IServiceCallbackContract carries the host's notifications
 * and queries back. One-way operations return once the message is sent, with no result or fault.
 * The rest wait for the other side's reply. Operations that can fail declare typed faults, each
 * with its own action.
 */
using DriverWrapperContracts;
using Nordeno.Security;
using Zendeno;
using Property = DriverWrapperContracts.Property;
using System;
using System.ServiceModel;

namespace DriverHost
{
    /// <summary>
    /// Naming the callback contract lets a DuplexChannelFactory take a callback object along with
    /// the channel.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IServiceCallbackContract))]
    public interface IServiceContract
    {
        /// <summary>
        /// As a one-way call, the caller gets neither a return value nor a fault from the host.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ExecuteOperationAsync(OperationRequest request);

        /// <summary>
        /// Despite the Async suffix, these are request-reply, so the caller waits for the host to
        /// answer.
        /// </summary>
        [OperationContract]
        void AbortOperationAsync(int operationId);

        [OperationContract]
        void PauseOperationAsync(int operationId);

        [OperationContract]
        void ResumeOperationAsync(int operationId);

        /// <summary>
        /// A DriverFaultContract fault thrown here reaches the caller as FaultException of that
        /// type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(DriverFaultContract), Action = DriverFaultContract.Action)]
        ProcessorInformation[] GetProcessors();

        [OperationContract(IsOneWay = true)]
        void NotifyDelegatedOperationProgressChanged(int operationId, string report);
    }

    [ServiceContract(Name = "IServiceContract")] // Mono: the service hosts the callbacks for a driver host's own connections (Configuration.Service)
    public interface IServiceCallbackContract
    {
        [OperationContract(IsOneWay = true)]
        void NotifyOperationCompleted(int operationId, int orderNo, OperationResponse response);

        [OperationContract(IsOneWay = true)]
        void NotifyOperationProgressChanged(int operationId, int orderNo, OperationProgressDto progress);

        [OperationContract(IsOneWay = true)]
        void NotifyDeviceStateChanged(DeviceStateDto state);

        [OperationContract(IsOneWay = true)]
        void NotifyProcessorsReleased(int operationId, Guid[] processorIds);

        /// <summary>
        /// Request-reply, so the host blocks until the service returns the print request.
        /// </summary>
        [OperationContract]
        PrintRequest TryGetPrintRequest(string uploadId);

        [OperationContract]
        void NotifyPropertiesChanged(Property[] properties);

        [OperationContract]
        void NotifyPrintDetailsStateChanged(string uploadId, int operationId, PrintDetailsState state);

        /// <summary>
        /// The two derived faults each have their own action, so a receiver can tell them apart
        /// from the base fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(DriverFaultContract), Action = DriverFaultContract.Action)]
        [FaultContract(typeof(NotSupportedOperationFaultContract), Action = NotSupportedOperationFaultContract.Action)]
        [FaultContract(typeof(TimeoutFaultContract), Action = TimeoutFaultContract.Action)]
        NotifyEventResponse NotifyEvent(NotifyEventRequest request);

        [OperationContract]
        [FaultContract(typeof(DriverFaultContract), Action = DriverFaultContract.Action)]
        [FaultContract(typeof(NotSupportedOperationFaultContract), Action = NotSupportedOperationFaultContract.Action)]
        [FaultContract(typeof(TimeoutFaultContract), Action = TimeoutFaultContract.Action)]
        OperationResponse DelegateOperation(OperationRequest request);
    }
}
