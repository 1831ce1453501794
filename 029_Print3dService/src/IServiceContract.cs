using System;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Runtime.Serialization;

namespace Print3dService {
	/// <summary>
	/// The service contract for communication with the Windows service.
	/// For further service knowhow see https://msdn.microsoft.com/en-us/library/ms731059(v=vs.110).aspx
	/// </summary>
	[ServiceContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11", CallbackContract = typeof(IServiceCallbackContract))]
	public interface IServiceContract
	{
		#region Service management

		/// <summary>
		/// Gets the service configuration and state information.
		/// </summary>
		/// <returns>The requested information.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		ServiceInformationDto GetServiceInformation();

		/// <summary>
		/// Sets the notification parameters.
		/// </summary>
		/// <param name="parameters">The notification parameters.</param>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		void SetNotificationParameters(NotificationParametersDto parameters);
		
		/// <summary>
		/// Registers the device to the devices list provided with the dto.
		/// </summary>
		/// <param name="dto">The data transfer object containing device information.</param>
		/// <returns>GUID of the registered device.</returns>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		Guid RegisterDevice(DeviceDto dto);

		/// <summary>
		/// Unregisters the device.
		/// </summary>
		/// <param name="id">The device guid.</param>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		void UnregisterDevice(Guid id);

		/// <summary>
		/// Gets the device guids.
		/// </summary>
		/// <returns>List of guids for devices registered.</returns>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		Guid[] GetDevices();

		/// <summary>
		/// Gets the device information.
		/// </summary>
		/// <param name="id">The guid of the device to get.</param>
		/// <returns>The device information.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		DeviceDto GetDevice(Guid id);
		#endregion Service management

		#region Driver Resource management

		/// <summary>
		/// Registers the driver.
		/// </summary>
		/// <param name="definitionPath">The driver definition path.</param>
		/// <returns>GUID of the registered driver.</returns>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		Guid RegisterDriver(string definitionPath);

		/// <summary>
		/// Unregisters the driver.
		/// </summary>
		/// <param name="id">Specifies the driver GUID to unregister.</param>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		void UnregisterDriver(Guid id);

		/// <summary>
		/// Gets the driver guids.
		/// </summary>
		/// <returns>List of driver registered.</returns>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		Guid[] GetDrivers();

		/// <summary>
		/// Gets the driver information.
		/// </summary>
		/// <param name="id">Specifies the driver GUID to get information of.</param>
		/// <returns>The driver information.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		DriverDto GetDriver(Guid id);

		/// <summary>
		/// Controls the driver resource.
		/// </summary>
		/// <param name="parameters">The driver resource control parameters.</param>
		/// <returns>Driver resource control result.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(OperationCanceledFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/OperationCanceledFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		ControlDriverResourceResult ControlDriverResource(ControlDriverResourceParameters parameters);

		#endregion Driver resource management

		#region Queue management

		/// <summary>
		/// Registers the queue.
		/// </summary>
		/// <param name="dto">The queue creation dto.</param>
		/// <returns>GUID of the registered Queue.</returns>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		Guid RegisterQueue(QueueCreationDto dto);

		/// <summary>
		/// Gets the list of queue guids.
		/// </summary>
		/// <returns>List of queue registered.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		Guid[] GetQueues();

		/// <summary>
		/// Queries the service for a page of Queue information objects.
		/// </summary>
		/// <param name="request">The page index and parameters for querying queues.</param>
		/// <returns>The page of Queue information objects or the exception thrown by the service.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		QueryQueuesResult QueryQueues(QueryQueuesParameters request);

		/// <summary>
		/// Gets the queue.
		/// </summary>
		/// <param name="id">GUID of a queue.</param>
		/// <returns>The queue information.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		QueueDto GetQueue(Guid id);

		/// <summary>
		/// Updates the queue.
		/// </summary>
		/// <param name="id">The queue guid.</param>
		/// <param name="dto">Information pertaining to the queue holding guid id.</param>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		void UpdateQueue(Guid id, QueueDto dto);

		/// <summary>
		/// Executes the queue action identified by the 2nd parameter with the queue represented by the first parameter.
		/// </summary>
		/// <param name="id">GUID of a queue.</param>
		/// <param name="action">The action.</param>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		void ExecuteQueueAction(Guid id, QueueAction action);

		/// <summary>
		/// Begins the queue synchronization with the service. In case the service has more up-to-date data than the synchronization data, the response message contains the changes to make changes. Otherwise, if the synchronization data is more up-to-date than the service data, an UpdateQueueResult.MetaDataChanged flag is set.
		/// </summary>
		/// <param name="queueId">The queue guid.</param>
		/// <param name="queueDto">The Queue dto.</param>
		/// <returns>The result to the request.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		QueueSyncDto SynchronizeQueue(Guid queueId, QueueSyncDto queueDto);

		#endregion Queue management

		#region Jobs management

		/// <summary>
		/// Processes the jobs request.
		/// </summary>
		/// <param name="request">The XML string containing the request-specific parameters.</param>
		/// <param name="queueId">The queue guid.</param>
		/// <param name="target">The destination of the request.</param>
		/// <returns>The XML string containing the request-specific output. The buffer must use UTF-8 encoding.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		string ProcessRequest(string request, Guid queueId, RequestTarget target);

		/// <summary>
		/// Gets the job processors.
		/// </summary>
		/// <returns>The list of all job processors.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		ProcessorInformationDto[] GetProcessors(Guid queueId, RequestTarget target);

		/// <summary>
		/// Begins to clean device.
		/// </summary>
		/// <param name="request">The clean data transfer object.</param>
		/// <param name="callback">The user defined callback.</param>
		/// <param name="state">The user defined state object.</param>
		/// <returns>The IAsyncResult interface.</returns>
		[OperationContract(AsyncPattern = true)]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		IAsyncResult BeginCleanDevice(CleanDeviceParameters request, AsyncCallback callback, Object state);
		/// <summary>
		/// Ends the device cleanup.
		/// </summary>
		/// <param name="result">The async result.</param>
		/// <returns>The operation result instance.</returns>
		CleanDeviceResult EndCleanDevice(IAsyncResult result);

		/// <summary>
		/// Queries the device state.
		/// </summary>
		/// <param name="request">The query data transfer object.</param>
		/// <param name="callback">The query callback.</param>
		/// <param name="state">The state object.</param>
		/// <returns>The asynchronous result object.</returns>
		[OperationContract(AsyncPattern = true)]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		IAsyncResult BeginQueryDeviceState(QueryDeviceStateParameters request, AsyncCallback callback, Object state);
		/// <summary>
		/// Gets the device state.
		/// </summary>
		/// <param name="asyncResult">The asynchronous result object.</param>
		/// <returns>The result object of the operation.</returns>
		QueryDeviceStateResult EndQueryDeviceState(IAsyncResult asyncResult);

		/// <summary>
		/// Controls the server.
		/// </summary>
		/// <param name="request">The server control data transfer object.</param>
		/// <param name="callback">The query callback.</param>
		/// <param name="state">The state object.</param>
		/// <returns>The asynchronous result object.</returns>
		[OperationContract(AsyncPattern = true)]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(OperationCanceledFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/OperationCanceledFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		IAsyncResult BeginControlServer(ControlServerParameters request, AsyncCallback callback, Object state);
		/// <summary>
		/// Gets the server control operation result.
		/// </summary>
		/// <param name="asyncResult">The asynchronous result.</param>
		/// <returns>The operation result object.</returns>
		ControlServerResult EndControlServer(IAsyncResult asyncResult);
		
		/// <summary>
		/// Executes the action for the job.
		/// </summary>
		/// <param name="queueId">The queue that hosts the job.</param>
		/// <param name="jobId">The job.</param>
		/// <param name="action">The action.</param>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		void ExecuteJobAction(Guid queueId, Guid jobId, JobAction action);

		/// <summary>
		/// Adds a job to a queue.
		/// </summary>
		/// <param name="request">The add job parameters.</param>
		/// <returns>The add job result.</returns>
		[OperationContract, LocalUseOnly]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(OperationCanceledFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/OperationCanceledFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		AddJobResult AddJob(AddJobParameters request);

		/// <summary>
		/// Updates the job information.
		/// </summary>
		/// <param name="queueId">The queue guid.</param>
		/// <param name="jobDto">The job dto.</param>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		void UpdateJob(Guid queueId, JobDto jobDto);

		/// <summary>
		/// Queries the service for a page of job information objects.
		/// </summary>
		/// <param name="request">The page index and parameters for querying jobs.</param>
		/// <returns>The page of job information objects or the exception thrown by the service.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		QueryJobsResult QueryJobs(QueryJobsParameters request);

		/// <summary>
		/// Deletes the jobs.
		/// </summary>
		/// <param name="request">The job deletion parameters.</param>
		/// <returns>The query result object.</returns>
		[OperationContract]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		DeleteJobsResult DeleteJobs(DeleteJobsParameters request);

		/// <summary>
		/// Gets the task attachments.
		/// </summary>
		/// <param name="request">The parameters required to fetch the attachments.</param>
		/// <param name="callback">The query callback.</param>
		/// <param name="state">The state object.</param>
		/// <returns>The asynchronous result object.</returns>
		[OperationContract(AsyncPattern = true)]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		IAsyncResult BeginGetTaskAttachments(TaskAttachmentsRequest request, AsyncCallback callback, object state);
		/// <summary>
		/// Gets the attachments of a task.
		/// </summary>
		/// <param name="result">The asynchronous result object.</param>
		/// <returns>The operation response object.</returns>
		TaskAttachmentsResponse EndGetTaskAttachments(IAsyncResult result);

		/// <summary>
		/// Gets information about the print process of a task.
		/// </summary>
		/// <param name="request">The request to get information for.</param>
		/// <param name="callback">The asynchronous operation callback.</param>
		/// <param name="state">The custom state parameter.</param>
		/// <returns>The asynchronous result.</returns>
		[OperationContract(AsyncPattern = true)]
		[FaultContract(typeof(ServiceFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/ServiceFaultContract")]
		[FaultContract(typeof(NoSuchObjectFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract")]
		[FaultContract(typeof(TimeoutFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/TimeoutFaultContract")]
		[FaultContract(typeof(UnauthorizedAccessFaultContract), Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract")]
		IAsyncResult BeginGetPrintInformation(PrintInformationRequest request, AsyncCallback callback, object state);
		/// <summary>
		/// Gets the information about the print process.
		/// </summary>
		/// <param name="result">The asynchronous result object.</param>
		/// <returns>The response.</returns>
		PrintInformationResponse EndGetPrintInformation(IAsyncResult result);
		#endregion Jobs management
	}

	/// <summary>
	/// Enumerates the job actions.
	/// </summary>
	[DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
	public enum JobAction
	{
		/// <summary>
		/// None has no EnumMember, so it is left out of the data contract and the
		/// DataContractSerializer cannot send it. Being the zero value, it is also what
		/// default(JobAction) and an unset field hold. An ExecuteJobAction call carrying it
		/// therefore fails on the client side before the service is reached. Only Pause, Resume and
		/// Abort can cross the wire.
		/// </summary>
		None,
		/// <summary>
		/// Enum members are written on the wire by name, so renaming Pause, Resume or Abort breaks
		/// existing clients even though the numbers stay the same. Reordering or inserting members
		/// keeps the wire form but shifts the implicit ordinals (None = 0, Pause = 1, Resume = 2,
		/// Abort = 3) that in-process code sees.
		/// </summary>
		[EnumMember] Pause,
		[EnumMember] Resume,
		[EnumMember] Abort,
	}

	/// <summary>
	/// Specifies the target for the request.
	/// </summary>
	[DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
	public enum RequestTarget
	{
		/// <summary>
		/// No target, invalid parameter.
		/// </summary>
		None,
		/// <summary>
		/// Targeted at local driver or devices.
		/// </summary>
		[EnumMember] LocalDriver,
		/// <summary>
		/// Targeted at remote drivers or devices.
		/// </summary>
		[EnumMember] RemoteDriver,
	}
	
	/// <summary>
	/// Enumerates the queue actions.
	/// </summary>
	[DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
	public enum QueueAction
	{
		/// <summary>
		/// As with JobAction.None, this zero value has no EnumMember and cannot be serialized. A
		/// QueueAction left at its default makes ExecuteQueueAction fail on the client side rather
		/// than reach the service as a no-op.
		/// </summary>
		None,
		/// <summary>
		/// Pause, Resume, Purge and Unregister travel by name. Their implicit ordinals (1 to 4)
		/// only hold as long as the declaration order is kept, because no explicit values are
		/// assigned.
		/// </summary>
		[EnumMember] Pause,
		[EnumMember] Resume,
		[EnumMember] Purge,
		[EnumMember] Unregister,
	}

	/// <summary>
	/// Partial definition of the job synchronization state changes.
	/// </summary>
	[DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11"), Flags]
	public enum JobSyncChange : uint
	{
		/// <summary>
		/// No change.
		/// </summary>
		[EnumMember]
		None = 0,
		/// <summary>
		/// The new job name.
		/// </summary>
		[EnumMember]
		Name = 1 << 0,
		/// <summary>
		/// The processing state of the queue.
		/// </summary>
		[EnumMember]
		Processing = 1 << 1,
		/// <summary>
		/// Whether a job abortion was requested.
		/// </summary>
		[EnumMember]
		AbortionRequested = 1 << 2,
		/// <summary>
		/// Denotes the pausing or resuming state of the job.
		/// </summary>
		[EnumMember]
		PausedOrResumed = 1 << 3,
		/// <summary>
		/// Denotes the deletion request of the job.
		/// </summary>
		[EnumMember]
		DeletionRequested = 1 << 4,
		/// <summary>
		/// The new job was recently added.
		/// </summary>
		[EnumMember]
		NewlyAdded = 1 << 5,
		/// <summary>
		/// The members from here down are aliases that reuse bits already defined above, so the
		/// flags still occupy only bits 0 to 5 and 1 &lt;&lt; 6 is the next free bit. None of them
		/// has EnumMember, so the DataContractSerializer writes a matching value under the primary
		/// name. For example, a change of 32 goes out as NewlyAdded, never as Files or JobMoved.
		/// Files and JobMoved share bit 1 &lt;&lt; 5 with NewlyAdded, so a test such as (change
		/// &amp; JobSyncChange.Files) != 0 is also true for a newly added job or a moved job. The
		/// three cases cannot be told apart from the flags alone. Enum.ToString on 32 may return
		/// any of the three names, so code must not branch on the formatted name.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] Files = NewlyAdded,
		/// <summary>
		/// JobMoved is the same bit as NewlyAdded and Files. Setting it is indistinguishable from
		/// setting either of the others, and clearing any one of them clears all three.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] JobMoved = NewlyAdded,
		/// <summary>
		/// State equals Processing (1 &lt;&lt; 1). Setting State together with Processing yields 2,
		/// not a combined value, so the two never count as separate changes.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] State = Processing,
		/// <summary>
		/// Abort equals AbortionRequested (1 &lt;&lt; 2), giving code that mirrors JobAction.Abort
		/// a matching name. It still travels as AbortionRequested.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] Abort = AbortionRequested,
		/// <summary>
		/// Pause equals PausedOrResumed (1 &lt;&lt; 3), so it is also set when a job was resumed.
		/// There is no separate resume bit; whether the job is now paused or running has to come
		/// from the job data itself, not from this flag.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] Pause = PausedOrResumed,
		/// <summary>
		/// Delete equals DeletionRequested (1 &lt;&lt; 4). The largest value any combination can
		/// reach is 63 (bits 0 to 5), whichever names are used to build it.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] Delete = DeletionRequested,
	}
	/// <summary>
	/// Enumerates the job file flags.
	/// </summary>
	[DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11"), Flags]
	public enum JobFileFlag : uint
	{
		/// <summary>
		/// Invalid job file flag with no value.
		/// </summary>
		[EnumMember]
		None = 0,
		/// <summary>
		/// Specifies that the job file is not accessible by the UI.
		/// </summary>
		[EnumMember]
		InvisibleToUI = 1 << 0,
		/// <summary>
		/// Specifies that the file will be auto deleted after the job has been committed.
		/// </summary>
		[EnumMember]
		DeleteAfterCommit = 1 << 1,
	}
}
