using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ChannelMode = LorneDex.WS800.Model.Slot.ChannelMode;
using ConnectionType = LorneDex.WS800.Model.SystemStatus.ConnectionType;
using GPIOModel = LorneDex.WS800.Model.GPIO.GPIOModel;
using ReceiverCardVO = LorneDex.WS800.Model.ModelVO.ReceiverCardVO;
using ReceiverSystemStatus = LorneDex.WS800.Model.SystemStatus.ReceiverSystemStatus;

namespace LorneDex.WS800.Model
{
    /// <summary>
    /// One receiver and its slots, as read from the device or a settings file. Written to files
    /// with XmlSerializer, so every stored member is a public get/set property.
    /// </summary>
    public class Receiver : ModelBase
    {
        private string _name;
        private ReceiverSystemStatus _systemStatus;

        /// <summary>
        /// Mute bits of the last status reply, one entry per slot (up to 8), shared by all
        /// receivers.
        /// </summary>
        public static int[] MAIN_MUTE_DATA { get; set; } = new int[8];

        public static int[] HP_MUTE_DATA { get; set; } = new int[8];

        public int Id { get; set; }

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public string Address { get; set; }

        public string ReceiverIndex { get; set; }

        public ReceiverMode Mode { get; set; }

        public string Model { get; set; }

        public ConnectionType ConType { get; set; }

        public ReceiverSystemStatus SystemStatus
        {
            get { return _systemStatus; }
            set { Set(ref _systemStatus, value); }
        }

        /// <summary>
        /// An offline receiver (made up or loaded from a file) has no connection type.
        /// </summary>
        public bool IsOnline => ConType != ConnectionType.Offline;

        public ObservableCollection<Slot.Slot> Slots { get; set; }

        public List<Preset> Presets { get; set; } = new List<Preset>();

        public GPIOModel GPIO { get; set; }

        public OLEDModel OLEDTimeout { get; set; }

        /// <summary>
        /// A Dialog never reads GetEnet and keeps this, which the Ethernet settings dialog shows and saves.
        /// </summary>
        public EthernetModel Ethernet { get; set; } = new EthernetModel { IdAddress = "0.0.0.0", SubnetMask = "0.0.0.0", Gateway = "0.0.0.0" };

        public SerialModel Serial { get; set; }

        public string DaySN { get; set; }

        public TotalHoursModel TotalHours { get; set; }

        public List<ReceiverCardVO> RXCards { get; set; }

        /// <summary>
        /// Starts at Stage: ChannelMode has no 0 member, and XmlSerializer refuses to write one.
        /// </summary>
        public ChannelMode ChannelCount { get; set; } = ChannelMode.Stage;

        public int PLLMode { get; set; }

        public bool Band { get; set; }

        public bool Compressed { get; set; }

        public byte CardsPresent { get; set; }

        public bool DanteAvalaible { get; set; }

        public bool IsDante { get; set; }

        public DateTime DateCode { get; set; }

        public double ReceiverVersion { get; set; }

        public double PCBVersion { get; set; }

        public double MUX { get; set; }

        public string MondoVersion { get; set; }

        public AudioConnectorType AudioConnector { get; set; }

        public HeadphoneModeEnum HeadphoneJackMode { get; set; }

        public PhantomPowerModeEnum PhantomMode { get; set; }

        public int AntennaValue { get; set; }

        public int AnttenA { get; set; }

        public int AnttenB { get; set; }

        public bool VisibleTourMode { get; set; }
    }
}
