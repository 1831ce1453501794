namespace Nordeno.eRP.Magics.Communication.ServiceV63 {
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nordeno.eRP.Magics.Interfaces", Name = "OrderedPartState")]
    public enum OrderedPartState
    {

        [EnumMember()]
        Default,

        [EnumMember()]
        Obsolete,

        [EnumMember()]
        Split,
    }



    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63", ConfigurationName = "ServiceV63.IService", CallbackContract = typeof(IServiceCallback))]
    public interface IService
    {
        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/CommitParts")]
        void CommitParts(List<PartInfo> commitPartList);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/CommitPlatform")]
        void CommitPlatform(PlatformInfo platformInfo);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/CreateOrder")]
        void CreateOrder(List<PartInfo> partsToCommit);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/CreateQuote")]
        void CreateQuote(List<PartInfo> partsToCommit);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/OpenMainWindow")]
        void OpenMainWindow();
        
        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetLocalTempPath", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetLocalTempPathResponse")]
        string GetLocalTempPath();

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/Ping")]
        void Ping();

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetOrderedPartInfo", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetOrderedPartInfoResponse")]
        OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId);

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetLabelTags", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetLabelTagsResponse")]
        LabelTagSet GetLabelTags();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceCallback
    {
        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/OnPartCommitted")]
        void OnPartCommitted(int id, string guid, string destPath, long syncObject);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/OnPlatformCommitted")]
        void OnPlatformCommitted(int id, long syncObject);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/LoadParts")]
        void LoadParts(List<PartInfo> partList, PartLoadSetting loadingScene, PartMemorySetting memorySetting);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/LoadPlatform")]
        void LoadPlatform(PlatformInfo info);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/BringWindowToFront")]
        void BringWindowToFront();

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetClientInfo", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/GetClientInfoResponse")]
        string GetClientInfo();

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/SelectParts")]
        void SelectParts(List<System.Guid> revisionGuids);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v63/IService/SelectVirtualParts")]
        void SelectVirtualParts(List<System.Guid> guids);
    }
}
