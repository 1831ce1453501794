using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;

namespace Nordeno.eRP.Magics.Communication.ServiceV41
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace = "http://nordeno.com/eRP/Client/Service/v41", ConfigurationName = "ServiceV41.IClientService", CallbackContract = typeof(IClientServiceCallback))]
	public interface IClientService
	{
		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/CommitPart", ReplyAction = "*", IsOneWay = true)]
		void CommitPart(List<PartInfo> commitPartList);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/CommitPlatform", ReplyAction = "*", IsOneWay = true)]
		void CommitPlatform(PlatformInfo platformInfo);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/CreateOrder", ReplyAction = "*", IsOneWay = true)]
		void CreateOrder(List<PartInfo> partsToCommit);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/CreateQuote", ReplyAction = "*", IsOneWay = true)]
		void CreateQuote(List<PartInfo> partsToCommit);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/OpenMainWindow", ReplyAction = "*", IsOneWay = true)]
		void OpenMainWindow();

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/GetLocalTempPath", ReplyAction = "http://nordeno.com/eRP/Client/Service/v41/IClientService/GetLocalTempPathResponse")]
		string GetLocalTempPath();

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/Ping", ReplyAction = "*", IsOneWay = true)]
		void Ping();
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public interface IClientServiceCallback
	{
		/// <summary>
		/// Function to notify eRP on the results of a part commit request
		/// </summary>
		/// <param name="id">Part ID in eRP</param>
		/// <param name="guid">Part GUID</param>
		/// <param name="destPath">Destination path for the file</param>
		/// <param name="syncObject">Long sent from eRP upon commit request. Argument "syncObject" MUST be the same.</param>
		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/OnPartCommited", ReplyAction = "*", IsOneWay = true)]
		void OnPartCommited(int id, string guid, string destPath, System.Int64 syncObject);

		/// <summary>
		/// Function to notify eRP on the results of a platform commit request
		/// </summary>
		/// <param name="id">Platform ID in eRP</param>
		/// <param name="syncObject">Long sent from eRP upon commit request. Argument "syncObject" MUST be the same.</param>
		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/OnPlatformCommited", ReplyAction = "*", IsOneWay = true)]
		void OnPlatformCommited(int id, System.Int64 syncObject);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/OnPartDownloaded", ReplyAction = "*", IsOneWay = true)]
		void OnPartDownloaded(List<PartInfo> partList, PartLoadSetting loadSettings, PartMemorySetting memorySettings);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/OnPlatformDownloaded", ReplyAction = "*", IsOneWay = true)]
		void OnPlatformDownloaded(PlatformInfo info);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/BringWindowToFront", ReplyAction = "*", IsOneWay = true)]
		void BringWindowToFront();

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/v41/IClientService/GetClientInfo", ReplyAction = "http://nordeno.com/eRP/Client/Service/v41/IClientService/GetClientInfoResponse")]
		string GetClientInfo();
	}
}
