/*
 * Downloads beta firmware images for the WS800 into the common application data folder and records
 * which versions are now held locally. When the window loads, the version text is fetched from the
 * test update server and parsed into OnlineVersion, release notes are downloaded, and the saved
 * local versions are read back from version.set. DownloadAll fetches the version text again and
 * downloads every file of each firmware group in turn. For each group whose files all completed,
 * it copies that group's online version into LocalVersion and rewrites version.set. The
 * Downloading flag is shared by both paths and makes the window ask before closing while a check
 * or download runs; every request uses the proxy set through ProxyConfig.
 */
using log4net;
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
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Version = LorneDex.WS800.GUI.ViewModel.UpdateWizard.Version;

namespace LorneDex.WS800.GUI.ViewModel.Factory
{
    public class GetBetaFWVM : ViewModelBase
    {
        /// <summary>
        /// One entry per firmware group, filled in the constructor. DownloadAll walks the list in
        /// order, and each entry's ReflectName is the key passed to LocalVersion.Update once its
        /// files are downloaded.
        /// </summary>
        public List<DownloadFWInfo> FW { get; set; } = new List<DownloadFWInfo>();
        public const string VERSION_FILE = "version.set";
        /// <summary>
        /// Starts as an empty Version and is replaced by the contents of version.set when the
        /// window loads. DownloadAll updates it group by group and writes it back after each
        /// change.
        /// </summary>
        public Version LocalVersion { get; private set; } = new Version();
        /// <summary>
        /// Used for both reading and writing version.set, so the file holds the XML form of
        /// Version.
        /// </summary>
        readonly XmlSerializer serializer = new XmlSerializer(typeof(Version));
        private const string BASE_UPDATE_FILE = "https://updates.example/fw/updates/test/";
        private const string RENLATO_BASE_UPDATE_FILE = "https://updates.example/fw/updates/Renlato/beta/";
        /// <summary>
        /// Plain-text file of keyed entries that CheckUpdateVersion parses into the online
        /// versions.
        /// </summary>
        private const string WS800_UPDATE_FILE = BASE_UPDATE_FILE + "scupdate.txt";
        private const string RENLATO_UPDATE_FILE = RENLATO_BASE_UPDATE_FILE + "dupdate.txt";
        private const string SOFTWARE_MSI_FILE = BASE_UPDATE_FILE + "C1/LorneDex WS800 Remote Installer.msi";
        private const string SOFTWARE_SETUP_FILE = BASE_UPDATE_FILE + "C1/setup.exe";
        private const string TMA_SOFTWARE_SETUP_FILE = BASE_UPDATE_FILE + "C1/setup.exe";

        private static readonly log4net.ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keys looked up in the update text; CheckUpdateVersion maps the ones it reads to Version
        /// properties.
        /// </summary>
        private const string FILEDATE = "FILEDATE";
        private const string GUIVER = "GUIVER";
        private const string HUBVER = "HUBVER";
        private const string FRAMEFPGAVER = "FRAMEFPGAVER";
        private const string RXFPGAVER = "RXFPGAVER";
        private const string RXEEVER = "RXEEVER";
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

        private const string RELEASE_NOTE_RX = "\\DRFRN.txt";
        private const string RELEASE_NOTE_TX = "\\TXRN.txt";
        private const string RELEASE_NOTE_RX_CARD = "\\CARDRN.txt";
        private const string RELEASE_NOTE_SOFTWARE = "\\GUIRN.txt";
        private const string RELEASE_NOTE_DAY = "\\D20RN.txt";

        private string _status;
        /// <summary>
        /// Status text bound by the view and raised through change notification. It is set to
        /// DOWNLOADING when DownloadAll starts and back to DOWNLOAD_SELECTED when it ends.
        /// </summary>
        public String DownloadStatus
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged("DownloadStatus");
            }
        }

        private bool _downloading;
        /// <summary>
        /// True while a version check or download runs. The Closing handler hooked in WindowLoaded
        /// reads it to decide whether to ask before closing.
        /// </summary>
        public bool Downloading
        {
            get
            {
                return _downloading;
            }
            set
            {
                _downloading = value;
                OnPropertyChanged("Downloading");
            }
        }

        /// <summary>
        /// The window passed to WindowLoaded; it owns the dialogs and is closed by DownloadAll
        /// after a successful run. Null until WindowLoaded runs.
        /// </summary>
        private Window _currentWindow;

        //=====================================================			WS800 RF			=====================================================
        private const string RX_HUB_FILE = "https://updates.example/fw/updates/test/hub.dat";
        private const string RX_MUX_FILE = "https://updates.example/fw/updates/test/drffpga.dat";
        private const string RXC_FILE = "https://updates.example/fw/updates/test/rxC.dat";
        private const string RXN_FILE = "https://updates.example/fw/updates/test/rxN.dat";
        private const string RXO_FILE = "https://updates.example/fw/updates/test/rxO.dat";
        private const string RXEE_FILE = "https://updates.example/fw/updates/test/rxee.dat";
        private const string RXEE2_FILE = "https://updates.example/fw/updates/test/rxee2.dat";
        private const string RXEE25_FILE = "https://updates.example/fw/updates/test/rxee25.dat";
        private const string RXEE15_FILE = "https://updates.example/fw/updates/test/rxee15.dat";

        private const string TXC_FILE = "https://updates.example/fw/updates/test/txC.dat";
        private const string TX_FILE = "https://updates.example/fw/updates/test/tx.dat";
        private const string TXHUBOLDBL_FILE = "https://updates.example/fw/updates/test/txhubOLDBL.dat";
        private const string TXHUBNEWBL_FILE = "https://updates.example/fw/updates/test/txhubNEWBL.dat";
        private const string TXEEC_FILE = "https://updates.example/fw/updates/test/txeeC.dat";
        private const string TXEEC2_FILE = "https://updates.example/fw/updates/test/txeeC2.dat";
        private const string TXEE_FILE = "https://updates.example/fw/updates/test/txee.dat";
        private const string TXEE2_FILE = "https://updates.example/fw/updates/test/txee2.dat";
        private const string TXRN_FILE = "https://updates.example/fw/updates/test/TXRN.txt";
        private const string DRFRN_FILE = "https://updates.example/fw/updates/test/DRFRN.txt";
        private const string CARDRN_FILE = "https://updates.example/fw/updates/test/CARDRN.txt";
        private const string GUIRN_FILE = "https://updates.example/fw/updates/test/GUIRN.txt";

        //=====================================================			WS800 Renlato			=====================================================
        private const string DAY_MASTER_FILE = "https://updates.example/fw/updates/Renlato/beta/" + "/DRXM.zip";
        private const string DAY_SLAVE_FILE = "https://updates.example/fw/updates/Renlato/beta/" + "/DRXS.zip";
        private const string DAY_TX_FILE = "https://updates.example/fw/updates/Renlato/beta/" + "/DTX.zip";
        private const string DAY_FPGA_FILE = "https://updates.example/fw/updates/Renlato/beta/" + "/dayfpga.dat";
        private const string DAYRN_FILE = "https://updates.example/fw/updates/Renlato/beta/" + "/D20RN.txt";

        private const string UPDATE_RECORD = "UR.txt";

        //===================================================== Driver =====================================================
        private const string USB_DRIVER = "newcombousb.inf";
        private const string FREESCALE_CDC_DRIVER = "USB_CDC_Driver_freescale.inf";
        private const string BOOTLOADER_DRIVER = "Bootloader.inf";
        private const string RENLATO_DRIVER = "slabvcp.inf";

        /// <summary>
        /// Proxy settings passed to every download and to the version text request; replaced each
        /// time the proxy dialog closes.
        /// </summary>
        private ProxyConfig _proxy = new ProxyConfig();

        public GetBetaFWVM()
        {
            // Maps a server URL to a local file of the same name under the common application data
            // folder, e.g. ".../test/hub.dat" becomes CommonApplicationData + "hub.dat".
            FileInfo ToLocal(string url)
            {
                return new FileInfo(url, Help.CommonApplicationData + System.IO.Path.GetFileName(url));
            }

            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(RX_HUB_FILE) }, "WS800Hub"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(RX_MUX_FILE) }, "WS800Mux"));
            // A group with several files counts as downloaded only after every file in it
            // completes, so one version entry covers several images.
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(TXHUBOLDBL_FILE), ToLocal(TXHUBNEWBL_FILE) }, "WS800TxHub"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(TX_FILE) }, "WS800TxRF"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(TXC_FILE) }, "WS800TxRFComp"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(TXEE_FILE), ToLocal(TXEE2_FILE) }, "WS800TxEE"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(TXEEC_FILE), ToLocal(TXEEC2_FILE) }, "WS800TxEEComp"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(RXN_FILE), ToLocal(RXO_FILE) }, "WS800CardRF"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(RXC_FILE) }, "WS800CardRFComp"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(RXEE_FILE), ToLocal(RXEE15_FILE), ToLocal(RXEE25_FILE), ToLocal(RXEE2_FILE) }, "WS800CardEE"));
            FW.Add(new DownloadFWInfo(new List<FileInfo> { ToLocal(RXEE_FILE), ToLocal(RXEE15_FILE), ToLocal(RXEE25_FILE), ToLocal(RXEE2_FILE) }, "WS800CardEE"));
        }

        /// <summary>
        /// Opens the proxy dialog modally over the current window, editing a view model built on
        /// the current proxy. After the dialog closes, the proxy the view model holds is kept
        /// whatever the dialog returned, and later downloads use it.
        /// </summary>
        public ICommand ProxyConfig
        {
            get
            {
                return new RelayCommand(
                    (e) =>
                    {
                        ProxyConfigView view = new ProxyConfigView
                        {
                            Owner = _currentWindow
                        };
                        ProxyConfigVM viewModel = new ProxyConfigVM(_proxy, view);

                        view.DataContext = viewModel;
                        object dummy = view.ShowDialog();

                        _proxy = viewModel.Proxy;
                        Console.WriteLine(viewModel.Proxy);
                    });
            }
        }

        public ICommand DownloadAll
        {
            get
            {
                return new RelayCommand(
                    async (_) =>
                    {
                        try
                        {
                            // Fetched again rather than reusing the value from window load, so the
                            // versions written to LocalVersion come from the server text read just
                            // before these downloads.
                            OnlineVersion = await CheckUpdateVersion();
                            DownloadStatus = Help.GetUIString("DOWNLOADING");
                            Downloading = true;
                            foreach (var fwInfo in FW)
                            {
                                // A group with no file list is skipped and keeps its previous
                                // local version.
                                if (fwInfo.FileInfos != null)
                                {
                                    fwInfo.ProgressValue = 0;

                                    int totalFile = fwInfo.FileInfos.Count;
                                    int downloadedFiles = 0;
                                    // previousProgress holds the percentage already earned by
                                    // finished files of this group; each file adds at most 100
                                    // divided by the file count.
                                    long previousProgress = 0;
                                    foreach (FileInfo fileInfo in fwInfo.FileInfos)
                                    {
                                        _ = await DownloadManager.Instance.DownloadFile(
                                            fileInfo.URL, fileInfo.FileName, ((o, e) =>
                                            {
                                                // Example with two files: the first at 50% shows 0 +
                                                // 50/2 = 25. When it finishes, ProgressValue is 50,
                                                // which the completion callback adds to
                                                // previousProgress, so the second at 50% shows 50 +
                                                // 25 = 75 and reaches 100 when done.
                                                fwInfo.ProgressValue = previousProgress + (e.ProgressPercentage / totalFile);
                                            }),
                                            ((o, e) =>
                                            {
                                                previousProgress += fwInfo.ProgressValue;
                                                // Counted only in the completion callback, so the
                                                // check below compares the number of files that
                                                // reported completion with the group size.
                                                downloadedFiles++;
                                            }), _proxy);
                                    }
                                    //only get online version if all files have been downloaded
                                    if (downloadedFiles == totalFile)
                                    {
                                        // Copies this group's online version into LocalVersion
                                        // under its ReflectName and keeps the returned previous
                                        // value on the group as OldVersion. The file is saved
                                        // after each group, so if a later group fails, the
                                        // versions of completed groups are already on disk.
                                        String oldVersion = LocalVersion.Update(fwInfo.ReflectName, OnlineVersion);
                                        fwInfo.OldVersion = oldVersion;
                                        //update local version
                                        UpdateVersionToLocal();
                                    }
                                }
                            }

                            //update local version
                            _ = LocalVersion.Update("WS800ReleaseDate", OnlineVersion);
                            // The release date is recorded after the loop even when some groups
                            // did not finish.
                            UpdateVersionToLocal();

                            _ = MessageDialog.ShowInfo("COMMON_INFO", "GET_BETA_FW_DONE", _currentWindow, MessageBoxButton.OK);

                            // Cleared before Close so the Closing handler stops downloads without
                            // asking for confirmation.
                            Downloading = false;
                            _currentWindow.Close();
                        }
                        catch (System.Net.WebException ex)
                        {
                            logger.Error(ex);
                            // A canceled request is only logged. Other web errors show their
                            // message text in an error dialog and leave the window open.
                            if (ex.Status != System.Net.WebExceptionStatus.RequestCanceled)
                            {
                                _ = MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_INTERNET_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow, ex.Message);
                            }

                        }
                        finally
                        {
                            // Runs after success, failure and cancellation alike, so the flag and
                            // status text are reset in every case.
                            Downloading = false;
                            DownloadStatus = Help.GetUIString("DOWNLOAD_SELECTED");
                        }
                    });
            }
        }

        /// <summary>
        /// Null until the first version check; set by CheckVersion on load and again by
        /// DownloadAll.
        /// </summary>
        public Version OnlineVersion { get; private set; } 

        /// <summary>
        /// Writes LocalVersion as XML to version.set, overwriting the old file. Any error is
        /// swallowed, so a failed write leaves only an out-of-date file behind.
        /// </summary>
        private void UpdateVersionToLocal()
        {
            try
            {
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(Help.CommonApplicationData + VERSION_FILE))
                {
                    serializer.Serialize(writer, LocalVersion);
                }
            }
            catch
            {
                //Do nothing if there is anything wrong
            }
        }

        /// <summary>
        /// Expects the window as its parameter. It is stored for dialogs and its Closing event is
        /// hooked before anything else runs, so the subscription needs a real window.
        /// </summary>
        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(
                    async (_) =>
                    {
                        _currentWindow = _ as System.Windows.Window;
                        _currentWindow.Closing += new CancelEventHandler((s, e) =>
                        {
                            // While a check or download runs, closing needs OK in the warning
                            // dialog, and any other answer cancels the close. Once confirmed, or
                            // when nothing is running, all downloads are stopped.
                            if (Downloading)
                            {
                                if (MessageDialog.Show("COMMON_WARNING", "UPDATE_DOWNLOAD_DOWNLOADING_WARNING", MessageBoxButton.OKCancel, MessageBoxImage.Warning, _currentWindow) != MessageBoxResult.OK)
                                {
                                    e.Cancel = true;
                                }
                                else
                                {
                                    DownloadManager.Instance.StopAll();
                                }
                            }
                            else
                            {
                                DownloadManager.Instance.StopAll();
                            }
                        });
                        // The online check runs before the local file is read, so LocalVersion
                        // stays the empty default until the check and the release note downloads
                        // finish.
                        await CheckVersion();
                        LocalVersion = ReadLocalVersion();
                    });
            }
        }
        /// <summary>
        /// Returns an empty Version when version.set is missing, unreadable or not valid XML for
        /// Version, because every exception is swallowed.
        /// </summary>
        private Version ReadLocalVersion()
        {
            Version version = new Version();
            try
            {
                using (System.IO.TextReader reader = new System.IO.StreamReader(Help.CommonApplicationData + VERSION_FILE))
                {
                    version = (Version)serializer.Deserialize(reader);
                }
            }
            catch
            {
                //Do nothing if there is anything wrong
            }
            return version;
        }

        private async Task CheckVersion()
        {
            bool error = false;

            try
            {
                // Set during the check so that closing the window meanwhile asks for confirmation.
                Downloading = true;

                try
                {

                    OnlineVersion = await CheckUpdateVersion();
                    // A hub version of "N/A" is treated as a failed check: an error dialog is
                    // shown and release notes are not fetched.
                    if (OnlineVersion.WS800Hub == "N/A")
                    {
                        _ = MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_INTERNET_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow);
                        error = true;
                    }
                }
                catch (System.Net.WebException ex)
                {
                    logger.Error(ex);
                    if (ex.Status != System.Net.WebExceptionStatus.RequestCanceled)
                    {
                        _ = MessageDialog.Show("COMMON_ERROR", "UPDATE_DOWNLOAD_INTERNET_ERROR", MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow);
                    }
                    // Set for canceled requests too, so release notes are skipped even though no
                    // dialog was shown.
                    error = true;
                }
            }
            finally
            {
                Downloading = false;
            }

            try
            {
                // Release note failures are only logged; they show no dialog and do not touch the
                // versions.
                if (!error)
                    await DownloadReleaseNote();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Check the update version
        /// </summary>
        /// <returns>A version containing the latest online versions</returns>
        private async Task<Version> CheckUpdateVersion()
        {
            // Each property is filled from one key of the update text, e.g. HUBVER gives WS800Hub
            // and RXFPGAVER18 gives WS800CardRF. Exceptions from the download reach the caller.
            var temp = new Version();

            var updateText = await DownloadManager.Instance.DownloadString(WS800_UPDATE_FILE, _proxy);
            temp.WS800Hub = StringUtils.GetVersion(updateText, HUBVER);
            temp.WS800Mux = StringUtils.GetVersion(updateText, FRAMEFPGAVER);
            temp.WS800TxHub = StringUtils.GetVersion(updateText, TXHUBVER);
            temp.WS800TxRF = StringUtils.GetVersion(updateText, TXFPGAVER);
            temp.WS800TxRFComp = StringUtils.GetVersion(updateText, TXFPGACOMPVER);
            temp.WS800TxEE = StringUtils.GetVersion(updateText, TXEEVER);
            temp.WS800TxEEComp = StringUtils.GetVersion(updateText, TXEECOMPVER);
            temp.WS800CardRF = StringUtils.GetVersion(updateText, RXFPGAVER18);
            temp.WS800CardRFComp = StringUtils.GetVersion(updateText, RXFPGACOMPVER);
            temp.WS800CardEE = StringUtils.GetVersion(updateText, RXEEVER);
            temp.WS800Software = StringUtils.GetVersion(updateText, GUIVER);
            temp.WS800ReleaseDate = StringUtils.GetVersion(updateText, FILEDATE);

            return temp;
        }

        private async Task DownloadReleaseNote()
        {
            // The four notes download one after another into the common application data folder
            // under their server file names. If one throws, the later ones are not attempted and
            // the exception reaches CheckVersion.
            await DownloadManager.Instance.DownloadFile(TXRN_FILE, Help.CommonApplicationData + System.IO.Path.GetFileName(TXRN_FILE), _proxy);
            await DownloadManager.Instance.DownloadFile(GUIRN_FILE, Help.CommonApplicationData + System.IO.Path.GetFileName(GUIRN_FILE), _proxy);
            await DownloadManager.Instance.DownloadFile(DRFRN_FILE, Help.CommonApplicationData + System.IO.Path.GetFileName(DRFRN_FILE), _proxy);
            await DownloadManager.Instance.DownloadFile(CARDRN_FILE, Help.CommonApplicationData + System.IO.Path.GetFileName(CARDRN_FILE), _proxy);
        }
    }
}
