/*
 * Downloads the Dialog10 beta firmware set into FIRMWARE_LOCATION and, outside Renlato use, merges
 * the new version numbers into the local version file. GetDataFW fills _files with local-name to
 * source pairs and sets ProgressMax. The Download command walks that list and advances
 * ProgressValue once per file. It calls UpdateVersionSetting only when no file failed, and Status
 * carries each step and error to the view.
 */
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard;
using LorneDex.WS800.Repository.Download;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using Version = LorneDex.WS800.GUI.ViewModel.UpdateWizard.Version;

namespace LorneDex.WS800.GUI.ViewModel.Factory
{
    public class D10GetBetaFirmwareNewVM : GetBetaFirmwareNewVM
    {
        public D10GetBetaFirmwareNewVM(Window current, bool renlato = false) : base(current, renlato)
        {
        }

        /// <summary>
        /// Every get returns a new RelayCommand. Each run creates a fresh _cts, which is checked
        /// before each file, so a cancel stops the run before the next download rather than in the
        /// middle of one.
        /// </summary>
        public override ICommand Download
        {
            get
            {
                return new RelayCommand(async _ =>
                {
                    try
                    {
                        _cts = new System.Threading.CancellationTokenSource();
                        Downloading = true;
                        ProgressValue = 0;
                        string lastError = null;
                        foreach (KeyValuePair<string, string> file in _files)
                        {
                            if (_cts.IsCancellationRequested) return;
                            Status = "Downloading " + file.Key;
                            try
                            {
                                await DownloadManager.Instance.DownloadFile(file.Value, FIRMWARE_LOCATION + file.Key, _proxy);

                            }
                            catch (UnauthorizedAccessException e)
                            {
                                // An access failure ends the whole run at once, so later files are
                                // not downloaded and the version file is left untouched.
                                Status = "Error: " + e.Message;
                                return;
                            }
                            catch (Exception e)
                            {
                                Status = "Error: " + e.Message;
                                // Any other failure is remembered and the loop goes on after a
                                // one-second pause, so one bad file does not stop the rest. Only
                                // the last message survives.
                                lastError = e.Message;
                                System.Threading.Thread.Sleep(1000);
                            }
                            // Failed files are counted too, so ProgressValue reaches ProgressMax
                            // even when some downloads failed.
                            ProgressValue++;
                        }
                        // When some files failed, the last error is reported instead.
                        if (lastError != null)
                        {
                            Status = "Error: " + lastError;
                            return;
                        }
                        // This is reached only when no file failed. In Renlato mode the version
                        // file is left as it is.
                        if (!_isRenlato) UpdateVersionSetting();
                        Status = "Finished downloading";
                        var resultDialog = MessageDialog.ShowInfo("COMMON_INFO", "GET_BETA_FW_DONE", _currentWindow, MessageBoxButton.OK);
                    }
                    catch (Exception ex)
                    {
                        Status = "Error: " + ex.Message;
                        return;
                    }
                    finally
                    {
                        Downloading = false;
                    }
                });
            }
        }
        protected override void GetDataFW(bool isRenlato)
        {
            // Keys are local file names under FIRMWARE_LOCATION, and dupdate.txt is the file
            // UpdateVersionSetting later parses. Starting from an empty list, ProgressMax becomes
            // 3.
            _files.Add("DRXM10.zip", D10_MASTER_FILE);
            _files.Add("STUSB.hex", D10_ST_USB_FILE);
            _files.Add("dupdate.txt", RENLATO_UPDATE_FILE);
            ProgressMax = _files.Count;
        }

        protected override void UpdateVersionSetting()
        {
            // Only the write below is guarded. If reading dupdate.txt fails, the exception reaches
            // the caller, and in Download it lands in the outer catch and shows as an error
            // Status.
            string readText = System.IO.File.ReadAllText(FIRMWARE_LOCATION + "dupdate.txt");
            Version version = base.ParseVersion(readText);
            Version currentVersion = base.ReadLocalVersion();
            // Only the two Dialog10 firmware numbers and the release date are copied, so every
            // other field of the local version is kept.
            currentVersion.Dialog10Master = version.Dialog10Master;
            currentVersion.Dialog10STUSB = version.Dialog10STUSB;
            currentVersion.DayReleaseDate = version.DayReleaseDate;
            // Write the version file
            try
            {
                // A failed write is swallowed silently, so Download still reports a finished
                // download.
                using (TextWriter tw = new StreamWriter(FIRMWARE_LOCATION + VERSION_FILE))
                {
                    serializer.Serialize(tw, currentVersion);
                }
            }
            catch { }
        }


    }
}
