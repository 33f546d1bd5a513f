/*
 * Backs a dialog that offers eight frequency bands for a receiver and lists the channel
 * frequencies of the chosen one. A PLL mode number packs a band index (PLLMode / 3) and a
 * sub-setting (PLLMode % 3). The constructor builds eight radio entries that keep the receiver's
 * current sub-setting. ChangeFrequencyCommand rebuilds the shared ChannelFrequencyTable and then
 * copies its ChannelList into Channels.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.RF;

namespace LorneDex.WS800.GUI.ViewModel.HelpMenu
{
    public class ChannelFrequencyAssignmentVM : ViewModelBase
    {
        private ObservableCollection<RFDataModel> _channels;

        private readonly Receiver _receiver;

        /// <summary>
        /// Holds the negation of IsOnline, so it is true when the receiver is offline.
        /// </summary>
        public bool IsOnlineMode { get; set; }

        public ObservableCollection<RFDataModel> Channels
        {
            get { return _channels; }
            set
            {
                _channels = value;
                OnPropertyChanged("Channels");
            }
        }

        public class RadioButtonModel : ModelBase
        {
            private string _content;
            private bool _isChecked;
            private int _pllMode;

            public string Content
            {
                get { return _content; }

                set
                {
                    _content = value;
                    OnPropertyChanged("Content");
                }
            }

            public bool IsChecked
            {
                get { return _isChecked; }

                set
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }

            public int PLL
            {
                get { return _pllMode; }

                set
                {
                    _pllMode = value;
                    OnPropertyChanged("PLL");
                }
            }
        }

        public System.Collections.Generic.List<RadioButtonModel> ChannelTable { get; set; }

        public ICommand ChangeFrequencyCommand
        {
            get
            {
                // A new command is built on each read of the property.
                return new RelayCommand(param =>
                {
                    // The parameter's text must parse as an int, or int.Parse throws
                    // FormatException.
                    var pll = int.Parse(param.ToString());
                    // Init refills the shared table first, so the ChannelList copy on the next
                    // line reflects the chosen mode.
                    ChannelFrequencyTable.Init((int)_receiver.ChannelCount, pll, false);
                    Channels = new ObservableCollection<RFDataModel>(ChannelFrequencyTable.ChannelList);
                    // The chosen mode is written back to the receiver only when the receiver is
                    // offline.
                    if (!_receiver.IsOnline)
                    {
                        _receiver.PLLMode = pll;
                    }
                });
            }
        }

        public ICommand Close
        {
            get { return new RelayCommand(param => (param as Window)?.Close()); }
        }

        public ChannelFrequencyAssignmentVM(Receiver receiver)
        {
            _receiver = receiver;
            IsOnlineMode = !_receiver.IsOnline;
            // Copies whatever ChannelFrequencyTable holds at this point, without calling Init.
            Channels = new ObservableCollection<RFDataModel>(ChannelFrequencyTable.ChannelList);
            string[] frequencyAssignment =
                {"902-928 MHz", "712-737 MHz", "605-631 MHz", "486-511 MHz", "917-943 MHz", "806-832 MHz", "573-598 MHz", "563-588 MHz"};

            // Example: PLLMode 7 gives assignment 1, so the entries get PLL values 1, 4, 7, …, 22.
            var assignment = _receiver.PLLMode % 3;

            ChannelTable = new System.Collections.Generic.List<RadioButtonModel>(8);

            for (int i = 0; i < 8; i++)
            {
                ChannelTable.Add(new RadioButtonModel
                {
                    Content = frequencyAssignment[i],
                    PLL = 3*i + assignment
                });
            }

            // Modes of 24 and above leave every entry unchecked. PLLMode 7 checks index 2,
            // "605-631 MHz", whose PLL is 7.
            if (_receiver.PLLMode < 24)
            {
                ChannelTable[_receiver.PLLMode/3].IsChecked = true;
            }
        }
    }
}
