/*
 * Abstract base view model for a firmware update progress window, holding bindable title,
 * progress, state, status and flag values that each raise a property-change notification when set
 * so the bound view refreshes. Subclasses store the window and the update service in the protected
 * fields and implement the three abstract handlers that the programming and window-loaded commands
 * route to. The done command only closes the stored window.
 */
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.UpdateFirmware;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware
{
    public abstract class UpdateFirmwareProgressVM : ViewModelBase
    {
        /// <summary>
        /// Set by the subclass; the done command closes it, and while it is null that command does
        /// nothing.
        /// </summary>
        protected Window _currentWindow;
        protected UpdateFirmwareService _service;
        private string _title;
        private int _progressValue;
        /// <summary>
        /// Starts at 100 until a subclass sets the real total, so a bar bound before then still has
        /// a usable range.
        /// </summary>
        private int _progressMax = 100;
        private string _state;
        private string _status;
        private bool _waiting;
        private bool _prgramable;
        private bool _isDone;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public int ProgressMax
        {
            get => _progressMax;
            set
            {
                _progressMax = value;
                OnPropertyChanged(nameof(ProgressMax));
            }
        }

        public string State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public bool Waiting
        {
            get => _waiting;
            set
            {
                _waiting = value;
                OnPropertyChanged(nameof(Waiting));
            }
        }

        public bool Programable
        {
            get => _prgramable;
            set
            {
                _prgramable = value;
                OnPropertyChanged(nameof(Programable));
            }
        }

        public bool Done
        {
            get => _isDone;
            set
            {
                _isDone = value;
                OnPropertyChanged(nameof(Done));
            }
        }

        /// <summary>
        /// Only the title is set here; the window, service and flags stay at their defaults until
        /// the subclass fills them.
        /// </summary>
        public UpdateFirmwareProgressVM(string title)
        {
            _title = title;
        }

        /// <summary>
        /// A new RelayCommand is built on every read of this property, and whether it is enabled is
        /// decided by the subclass's CanExecuteProgramingAction.
        /// </summary>
        public ICommand ProgramingCommand => new RelayCommand(ProgramingAction, CanExecuteProgramingAction);

        public ICommand DoneCommand => new RelayCommand(_ => _currentWindow?.Close());

        public ICommand WindowLoaded => new RelayCommand(Window_Loaded);

        public abstract bool CanExecuteProgramingAction(object obj);

        public abstract void ProgramingAction(object obj);

        public abstract void Window_Loaded(object obj);
    }
}
