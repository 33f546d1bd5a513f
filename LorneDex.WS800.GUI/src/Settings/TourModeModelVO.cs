/*
 * A bindable view object for one tour mode slot. Each setter stores its value and then raises
 * PropertyChanged with the property's name. There is no validation or equality check, so every
 * assignment notifies, even when the value has not changed.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model.Slot;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
    /// <summary>
    /// View Object for showing tour mode settings
    /// </summary>
    public class TourModeModelVO : ViewModelBase
    {
        /// <summary>
        /// Whether tour mode is switched on for this slot.
        /// </summary>
        private bool _isEnable;
        /// <summary>
        /// One-based slot number; TourModeVM subtracts 1 from it to index its sync map and to
        /// address device slots.
        /// </summary>
        private int _slot;
        /// <summary>
        /// Key text edited in the view and sent to the device; TourModeVM refuses to send it while
        /// it is null or empty.
        /// </summary>
        private string _key;
        /// <summary>
        /// Set true once the device reports this slot's key as synced, and reset to false when a
        /// new key is sent.
        /// </summary>
        private bool _isSync;
        /// <summary>
        /// Set true when a key update for this slot has been sent; it starts false.
        /// </summary>
        private bool _onSync = false;
        /// <summary>
        /// Starts true; it turns false after a key is sent and back to true when the key text
        /// changes.
        /// </summary>
        private bool _updatable = true;
        /// <summary>
        /// Leaves Slot at 0, so callers using this constructor must set Slot themselves.
        /// </summary>
        public TourModeModelVO()
        {
        }

        /// <summary>
        /// Constructor used in TourModeVM
        /// </summary>
        /// <param name="i"></param>
        public TourModeModelVO(int i)
        {
            // The value is stored unchecked and without raising PropertyChanged.
            _slot = i;
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

        public int Slot
        {
            get { return _slot; }
            set
            {
                _slot = value;
                OnPropertyChanged("Slot");
            }
        }

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        public bool IsSync
        {
            get { return _isSync; }
            set
            {
                _isSync = value;
                OnPropertyChanged("IsSync");
            }
        }

        public bool OnSync
        {
            get { return _onSync; }
            set
            {
                _onSync = value;
                OnPropertyChanged("OnSync");
            }
        }

        public bool Updatable
        {
            get { return _updatable; }
            set
            {
                _updatable = value;
                OnPropertyChanged("Updatable");
            }
        }
    }
}
