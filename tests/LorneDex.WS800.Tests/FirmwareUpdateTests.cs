/*
 * Runs each firmware update path to its end against simulated devices on pseudo-terminals, the
 * WinUSB bootloader device and a local HTTP listener, with every firmware file written into a
 * fresh temporary folder. Tests build their input with Bytes, Package and SRecord, start the
 * serial updates through Run, which gathers events until Done, Error or Timedout, and then compare
 * what the device recorded with the file. Ports opened by an update are removed from the shared
 * ConnectionManager.Instance in finally blocks. The TX-hub tests drive the static
 * Bootloader.Instance and WinUSB flags directly, and the download test points
 * DownloadManager.BaseAddress at the listener and clears it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FirmwareDeviceStandIn;
using FslWinusb;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.TX;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Download;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.UpdateFirmware;
using LorneDex.WS800.UpdateFirmware.Dialog20;
using LorneDex.WS800.UpdateFirmware.Dialog20.RX;
using LorneDex.WS800.UpdateFirmware.WS800.RX;
using ReceiverStandIn;
using Xunit;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// The firmware updates of UpdateFirmware, the TX-hub bootloader and the downloads, each run to its end
    /// against a stand-in: FirmwareDevice on a pseudo-terminal, FslWinusb's BootloaderDevice, and an
    /// HTTP server on 127.0.0.1. Firmware files are made here, in a temporary folder.
    /// </summary>
    public class FirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder; the trailing
        /// separator lets file names be joined by plain concatenation, as _dir + "dc.dat".
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public FirmwareUpdateTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the zips and the served subfolders the tests
            // create.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void Decoder_BothPhasesProgramTheirFileBlockByBlock()
        {
            // DecoderImageLength matches the image part of each file below, which is 4 + 9000
            // bytes.
            using (var device = new FirmwareDevice { DecoderImageLength = 9000 })
            {
                var update = new UpdateDecoder(device.PortName) { UpdatingSlot = 3, Time = 0, WS800_FW_ROOT = _dir };
                try
                {
                    // The same update object runs both phases on the same device: the first phase
                    // reads "dc old.dat", the second "dc.dat", and their different seeds mean the
                    // second memory check fails unless the second image overwrote the first.
                    foreach (var firstPhase in new[] { true, false })
                    {
                        var file = Bytes(4 + 9000, firstPhase ? 1 : 2);
                        File.WriteAllBytes(_dir + (firstPhase ? "dc old.dat" : "dc.dat"), file);
                        update.FirstPhase = firstPhase;
                        Assert.Equal(UpdateEventType.Done, Run(update, 30).Last());
                        // The first 4 bytes are the start command's checksum, the rest the image.
                        Assert.Equal(file.Take(4), device.DecoderStartBody);
                        Assert.Equal(file.Skip(4), device.DecoderMemory.Take(9000));
                    }
                    // Zero repeats over both phases means no block had to be sent again.
                    Assert.Equal(0, device.DecoderRepeats);
                }
                finally
                {
                    // Runs even when an assertion fails, so the port stays registered in the
                    // shared manager no longer than its device lives.
                    ConnectionManager.Instance.Remove(device.PortName);
                }
            }
        }

        /// <summary>A frame of another command on the line, such as a status reply, is passed over.</summary>
        [Fact]
        public void Decoder_PassesOverAFrameOfAnotherCommand()
        {
            File.WriteAllBytes(_dir + "dc.dat", Bytes(4 + 100, 3));
            using (var line = new PseudoTerminal())
            {
                var update = new UpdateDecoder(line.PortName) { UpdatingSlot = 1, Time = 0, WS800_FW_ROOT = _dir };
                try
                {
                    // Run blocks until the last event, so it goes on a background task while the
                    // test answers from the other end of the line.
                    var run = Task.Run(() => Run(update, 20));
                    // Takes what the update sent first, before any reply is written.
                    line.Read(2000);
                    // A ReadStatus frame is written first; the update must skip it and keep
                    // waiting rather than fail.
                    line.Write(new byte[] { 0xFD, 0, 1, CommandType.ReadStatus.GetValue(), 0, 0xFE });
                    Thread.Sleep(300);
                    // After the pause the DecoderSuccess frame arrives apart from the first one,
                    // and the update is expected to end with Done.
                    line.Write(new byte[] { 0xFD, 0, 1, CommandType.DecoderSuccess.GetValue(), 0, 0xFE });

                    Assert.True(run.Wait(TimeSpan.FromSeconds(20)), "the update did not end");
                    Assert.Equal(UpdateEventType.Done, run.Result.Last());
                }
                finally
                {
                    // Token is assigned inside Run on the background task, so it may still be null
                    // here; cancelling stops an update that is still running when an assertion
                    // fails.
                    update.Token?.Cancel();
                    ConnectionManager.Instance.Remove(line.PortName);
                }
            }
        }

        /// <summary>
        /// As the factory menu and the receiver wizard call it: the master bootloader on the master
        /// port alone; the slave's told on the master port and sent over the slave's own port.
        /// </summary>
        [Fact]
        public void Bootloader_SendsThePackageImageOverDfu()
        {
            // The last block of a 2722-byte image goes at sequence 0 with 162 bytes, so its header
            // check is C0, the frame delimiter, and must go escaped.
            foreach (var (slave, length) in new[] { (false, 1300), (true, 1300), (false, 5 * 512 + 162) })
            {
                // The seed differs for master and slave so their images differ.
                var image = Bytes(length, slave ? 9 : 3);
                // The same CRC goes into the manifest and must come back as the device's init
                // packet CRC.
                var crc = Crc16Ccitt.ComputeChecksum(image, Crc16Ccitt.InitialCrcValue.NonZero1, 0, image.Length);
                // The package name differs for the slave and the master bootloader; only one of
                // them exists per pass.
                Package(slave ? "DRXSBL" : "DRXMBL", image, crc);
                using (var master = new FirmwareDevice())
                using (var slaveDevice = new FirmwareDevice())
                {
                    // The master always receives the flash command; the DFU transfer itself goes
                    // to this device, which is the slave's own for the slave pass.
                    var device = slave ? slaveDevice : master;
                    try
                    {
                        var events = Run(new UpdateBootloader(master.PortName, device.PortName) { RENLATO_FW_ROOT = _dir }, 30);
                        Assert.Equal(UpdateEventType.Done, events.Last());
                        Assert.True(master.Received(slave ? RenlatoCommandType.FlashHubSlave : RenlatoCommandType.FlashHub));
                        Assert.Equal(2, device.DfuImageType);
                        Assert.Equal(image.Length, device.DfuImageSize);
                        Assert.Equal(crc, device.DfuInitCrc);
                        Assert.Equal(image, device.DfuImage.ToArray());
                        // The device must have seen the transfer ended after the last block.
                        Assert.True(device.DfuStopped);
                    }
                    finally
                    {
                        ConnectionManager.Instance.Remove(master.PortName);
                        ConnectionManager.Instance.Remove(slaveDevice.PortName);
                    }
                }
            }
        }

        [Fact]
        public void Bootloader_WithoutAcknowledgementEndsTimedOut()
        {
            // The CRC does not matter here, since no init packet is ever sent.
            Package("DRXMBL", Bytes(100, 4), 0);
            using (var silentLine = new PseudoTerminal())
            {
                try
                {
                    // The one silent line serves as both the master and the slave port, so nothing
                    // ever acknowledges.
                    var events = Run(new UpdateBootloader(silentLine.PortName, silentLine.PortName) { RENLATO_FW_ROOT = _dir }, 20);
                    Assert.Equal(UpdateEventType.Timedout, events.Last());
                    Assert.DoesNotContain(UpdateEventType.SendInitPacket, events);
                }
                finally
                {
                    ConnectionManager.Instance.Remove(silentLine.PortName);
                }
            }
        }

        [Fact]
        public void Bootloader_MissingPackageEndsInTheFailureEvent()
        {
            using (var device = new FirmwareDevice())
            {
                // No package was written into the fresh folder, so the update ends in Error before
                // writing a single frame.
                var events = Run(new UpdateBootloader(device.PortName, device.PortName) { RENLATO_FW_ROOT = _dir }, 10);
                Assert.Equal(UpdateEventType.Error, events.Last());
                Assert.Empty(device.Frames);
            }
        }

        [Fact]
        public void Mondo_SendsTheModuleIn128ByteChunksAndWaitsForTheStatus()
        {
            // 1000 bytes is 7 chunks of 128 (896) plus 104, so the device receives 8 chunks, 1024
            // bytes, of which the first 1000 must equal the module.
            var module = Bytes(1000, 5);
            File.WriteAllBytes(_dir + "cp2_dialog-v2.1.mdo", module);
            using (var device = new FirmwareDevice())
            {
                try
                {
                    var update = new UpdateMondo(device.PortName, false) { MondoFile = "cp2_dialog-v2.1.mdo", RENLATO_FW_ROOT = _dir };
                    // "Firmware started on device" counts only once the device up again has been polled.
                    var polledFirst = false;
                    // The |= keeps the flag once set; it turns true only if ReadStatus was already
                    // received when the start-done event fires.
                    update.UpdateEventHandler += (type, parameters) =>
                        polledFirst |= type == UpdateEventType.MondoUpdateFirmwareStartOnDeviceDone && device.Received(RenlatoCommandType.ReadStatus);
                    var events = Run(update, 40);
                    Assert.Equal(UpdateEventType.Done, events.Last());
                    Assert.Contains(UpdateEventType.MondoUpdateMasterDone, events);
                    Assert.Contains(UpdateEventType.SlaveDoesNotExisted, events);
                    Assert.True(polledFirst);
                    Assert.Equal(module.Length, device.MondoSize);
                    Assert.Equal(0, device.MondoReceived.Count % 128);
                    Assert.Equal(module, device.MondoReceived.Take(module.Length));
                }
                finally
                {
                    // The Mondo update uses the shared background write thread; stopping it keeps
                    // it from running on into later tests.
                    BackgroundWriteThread.Instance.Stop();
                    ConnectionManager.Instance.Remove(device.PortName);
                }
            }
        }

        [Fact]
        public void TxHub_ErasesAndProgramsTheSRecordFile()
        {
            byte[] low = Bytes(20, 6), high = Bytes(8, 7);
            // An S0 header and an S9 end line frame two S1 records: 20 bytes at 0x2000 and 8 bytes
            // at 0x3000.
            File.WriteAllLines(_dir + "txhubNEWBL.dat", new[] { "S0030000FC", SRecord(0x2000, low), SRecord(0x3000, high), "S9030000FC" });
            // Flash takes a program only where it was erased: the update must erase first.
            BootloaderDevice.Memory[0x2000] = BootloaderDevice.Memory[0x4000] = 0x00;
            var reports = new Reporter();
            Bootloader.TXHubFile = _dir + "txhubNEWBL.dat";
            Assert.True(WinUSB.fnWinusb_OpenConfig_DeviceB());
            // The flag is static, so it is set only for the run and cleared in finally to keep it
            // from carrying into other tests.
            WinUSB.bJM60_Working = true;
            try
            {
                Assert.True(Bootloader.Instance.subExecute(reports));
            }
            finally
            {
                WinUSB.bJM60_Working = false;
            }
            // Each record's bytes must sit at its address.
            Assert.Equal(low, BootloaderDevice.Memory.Skip(0x2000).Take(20));
            Assert.Equal(high, BootloaderDevice.Memory.Skip(0x3000).Take(8));
            Assert.Equal(0xFF, BootloaderDevice.Memory[0x4000]);
            // Only S1 records count, cut into packets of at most 8 bytes: 8 + 8 + 4, then 8.
            Assert.Contains(reports.Items, r => (int)r[0] == 5 && (int)r[1] == 4);
            Assert.Contains(reports.Items, r => "BOOTLOADER_PROGRAMMING_COMPLETED".Equals(r[1]));
        }

        [Fact]
        public void TxHub_APacketThatFailsEveryAttemptFailsTheProgramming()
        {
            // The erase leaves 0x1000 to 0x10AF alone, so the flash refuses the second packet of
            // the first record; the packets after it are taken.
            BootloaderDevice.Memory[0x1098] = 0x00;
            // The 16 bytes at 0x1090 split into 0x1090 to 0x1097 and 0x1098 to 0x109F; the second
            // packet starts at the zeroed, unerased 0x1098, so every attempt at it fails.
            File.WriteAllLines(_dir + "txhubNEWBL.dat", new[] { SRecord(0x1090, Bytes(16, 9)), SRecord(0x2000, Bytes(8, 10)) });
            var reports = new Reporter();
            Bootloader.TXHubFile = _dir + "txhubNEWBL.dat";
            Assert.True(WinUSB.fnWinusb_OpenConfig_DeviceB());
            WinUSB.bJM60_Working = true;
            try
            {
                Assert.False(Bootloader.Instance.subExecute(reports));
            }
            finally
            {
                WinUSB.bJM60_Working = false;
            }
            Assert.Contains(reports.Items, r => "BOOTLOADER_PROGRAMMING_FAILED".Equals(r[1]));
        }

        [Fact]
        public async Task Download_FetchesFilesAndTheVersionCatalogueFromTheSetAddress()
        {
            // The served path mirrors the site path, so a request carrying the same path maps to a
            // file under _dir.
            var served = Path.Combine(_dir, "SACOM", "updates", "test");
            Directory.CreateDirectory(served);
            var hub = Bytes(3000, 8);
            File.WriteAllBytes(Path.Combine(served, "hub.dat"), hub);
            File.WriteAllText(Path.Combine(served, "scupdate.txt"), "FILEDATE 2024-05-01,\r\nHUBVER 6.2,\r\nTXHUBVER 1.9,\r\n");
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{FreePort()}/");
            listener.Start();
            // The task is discarded; Serve returns once Stop makes GetContext throw.
            _ = Task.Run(() => Serve(listener, _dir));
            // As the test shows, requests for the site addresses then reach this listener with
            // their path kept; it is cleared in finally because it is static.
            DownloadManager.BaseAddress = listener.Prefixes.First();
            try
            {
                const string site = "https://firmware.example/SACOM/updates/test/";
                await DownloadManager.Instance.DownloadFile(site + "hub.dat", _dir + "hub.dat", null);
                Assert.Equal(hub, File.ReadAllBytes(_dir + "hub.dat"));

                var catalogue = await DownloadManager.Instance.DownloadString(site + "scupdate.txt", null);
                Assert.Equal("6.2", StringUtils.GetVersion(catalogue, "HUBVER"));
                Assert.Equal("1.9", StringUtils.GetVersion(catalogue, "TXHUBVER"));
                // A key the catalogue lacks gives "N/A".
                Assert.Equal("N/A", StringUtils.GetVersion(catalogue, "MONDOVER"));

                // The listener's 404 surfaces as a WebException, and no partial file is left
                // behind.
                await Assert.ThrowsAsync<WebException>(() => DownloadManager.Instance.DownloadFile(site + "rxC.dat", _dir + "rxC.dat", null));
                Assert.False(File.Exists(_dir + "rxC.dat"));
            }
            finally
            {
                DownloadManager.BaseAddress = null;
                listener.Stop();
            }
        }

        [Fact]
        public void TxUpdate_OffersOnlyPartsWithADownloadedNewerVersion()
        {
            // UpdateTXVM: Latest from the downloaded catalogue ("N/A" when it names no version),
            // Current as read from the transmitter.
            var part = new FirmwareModel.Version { Current = "5.1", Latest = StringUtils.GetVersion("TXHUBVER 1.9,\r\n", "TXFPGAVER") };
            Assert.True(part.Updated);
            part.Latest = StringUtils.GetVersion("TXFPGAVER 5.2,\r\n", "TXFPGAVER");
            Assert.False(part.Updated);
        }

        /// <summary>Runs an update until its last event (Done, Error or Timedout) and returns the events.</summary>
        private static List<UpdateEventType> Run(UpdateFirmwareService service, int seconds)
        {
            // Events come from the update's own threads, so the list is only touched under its
            // lock.
            var events = new List<UpdateEventType>();
            var end = new ManualResetEventSlim();
            // A fresh token for each run.
            service.Token = new CancellationTokenSource();
            service.UpdateEventHandler += (type, parameters) =>
            {
                lock (events) events.Add(type);
                // Any of the three closing events releases the wait.
                if (type == UpdateEventType.Done || type == UpdateEventType.Error || type == UpdateEventType.Timedout)
                    end.Set();
            };
            service.Update();
            // A timeout fails the test; otherwise a copy is returned under the lock, so later
            // events cannot change it.
            Assert.True(end.Wait(TimeSpan.FromSeconds(seconds)), "the update did not end");
            lock (events) return events.ToList();
        }

        private static byte[] Bytes(int length, int seed)
        {
            var bytes = new byte[length];
            // A seeded Random gives the same bytes for a seed on every run, and different bytes
            // for different seeds.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        /// <summary>A Dialog20 package: the image as name.bin and a manifest carrying its CRC.</summary>
        private void Package(string name, byte[] image, int crc)
        {
            // ZipArchiveMode.Create will not open an existing file, and the bootloader test
            // packages DRXMBL twice, so the old zip goes first; deleting a missing file does
            // nothing.
            File.Delete(_dir + name + ".zip");
            using (var zip = ZipFile.Open(_dir + name + ".zip", ZipArchiveMode.Create))
            {
                using (var bin = zip.CreateEntry(name + ".bin").Open())
                    bin.Write(image, 0, image.Length);
                using (var manifest = new StreamWriter(zip.CreateEntry("manifest.json").Open()))
                    manifest.Write("{\"manifest\": {\"bootloader\": {\"bin_file\": \"" + name + ".bin\", \"init_packet_data\": {\"firmware_crc16\": " + crc + ", \"device_type\": 65535}}}}");
            }
        }

        private static string SRecord(int address, byte[] data)
        {
            // An S1 record starts with a count of data bytes plus two address bytes plus one
            // checksum byte, then the 16-bit address high byte first; 20 data bytes give a count
            // of 23.
            var record = new List<byte> { (byte)(data.Length + 3), (byte)(address >> 8), (byte)address };
            record.AddRange(data);
            // The checksum is the complement of the sum of count, address and data; the byte cast
            // keeps its low 8 bits.
            record.Add((byte)~record.Sum(b => b));
            // Convert.ToHexString writes uppercase hex pairs.
            return "S1" + Convert.ToHexString(record.ToArray());
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; stopping the probe frees it for the HTTP
            // listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Serves the folder's files by their path, 404 for a missing one.</summary>
        private static void Serve(HttpListener listener, string root)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request comes; after Stop it throws, which ends
                    // the loop.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // The unescaped path without its leading slash is joined to the root, so
                // "/SACOM/updates/test/hub.dat" maps to that file under the temporary folder.
                var file = root + Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                if (File.Exists(file))
                {
                    var body = File.ReadAllBytes(file);
                    // The length is set before the body is written.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Close sends the response, a 404 with an empty body for a missing file.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Keeps each reported array in the order it arrived, so tests can search them after
        /// subExecute returns.
        /// </summary>
        private class Reporter : IProgress<object[]>
        {
            public readonly List<object[]> Items = new List<object[]>();

            public void Report(object[] value)
            {
                Items.Add(value);
            }
        }
    }
}
