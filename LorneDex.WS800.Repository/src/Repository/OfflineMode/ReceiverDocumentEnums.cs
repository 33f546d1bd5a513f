// The enums of ReceiverDocument (the xsd-generated part). ImportUtil.ConvertToReceiver maps each onto
// the Model enum of the same meaning by member name, so every member name equals the Model member.
// They sit one namespace above OfflineMode, so GUI files that import both OfflineMode and the Model
// namespaces see one ConnectionType, TransmiterType, ...
namespace LorneDex.WS800.Repository.Repository {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum ConnectionType {
        Offline,
        Com,
        Ethernet,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum CommLinkType {
        Offline,
        LinkOk,
        LinkError,
        LinkReconnect,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum OLEDModeType {
        BrightIfAnyTxOnline,
        BrightAtSyncing,
        AlwayBright,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum PinConfjgType {
        unused,
        input,
        output,
        RS232TX,
        RS232RX,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum SignalAssignmentType {
        LogicMute,
        LowBattery,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum GPIOStateType {
        UNASSERTED,
        ASSERTED,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum BatteryDefinition {
        NIMH,
        Alkaline,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum DiversityType {
        AntenaA,
        AntenaB,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum TxStatusType {
        Off,
        On,
        Mute,
        KeyMismatch,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum PowerSwitchModeType {
        OnOff,
        OnMute,
        OnOn,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum TxRFPowerModeType {
        mw1,
        mw10,
        mw25,
        mw50,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum LowCutType {
        Off,
        On,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum AudioPadType {
        Off,
        On,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum RfStandbyModeType {
        Disabled,
        Enabled,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum MuteModeType {
        Logic,
        Hard,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum AesEncryptionType {
        Off,
        On,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum ChannelModeType {
        Stage,
        Conference,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum TxLockType {
        Off,
        On,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum TxButtonModeType {
        ToggleOnOff,
        PushToTalk,
        PushToMute,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public enum TransmiterType {
        Boundary,
        Bodypack,
        HandHeld,
        Podium,
    }
}
