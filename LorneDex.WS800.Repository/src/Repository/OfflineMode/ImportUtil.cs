/*
 * Builds a default XML description of a receiver, reads such a file back, converts the result into
 * the app's Receiver model, and renders a document as a string. WriteXmlFileForReceiver fills a
 * ReceiverDocument with fixed values and serializes it to a file. ReadXmlFileForReceiver
 * deserializes a file into a ReceiverDocument and gives null on any failure. ConvertToReceiver
 * maps the document's string and enum fields onto model types. The methods share no state, so the
 * only order that matters is that a document must exist before it is converted or rendered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.SystemStatus;

namespace LorneDex.WS800.Repository.Repository.OfflineMode
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls.
    /// </summary>
    public class ImportUtil
    {
        /// <summary>
        /// Maps a deserialized document onto a new Receiver, parsing integer strings with
        /// Int32.Parse and converting each document enum to its model enum. Only a null document is
        /// checked. A null nested element or array throws NullReferenceException, a null string
        /// throws ArgumentNullException, and a non-numeric string throws FormatException. An enum
        /// name the model type lacks throws ArgumentException, so a caller gets an exception rather
        /// than a partial receiver.
        /// </summary>
        public Receiver ConvertToReceiver(ReceiverDocument receiverDocument)
        {
            if (receiverDocument == null)
            {
                return null;
            }

            Receiver receiver = new Receiver
            {
                Name = receiverDocument.name,

                SystemStatus = new Model.SystemStatus.ReceiverSystemStatus
                {
                    Alert = receiverDocument.systemStatus.alert,
                    Connection = (Model.SystemStatus.ConnectionType)Enum.Parse(typeof(Model.SystemStatus.ConnectionType), receiverDocument.systemStatus.connection.ToString()),
                    CommLink = (CommLink)Enum.Parse(typeof(CommLink), receiverDocument.systemStatus.commLinkType.ToString()),
                },

                OLEDTimeout = new Model.OLEDModel
                {
                    DimAfter = Int32.Parse(receiverDocument.OLEDTimeout.dimAfter),
                    OledMode = (OLEDModeEnum)Enum.Parse(typeof(OLEDModeEnum), receiverDocument.OLEDTimeout.OLEDMode.ToString())
                }
            };

            List<Model.GPIO.GPIOType> gpioList = new List<Model.GPIO.GPIOType>();
            // Each GPIO entry keeps its array position in Pins. A file from
            // WriteXmlFileForReceiver gives 25 entries.
            for (int i = 0; i < receiverDocument.GPIO.GPIOs.Length; i++)
            {
                Model.GPIO.GPIOType gpioType = new Model.GPIO.GPIOType
                {
                    GPIOState = (Model.GPIO.GPIOStateEnum)Enum.Parse(typeof(Model.GPIO.GPIOStateEnum), receiverDocument.GPIO.GPIOs[i].GPIOState.ToString()),
                    PinConfig = (Model.GPIO.PinConfigEnum)Enum.Parse(typeof(Model.GPIO.PinConfigEnum), receiverDocument.GPIO.GPIOs[i].pinConfig.ToString()),
                    SignalAssignment = (Model.GPIO.SignalAssignmentEnum)Enum.Parse(typeof(Model.GPIO.SignalAssignmentEnum), receiverDocument.GPIO.GPIOs[i].signalAssignment.ToString()),
                    SlotAssignment = Int32.Parse(receiverDocument.GPIO.GPIOs[i].slotAssignment),
                };

                gpioList.Add(gpioType);
            }

            receiver.GPIO = new Model.GPIO.GPIOModel
            {
                IsRS232 = receiverDocument.GPIO.isRS232,
                Pins = gpioList,
            };

            System.Collections.ObjectModel.ObservableCollection<Model.Slot.Slot> slotList = new System.Collections.ObjectModel.ObservableCollection<Model.Slot.Slot>();
            // Slot order follows the document, but SlotNumber comes from the slotNumber element,
            // not from the loop index.
            for (int i = 0; i < receiverDocument.slots.Length; i++)
            {
                // The document's frequency is already a double; it is formatted to text and parsed
                // back. The document's diversity, txRFPower and id fields have no counterpart here
                // and are dropped.
                Model.Slot.Slot slot = new Model.Slot.Slot
                {
                    Name = receiverDocument.slots[i].name,
                    AudioLevel = Int32.Parse(receiverDocument.slots[i].audioLevel),
                    TxStatus = (Model.Slot.TxStatus)Enum.Parse(typeof(Model.Slot.TxStatus), receiverDocument.slots[i].txStatus.ToString()),
                    PowerSwitchMode = (Model.Slot.PowerSwitchMode)Enum.Parse(typeof(Model.Slot.PowerSwitchMode), receiverDocument.slots[i].powerSwitchMode.ToString()),
                    LowCut = (Model.Slot.LowCut)Enum.Parse(typeof(Model.Slot.LowCut), receiverDocument.slots[i].lowCut.ToString()),
                    Pad = (Model.Slot.AudioPad)Enum.Parse(typeof(Model.Slot.AudioPad), receiverDocument.slots[i].pad.ToString()),
                    Battery = new Model.Slot.BatteryModel(Int32.Parse(receiverDocument.slots[i].battery.runtimeHour), Int32.Parse(receiverDocument.slots[i].battery.level), (Model.Slot.BatteryType)Enum.Parse(typeof(Model.Slot.BatteryType), receiverDocument.slots[i].battery.batteryType.ToString())),
                    MainOutput = new Model.Slot.Volumn(Int32.Parse(receiverDocument.slots[i].mainOutput.level), Int32.Parse(receiverDocument.slots[i].mainOutput.mute)),
                    Headphone = new Model.Slot.Volumn(Int32.Parse(receiverDocument.slots[i].headphone.level), Int32.Parse(receiverDocument.slots[i].headphone.mute)),
                    TxPreampGain = Int32.Parse(receiverDocument.slots[i].txPreamGain),
                    StandbyMode = (Model.Slot.RFStandbyMode)Enum.Parse(typeof(Model.Slot.RFStandbyMode), receiverDocument.slots[i].rfStandbyMode.ToString()),
                    MuteMode = (Model.Slot.MuteModeEnum)Enum.Parse(typeof(Model.Slot.MuteModeEnum), receiverDocument.slots[i].muteMode.ToString()),
                    AesEncryption = (Model.Slot.AesEncryption)Enum.Parse(typeof(Model.Slot.AesEncryption), receiverDocument.slots[i].aesEncryption.ToString()),
                    SlotMode = (Model.Slot.ChannelMode)Enum.Parse(typeof(Model.Slot.ChannelMode), receiverDocument.slots[i].slotMode.ToString()),
                    TxLock = (Model.Slot.TxLock)Enum.Parse(typeof(Model.Slot.TxLock), receiverDocument.slots[i].txLock.ToString()),
                    Ber = Int32.Parse(receiverDocument.slots[i].ber),
                    ButtonMode = (Model.Slot.TxButtonMode)Enum.Parse(typeof(Model.Slot.TxButtonMode), receiverDocument.slots[i].buttonMode.ToString()),
                    RfChannel = new Model.Slot.Channel
                    {
                        ChannelNumber = Int32.Parse(receiverDocument.slots[i].rfChannel.channelNumber),
                        RfClipA = Int32.Parse(receiverDocument.slots[i].rfChannel.rfClipA),
                        RfClipB = Int32.Parse(receiverDocument.slots[i].rfChannel.rfClipB),
                        RfSignalA = Int32.Parse(receiverDocument.slots[i].rfChannel.rfSignalA),
                        RfSignalB = Int32.Parse(receiverDocument.slots[i].rfChannel.rfSignalB),
                        Frequency = Double.Parse(receiverDocument.slots[i].rfChannel.frequency.ToString())
                    },
                    TxType = (Model.Slot.TransmiterType)Enum.Parse(typeof(Model.Slot.TransmiterType), receiverDocument.slots[i].transmiterType.ToString()),
                    SlotNumber = Int32.Parse(receiverDocument.slots[i].slotNumber),
                };

                slotList.Add(slot);
            }

            receiver.Slots = slotList;

            List<Preset> factoryPresetList = new List<Preset>();
            for (int i = 0; i < receiverDocument.factoryPresets.Length; i++)
            {
                // Only Name and PresetNumber are carried over from each document preset.
                Preset p = new Preset
                {
                    Name = receiverDocument.factoryPresets[i].Name,
                    PresetNumber = Int32.Parse(receiverDocument.factoryPresets[i].PresetNumber),
                };

                factoryPresetList.Add(p);
            }
            // Two empty presets sit between the factory and user lists. With a file from
            // WriteXmlFileForReceiver, factory numbers 0 to 3 land at indices 0 to 3 and the
            // blanks take 4 and 5. User presets 6 to 15 then land at indices 6 to 15, so each
            // index matches its PresetNumber.
            receiver.Presets.AddRange(factoryPresetList);
            receiver.Presets.Add(new Preset());
            receiver.Presets.Add(new Preset());
            List<Preset> userPresetList = new List<Preset>();
            for (int i = 0; i < receiverDocument.userPresets.Length; i++)
            {
                Preset p = new Preset
                {
                    Name = receiverDocument.userPresets[i].Name,
                    PresetNumber = Int32.Parse(receiverDocument.userPresets[i].PresetNumber),
                };

                userPresetList.Add(p);
            }
            receiver.Presets.AddRange(userPresetList);

            return receiver;
        }

        /// <summary>
        /// Builds a ReceiverDocument with fixed values for totalSlot slots and writes it as XML. A
        /// totalSlot of 0 gives an empty slots element, and a negative value throws
        /// OverflowException when the array is created.
        /// </summary>
        public void WriteXmlFileForReceiver(String xmlFileName, int totalSlot)
        {
            SlotType[] slots = new SlotType[totalSlot];

            // User presets are numbered 6 to 15 and named USER 1 to USER 10, for example i = 0
            // gives number 6 and name USER 1.
            PresetType[] userPresets = new PresetType[10];
            for (int i = 0; i < 10; i++)
            {
                userPresets[i] = new PresetType
                {
                    PresetNumber = (i + 6).ToString(),
                    Name = "USER " + (i + 1).ToString()
                };
            }

            // Four factory presets, numbered 0 to 3, are built in two loops with different name
            // offsets. The first loop gives Conf 1-15 for i = 0 and Conf 2-16 for i = 1. The
            // second gives Conf 17-31 for i = 2 and Conf 18-32 for i = 3.
            PresetType[] factoryPresets = new PresetType[4];
            for (int i = 0; i < 2; i++)
            {
                factoryPresets[i] = new PresetType
                {
                    PresetNumber = i.ToString(),
                    Name = "Conf " + (i + 1).ToString() + "-" + (i + 15).ToString()
                };
            }

            for (int i = 2; i < 4; i++)
            {
                factoryPresets[i] = new PresetType
                {
                    PresetNumber = i.ToString(),
                    Name = "Conf " + (i + 15).ToString() + "-" + (i + 29).ToString()


                };
            }

            // Every slot gets the same settings. id, name and slotNumber count from 1 while
            // rfChannel.channelNumber counts from 0, so Slot 1 has channel 0 and Slot 3 has
            // channel 2.
            for (int i = 0; i < totalSlot; i++)
            {
                slots[i] = new SlotType
                {
                    name = "Slot " + (i + 1).ToString(),
                    id = (i + 1).ToString(),
                    audioLevel = (10).ToString(),
                    diversity = DiversityType.AntenaA,
                    txStatus = TxStatusType.Off,
                    powerSwitchMode = PowerSwitchModeType.OnOff,
                    txRFPower = TxRFPowerModeType.mw1,
                    lowCut = LowCutType.Off,
                    pad = AudioPadType.On,
                    battery = new BatteryType
                    {
                        runtimeHour = (4).ToString(),
                        level = (1).ToString(),
                        batteryType = BatteryDefinition.Alkaline
                    },
                    mainOutput = new VolumnType
                    {
                        level = (-10).ToString(),
                        mute = (1).ToString()
                    },
                    headphone = new VolumnType
                    {
                        level = (-50).ToString(),
                        mute = (0).ToString()
                    },
                    txPreamGain = (1).ToString(),
                    rfStandbyMode = RfStandbyModeType.Enabled,
                    muteMode = MuteModeType.Logic,
                    aesEncryption = AesEncryptionType.On,
                    slotMode = ChannelModeType.Stage,
                    txLock = TxLockType.On,
                    ber = (1).ToString(),
                    buttonMode = TxButtonModeType.ToggleOnOff,
                    rfChannel = new ChannelType
                    {
                        channelNumber = (i).ToString(),
                        rfSignalA = (100).ToString(),
                        rfSignalB = (150).ToString(),
                        rfClipA = (10).ToString(),
                        rfClipB = (15).ToString(),
                        frequency = (10)
                    },
                    transmiterType = TransmiterType.Bodypack,
                    slotNumber = (i + 1).ToString(),
                };
            }

            // The pin count is fixed at 25 whatever totalSlot is. Each pin is marked unused,
            // unasserted and assigned to slot 1.
            GPIOType[] gpioList = new GPIOType[25];
            for (int i = 0; i < gpioList.Length; i++)
            {
                gpioList[i] = new GPIOType
                {
                    pinConfig = PinConfjgType.unused,
                    GPIOState = GPIOStateType.UNASSERTED,
                    slotAssignment = "1",
                    signalAssignment = SignalAssignmentType.LogicMute,

                };
            }

            // The root marks both the comm link and the connection as Offline. ConvertToReceiver
            // later parses these into the model enums by name.
            ReceiverDocument receiver = new ReceiverDocument
            {
                id = "1",
                name = "Receiver 1",
                systemStatus = new SystemStatusType
                {
                    alert = "No Alert",
                    commLinkType = CommLinkType.Offline,
                    connection = ConnectionType.Offline
                },
                slots = slots,
                GPIO = new GPIOModel
                {
                    isRS232 = true,
                    GPIOs = gpioList
                },
                OLEDTimeout = new OLEDType
                {
                    dimAfter = (1).ToString(),
                    OLEDMode = OLEDModeType.BrightIfAnyTxOnline,
                },
                userPresets = userPresets,
                factoryPresets = factoryPresets,
            };


            XmlSerializer serializer = new XmlSerializer(typeof(ReceiverDocument));
            // Path.Combine returns an absolute xmlFileName unchanged, so such a name ignores the
            // working directory.
            StreamWriter writer;
            // A relative name goes to the current working directory; the file overwrites any existing
            // file of that name.
            writer = new StreamWriter(Path.Combine(System.IO.Directory.GetCurrentDirectory(), xmlFileName), false);
            serializer.Serialize(writer, receiver);
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Loads the file into an XmlDocument with XmlResolver set to null, so external resources
        /// such as DTDs are not fetched. It then deserializes the InnerXml through a second reader
        /// that also has no resolver. Any exception is swallowed and turns into null, whether from
        /// a missing file, malformed XML or a root that does not match ReceiverDocument.
        /// ConvertToReceiver returns null when given that null.
        /// </summary>
        public ReceiverDocument ReadXmlFileForReceiver(String xmlFileName)
        {
            StringReader stringReader = null;
            XmlTextReader reader = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(xmlFileName);
                string xml = doc.InnerXml;

                XmlSerializer serializer = new XmlSerializer(typeof(ReceiverDocument));
                stringReader = new StringReader(xml);
                reader = new XmlTextReader(stringReader);
                reader.XmlResolver = null;

                return (ReceiverDocument)serializer.Deserialize(reader);

            }
            catch
            {
                return null;
            }

            finally
            {
                // Runs on both the return and the catch path, and each reader is closed only if it
                // was created before the failure.
                if (stringReader != null)
                {
                    stringReader.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Serializes a document into an in-memory stream written as UTF-16, copies all its bytes
        /// out, and decodes them with UnicodeEncoding to match that encoding before trimming
        /// surrounding whitespace. Any exception yields String.Empty, so callers see failure only
        /// as an empty string.
        /// </summary>
        public String ReceiverXml(ReceiverDocument receiver)
        {
            MemoryStream stream = null;
            TextWriter writer = null;

            try
            {
                stream = new MemoryStream();
                writer = new StreamWriter(stream, Encoding.Unicode);
                XmlSerializer serializer = new XmlSerializer(typeof(ReceiverDocument));


                serializer.Serialize(writer, receiver);

                int count = (int)stream.Length;
                byte[] buffer = new byte[count];
                // After writing, the stream position sits at the end, so it is rewound to offset
                // 0. Without this, Read would copy no bytes.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(buffer, 0, count);

                return new UnicodeEncoding().GetString(buffer).Trim();
            }
            catch
            {
                return String.Empty;
            }

            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                if (writer != null)
                {
                    writer.Close();
                }
            }
        }
    }
}
