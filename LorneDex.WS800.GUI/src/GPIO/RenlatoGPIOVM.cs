/*
 * Shows and edits the four GPIO slot settings of a receiver in a dialog. WindowLoaded reads the
 * configuration from the device, and LoadGPIOData copies it into both the slot properties and the
 * receiver's pins. Apply queues the edited values as a write command, copies them into the pins
 * through ApplyGPIOData and closes the window. The read and the write use the same order: slot 1
 * input, slot 2 input, slot 1 output, slot 2 output.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.GPIO
{
    public class RenlatoGPIOVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Receiver _currentReceiver;
        private readonly Window _window;
        /// <summary>
        /// Both commands are built once in the constructor. Apply adds the values to the set
        /// command through CommandUtils.ToCommand.
        /// </summary>
        private readonly Command _getGpioCommand;
        private readonly Command _setGpioCommand;
        /// <summary>
        /// Null until the window has loaded. Only the read in WindowLoaded uses it, and Cancel
        /// cancels it.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _slot1Input;
        private bool _slot2Input;
        private bool _slot2Output;
        private bool _slot1Output;
        /// <summary>
        /// True while the read in WindowLoaded runs, and reset in its finally.
        /// </summary>
        private bool _inProgress;

        public bool Slot1Input
        {
            get => _slot1Input;
            set
            {
                _slot1Input = value; 
                OnPropertyChanged(nameof(Slot1Input));
            }
        }

        public bool Slot2Input
        {
            get => _slot2Input;
            set
            {
                _slot2Input = value;
                OnPropertyChanged(nameof(Slot2Input));
            }
        }

        public bool Slot2Output
        {
            get => _slot2Output;
            set
            {
                _slot2Output = value;
                OnPropertyChanged(nameof(Slot2Output));
            }
        }

        public bool Slot1Output
        {
            get => _slot1Output;
            set
            {
                _slot1Output = value;
                OnPropertyChanged(nameof(Slot1Output));
            }
        }

        public bool InProgress
        {
            get => _inProgress;
            set
            {
                _inProgress = value;
                OnPropertyChanged(nameof(InProgress));
            }
        }

        public RenlatoGPIOVM(Receiver rx, Window wd)
        {
            _getGpioCommand = new() { Id = RenlatoCommandType.ReadGPIOConfig };
            _setGpioCommand = new() { Id = RenlatoCommandType.SetGPIOConfig };

            _currentReceiver = rx;
            _window = wd;
        }

        public ICommand WindowLoaded
        {
            get
            {
                return new RelayCommand(async _ =>
                {
                    try
                    {
                        InProgress = true;
                        // Serial links get 1 s per try and every other connection type gets 5 s,
                        // with up to 10 retries.
                        var timeout = _currentReceiver.ConType == ConnectionType.Com ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(5);

                        _cts = new CancellationTokenSource();

                        var result = await ThreadingUtils.ExecuteAsync(_getGpioCommand, _currentReceiver.Address, _currentReceiver.ConType, timeout, _cts, retryTimes: 10);
                        // The cast throws if ToModel does not return a bool array. Any exception
                        // in this block is only logged, and the dialog stays open with whatever
                        // values the slots hold.
                        var finished = (bool[])result.ToModel();

                        LoadGPIOData(_currentReceiver, finished);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                    finally
                    {
                        InProgress = false;
                    }
                });
            }
        }
        protected virtual void LoadGPIOData(Receiver _currentReceiver, bool[] gpio)
        {
            // Needs at least four entries in both gpio and Pins. A shorter one throws after the
            // earlier slots are set, and WindowLoaded logs that. Each line sets the slot property,
            // which raises its change notice, and the matching pin.
            _currentReceiver.GPIO.Pins[0].Enabled = Slot1Input = gpio[0];
            _currentReceiver.GPIO.Pins[1].Enabled = Slot2Input = gpio[1];
            _currentReceiver.GPIO.Pins[2].Enabled = Slot1Output = gpio[2];
            _currentReceiver.GPIO.Pins[3].Enabled = Slot2Output = gpio[3];
        }

        public ICommand Cancel
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    // Cancels a read still in progress and closes without touching the receiver,
                    // so edits made in the dialog are dropped.
                    _cts?.Cancel();
                    _window?.Close();
                });
            }
        }
        public ICommand Help
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    // Fully qualified because this property is also named Help, which hides the
                    // Help class inside this class.
                    GUI.Utilities.Help.ShowHelp(_window, "GPIO_HELP_TITLE", "GPIO_RENLATO_HELP_CONTENT");
                });
            }
        }

        public ICommand Apply
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    // The write is queued, not awaited, so the window closes before the device is
                    // updated. The array order matches the order LoadGPIOData reads.
                    BackgroundWriteThread.Instance.Queue(_currentReceiver.Address, CommandUtils.ToCommand(_setGpioCommand,
                                                                                                                      new bool[]{ 
                                                                                                                                Slot1Input, 
                                                                                                                                Slot2Input,
                                                                                                                                Slot1Output,
                                                                                                                                Slot2Output }));
                    ApplyGPIOData(_currentReceiver);
                    _window.Close();
                });
            }
        }

        /// <summary>
        /// Pins 0 and 1 are always written, so at least two pins are needed. Unlike LoadGPIOData,
        /// this also handles a list of two.
        /// </summary>
        protected virtual void ApplyGPIOData(Receiver _currentReceiver)
        {
            _currentReceiver.GPIO.Pins[0].Enabled = Slot1Input;
            _currentReceiver.GPIO.Pins[1].Enabled = Slot2Input;
            if (_currentReceiver.GPIO.Pins.Count < 4) return; // a Dialog10 built offline has two pins
            _currentReceiver.GPIO.Pins[2].Enabled = Slot1Output;
            _currentReceiver.GPIO.Pins[3].Enabled = Slot2Output;
        }
    }
}
