/*
 * Runs a receiver hub firmware update: it sends a flash command over a COM connection, waits for
 * the hub to appear as a removable drive holding a ready marker file, copies the firmware onto it,
 * then waits for a success marker and for the drive to go away. A WMI volume-change watcher
 * started in the constructor sets the shared fields _deviceFound, _deviceRemove and _deviceLabel
 * from its own thread, while background tasks poll those fields once a second. _state names the
 * marker file that each inserted drive is checked for, and it is switched between the two markers
 * before each wait. Progress goes out through UpdateFWEvent as ProgramingState values, raised from
 * worker threads.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    internal class UpdateRXHubService
    {
        /// <summary>
        /// Marker file names looked for in the root of the removable drive; READY is checked before
        /// copying and SUCCESS afterwards.
        /// </summary>
        public const string READY = "READY.TXT";
        public const string SUCCESS = "SUCCESS.TXT";

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum ProgramingState
        {
            Erase,
            Reset,
            FlashProg,
            Verify,
            Done,
            UpdateFailed,
            DeviceFinding,
            DeviceNotFound,
            DeviceFound,
            DFUDisconnected,
            Error
        }

        public class UpdateFWEventArgs
        {
            public ProgramingState State { get; set; }
            public int ProgressPercent { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Raised from thread-pool tasks, so subscribers that touch UI must marshal to the UI
        /// thread themselves.
        /// </summary>
        public event EventHandler<UpdateFWEventArgs> UpdateFWEvent;

        private readonly ManagementEventWatcher _watcher;
        /// <summary>
        /// Written by the watcher thread and polled by the update tasks; both loops depend on the
        /// watcher setting these flags.
        /// </summary>
        private bool _deviceFound;
        private bool _deviceRemove;
        private string _deviceLabel;
        private string _state = "";

        /// <summary>
        /// The watcher starts at construction, so insertions are caught even before UpdateFW runs.
        /// </summary>
        public UpdateRXHubService()
        {
            _watcher = MonitorUSBTask();
            _watcher.EventArrived += _watcher_EventArrived;
            _watcher.Start();
        }

        private void _watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            string driveName = e.NewEvent.Properties["DriveName"].Value.ToString();
            // The query admits only event types 2 and 3, which map to Inserted and Removed in the
            // nested enum.
            EventType eventType = (EventType)Convert.ToInt16(e.NewEvent.Properties["EventType"].Value);
            string eventTypeString = Enum.GetName(typeof(EventType), eventType);
            Console.WriteLine("{0}: {1} {2}", DateTime.Now, driveName, eventTypeString);

            switch (eventType)
            {
                case EventType.Inserted:
                    // The inserted drive is checked against the marker currently in _state, and a
                    // match also records the drive in _deviceLabel as a side effect of
                    // CheckDeviceDFUMode.
                    _deviceFound = CheckDeviceDFUMode(_state, driveName);
                    break;

                case EventType.Removed:
                    // True only when the removed drive is the one last recorded; the removal of
                    // any other drive sets the flag back to false.
                    _deviceRemove = _deviceLabel == driveName;
                    break;
            }
        }

        /// <summary>
        /// Returns at once because the work runs in Task.Run, and any exception is reported as an
        /// Error event instead of being thrown to the caller.
        /// </summary>
        public void UpdateFW(string port, string hubFile)
        {
            Task.Run(() =>
            {
                try
                {
                    var connection = ConnectionManager.Instance.CreateConnection(port,
                        Model.SystemStatus.ConnectionType.Com, Model.ReceiverMode.Undefined, false);
                    // _state and _deviceFound are set before the flash command is written, so an
                    // insertion that follows the command is checked against READY.TXT and is not
                    // missed.
                    _state = READY;
                    _deviceFound = false;
                    connection.Write(new Model.Command.Command
                    {
                        Id = CommandType.FlashHub
                    }.Build(), false);

                    UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                    {
                        State = ProgramingState.Erase
                    });

                    // This loop has no timeout: it raises DeviceFinding once a second until the
                    // watcher reports a drive carrying the ready marker.
                    while (!_deviceFound)
                    {
                        UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                        {
                            State = ProgramingState.DeviceFinding
                        });
                        Thread.Sleep(1000);
                    }

                    UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                    {
                        State = ProgramingState.DeviceFound
                    });
                    UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                    {
                        State = ProgramingState.Reset
                    });
                    // Recover starts its own task, so this task ends right away and Recover
                    // reports its own errors.
                    Recover(hubFile);
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                    {
                        State = ProgramingState.Error,
                        Message = e.Message
                    });
                }
            });
        }

        /// <summary>
        /// Can be called on its own, because it locates the ready drive by scanning all drives and
        /// does not depend on the watcher's label. It copies the firmware as HUB.dat, which
        /// overwrites any existing file, then switches _state to SUCCESS and waits for the device
        /// to come back with the success marker.
        /// </summary>
        public void Recover(string hubFile)
        {
            Task.Run(() =>
            {
                try
                {
                    UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                    {
                        State = ProgramingState.FlashProg
                    });


                    var found = FindDeviceDFUMode(READY, out var drive);
                    if (found)
                    {
                        File.Copy(hubFile, drive + "HUB.dat", true);
                    }
                    else
                    {
                        UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                        {
                            State = ProgramingState.DeviceNotFound
                        });
                        return;
                    }


                    UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                    {
                        State = ProgramingState.Verify
                    });
                    // The label and flag are cleared before _state changes so that only an
                    // insertion after the copy, checked for SUCCESS.TXT, can end the wait below.
                    _deviceLabel = "";
                    _deviceFound = false;
                    _state = SUCCESS;

                    // The source is used only as a timer: IsCancellationRequested turns true 30000
                    // ms after creation, so the loop gives up after about thirty one-second
                    // sleeps.
                    var checkResult = new CancellationTokenSource(30000);
                    while (!_deviceFound && !checkResult.IsCancellationRequested)
                    {
                        Thread.Sleep(1000);
                    }

                    // Done is reported only if the recorded drive really holds the success marker;
                    // a timeout with no matching insertion leads to UpdateFailed.
                    if (CheckDeviceDFUMode(SUCCESS, _deviceLabel))
                    {
                        UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                        {
                            State = ProgramingState.Done
                        });
                        // Waits with no timeout until the watcher reports that the same drive was
                        // removed.
                        while (!_deviceRemove)
                        {
                            Thread.Sleep(1000);
                        }

                        UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                        {
                            State = ProgramingState.DFUDisconnected
                        });
                    }
                    else
                        UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                        {
                            State = ProgramingState.UpdateFailed
                        });
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    UpdateFWEvent?.Invoke(this, new UpdateFWEventArgs
                    {
                        State = ProgramingState.Error,
                        Message = e.Message
                    });
                }
            });
        }

        ~UpdateRXHubService()
        {
        }

        /// <summary>
        /// Only stops the watcher; the class does not implement IDisposable, so callers must invoke
        /// this explicitly.
        /// </summary>
        internal void Dispose()
        {
            _watcher?.Stop();
        }

        /// <summary>
        /// Returns the first drive that is ready, removable and holds the marker in its root;
        /// DriveInfo.Name ends with a separator, so a drive named E:\ is checked for E:\READY.TXT.
        /// </summary>
        public bool FindDeviceDFUMode(string state, out string deviceLabel)
        {
            var drives = DriveInfo.GetDrives();
            foreach (var drive in drives)
            {
                if (drive.IsReady && drive.DriveType == DriveType.Removable && File.Exists(drive.Name + state))
                {
                    deviceLabel = drive.Name;
                    return true;
                }
            }

            deviceLabel = null;
            return false;
        }

        /// <summary>
        /// Any exception, such as an invalid drive name, yields false; on a match it stores the
        /// label in _deviceLabel, which the removal check and Recover rely on.
        /// </summary>
        public bool CheckDeviceDFUMode(string state, string deviceLabel)
        {
            try
            {
                var device = new DriveInfo(deviceLabel);
                if (device.IsReady && device.DriveType == DriveType.Removable && File.Exists(device.Name + state))
                {
                    _deviceLabel = deviceLabel;
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the watcher without starting it; the constructor attaches the handler and starts
        /// it.
        /// </summary>
        public ManagementEventWatcher MonitorUSBTask()
        {
            ManagementEventWatcher watcher = new ManagementEventWatcher();
            var query = new WqlEventQuery(
                "SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2 or EventType = 3");
            watcher.Query = query;
            return watcher;
        }

        /// <summary>
        /// Values match the WMI EventType codes used in the query, which lets the raw number be
        /// cast directly.
        /// </summary>
        public enum EventType
        {
            Inserted = 2,
            Removed = 3
        }
    }
}
