using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Nordeno.eRP.Magics.Communication.ServiceV60
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60", ConfigurationName = "ServiceV60.IService", CallbackContract = typeof(IServiceCallback))]
	public interface IService
	{
		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/CommitParts", ReplyAction = "*", IsOneWay = true)]
		void CommitParts(System.Collections.Generic.List<PartInfo> commitPartList);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/CommitPlatform", ReplyAction = "*", IsOneWay = true)]
		void CommitPlatform(PlatformInfo platformInfo);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/CreateOrder", ReplyAction = "*", IsOneWay = true)]
		void CreateOrder(System.Collections.Generic.List<PartInfo> partsToCommit);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/CreateQuote", ReplyAction = "*", IsOneWay = true)]
		void CreateQuote(System.Collections.Generic.List<PartInfo> partsToCommit);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/OpenMainWindow", ReplyAction = "*", IsOneWay = true)]
		void OpenMainWindow();

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetLocalTempPath", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetLocalTempPathResponse")]
		string GetLocalTempPath();

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/Ping", ReplyAction = "*", IsOneWay = true)]
		void Ping();

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetOrderedPartInfo", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetOrderedPartInfoResponse")]
		OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetLabelTags", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetLabelTagsResponse")]
		LabelTagSet GetLabelTags();
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public interface IServiceCallback
	{
		/// <summary>
		/// Function to notify eRP on the results of a part commit request
		/// </summary>
		/// <param name="id">Part ID in eRP</param>
		/// <param name="guid">Part GUID</param>
		/// <param name="destPath">Destination path for the file</param>
		/// <param name="syncObject">Long sent from eRP upon commit request. Argument "syncObject" MUST be the same.</param>
		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/OnPartCommitted", ReplyAction = "*", IsOneWay = true)]
		void OnPartCommitted(int id, string guid, string destPath, long syncObject);

		/// <summary>
		/// Function to notify eRP on the results of a platform commit request
		/// </summary>
		/// <param name="id">Platform ID in eRP</param>
		/// <param name="syncObject">Long sent from eRP upon commit request. Argument "syncObject" MUST be the same.</param>
		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/OnPlatformCommitted", ReplyAction = "*", IsOneWay = true)]
		void OnPlatformCommitted(int id, long syncObject);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/LoadParts", ReplyAction = "*", IsOneWay = true)]
		void LoadParts(System.Collections.Generic.List<PartInfo> partList, PartLoadSetting loadingScene, PartMemorySetting memorySetting);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/LoadPlatform", ReplyAction = "*", IsOneWay = true)]
		void LoadPlatform(PlatformInfo info);

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/BringWindowToFront", ReplyAction = "*", IsOneWay = true)]
		void BringWindowToFront();

		[OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetClientInfo", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v60/IService/GetClientInfoResponse")]
		string GetClientInfo();
	}

	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name = "OrderedPartState", Namespace = "http://schemas.datacontract.org/2004/07/Nordeno.eRP.Magics.Interfaces")]
	public enum OrderedPartState
	{
		[EnumMember]
		Default = 0,

		[EnumMember]
		Obsolete = 1,

		[EnumMember]
		Split = 2,
	}
}
