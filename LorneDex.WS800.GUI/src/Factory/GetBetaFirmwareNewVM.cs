/*
 * Downloads a beta firmware set into the common application data folder, then records the
 * downloaded versions in a local XML version file. The constructor fills a map from local file
 * name to URL through the virtual GetDataFW, which picks the WS800 set or the Renlato set and sets
 * ProgressMax to match. Download walks that map one file at a time, updating Status and
 * ProgressValue. For the Renlato set it also fetches a Mondo file whose name is read from the
 * downloaded dupdate.txt. Only a run in which every file succeeded parses the downloaded update
 * text and merges its versions into version.set. Closing the window cancels the run between files.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.UpdateWizard;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Download;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Version = LorneDex.WS800.GUI.ViewModel.UpdateWizard.Version;

namespace LorneDex.WS800.GUI.ViewModel.Factory
{
    public class GetBetaFirmwareNewVM : ViewModelBase
    {
        #region Plymourth updates

        #region Propeties

        private string _status;
        private int _progressValue;
        private int _progressMax;
        private bool _download;
        /// <summary>
        /// Maps each local file name, relative to FIRMWARE_LOCATION, to the URL it is fetched from;
        /// Download walks it, and a key added twice makes Dictionary.Add throw inside GetDataFW.
        /// </summary>
        protected Dictionary<string, string> _files;
        /// <summary>
        /// Name of the XML file in the common application data folder that holds the locally known
        /// firmware versions; ReadLocalVersion reads it and both update methods rewrite it.
        /// </summary>
        public const string VERSION_FILE = "version.set";

        private const string WS800_BASE_UPDATE_FILE = "https://firmware.example/SACOM/updates/test/";
        protected const string RENLATO_BASE_UPDATE_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/";


        private const string WS800_UPDATE_FILE = "https://firmware.example/SACOM/updates/test/scupdate.txt";
        /// <summary>
        /// Protected so that derived variants can add this update text to their own file set, as
        /// the D10 variant does.
        /// </summary>
        protected const string RENLATO_UPDATE_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/dupdate.txt";

        // Firmware version string
        private const string FILEDATE = "FILEDATE";
        private const string GUIVER = "GUIVER";
        private const string HUBVER = "HUBVER";
        private const string FRAMEFPGAVER = "FRAMEFPGAVER";
        private const string RXFPGAVER = "RXFPGAVER";
        private const string RXEEVER = "RXEEVER";
        private const string RXDECODER = "RXDEVER";
        private const string TXEEVER = "TXEEVER";
        private const string TXFPGAVER = "TXFPGAVER";
        private const string TXHUBVER = "TXHUBVER";
        private const string RXFPGAVER18 = "RXFPGAVER18";
        private const string RXFPGACOMPVER = "RXFPGACOMPVER";
        private const string TXEECOMPVER = "TXEECOMPVER";
        private const string TXFPGACOMPVER = "TXFPGACOMPVER";
        private const string UPDATENUM = "UPDATENUM";

        private const string DAYMASTER = "RXMVER";
        private const string DAYSLAVE = "RXSVER";
        private const string DAYTX = "TXVER";
        private const string DAYFPGA = "DAYFPGAVER";
        private const string RXSBLVER = "RXSBLVER";
        private const string RXMBLVER = "RXMBLVER";

        private const string MONDOVER = "MONDOVER";
        /// <summary>
        /// Format for the Mondo file name; GetMondoFile fills it with the MONDOVER value from
        /// dupdate.txt.
        /// </summary>
        public const string MONDO_FILE = "cp2_dialog-v{0}.mdo";

        private const string D10MASTER = "RXMD10VER";
        private const string STUSBM = "STUSBVER";

        // Firmware files
        private const string RX_HUB_FILE = "https://firmware.example/SACOM/updates/test/hub.dat";
        private const string RX_MUX_FILE = "https://firmware.example/SACOM/updates/test/drffpga.dat";
        private const string RXC_FILE = "https://firmware.example/SACOM/updates/test/rxC.dat";
        private const string RXN_FILE = "https://firmware.example/SACOM/updates/test/rxN.dat";
        private const string RXO_FILE = "https://firmware.example/SACOM/updates/test/rxO.dat";
        private const string DC_OLD_FILE = "https://firmware.example/SACOM/updates/test/dc old.dat";
        private const string DC_FILE = "https://firmware.example/SACOM/updates/test/dc.dat";
        private const string RXEE_FILE = "https://firmware.example/SACOM/updates/test/rxee.dat";
        private const string RXEE2_FILE = "https://firmware.example/SACOM/updates/test/rxee2.dat";
        private const string RXEE25_FILE = "https://firmware.example/SACOM/updates/test/rxee25.dat";
        private const string RXEE15_FILE = "https://firmware.example/SACOM/updates/test/rxee15.dat";

        private const string TXC_FILE = "https://firmware.example/SACOM/updates/test/txC.dat";
        private const string TX_FILE = "https://firmware.example/SACOM/updates/test/tx.dat";
        private const string TXHUBOLDBL_FILE = "https://firmware.example/SACOM/updates/test/txhubOLDBL.dat";
        private const string TXHUBNEWBL_FILE = "https://firmware.example/SACOM/updates/test/txhubNEWBL.dat";
        private const string TXEEC_FILE = "https://firmware.example/SACOM/updates/test/txeeC.dat";
        private const string TXEEC2_FILE = "https://firmware.example/SACOM/updates/test/txeeC2.dat";
        private const string TXEE_FILE = "https://firmware.example/SACOM/updates/test/txee.dat";
        private const string TXEE2_FILE = "https://firmware.example/SACOM/updates/test/txee2.dat";

        // Release Note file
        private const string TXRN_FILE = "https://firmware.example/SACOM/updates/test/TXRN.txt";
        private const string DRFRN_FILE = "https://firmware.example/SACOM/updates/test/DRFRN.txt";
        private const string CARDRN_FILE = "https://firmware.example/SACOM/updates/test/CARDRN.txt";

        // Renlato Firmware files
        private const string DAY_MASTER_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/DRXM.zip";
        private const string DAY_SLAVE_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/DRXS.zip";
        private const string DAY_TX_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/DTX.zip";
        private const string DAY_FPGA_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/dayfpga.dat";
        private const string DAY_BLM_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/DRXMBL.zip";
        private const string DAY_BLS_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/DRXSBL.zip";

        // Release Note file
        private const string DAYRN_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/D20RN.txt";

        protected const string D10_MASTER_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/DRXM10.zip";
        protected const string D10_ST_USB_FILE = "https://firmware.example/SACOM/updates/Renlato/beta/STUSB.hex";

        /// <summary>
        /// Replaced at the start of each run; the window's Closing handler cancels whichever source
        /// is current at that moment.
        /// </summary>
        protected CancellationTokenSource _cts;
        protected Window _currentWindow;
        /// <summary>
        /// Proxy settings passed to every download; the ProxyConfig command replaces this instance.
        /// </summary>
        protected ProxyConfig _proxy = new ProxyConfig();
        /// <summary>
        /// Target folder for every download and for the version file; file names are appended to it
        /// directly, with no separator added.
        /// </summary>
        protected static readonly string FIRMWARE_LOCATION = Help.CommonApplicationData;
        protected bool _isRenlato;

        /// <summary>
        /// Status, ProgressValue, ProgressMax and Downloading raise change notifications under
        /// their own names, so bound controls follow the run.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public int ProgressMax
        {
            get { return _progressMax; }
            set
            {
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        public bool Downloading
        {
            get { return _download; }
            set
            {
                _download = value;
                OnPropertyChanged("Downloading");
            }
        }

        #endregion Propeties

        /// <summary>
        /// One serializer for the Version type, shared by ReadLocalVersion and both writers, so
        /// version.set is read back in the same XML shape it was written in.
        /// </summary>
        protected XmlSerializer serializer = new XmlSerializer(typeof(Version));

        /// <summary>
        /// renlato selects the Renlato file set instead of the WS800 set, and after a completed run
        /// it decides which version fields are merged.
        /// </summary>
        public GetBetaFirmwareNewVM(Window current, bool renlato = false)
        {
            _currentWindow = current;
            _files = new Dictionary<string, string>();
            _isRenlato = renlato;
            // GetDataFW is virtual and called from this constructor, so a derived override runs
            // before the derived constructor body; it can rely on _files, created one line above,
            // but not on fields the derived constructor sets.
            GetDataFW(_isRenlato);
            // Cancelling only stops the loop before its next file; a download already in progress
            // is not given the token.
            _currentWindow.Closing += (s, e) => _cts?.Cancel();
        }

        /// <summary>
        /// Fills _files for the chosen set and sets ProgressMax, so the bar is full after the last
        /// increment of a run in which no step returned early.
        /// </summary>
        protected virtual void GetDataFW(bool isRenlato)
        {
            if (!isRenlato)
            {
                _files.Add("hub.dat", RX_HUB_FILE);
                _files.Add("drffpga.dat", RX_MUX_FILE);
                _files.Add("rxC.dat", RXC_FILE);
                _files.Add("rxN.dat", RXN_FILE);
                _files.Add("rxO.dat", RXO_FILE);
                _files.Add("dc old.dat", DC_OLD_FILE);
                _files.Add("dc.dat", DC_FILE);
                _files.Add("rxee.dat", RXEE_FILE);
                _files.Add("rxee2.dat", RXEE2_FILE);
                _files.Add("rxee25.dat", RXEE25_FILE);
                _files.Add("rxee15.dat", RXEE15_FILE);
                _files.Add("txhubOLDBL.dat", TXHUBOLDBL_FILE);
                _files.Add("txhubNEWBL.dat", TXHUBNEWBL_FILE);
                _files.Add("txC.dat", TXC_FILE);
                _files.Add("tx.dat", TX_FILE);
                _files.Add("txeeC.dat", TXEEC_FILE);
                _files.Add("txeeC2.dat", TXEEC2_FILE);
                _files.Add("txee.dat", TXEE_FILE);
                _files.Add("txee2.dat", TXEE2_FILE);

                _files.Add("TXRN.txt", TXRN_FILE);
                _files.Add("DRFRN.txt", DRFRN_FILE);
                _files.Add("CARDRN.txt", CARDRN_FILE);
                _files.Add("scupdate.txt", WS800_UPDATE_FILE);
                // Every WS800 entry adds one to ProgressValue, so the maximum is the entry count,
                // 23 here.
                ProgressMax = _files.Count;
            }
            else
            {
                _files.Add("DRXM.zip", DAY_MASTER_FILE);
                _files.Add("DRXS.zip", DAY_SLAVE_FILE);
                _files.Add("dayfpga.dat", DAY_FPGA_FILE);
                _files.Add("DRXMBL.zip", DAY_BLM_FILE);
                _files.Add("DRXSBL.zip", DAY_BLS_FILE);
                _files.Add("DTX.zip", DAY_TX_FILE);
                //Release Note
                _files.Add("D20RN.txt", DAYRN_FILE);

                _files.Add("dupdate.txt", RENLATO_UPDATE_FILE);
                // One more than the 8 entries, because DownloadMondoFile counts a ninth step after
                // the loop.
                ProgressMax = _files.Count + 1;
            }
        }

        #region Commands

        /// <summary>
        /// Opens the proxy dialog owned by the current window and adopts the proxy its view model
        /// holds once the dialog closes, whatever the dialog returned.
        /// </summary>
        public ICommand ProxyConfig => new RelayCommand(e =>
        {
            var f = new ProxyConfigView() { Owner = _currentWindow };
            var i = new ProxyConfigVM(_proxy, f);
            f.DataContext = i;
            e = f.ShowDialog();
            _proxy = i.Proxy;
            Console.WriteLine(i.Proxy);
        });

        /// <summary>
        /// Starts the download as soon as the window has loaded, with no user action needed.
        /// </summary>
        public ICommand WindowLoaded => new RelayCommand(_ =>
        {
            Download.Execute(null);
        });

        /// <summary>
        /// Each get builds a new command. A run downloads every entry in turn and merges versions
        /// only when nothing failed; derived classes such as the D10 variant replace this whole
        /// flow.
        /// </summary>
        public virtual ICommand Download => new RelayCommand(async _ =>
        {
            // Becomes true only after every download in the loop succeeded; the finally block uses
            // it to decide whether version.set is rewritten, so a cancelled, denied or failed run
            // leaves that file untouched.
            var completed = false;
            string lastError = null;
            try
            {
                _cts = new CancellationTokenSource();
                Downloading = true;
                ProgressValue = 0;

                foreach (var file in _files)
                {
                    // Checked before each file; returning here still runs the finally block, which
                    // clears Downloading without updating any versions.
                    if (_cts.IsCancellationRequested) return;
                    Status = "Downloading " + file.Key;
                    try
                    {
                        await DownloadManager.Instance.DownloadFile(file.Value, FIRMWARE_LOCATION + file.Key, _proxy);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // An access error ends the run at once; completed stays false, so no
                        // versions are merged.
                        Status = "Error: " + ex.Message;
                        return;
                    }
                    catch (Exception ex)
                    {
                        Status = "Error: " + ex.Message;
                        lastError = ex.Message;
                        // Other errors are remembered, and the loop pauses one second before
                        // moving on, so one missing file does not stop the rest.
                        Thread.Sleep(1000);
                    }
                    // Counts processed files, failed ones included; for example, 23 WS800 entries
                    // with 2 failures still reach 23 of 23.
                    ProgressValue++;
                }

                // The Mondo name is read from the dupdate.txt on disk; if that file cannot be
                // read, the exception reaches the outer catch and the run ends without a version
                // update.
                if (_isRenlato)
                {
                    await DownloadMondoFile();
                }

                // When some files failed, the last error is reported instead.
                if (lastError != null)
                {
                    Status = "Error: " + lastError;
                    return;
                }
                Status = "Finished downloading";
                // Set before the dialog call, so the version merge in the finally block runs for
                // this run.
                completed = true;
                // The dialog's result is discarded.
                _ = MessageDialog.ShowInfo("COMMON_INFO", "GET_BETA_FW_DONE", _currentWindow, MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                Status = "Error: " + ex.Message;
            }
            finally
            {
                // The merge runs in the finally block, after the info dialog call and outside the
                // catch above, so an error while reading the update text is not turned into a
                // Status message here.
                if (completed && !_isRenlato)
                {
                    UpdateVersionSetting();
                }
                else if (completed)
                {
                    UpdateVersionSettingDialog20();
                }

                Downloading = false;
            }
        });

        /// <summary>
        /// Merges the Dialog20 versions from dupdate.txt into version.set. The master, slave, both
        /// bootloader, FPGA, transmitter and Mondo versions and the release date are replaced; all
        /// other entries keep their local values.
        /// </summary>
        private void UpdateVersionSettingDialog20()
        {
            var file = File.ReadAllText(FIRMWARE_LOCATION + "dupdate.txt");
            var version = ParseVersion(file);

            var currentVersion = ReadLocalVersion();
            currentVersion.DayMaster = version.DayMaster;
            currentVersion.DaySlave = version.DaySlave;
            currentVersion.DayBLMaster = version.DayBLMaster;
            currentVersion.DayBLSlave = version.DayBLSlave;
            currentVersion.DayFPGA = version.DayFPGA;
            currentVersion.DayTx = version.DayTx;
            currentVersion.Mondo = version.Mondo;

            currentVersion.DayReleaseDate = version.DayReleaseDate;

            // Write errors are swallowed, so a failed save shows no message.
            try
            {
                using (TextWriter tw = new StreamWriter(Help.CommonApplicationData + VERSION_FILE))
                {
                    serializer.Serialize(tw, currentVersion);
                }
            }
            catch { }
        }

        /// <summary>
        /// Merges the WS800 versions from scupdate.txt into version.set; it is virtual so the D10
        /// variant can merge its own fields. Only the hub, mux, card and transmitter entries and
        /// the release date are replaced, so WS800Software keeps its local value.
        /// </summary>
        protected virtual void UpdateVersionSetting()
        {
            var file = File.ReadAllText(FIRMWARE_LOCATION + "scupdate.txt");
            var version = ParseVersion(file);

            var currentVersion = ReadLocalVersion();
            currentVersion.WS800Hub = version.WS800Hub;
            currentVersion.WS800Mux = version.WS800Mux;
            currentVersion.WS800CardRF = version.WS800CardRF;
            currentVersion.WS800CardRFComp = version.WS800CardRFComp;
            currentVersion.WS800CardEE = version.WS800CardEE;
            currentVersion.WS800Decoder = version.WS800Decoder;

            currentVersion.WS800TxHub = version.WS800TxHub;
            currentVersion.WS800TxRF = version.WS800TxRF;
            currentVersion.WS800TxRFComp = version.WS800TxRFComp;
            currentVersion.WS800TxEE = version.WS800TxEE;
            currentVersion.WS800TxEEComp = version.WS800TxEEComp;
            currentVersion.WS800ReleaseDate = version.WS800ReleaseDate;

            try
            {
                using (TextWriter tw = new StreamWriter(Help.CommonApplicationData + VERSION_FILE))
                {
                    serializer.Serialize(tw, currentVersion);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the stored versions, or a new default Version when version.set is missing or
        /// cannot be deserialized, so a first run merges into defaults.
        /// </summary>
        protected Version ReadLocalVersion()
        {
            Version v = new Version();
            try
            {
                using (TextReader tr = new StreamReader(Help.CommonApplicationData + VERSION_FILE))
                {
                    v = (Version)serializer.Deserialize(tr);
                }
            }
            catch { }
            return v;
        }

        /// <summary>
        /// Builds a Version from an update text by looking up each tag key with
        /// StringUtils.GetVersion; FILEDATE feeds both release dates, so either update text sets
        /// the date of its own family.
        /// </summary>
        protected Version ParseVersion(string file) => new Version
        {
            WS800Hub = StringUtils.GetVersion(file, HUBVER),
            WS800Mux = StringUtils.GetVersion(file, FRAMEFPGAVER),
            WS800TxHub = StringUtils.GetVersion(file, TXHUBVER),
            WS800TxRF = StringUtils.GetVersion(file, TXFPGAVER),
            WS800TxRFComp = StringUtils.GetVersion(file, TXFPGACOMPVER),
            WS800TxEE = StringUtils.GetVersion(file, TXEEVER),
            WS800TxEEComp = StringUtils.GetVersion(file, TXEECOMPVER),
            WS800CardRF = StringUtils.GetVersion(file, RXFPGAVER18),
            WS800CardRFComp = StringUtils.GetVersion(file, RXFPGACOMPVER),
            WS800CardEE = StringUtils.GetVersion(file, RXEEVER),
            WS800Decoder = StringUtils.GetVersion(file, RXDECODER),
            WS800Software = StringUtils.GetVersion(file, GUIVER),
            WS800ReleaseDate = StringUtils.GetVersion(file, FILEDATE),
            DayMaster = StringUtils.GetVersion(file, DAYMASTER),
            DaySlave = StringUtils.GetVersion(file, DAYSLAVE),
            DayBLMaster = StringUtils.GetVersion(file, RXMBLVER),
            DayBLSlave = StringUtils.GetVersion(file, RXSBLVER),
            DayFPGA = StringUtils.GetVersion(file, DAYFPGA),
            DayTx = StringUtils.GetVersion(file, DAYTX),
            DayReleaseDate = StringUtils.GetVersion(file, FILEDATE),
            Mondo = StringUtils.GetVersion(file, MONDOVER),
            Dialog10Master = StringUtils.GetVersion(file, D10MASTER),
            Dialog10STUSB = StringUtils.GetVersion(file, STUSBM)
        };

        /// <summary>
        /// Downloads the one Mondo file named in dupdate.txt from the Renlato beta base URL into
        /// the same folder as the other files.
        /// </summary>
        private async Task DownloadMondoFile()
        {
            var file = File.ReadAllText(FIRMWARE_LOCATION + "dupdate.txt");
            var f = GetMondoFile(file);

            var filePath = Help.CommonApplicationData + f;

            var url = RENLATO_BASE_UPDATE_FILE + f;
            try
            {
                Status = "Downloading " + f;
                await DownloadManager.Instance.DownloadFile(url, filePath, _proxy);
            }
            catch (UnauthorizedAccessException ex)
            {
                Status = "Error: " + ex.Message;
                // As in the main loop, an access error returns without counting progress, but here
                // it returns only from this method, and the caller goes on with its own checks.
                return;
            }
            catch (Exception ex)
            {
                Status = "Error: " + ex.Message;
                // Other errors pause one second, and the step is still counted.
                Thread.Sleep(1000);
            }

            // The ninth step of the Renlato set, matching the extra one in ProgressMax.
            ProgressValue++;
        }

        /// <summary>
        /// Builds the Mondo file name from the MONDOVER tag; for example, a version of 3.1 gives
        /// cp2_dialog-v3.1.mdo.
        /// </summary>
        private string GetMondoFile(string updateFile)
        {
            var ver = StringUtils.GetVersion(updateFile, MONDOVER);
            return string.Format(MONDO_FILE, ver);
        }

        #endregion Commands

        #endregion
    }
}
