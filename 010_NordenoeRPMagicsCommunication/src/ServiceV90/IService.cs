namespace Nordeno.eRP.Magics.Communication.ServiceV90 {
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nordeno.eRP.Magics.Interfaces", Name = "OrderedPartState")]
    public enum OrderedPartState {

        [EnumMember()]
        Default,

        [EnumMember()]
        Obsolete,

        [EnumMember()]
        Split,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90", ConfigurationName = "ServiceV90.IService", CallbackContract = typeof(IServiceCallback))]
    public interface IService {

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/CommitParts")]
        void CommitParts(List<PartInfo> commitPartList);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/CommitPlatform")]
        void CommitPlatform(PlatformInfo platformInfo);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/CreateOrder")]
        void CreateOrder(List<PartInfo> partsToCommit);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/CreateQuote")]
        void CreateQuote(List<PartInfo> partsToCommit);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/OpenMainWindow")]
        void OpenMainWindow();

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetLocalTempPath", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetLocalTempPathRes" +
            "ponse")]
        string GetLocalTempPath();

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/Ping")]
        void Ping();

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetOrderedPartInfo", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetOrderedPartInfoRes" +
            "ponse")]
        OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId);

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetLabelTags", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetLabelTagsRespon" +
            "se")]
        LabelTagSet GetLabelTags();

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/SelectPartsInStreamics")]
        void SelectPartsInStreamics(List<PartInfo> parts);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/SelectVirtualPartsInStreamics")]
        void SelectVirtualPartsInStreamics(PlatformInfo platform, List<System.Guid> guids);

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/BringWindowToFrontInStreamics", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/BringWindowToFrontIn" +
            "StreamicsResponse")]
        bool BringWindowToFrontInStreamics();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceCallback {

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/OnPartCommitted")]
        void OnPartCommitted(int id, string guid, string destPath, long syncObject);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/OnPlatformCommitted")]
        void OnPlatformCommitted(int id, long syncObject);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/LoadParts")]
        void LoadParts(List<PartInfo> partList, PartLoadSetting loadingScene, PartMemorySetting memorySetting);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/LoadPlatform")]
        void LoadPlatform(PlatformInfo info);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/BringWindowToFront")]
        void BringWindowToFront();

        [OperationContract(Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetClientInfo", ReplyAction = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/GetClientInfoResp" +
            "onse")]
        string GetClientInfo();

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/SelectParts")]
        void SelectParts(List<System.Guid> revisionGuids);

        [OperationContract(IsOneWay = true, Action = "http://nordeno.com/Streamics/Client/MagicsAPI/Service/v90/IService/SelectVirtualParts")]
        void SelectVirtualParts(List<System.Guid> guids);
    }
}
