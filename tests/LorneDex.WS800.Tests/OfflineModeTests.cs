using System;
using System.IO;
using System.Linq;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Repository.ImportExport;
using LorneDex.WS800.Repository.Repository.OfflineMode;
using Xunit;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// Offline mode (OfflineModeSelectionVM → main window → Exporter.CreateDefault) and the receiver
    /// XML files (Exporter/Importer, ImportUtil/ReceiverDocument).
    /// </summary>
    public class OfflineModeTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lornedex-offline-" + Guid.NewGuid().ToString("N"));

        public OfflineModeTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        // What the main windows read right after CreateDefault: the mode picked, one slot per
        // (int)mode numbered from 1 on channels from 0, the preset menus (16 presets, the two Music
        // presets hidden), the GPIO pins, IsOnline (offline save prompt) and the RX card firmware
        // (RenlatoWindowVM.CheckLedMode wants at least 1.5.6).
        [Theory]
        [InlineData(ReceiverMode.WS880, 8, 25)]
        [InlineData(ReceiverMode.WS840, 4, 25)]
        [InlineData(ReceiverMode.Renlato, 2, 4)]
        [InlineData(ReceiverMode.Dialog10, 1, 2)]
        public void DefaultOfflineReceiverMatchesTheChosenModel(ReceiverMode mode, int slots, int pins)
        {
            Receiver receiver = Exporter.CreateDefault(mode);

            Assert.Equal(mode, receiver.Mode);
            Assert.Equal(Enumerable.Range(1, slots), receiver.Slots.Select(s => s.SlotNumber));
            Assert.Equal(Enumerable.Range(0, slots), receiver.Slots.Select(s => s.RfChannel.ChannelNumber));
            Assert.Equal(pins, receiver.GPIO.Pins.Count);
            Assert.Equal(16, receiver.Presets.Count);
            Assert.Equal(new[] { 4, 5 }, receiver.Presets.Select((p, i) => (p, i)).Where(x => !x.p.Visible && x.p.Name.StartsWith("Music")).Select(x => x.i));
            Assert.False(receiver.IsOnline);
            Assert.Equal(CommLink.Offline, receiver.SystemStatus.CommLink);
            Assert.True(Version.Parse(receiver.RXCards[0].FrFirmwareVersion) >= Version.Parse("1.5.6"));
        }

        // A receiver changed offline, saved as XML and loaded back holds the same document.
        [Fact]
        public void ChangedReceiverSavedAsXmlLoadsBackEqual()
        {
            string file = Path.Combine(_dir, "receiver.xml");
            Receiver receiver = Exporter.CreateDefault(ReceiverMode.WS840);
            receiver.Name = "Stage left";
            receiver.Slots[2].Name = "Lectern";
            receiver.Slots[2].Pad = AudioPad.On;
            receiver.Slots[2].TxType = TransmiterType.HandHeld;
            receiver.Slots[2].MainOutput.Level = -12;
            receiver.GPIO.Pins[3].PinConfig = PinConfigEnum.output;
            receiver.OLEDTimeout.DimAfter = 5;
            receiver.Presets[7].Name = "Panel";

            Exporter.Save(receiver, file);
            Importer.Load(out Receiver loaded, file);

            Assert.Equal("Lectern", loaded.Slots[2].Name);
            Assert.Equal(TransmiterType.HandHeld, loaded.Slots[2].TxType);
            string again = Path.Combine(_dir, "again.xml");
            Exporter.Save(loaded, again);
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(again));
        }

        // The receiver document: its enums cross to the Model enums by name, its presets line up
        // with their numbers (4 factory, 2 blanks, 10 user).
        [Fact]
        public void ReceiverDocumentWrittenAndReadBecomesReceiver()
        {
            string file = Path.Combine(_dir, "document.xml");
            var importUtil = new ImportUtil();

            importUtil.WriteXmlFileForReceiver(file, 8);
            Receiver receiver = importUtil.ConvertToReceiver(importUtil.ReadXmlFileForReceiver(file));

            Assert.Equal("Receiver 1", receiver.Name);
            Assert.Equal(ConnectionType.Offline, receiver.SystemStatus.Connection);
            Assert.Equal(Enumerable.Range(1, 8), receiver.Slots.Select(s => s.SlotNumber));
            Slot slot = receiver.Slots[7];
            Assert.Equal((AudioPad.On, TxLock.On, AesEncryption.On, RFStandbyMode.Enabled, MuteModeEnum.Logic, TransmiterType.Bodypack, Model.Slot.BatteryType.Alkaline),
                (slot.Pad, slot.TxLock, slot.AesEncryption, slot.StandbyMode, slot.MuteMode, slot.TxType, slot.Battery.BatteryType));
            Assert.Equal((-10, 1, 7), (slot.MainOutput.Level, slot.MainOutput.Mute, slot.RfChannel.ChannelNumber));
            Assert.Equal(25, receiver.GPIO.Pins.Count(p => p.PinConfig == PinConfigEnum.unused && p.SlotAssignment == 1));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 },
                receiver.Presets.Select((p, i) => p.Name == null ? i : p.PresetNumber));
            Assert.Equal("USER 10", receiver.Presets[15].Name);
        }

        // LoadReceiverFromXmlFile (WS800WindowVM, RenlatoWindowVM) gets null, not an exception,
        // for a missing or damaged document.
        [Fact]
        public void MissingOrDamagedDocumentGivesNoReceiver()
        {
            string file = Path.Combine(_dir, "document.xml");
            File.WriteAllText(file, "<ReceiverDocument xmlns=\"LorneDex.WS800.Repository.Repository.OfflineMode\"><slots><slot");
            var importUtil = new ImportUtil();

            Assert.Null(importUtil.ConvertToReceiver(importUtil.ReadXmlFileForReceiver(file)));
        }

        // Importer.Load reports a missing file before reading and lets a damaged one throw.
        [Theory]
        [InlineData(null, typeof(FileNotFoundException))]
        [InlineData("<Receiver><Slots>", typeof(InvalidOperationException))]
        public void LoadingMissingOrDamagedReceiverFileThrows(string content, Type expected)
        {
            string file = Path.Combine(_dir, "receiver.xml");
            if (content != null) File.WriteAllText(file, content);

            Assert.Throws(expected, () => Importer.Load(out Receiver _, file));
        }
    }
}
