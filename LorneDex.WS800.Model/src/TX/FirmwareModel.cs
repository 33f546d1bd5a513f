using System.Globalization;

namespace LorneDex.WS800.Model.TX
{
    /// <summary>
    /// The transmitter firmware parts, each with the version on the transmitter and the newest
    /// one available.
    /// </summary>
    public class FirmwareModel
    {
        public Version TXHub { get; set; }

        public Version TXEECp { get; set; }

        public Version TXRFCp { get; set; }

        public Version TXRFUncp { get; set; }

        public Version TXEEUncp { get; set; }

        /// <summary>
        /// One firmware part. Current and Latest are set while the update window shows them, so
        /// each change is raised, together with Updated.
        /// </summary>
        public class Version : ModelBase
        {
            private string _current;
            private string _latest;

            public string Current
            {
                get { return _current; }
                set
                {
                    _current = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Updated));
                }
            }

            public string Latest
            {
                get { return _latest; }
                set
                {
                    _latest = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Updated));
                }
            }

            /// <summary>
            /// True when the transmitter has the latest version or a newer one, compared as
            /// numbers such as "5.1". With no latest version known there is nothing to update to,
            /// so it is true; with no current version it is false. Text that is not a number is
            /// compared as it is.
            /// </summary>
            public bool Updated
            {
                get
                {
                    if (string.IsNullOrEmpty(Latest) || Latest == "N/A")
                    {
                        return true;
                    }
                    if (string.IsNullOrEmpty(Current))
                    {
                        return false;
                    }
                    double current, latest;
                    if (double.TryParse(Current, NumberStyles.Float, CultureInfo.InvariantCulture, out current)
                        && double.TryParse(Latest, NumberStyles.Float, CultureInfo.InvariantCulture, out latest))
                    {
                        return current >= latest;
                    }
                    return Current.Trim() == Latest.Trim();
                }
            }
        }
    }
}
