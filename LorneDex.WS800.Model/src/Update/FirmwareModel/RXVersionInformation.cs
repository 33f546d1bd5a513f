using System.Collections.Generic;

namespace LorneDex.WS800.Model.Update.FirmwareModel
{
    /// <summary>
    /// Receiver-wide update information: the package release date, the state of the three USB
    /// drivers and one entry per card. The driver states are found while the update window shows
    /// them, so each change is raised.
    /// </summary>
    public class RXVersionInformation : ModelBase
    {
        private VersionDate _fwReleaseDate;
        private UsbDriverStatus _rxUsbDriver;
        private UsbDriverStatus _rxUsbCDCDriver;
        private UsbDriverStatus _rxUsbBootDriver;
        private List<RXCardVersion> _cards;

        public VersionDate FWReleaseDate
        {
            get { return _fwReleaseDate; }
            set { Set(ref _fwReleaseDate, value); }
        }

        public UsbDriverStatus RXUsbDriver
        {
            get { return _rxUsbDriver; }
            set { Set(ref _rxUsbDriver, value); }
        }

        public UsbDriverStatus RXUsbCDCDriver
        {
            get { return _rxUsbCDCDriver; }
            set { Set(ref _rxUsbCDCDriver, value); }
        }

        public UsbDriverStatus RXUsbBootDriver
        {
            get { return _rxUsbBootDriver; }
            set { Set(ref _rxUsbBootDriver, value); }
        }

        public List<RXCardVersion> Cards
        {
            get { return _cards; }
            set { Set(ref _cards, value); }
        }

        /// <summary>
        /// One card of the receiver in the update list.
        /// </summary>
        public class RXCardVersion
        {
        }
    }
}
