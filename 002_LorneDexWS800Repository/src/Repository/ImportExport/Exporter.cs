using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.ModelVO;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using log4net;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LorneDex.WS800.Repository.Repository.ImportExport
{
    public class Exporter
    {
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Serializes the whole Receiver graph to XML at filePath, overwriting any existing file.
        /// Exceptions from the serializer or the file system reach the caller.
        /// </summary>
        public static void Save(Receiver receiver, string filePath)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Receiver));
                using (TextWriter writer = new StreamWriter(filePath))
                {
                    serializer.Serialize(writer, receiver);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the defaults cannot be built or written, so the
        /// caller learns of failure only by the return value.
        /// </summary>
        public static bool SaveDefault(String filePath, ReceiverMode receiverMode)
        {
            try
            {
                Receiver receiver = CreateDefault(receiverMode);
                Exporter.Save(receiver, filePath);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds an in-memory Receiver with default settings for the given model. The slot count,
        /// the GPIO pin count and Mode all depend on receiverMode.
        /// </summary>
        public static Receiver CreateDefault(ReceiverMode receiverMode)
        {
            var receiver = new Receiver
            {
                ConType = SystemStatus.ConnectionType.NONE,
                ReceiverVersion = 3.7,
                Address = "",
                ChannelCount = Slot.ChannelMode.NONE,
                Ethernet = new EthernetModel
                {
                    Gateway = "0.0.0.0",
                    IdAddress = "0.0.0.0",
                    SubnetMask = "0.0.0.0",
                },
                PhantomMode = PhantomPowerModeEnum.ON_1MOHM,
                HeadphoneJackMode = HeadphoneModeEnum.MONO,
                OLEDTimeout = new OLEDModel
                {
                    OledMode = OLEDModeEnum.TX_INFO,
                    DimAfter = 1
                },
                Name = String.Empty,


                SystemStatus = new SystemStatus.ReceiverSystemStatus
                {
                    Alert = ConverterHelper.GetUIString("MAIN_NO_ALERT"),
                    CommLink = SystemStatus.CommLink.NONE,
                    Connection = SystemStatus.ConnectionType.NONE
                }
            };

            if (receiverMode == ReceiverMode.WS800)
            {
                receiver.Mode = ReceiverMode.WS800;
            }
            else
            {
                // Any mode other than WS800, IS12 and INFOCASTER is stored as INFOCASTER_MINI.
                receiver.Mode = receiverMode == ReceiverMode.IS12 ? ReceiverMode.IS12 :
                    receiverMode == ReceiverMode.INFOCASTER ? ReceiverMode.INFOCASTER :
                    ReceiverMode.INFOCASTER_MINI;
            }

            // The number of slots is the enum's underlying integer value. A cast from an enum to
            // int does not throw, so the catch block is never reached.
            int channelCount = 0;
            try
            {
                // For example, a mode whose value is 8 produces eight slots, and a mode whose
                // value is 0 produces none.
                channelCount = (int)receiverMode;
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
            }

            receiver.Slots = new ObservableCollection<Slot.Slot>();
            for (int i = 0; i < channelCount; i++)
            {
                // Each slot gets a name and SlotNumber counted from 1, while
                // RfChannel.ChannelNumber counts from 0. Every Old* field starts equal to its
                // current value.
                receiver.Slots.Add(new Slot.Slot
                {
                    Name = (ConverterHelper.GetUIString("SLOT_TITLE") + (i + 1)),
                    Battery = new Slot.BatteryModel(),
                    Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT"),
                    AesEncryption = Slot.AesEncryption.ON,
                    AseKey = "TESTAES",
                    AudioLevel = 0,
                    Ber = 0,
                    ButtonMode = Slot.TxButtonMode.MUTE,
                    OldTXButtonMode = Slot.TxButtonMode.MUTE,
                    Headphone = new Slot.Volumn(),
                    I2SMode = false,
                    LowCut = Slot.LowCut.OFF,
                    OldLowCut = Slot.LowCut.OFF,
                    MainOutput = new Slot.Volumn(),
                    MuteMode = Slot.MuteModeEnum.UNMUTE,
                    Pad = Slot.AudioPad.OFF,
                    PowerSwitchMode = Slot.PowerSwitchMode.OFF,
                    OldPowerSwitchMode = Slot.PowerSwitchMode.OFF,
                    RfChannel = new Slot.Channel
                    {
                        ChannelNumber = i
                    },
                    SlotMode = Slot.ChannelMode.NONE,
                    SlotNumber = (i + 1),
                    StandbyMode = Slot.RFStandbyMode.OFF,
                    OldRFStandbyMode = Slot.RFStandbyMode.OFF,
                    Sync = Slot.SyncStatus.ONLINE,
                    TourMode = false,
                    TxGainLock = false,
                    TxLock = Slot.TxLock.UNLOCKED,
                    OldTxLock = Slot.TxLock.UNLOCKED,
                    TxPreampGain = 0,
                    OldTxPreampGain = 0,
                    TxRfPower = Slot.TxRfPower.R50MW,
                    OldTxRFPower = Slot.TxRfPower.R50MW,
                    TxStatus = Slot.TxStatus.READY,
                    TxType = Slot.TransmiterType.RENLATO,
                    IsOnlineMode = false
                });
            }

            // Sixteen fixed presets are created in this order. The two Music presets start hidden.
            receiver.Presets = new System.Collections.Generic.List<Preset>
            {
                new Preset
                {
                    Name = "Conf 1-15"
                },
                new Preset
                {
                    Name = "Conf 2-16"
                },
                new Preset
                {
                    Name = "Conf 17-31"
                },
                new Preset
                {
                    Name = "Conf 18-32"
                },
                new Preset
                {
                    Name = "Music 1-15",
                    Visible = false
                },
                new Preset
                {
                    Name = "Music 2-16",
                    Visible = false
                },
                new Preset
                {
                    Name = "User Preset 1"
                },
                new Preset
                {
                    Name = "User Preset 2"
                },
                new Preset
                {
                    Name = "User Preset 3"
                },
                new Preset
                {
                    Name = "User Preset 4"
                },
                new Preset
                {
                    Name = "User Preset 5"
                },
                new Preset
                {
                    Name = "User Preset 6"
                },
                new Preset
                {
                    Name = "User Preset 7"
                },
                new Preset
                {
                    Name = "User Preset 8"
                },
                new Preset
                {
                    Name = "User Preset 9"
                },
                new Preset
                {
                    Name = "User Preset 10"
                },
                
                
            };
            // INFOCASTER gets 4 GPIO pins and INFOCASTER_MINI gets 2, both with GPIOType defaults.
            // Every other model gets 25 pins with explicit NONE/UNKNOWN settings.
            if (receiverMode == ReceiverMode.INFOCASTER)
            {
                receiver.GPIO = new GPIOModel
                {
                    Pins = new System.Collections.Generic.List<GPIOType>
                    {
                        new GPIOType(),
                        new GPIOType(),
                        new GPIOType(),
                        new GPIOType()
                    }
                };
            }
            else if(receiverMode == ReceiverMode.INFOCASTER_MINI)
            {
                receiver.GPIO = new GPIOModel
                {
                    Pins = new System.Collections.Generic.List<GPIOType>()
                    {
                        new GPIOType(),
                        new GPIOType()
                    }
                };
            }
            else
            {
                List<GPIOType> gpioTypeList = new List<GPIOType>();
                for (int i = 0; i < 25; i++)
                {
                    gpioTypeList.Add(new GPIOType
                    {
                        PinConfig = PinConfigEnum.NONE,
                        GPIOState = GPIOStateEnum.UNKNOWN,
                        SlotAssignment = 0,
                        SignalAssignment = SignalAssignmentEnum.NONE
                    });
                }
                receiver.GPIO = new GPIOModel
                {
                    IsRS232 =false,
                    Pins = gpioTypeList
                };
            }

            receiver.RXCards = new System.Collections.Generic.List<ReceiverCardVO>
            {
                new ReceiverCardVO
                {
                    FrFirmwareVersion = "1.5.6"
                }
            };
            return receiver;
        }

    }
}
