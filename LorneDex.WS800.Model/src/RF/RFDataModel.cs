using System;

namespace LorneDex.WS800.Model.RF
{
    /// <summary>
    /// One channel of an RF scan. The scan changes these values in place while the spectrum shows
    /// them, so every change is raised. Saved scans are written with XmlSerializer.
    /// </summary>
    public class RFDataModel : ModelBase
    {
        private int _channelNumber;
        private string _channelNumberString;
        private string _channelName;
        private double _frequency;
        private SignalState _stateA;
        private SignalState _stateB;
        private double _agcA;
        private double _agcB;
        private int _rssiA;
        private int _rssiB;
        private int _channelStatus;
        private bool _isSelected;
        private bool _isScanning;
        private bool _marker;
        private bool _attenuatorA;
        private bool _attenuatorB;
        private bool _attenuator2A;
        private bool _attenuator2B;
        private int _fadeTimeout;

        /// <summary>
        /// The channel index, counted from 0. For the 2.4 GHz scan it is the offset from 2400 MHz.
        /// </summary>
        public int ChannelNumber
        {
            get { return _channelNumber; }
            set { Set(ref _channelNumber, value); }
        }

        public string ChannelNumberString
        {
            get { return _channelNumberString; }
            set { Set(ref _channelNumberString, value); }
        }

        /// <summary>
        /// Names of the slots tuned to this channel.
        /// </summary>
        public string ChannelName
        {
            get { return _channelName; }
            set { Set(ref _channelName, value); }
        }

        /// <summary>
        /// The frequency in MHz.
        /// </summary>
        public double Frequency
        {
            get { return _frequency; }
            set { Set(ref _frequency, value); }
        }

        public SignalState StateA
        {
            get { return _stateA; }
            set { Set(ref _stateA, value); }
        }

        public SignalState StateB
        {
            get { return _stateB; }
            set { Set(ref _stateB, value); }
        }

        public double AGCA
        {
            get { return _agcA; }
            set { Set(ref _agcA, value); }
        }

        public double AGCB
        {
            get { return _agcB; }
            set { Set(ref _agcB, value); }
        }

        public int RSSIA
        {
            get { return _rssiA; }
            set { Set(ref _rssiA, value); }
        }

        public int RSSIB
        {
            get { return _rssiB; }
            set { Set(ref _rssiB, value); }
        }

        /// <summary>
        /// 0 means no signal on the channel.
        /// </summary>
        public int ChannelStatus
        {
            get { return _channelStatus; }
            set { Set(ref _channelStatus, value); }
        }

        /// <summary>
        /// The lower of the two antenna values AGCA and AGCB.
        /// </summary>
        public double Min
        {
            get { return Math.Min(AGCA, AGCB); }
        }

        /// <summary>
        /// The higher of the two antenna values AGCA and AGCB.
        /// </summary>
        public double Max
        {
            get { return Math.Max(AGCA, AGCB); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }

        public bool IsScanning
        {
            get { return _isScanning; }
            set { Set(ref _isScanning, value); }
        }

        public bool Marker
        {
            get { return _marker; }
            set { Set(ref _marker, value); }
        }

        public bool AttenuatorA
        {
            get { return _attenuatorA; }
            set { Set(ref _attenuatorA, value); }
        }

        public bool AttenuatorB
        {
            get { return _attenuatorB; }
            set { Set(ref _attenuatorB, value); }
        }

        public bool Attenuator2A
        {
            get { return _attenuator2A; }
            set { Set(ref _attenuator2A, value); }
        }

        public bool Attenuator2B
        {
            get { return _attenuator2B; }
            set { Set(ref _attenuator2B, value); }
        }

        /// <summary>
        /// Seconds a dropped level takes to fade from the spectrum.
        /// </summary>
        public int FadeTimeout
        {
            get { return _fadeTimeout; }
            set { Set(ref _fadeTimeout, value); }
        }
    }
}
