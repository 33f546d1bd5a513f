/*
 * Builds default Receiver configurations in memory and writes Receiver objects to XML files.
 * CreateDefault fills in the settings shared by all models, then derives Mode, the slot list and
 * the GPIO pins from the requested ReceiverMode, and adds fixed presets and one receiver card.
 * SaveDefault chains CreateDefault and Save, while Save can also be called alone with any Receiver
 * built elsewhere. Every member is static and no state is shared between calls apart from the
 * logger.
 */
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
using Slot = LorneDex.WS800.Model.Slot;
using SystemStatus = LorneDex.WS800.Model.SystemStatus;

namespace LorneDex.WS800.Repository.Repository.ImportExport
{
    /// <summary>
    /// Has no instance state, so it is used only through its static methods.
    /// </summary>
    public class Exporter
    {
        /// <summary>
        /// The logger is named after the declaring type found by reflection, and CreateDefault's
        /// catch block is its only use.
        /// </summary>
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Serializes the whole Receiver graph to XML at filePath, overwriting any existing file.
        /// Exceptions from the serializer or the file system reach the caller.
        /// </summary>
        public static void Save(Receiver receiver, string filePath)
        {
            // The bare throw in the catch passes the exception on unchanged with its original
            // stack trace.
            try
            {
                // XmlSerializer writes the Receiver's public read/write properties and fields, so
                // nested slots, presets, GPIO pins and cards all go into the same file.
                var serializer = new XmlSerializer(typeof(Receiver));
                // The StreamWriter truncates an existing file before anything is written. The
                // using block closes it even when Serialize throws, so a failed save can leave a
                // partial file behind.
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
                // The Receiver built here is written to disk but not returned, so a caller that
                // wants the defaults in memory must call CreateDefault itself or load the file.
                Receiver receiver = CreateDefault(receiverMode);
                Exporter.Save(receiver, filePath);
                return true;
            }
            catch (Exception e)
            {
                // The exception is not logged on this path, so only the false return value reaches
                // the caller.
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
                ConType = SystemStatus.ConnectionType.Offline,
                ReceiverVersion = 3.7,
                Address = "",
                ChannelCount = Slot.ChannelMode.Stage,
                Ethernet = new EthernetModel
                {
                    Gateway = "0.0.0.0",
                    IdAddress = "0.0.0.0",
                    SubnetMask = "0.0.0.0",
                },
                PhantomMode = PhantomPowerModeEnum.On,
                HeadphoneJackMode = HeadphoneModeEnum.HeadphoneMode,
                OLEDTimeout = new OLEDModel
                {
                    OledMode = OLEDModeEnum.BrightIfAnyTxOnline,
                    DimAfter = 1
                },
                Name = String.Empty,


                SystemStatus = new SystemStatus.ReceiverSystemStatus
                {
                    Alert = ConverterHelper.GetUIString("MAIN_NO_ALERT"),
                    CommLink = SystemStatus.CommLink.Offline,
                    Connection = SystemStatus.ConnectionType.Offline
                }
            };

            // Mode is mapped here, but the slot count and the GPIO branch below still test the
            // receiverMode that was passed in. For example, a value outside WS840, WS880 and
            // Renlato is stored as Dialog10 in Mode, yet it gets the 25-pin GPIO layout rather
            // than the two Dialog10 pins.
            if (receiverMode == ReceiverMode.WS840)
            {
                receiver.Mode = ReceiverMode.WS840;
            }
            else
            {
                // Any mode other than WS840, WS880 and Renlato is stored as Dialog10.
                receiver.Mode = receiverMode == ReceiverMode.WS880 ? ReceiverMode.WS880 :
                    receiverMode == ReceiverMode.Renlato ? ReceiverMode.Renlato :
                    ReceiverMode.Dialog10;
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
                // Logged only at Debug level, and channelCount stays 0, which would leave the
                // receiver with no slots.
                logger.Debug(ex);
            }

            // Any Slots collection that the Receiver initializer set up is replaced by this empty
            // ObservableCollection.
            receiver.Slots = new ObservableCollection<Slot.Slot>();
            // The loop runs channelCount times. A zero or negative enum value adds no slots and
            // leaves the collection empty.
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
                    AesEncryption = Slot.AesEncryption.On,
                    AseKey = "TESTAES",
                    AudioLevel = 0,
                    Ber = 0,
                    ButtonMode = Slot.TxButtonMode.PushToMute,
                    OldTXButtonMode = Slot.TxButtonMode.PushToMute,
                    Headphone = new Slot.Volumn(),
                    I2SMode = false,
                    LowCut = Slot.LowCut.Off,
                    OldLowCut = Slot.LowCut.Off,
                    MainOutput = new Slot.Volumn(),
                    MuteMode = Slot.MuteModeEnum.Hard,
                    Pad = Slot.AudioPad.Off,
                    PowerSwitchMode = Slot.PowerSwitchMode.OnOff,
                    OldPowerSwitchMode = Slot.PowerSwitchMode.OnOff,
                    RfChannel = new Slot.Channel
                    {
                        ChannelNumber = i
                    },
                    SlotMode = Slot.ChannelMode.Stage,
                    SlotNumber = (i + 1),
                    StandbyMode = Slot.RFStandbyMode.Disabled,
                    OldRFStandbyMode = Slot.RFStandbyMode.Disabled,
                    Sync = Slot.SyncStatus.SyncOK,
                    TourMode = false,
                    TxGainLock = false,
                    TxLock = Slot.TxLock.Off,
                    OldTxLock = Slot.TxLock.Off,
                    TxPreampGain = 0,
                    OldTxPreampGain = 0,
                    TxRfPower = Slot.TxRfPower.mw50,
                    OldTxRFPower = Slot.TxRfPower.mw50,
                    TxStatus = Slot.TxStatus.Off,
                    TxType = Slot.TransmiterType.Bodypack,
                    IsOnlineMode = false
                });
            }

            // Sixteen fixed presets are created in this order. The two Music presets start hidden.
            receiver.Presets = new System.Collections.Generic.List<Preset>
            {
                new Preset
                {
                    // Only Name, and Visible for the two Music presets, are set, so every other
                    // Preset property keeps its default from the Preset type. Consumers that pick
                    // presets by position depend on this list order.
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
            // Renlato gets 4 GPIO pins and Dialog10 gets 2, both with GPIOType defaults.
            // Every other model gets 25 pins with explicit unused/UNASSERTED settings.
            if (receiverMode == ReceiverMode.Renlato)
            {
                // IsRS232 is not set in this branch or in the Dialog10 branch, so it keeps the
                // GPIOModel default. Only the 25-pin branch sets it explicitly.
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
            else if(receiverMode == ReceiverMode.Dialog10)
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
                // Every pin is created as its own object, so a later change to one pin does not
                // affect the others.
                List<GPIOType> gpioTypeList = new List<GPIOType>();
                // Twenty-five pins are created with the same settings, and each gets
                // SlotAssignment 0 and LogicMute.
                for (int i = 0; i < 25; i++)
                {
                    gpioTypeList.Add(new GPIOType
                    {
                        PinConfig = PinConfigEnum.unused,
                        GPIOState = GPIOStateEnum.UNASSERTED,
                        SlotAssignment = 0,
                        SignalAssignment = SignalAssignmentEnum.LogicMute
                    });
                }
                // IsRS232 is set to false explicitly here, unlike in the Renlato and Dialog10
                // branches.
                receiver.GPIO = new GPIOModel
                {
                    IsRS232 =false,
                    Pins = gpioTypeList
                };
            }

            // A single receiver card is created for every model, whatever the slot count. Its
            // firmware version is a fixed string, not a value read from a device.
            receiver.RXCards = new System.Collections.Generic.List<ReceiverCardVO>
            {
                new ReceiverCardVO
                {
                    FrFirmwareVersion = "1.5.6"
                }
            };
            // The graph is returned without being saved. Persisting it to disk is left to Save,
            // which SaveDefault calls.
            return receiver;
        }

    }
}
