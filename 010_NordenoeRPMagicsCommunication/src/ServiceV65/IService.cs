namespace Nordeno.eRP.Magics.Communication.ServiceV65 {
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Nordeno.eRP.Magics.Interfaces", Name="OrderedPartState")]
    public enum OrderedPartState {
        
        [EnumMember()]
        Default,
        
        [EnumMember()]
        Obsolete,
        
        [EnumMember()]
        Split,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65", ConfigurationName="ServiceV65.IService", CallbackContract=typeof(IServiceCallback))]
    public interface IService {
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/CommitParts")]
        void CommitParts(List<PartInfo> commitPartList);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/CommitPlatform")]
        void CommitPlatform(PlatformInfo platformInfo);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/CreateOrder")]
        void CreateOrder(List<PartInfo> partsToCommit);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/CreateQuote")]
        void CreateQuote(List<PartInfo> partsToCommit);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/OpenMainWindow")]
        void OpenMainWindow();
        
        [OperationContract(Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetLocalTempPath", ReplyAction="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetLocalTempPathRes" +
            "ponse")]
        string GetLocalTempPath();
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/Ping")]
        void Ping();
        
        [OperationContract(Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetOrderedPartInfo", ReplyAction="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetOrderedPartInfoRes" +
            "ponse")]
        OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId);
        
        [OperationContract(Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetLabelTags", ReplyAction="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetLabelTagsRespon" +
            "se")]
        LabelTagSet GetLabelTags();
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/SelectPartsInStreamics")]
        void SelectPartsInStreamics(List<PartInfo> parts);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/SelectVirtualPartsInStreamics")]
        void SelectVirtualPartsInStreamics(PlatformInfo platform, List<System.Guid> guids);
        
        [OperationContract(Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/BringWindowToFrontInStreamics", ReplyAction="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/BringWindowToFrontInS" +
            "treamicsResponse")]
        bool BringWindowToFrontInStreamics();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceCallback {
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/OnPartCommitted")]
        void OnPartCommitted(int id, string guid, string destPath, long syncObject);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/OnPlatformCommitted")]
        void OnPlatformCommitted(int id, long syncObject);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/LoadParts")]
        void LoadParts(List<PartInfo> partList, PartLoadSetting loadingScene, PartMemorySetting memorySetting);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/LoadPlatform")]
        void LoadPlatform(PlatformInfo info);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/BringWindowToFront")]
        void BringWindowToFront();
        
        [OperationContract(Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetClientInfo", ReplyAction="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/GetClientInfoResp" +
            "onse")]
        string GetClientInfo();
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/SelectParts")]
        void SelectParts(List<System.Guid> revisionGuids);
        
        [OperationContract(IsOneWay=true, Action="http://nordeno.com/Streamics/Client/MagicsAPI/Service/v65/IService/SelectVirtualParts")]
        void SelectVirtualParts(List<System.Guid> guids);
    }
}
