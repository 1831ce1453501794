using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;

namespace Nordeno.eRP.Magics.Communication.ServiceV40
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace = "http://nordeno.com/eRP/Client/Service", ConfigurationName = "ServiceV40.IClientService", CallbackContract = typeof(IClientServiceCallback))]
	internal interface IClientService
	{
		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/CommitPart", ReplyAction = "*", IsOneWay = true)]
		void CommitPart(List<PartInfo> commitPartList);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/CommitPlatform", ReplyAction = "*", IsOneWay = true)]
		void CommitPlatform(int parentId, string prevImageFile, string machineFile, Dictionary<string, object> extProperties, List<PartInfo> commitPartList, System.Int64 syncObject);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/CreateOrder", ReplyAction = "*", IsOneWay = true)]
		void CreateOrder(List<PartInfo> commitPartList);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/CreateQuote", ReplyAction = "*", IsOneWay = true)]
		void CreateQuote(List<PartInfo> commitPartList);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/OpenDialog", ReplyAction = "*", IsOneWay = true)]
		void OpenDialog(string dialogName, bool showModal);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/GetLocalTempPath", ReplyAction = "http://nordeno.com/eRP/Client/Service/IClientService/GetLocalTempPathResponse")]
		string GetLocalTempPath(int id);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/Ping", ReplyAction = "*", IsOneWay = true)]
		void Ping();
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	internal interface IClientServiceCallback
	{
		/// <summary>
		/// Function to notify eRP on the results of a commit request
		/// </summary>
		/// <param name="id">part id in eRP</param>
		/// <param name="guid">part guid</param>
		/// <param name="destPath">destination path for the file</param>
		/// <param name="syncObject">a long sent from eRP, MUST be the same session as in the request</param>
		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/OnPartCommited", ReplyAction = "*", IsOneWay = true)]
		void OnPartCommited(int id, string guid, string destPath, System.Int64 syncObject);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/OnPartLoadFinished", ReplyAction = "*", IsOneWay = true)]
		void OnPartLoadFinished(List<PartInfo> partList, PartLoadSetting loadSettings, PartMemorySetting memorySettings);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/OnPlatformDownloaded", ReplyAction = "*", IsOneWay = true)]
		void OnPlatformDownloaded(int id, string destPath, Dictionary<string, object> extProperties, List<PartInfo> partList, System.Int64 syncObject);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/OnPlatformCommited", ReplyAction = "*", IsOneWay = true)]
		void OnPlatformCommited(int id, System.Int64 syncObject);

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/BringWindowToFront", ReplyAction = "*", IsOneWay = true)]
		void BringWindowToFront();

		[OperationContract(Action = "http://nordeno.com/eRP/Client/Service/IClientService/GetClientInfo", ReplyAction = "http://nordeno.com/eRP/Client/Service/IClientService/GetClientInfoResponse")]
		string GetClientInfo();
	}


	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContractAttribute(ConfigurationName = "ServiceV40.IeRPClientService", CallbackContract = typeof(IeRPClientServiceCallback))]
	internal interface IeRPClientService
	{
		[OperationContractAttribute(Action = "http://tempuri.org/IeRPClientService/CommitPart", ReplyAction = "*", IsOneWay = true)]
		void CommitPart(List<PartInfo> commitPartList);

		[OperationContractAttribute(Action = "http://tempuri.org/IeRPClientService/CommitPlatform", ReplyAction = "*", IsOneWay = true)]
		void CommitPlatform(int parentId, string prevImageFile, string machineFile, System.Collections.Generic.Dictionary<string, object> extProperties, System.Collections.Generic.List<PartInfo> commitPartList, System.Int64 syncObject);

		[OperationContractAttribute(Action = "http://tempuri.org/IeRPClientService/CreateOrder", ReplyAction = "*", IsOneWay = true)]
		void CreateOrder(System.Collections.Generic.List<PartInfo> commitPartList);

		[OperationContractAttribute(Action = "http://tempuri.org/IeRPClientService/CreateQuote", ReplyAction = "*", IsOneWay = true)]
		void CreateQuote(System.Collections.Generic.List<PartInfo> commitPartList);

		[OperationContractAttribute(Action = "http://tempuri.org/IeRPClientService/OpenDialog", ReplyAction = "*", IsOneWay = true)]
		void OpenDialog(string dialogName, bool showModal);

		[OperationContractAttribute(Action = "http://tempuri.org/IeRPClientService/GetLocalTempPath", ReplyAction = "http://tempuri.org/IeRPClientService/GetLocalTempPathResponse")]
		string GetLocalTempPath(int id);

		[OperationContractAttribute(Action = "http://tempuri.org/IeRPClientService/Ping", ReplyAction = "*", IsOneWay = true)]
		void Ping();
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	internal interface IeRPClientServiceCallback
	{
		/// <summary>
		/// Function to notify eRP on the results of a commit request
		/// </summary>
		/// <param name="id">part id in eRP</param>
		/// <param name="guid">part guid</param>
		/// <param name="destPath">destination path for the file</param>
		/// <param name="syncObject">a long sent from eRP, MUST be the same session as in the request</param>
		[OperationContract(Action = "http://tempuri.org/IeRPClientService/OnPartCommited", ReplyAction = "*", IsOneWay = true)]
		void OnPartCommited(int id, string guid, string destPath, System.Int64 syncObject);

		[OperationContract(Action = "http://tempuri.org/IeRPClientService/OnPartLoadFinished", ReplyAction = "*", IsOneWay = true)]
		void OnPartLoadFinished(System.Collections.Generic.List<PartInfo> partList, PartLoadSetting loadSettings, PartMemorySetting memorySettings);

		[OperationContract(Action = "http://tempuri.org/IeRPClientService/OnPlatformDownloaded", ReplyAction = "*", IsOneWay = true)]
		void OnPlatformDownloaded(int id, string destPath, System.Collections.Generic.Dictionary<string, object> extProperties, System.Collections.Generic.List<PartInfo> partList, System.Int64 syncObject);

		[OperationContract(Action = "http://tempuri.org/IeRPClientService/OnPlatformCommited", ReplyAction = "*", IsOneWay = true)]
		void OnPlatformCommited(int id, System.Int64 syncObject);

		[OperationContract(Action = "http://tempuri.org/IeRPClientService/BringWindowToFront", ReplyAction = "*", IsOneWay = true)]
		void BringWindowToFront();

		[OperationContract(Action = "http://tempuri.org/IeRPClientService/GetClientInfo", ReplyAction = "http://tempuri.org/IeRPClientService/GetClientInfoResponse")]
		string GetClientInfo();
	}
}
