using System.Collections.Generic;

namespace LorneDex.WS800.Model.Update.FirmwareModel
{
    /// <summary>
    /// One firmware part of a receiver: the version in the update package on disk and the
    /// version found on each device. The values are filled in while the update window shows
    /// them, so each change is raised.
    /// </summary>
    public class UpdateFirmwareVersion : ModelBase
    {
        private string _onHardDrive;

        public UpdateFirmwareVersion()
        {
            OnDevice = new List<DeviceFirmware>();
        }

        public string OnHardDrive
        {
            get { return _onHardDrive; }
            set
            {
                _onHardDrive = value;
                OnPropertyChanged(nameof(OnHardDrive));
            }
        }

        public List<DeviceFirmware> OnDevice { get; }

        /// <summary>
        /// The version on one device. NeedToUpdate is null while the versions cannot be compared.
        /// </summary>
        public class DeviceFirmware : ModelBase
        {
            private string _version;
            private bool? _needToUpdate;

            public string Version
            {
                get { return _version; }
                set { Set(ref _version, value); }
            }

            public bool? NeedToUpdate
            {
                get { return _needToUpdate; }
                set { Set(ref _needToUpdate, value); }
            }
        }
    }
}
