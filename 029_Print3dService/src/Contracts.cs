/*
 * Defines the wire contracts for moving job files and for pushing change notifications to a
 * one-way callback. The notification classes all derive from one abstract base. A
 * NotificationListDto holds an array typed as that base, and the serializer can rebuild each
 * element only because the base names each derived type with KnownType. The data contracts here
 * share one namespace, and both sides must agree on it for messages to deserialize.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Print3dService
{
    /// <summary>
    /// Only the three EnumMember values are part of the contract. PrintToDriver and
    /// PrintFromMonitor have the same underlying values as Normal and Monitor, so they travel under
    /// those names.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public enum DriverPrintMode
    {
        [EnumMember]
        None,
        [EnumMember]
        Normal,
        [EnumMember]
        Monitor,
        [System.Xml.Serialization.XmlIgnore] PrintToDriver = Normal,
        [System.Xml.Serialization.XmlIgnore] PrintFromMonitor = Monitor
    }

    /// <summary>
    /// Carries no ServiceContract attribute of its own. Its one operation is one-way, so it must
    /// return void and cannot declare faults, and the sender gets no reply or error from how the
    /// receiver handles the list.
    /// </summary>
    public interface IServiceCallbackContract
    {
        [OperationContract(IsOneWay = true)]
        // We need a one way mechanism to signal back to the proxy, so that the calling service will
        // have an opportunity to continue execution and control will not be taken away by the proxy
        void HandleNotifications(NotificationListDto notificationList);
    }
    /// <summary>
    /// Each FaultContract's Action is the SOAP action of that fault message. Client and service
    /// must use the same strings to map a fault back to its detail type.
    /// </summary>
    [ServiceContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public interface IFileTransferContract
    {
        /// <summary>
        /// The file content comes back as a Stream, which the caller should read and close so the
        /// underlying message is released.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
        [FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
        [FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
        [FaultContract(typeof(OperationCanceledFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/OperationCanceledFaultContract")]
        System.IO.Stream DownloadJobFile(Guid jobId, Guid batchId, string relativePath);

        [OperationContract]
        [FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
        [FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
        [FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
        [FaultContract(typeof(OperationCanceledFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/OperationCanceledFaultContract")]
        void UploadJobFile(JobFileUploadMessage msg);

        /// <summary>
        /// Unlike the two operations above, this one declares no OperationCanceledFaultContract, so
        /// only three fault details reach the client typed.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
        [FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
        [FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
        JobFileBatchDto GetJobFiles(Guid jobId, Guid batchId);
    }

    /// <summary>
    /// The KnownType list lets the DataContractSerializer accept a derived instance wherever this
    /// base type is declared. A new notification class needs its own entry here, or serializing a
    /// list that holds it fails.
    /// </summary>
    [KnownType(typeof(ControlDriverResourceNotificationDto))]
    [KnownType(typeof(DeviceAddedNotificationDto))]
    [KnownType(typeof(DeviceRemovedNotificationDto))]
    [KnownType(typeof(DeviceUpdatedNotificationDto))]
    [KnownType(typeof(DeviceStateChangedNotificationDto))]
    [KnownType(typeof(DriverAddedNotificationDto))]
    [KnownType(typeof(DriverRemovedNotificationDto))]
    [KnownType(typeof(DriverUpdatedNotificationDto))]
    [KnownType(typeof(JobAddedNotificationDto))]
    [KnownType(typeof(JobRemovedNotificationDto))]
    [KnownType(typeof(JobUpdatedNotificationDto))]
    [KnownType(typeof(QueueAddedNotificationDto))]
    [KnownType(typeof(QueueRemovedNotificationDto))]
    [KnownType(typeof(QueueUpdatedNotificationDto))]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public abstract class NotificationBaseDto
    {
        /// <summary>
        /// Each notification carries its own Timestamp, separate from the one on
        /// NotificationListDto.
        /// </summary>
        [DataMember]
        public DateTime Timestamp
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DeviceUpdatedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid DeviceId
        {
            get;
            set;
        }

        /// <summary>
        /// EmitDefaultValue = false drops a null Device from the message, so the receiver then gets
        /// only DeviceId. DeviceId itself is always written, even when it is Guid.Empty.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DeviceDto Device
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DriverAddedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid DriverId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public DriverDto Driver
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DriverRemovedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid DriverId
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DriverUpdatedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid DriverId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public DriverDto Driver
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class JobAddedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid QueueId
        {
            get;
            set;
        }

        [DataMember]
        public Guid JobId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public JobDto Job
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class JobRemovedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid QueueId
        {
            get;
            set;
        }

        [DataMember]
        public Guid JobId
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class JobUpdatedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid QueueId
        {
            get;
            set;
        }

        [DataMember]
        public Guid JobId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public JobDto Job
        {
            get;
            set;
        }

        /// <summary>
        /// JobStatus is a flags enum, so OldJobStatus may hold several bits at once. The serializer
        /// writes such a value as a list of member names, and a bit with no EnumMember name cannot
        /// be written.
        /// </summary>
        [DataMember]
        // This will allow the creation of a move delta.
        public Zendeno.JobStatus OldJobStatus
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueueAddedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid QueueId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public QueueDto Queue
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueueRemovedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid QueueId
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueueUpdatedNotificationDto : NotificationBaseDto
    {
        [DataMember]
        public Guid QueueId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public QueueDto Queue
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Used as the argument of the one-way callback. Each array element is written with its runtime
    /// type, which must be among the base's known types.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class NotificationListDto
    {
        [DataMember]
        public NotificationBaseDto[] Notifications
        {
            get;
            set;
        }

        [DataMember]
        public DateTime Timestamp
        {
            get;
            set;
        }

        /// <summary>
        /// Index is a plain int and is always written, including 0.
        /// </summary>
        [DataMember]
        public int Index
        {
            get;
            set;
        }
    }
}
