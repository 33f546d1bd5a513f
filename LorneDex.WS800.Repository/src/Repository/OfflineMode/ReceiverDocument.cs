namespace LorneDex.WS800.Repository.Repository.OfflineMode {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode", IsNullable=false)]
    public class ReceiverDocument {
        
        private SystemStatusType systemStatusField;
        
        private SlotType[] slotsField;
        
        private GPIOModel gPIOField;
        
        private OLEDType oLEDTimeoutField;
        
        private PresetType[] factoryPresetsField;
        
        private PresetType[] userPresetsField;
        
        private string nameField;
        
        private string idField;
        
        public SystemStatusType systemStatus {
            get => this.systemStatusField;
            set => this.systemStatusField = value;
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("slot", IsNullable=false)]
        public SlotType[] slots {
            get => this.slotsField;
            set => this.slotsField = value;
        }
        
        public GPIOModel GPIO {
            get => this.gPIOField;
            set => this.gPIOField = value;
        }
        
        public OLEDType OLEDTimeout {
            get => this.oLEDTimeoutField;
            set => this.oLEDTimeoutField = value;
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("factoryPreset", IsNullable=false)]
        public PresetType[] factoryPresets {
            get => this.factoryPresetsField;
            set => this.factoryPresetsField = value;
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("userPreset", IsNullable=false)]
        public PresetType[] userPresets {
            get => this.userPresetsField;
            set => this.userPresetsField = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get => this.nameField;
            set => this.nameField = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string id {
            get => this.idField;
            set => this.idField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class SystemStatusType {
        
        private ConnectionType connectionField;
        
        private CommLinkType commLinkTypeField;
        
        private string alertField;
        
        public ConnectionType connection {
            get => this.connectionField;
            set => this.connectionField = value;
        }
        
        public CommLinkType commLinkType {
            get => this.commLinkTypeField;
            set => this.commLinkTypeField = value;
        }
        
        public string alert {
            get => this.alertField;
            set => this.alertField = value;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class PresetType {
        
        private string presetNumberField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string PresetNumber {
            get => this.presetNumberField;
            set => this.presetNumberField = value;
        }
        
        public string Name {
            get => this.nameField;
            set => this.nameField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class OLEDType {
        
        private OLEDModeType oLEDModeField;
        
        private string dimAfterField;
        
        public OLEDModeType OLEDMode {
            get => this.oLEDModeField;
            set => this.oLEDModeField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string dimAfter {
            get => this.dimAfterField;
            set => this.dimAfterField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class GPIOType {
        
        private PinConfjgType pinConfigField;
        
        private SignalAssignmentType signalAssignmentField;
        
        private string slotAssignmentField;
        
        private GPIOStateType gPIOStateField;
        
        public PinConfjgType pinConfig {
            get => this.pinConfigField;
            set => this.pinConfigField = value;
        }
        
        public SignalAssignmentType signalAssignment {
            get => this.signalAssignmentField;
            set => this.signalAssignmentField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string slotAssignment {
            get => this.slotAssignmentField;
            set => this.slotAssignmentField = value;
        }
        
        public GPIOStateType GPIOState {
            get => this.gPIOStateField;
            set => this.gPIOStateField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class GPIOModel {
        
        private bool isRS232Field;
        
        private GPIOType[] gPIOsField;
        
        public bool isRS232 {
            get => this.isRS232Field;
            set => this.isRS232Field = value;
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("GPIO", IsNullable=false)]
        public GPIOType[] GPIOs {
            get => this.gPIOsField;
            set => this.gPIOsField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class ChannelType {
        
        private string channelNumberField;
        
        private string rfSignalAField;
        
        private string rfSignalBField;
        
        private string rfClipAField;
        
        private string rfClipBField;
        
        private double frequencyField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string channelNumber {
            get => this.channelNumberField;
            set => this.channelNumberField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string rfSignalA {
            get => this.rfSignalAField;
            set => this.rfSignalAField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string rfSignalB {
            get => this.rfSignalBField;
            set => this.rfSignalBField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string rfClipA {
            get => this.rfClipAField;
            set => this.rfClipAField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string rfClipB {
            get => this.rfClipBField;
            set => this.rfClipBField = value;
        }
        
        public double frequency {
            get => this.frequencyField;
            set => this.frequencyField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class VolumnType {
        
        private string levelField;
        
        private string muteField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string level {
            get => this.levelField;
            set => this.levelField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string mute {
            get => this.muteField;
            set => this.muteField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class BatteryType {
        
        private string runtimeHourField;
        
        private string levelField;
        
        private BatteryDefinition batteryTypeField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string runtimeHour {
            get => this.runtimeHourField;
            set => this.runtimeHourField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string level {
            get => this.levelField;
            set => this.levelField = value;
        }
        
        public BatteryDefinition batteryType {
            get => this.batteryTypeField;
            set => this.batteryTypeField = value;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LorneDex.WS800.Repository.Repository.OfflineMode")]
    public class SlotType {
        
        private string audioLevelField;
        
        private DiversityType diversityField;
        
        private TxStatusType txStatusField;
        
        private PowerSwitchModeType powerSwitchModeField;
        
        private TxRFPowerModeType txRFPowerField;
        
        private LowCutType lowCutField;
        
        private AudioPadType padField;
        
        private BatteryType batteryField;
        
        private VolumnType mainOutputField;
        
        private VolumnType headphoneField;
        
        private string txPreamGainField;
        
        private RfStandbyModeType rfStandbyModeField;
        
        private MuteModeType muteModeField;
        
        private AesEncryptionType aesEncryptionField;
        
        private ChannelModeType slotModeField;
        
        private TxLockType txLockField;
        
        private string berField;
        
        private TxButtonModeType buttonModeField;
        
        private ChannelType rfChannelField;
        
        private TransmiterType transmiterTypeField;
        
        private string slotNumberField;
        
        private string nameField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string audioLevel {
            get => this.audioLevelField;
            set => this.audioLevelField = value;
        }
        
        public DiversityType diversity {
            get => this.diversityField;
            set => this.diversityField = value;
        }
        
        public TxStatusType txStatus {
            get => this.txStatusField;
            set => this.txStatusField = value;
        }
        
        public PowerSwitchModeType powerSwitchMode {
            get => this.powerSwitchModeField;
            set => this.powerSwitchModeField = value;
        }
        
        public TxRFPowerModeType txRFPower {
            get => this.txRFPowerField;
            set => this.txRFPowerField = value;
        }
        
        public LowCutType lowCut {
            get => this.lowCutField;
            set => this.lowCutField = value;
        }
        
        public AudioPadType pad {
            get => this.padField;
            set => this.padField = value;
        }
        
        public BatteryType battery {
            get => this.batteryField;
            set => this.batteryField = value;
        }
        
        public VolumnType mainOutput {
            get => this.mainOutputField;
            set => this.mainOutputField = value;
        }
        
        public VolumnType headphone {
            get => this.headphoneField;
            set => this.headphoneField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string txPreamGain {
            get => this.txPreamGainField;
            set => this.txPreamGainField = value;
        }
        
        public RfStandbyModeType rfStandbyMode {
            get => this.rfStandbyModeField;
            set => this.rfStandbyModeField = value;
        }
        
        public MuteModeType muteMode {
            get => this.muteModeField;
            set => this.muteModeField = value;
        }
        
        public AesEncryptionType aesEncryption {
            get => this.aesEncryptionField;
            set => this.aesEncryptionField = value;
        }
        
        public ChannelModeType slotMode {
            get => this.slotModeField;
            set => this.slotModeField = value;
        }
        
        public TxLockType txLock {
            get => this.txLockField;
            set => this.txLockField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string ber {
            get => this.berField;
            set => this.berField = value;
        }
        
        public TxButtonModeType buttonMode {
            get => this.buttonModeField;
            set => this.buttonModeField = value;
        }
        
        public ChannelType rfChannel {
            get => this.rfChannelField;
            set => this.rfChannelField = value;
        }
        
        public TransmiterType transmiterType {
            get => this.transmiterTypeField;
            set => this.transmiterTypeField = value;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string slotNumber {
            get => this.slotNumberField;
            set => this.slotNumberField = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get => this.nameField;
            set => this.nameField = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string id {
            get => this.idField;
            set => this.idField = value;
        }
    }
}
