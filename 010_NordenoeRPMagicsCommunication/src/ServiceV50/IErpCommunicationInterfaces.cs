using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Nordeno.eRP.Magics.Communication.ServiceV50
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace="http://nordeno.com/eRP/Client/Service/v50", ConfigurationName="ServiceV50.IClientService", CallbackContract=typeof(IClientServiceCallback))]
	public interface IClientService
	{
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/CommitPart", ReplyAction="*", IsOneWay=true)]
		void CommitPart(System.Collections.Generic.List<PartInfo> commitPartList);
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/CommitPlatform", ReplyAction="*", IsOneWay=true)]
		void CommitPlatform(PlatformInfo platformInfo);
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/CreateOrder", ReplyAction="*", IsOneWay=true)]
		void CreateOrder(System.Collections.Generic.List<PartInfo> partsToCommit);
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/CreateQuote", ReplyAction="*", IsOneWay=true)]
		void CreateQuote(System.Collections.Generic.List<PartInfo> partsToCommit);
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/OpenMainWindow", ReplyAction="*", IsOneWay=true)]
		void OpenMainWindow();
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/GetLocalTempPath", ReplyAction="http://nordeno.com/eRP/Client/Service/v50/IClientService/GetLocalTempPathResponse")]
		string GetLocalTempPath();
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/Ping", ReplyAction="*", IsOneWay=true)]
		void Ping();
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/GetOrderedPartInfo", ReplyAction="http://nordeno.com/eRP/Client/Service/v50/IClientService/GetOrderedPartInfoRespons" +
			"e")]
		OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId);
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
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/OnPartCommited", ReplyAction="*", IsOneWay=true)]
		void OnPartCommited(int id, string guid, string destPath, long syncObject);
		
		/// <summary>
		/// Function to notify eRP on the results of a platform commit request
		/// </summary>
		/// <param name="id">Platform ID in eRP</param>
		/// <param name="syncObject">Long sent from eRP upon commit request. Argument "syncObject" MUST be the same.</param>
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/OnPlatformCommited", ReplyAction="*", IsOneWay=true)]
		void OnPlatformCommited(int id, long syncObject);
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/OnPartDownloaded", ReplyAction="*", IsOneWay=true)]
		void OnPartDownloaded(System.Collections.Generic.List<PartInfo> partList, PartLoadSetting loadSettings, PartMemorySetting memorySettings);
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/OnPlatformDownloaded", ReplyAction="*", IsOneWay=true)]
		void OnPlatformDownloaded(PlatformInfo info);
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/BringWindowToFront", ReplyAction="*", IsOneWay=true)]
		void BringWindowToFront();
		
		[OperationContract(Action="http://nordeno.com/eRP/Client/Service/v50/IClientService/GetClientInfo", ReplyAction="http://nordeno.com/eRP/Client/Service/v50/IClientService/GetClientInfoResponse")]
		string GetClientInfo();
	}

	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name="OrderedPartState", Namespace="http://schemas.datacontract.org/2004/07/Nordeno.eRP.Magics.Interfaces.V50")]
	public enum OrderedPartState
	{
		
		[EnumMember()]
		Default = 0,
		
		[EnumMember()]
		Obsolete = 1,
		
		[EnumMember()]
		Split = 2,
	}
}
