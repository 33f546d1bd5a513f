/*
 * Backs the GPIO pin dialog for one receiver. On window load it sends a ReadGpioConfig command,
 * builds one grid row per pin for the first 24 pins, and then sets the RS-232/GPIO mode, which
 * rewrites the rows for pins 2 and 3. The preset commands queue a load, send it again and wait for
 * the reply, then read the configuration back and rebuild the grid. Apply turns the rows back into
 * a model and queues a SetGpioConfig write without waiting for a reply. A shared
 * CancellationTokenSource lets close and cancel stop whichever read is pending. The mode setters
 * index rows 1 and 2, so the grid must be filled before they are set.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.GPIO
{
    public class GPIOVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised by the cancel command after the main receiver window has been activated.
        /// </summary>
        public event EventHandler ClosingRequest;


        public ICommand ClickCancel {get; set;}
        public ICommand LoadOutputPreset { get; set; } 
        public ICommand LoadInputPreset { get; set; }
        public ICommand LoadUserPreset { get; set; } 
        public ICommand SaveUserPreset { get; set; } 
        public ICommand ClickApply { get; set; }
        public ICommand HelpCommand { get; set; }
        public ICommand SwitchViewGPIOClick { get; set; }

        /// <summary>
        /// Starts true, is cleared at the end of Window_Loaded, and is set true again for the whole
        /// of each preset load.
        /// </summary>
        private bool _initiating = true;
        public bool IsInitiating
        {
            get => _initiating;
            set
            {
                _initiating = value;
                OnPropertyChanged("IsInitiating");
            }
        }

        private Receiver _currentReceiver;
        public Receiver CurrentReceiver
        {
            get => _currentReceiver;
            set
            {
                _currentReceiver = value;
                OnPropertyChanged("CurrentReceiver");
            }
        }

        /// <summary>
        /// Set to 1 each time IsRS232 is set true, and reset to 0 only after the user confirms the
        /// dialog in ClickApplyFunction; while it is nonzero, an apply outside RS-232 mode asks for
        /// confirmation first.
        /// </summary>
        private int _flagToShowDialog;

        /// <summary>
        /// One entry per receiver slot, built once in the constructor; rows share this same list
        /// instance as their SlotSources.
        /// </summary>
        private List<SlotVO> _slotsVO;
        public List<SlotVO> SlotsVO
        {
            get => _slotsVO;
            set
            {
                _slotsVO = value;
                OnPropertyChanged("SlotsVO");
            }
        }
        public ICommand WindowLoaded { get; set; }
        public ICommand WindowClosed { get; private set; }

        /// <summary>
        /// The model last read from the receiver, or the empty model from the constructor if no
        /// read has succeeded. LoadGridGPIO builds the rows from it, IsGPIO reads Pins[1] and
        /// Pins[2] from it, and ApplyFunction sends its Pins[24] back unchanged.
        /// </summary>
        private GPIOModel _gpios;
        public GPIOModel Gpios
        {
            get => _gpios;
            set { _gpios = value;OnPropertyChanged("Gpios"); }
        }

        /// <summary>
        /// Row i stands for pin i + 1, so rows 1 and 2 are pins 2 and 3, the rows the mode setters
        /// rewrite.
        /// </summary>
        private ObservableCollection<GPIOSetupVO> _gPIOSetups;
        public ObservableCollection<GPIOSetupVO> GPIOSetups
        {
            get => _gPIOSetups;
            set
            {
                _gPIOSetups = value;
                OnPropertyChanged("GPIOSetups");
            }
        }
        /// <summary>
        /// SwitchViewGPIOClickFunction keeps this flag and ShowCurrentPinAssignment opposite, so
        /// exactly one of the two views is shown.
        /// </summary>
        private bool _showGPIOState;
        public bool ShowGPIOState
        {
            get
            {
                return _showGPIOState;
            }
            set
            {
                _showGPIOState = value;
                OnPropertyChanged("ShowGPIOState");
            }
        }
        private bool _showCurrentPinAssignment;
        public bool ShowCurrentPinAssignment
        {
            get { return _showCurrentPinAssignment; }
             set
            {
                _showCurrentPinAssignment = value;
                OnPropertyChanged("ShowCurrentPinAssignment");
            }
        }

        private string _switchViewGPIOText;
        public string SwitchViewGPIOText
        {
            get => _switchViewGPIOText;
            set
            {
                _switchViewGPIOText = value;
                OnPropertyChanged("SwitchViewGPIOText");
            }
        }

        /// <summary>
        /// The full list offers unassigned, input and output. The special list drops input and is
        /// used for pin 9 and for pins 2 and 3 when they are not fixed to RS-232.
        /// </summary>
        private readonly List<GPIODirectionVO> _directionSources;
        private readonly List<GPIODirectionVO> _directionSpecialSources;
        private readonly List<GPIOSignalVO> _signalSources;

        private bool _isRS232;
        private bool _isGPIO;
        /// <summary>
        /// These are the same objects that LoadGridGPIO puts at rows 1 and 2, so when the mode
        /// setters copy slot and signal from them, the rows keep their current values.
        /// </summary>
        private GPIOSetupVO _pin2;
        private GPIOSetupVO _pin3;

        /// <summary>
        /// Set on window load, and used as the owner of the help and confirmation dialogs.
        /// </summary>
        private Window _currentWindow;
        /// <summary>
        /// Replaced by each load and preset read; Window_Closed and cancel cancel whichever source
        /// is current, and it stays null if no read has started.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Needs a receiver whose Slots can be enumerated. The dialog opens on the pin-assignment
        /// view.
        /// </summary>
        public GPIOVM(Receiver receiver)
        {
            _showGPIOState = false;
            _showCurrentPinAssignment = true;
            _switchViewGPIOText = Help.GetUIString("GPIO_PIN_STATES");

            _currentReceiver = receiver;

            WindowLoaded = new RelayCommand(param =>
            {
                Window_Loaded(param as Window);
            });

            WindowClosed = new RelayCommand(param =>
            {
                Window_Closed();
            });

            SwitchViewGPIOClick = new RelayCommand(param =>
            {
                SwitchViewGPIOClickFunction();
            });
            ClickApply = new RelayCommand(param =>
            {
                ClickApplyFunction();
            });

            HelpCommand = new RelayCommand(param =>
            {
                ClickHelpFunction();
            });

            LoadOutputPreset = new RelayCommand(param =>
            {
                LoadOutputPresetFunction();
            });

            LoadInputPreset = new RelayCommand(param =>
            {
                LoadInputPresetFuntion();
            });

            LoadUserPreset = new RelayCommand(param =>
            {
                LoadUserPresetFunction();
            });

            SaveUserPreset = new RelayCommand(param =>
            {
                SaveUserPresetFunction();
            });

            ClickCancel = new RelayCommand(param =>
            {
                ClickCancelFunction();
            });

            _gPIOSetups = new ObservableCollection<GPIOSetupVO>();
           _gpios = new GPIOModel();

            _slotsVO = new List<SlotVO>();
            _directionSources = new List<GPIODirectionVO>();
            _directionSpecialSources = new List<GPIODirectionVO>();
            _signalSources = new List<GPIOSignalVO>();
            foreach (Slot slot in _currentReceiver.Slots)
            {
                // For example, slot number 3 gives the localized slot prefix followed by 3, with
                // SlotNumber 3.
                _slotsVO.Add(new SlotVO() { SlotName = Help.GetUIString("GPIO_PIN_SLOT") + slot.SlotNumber, SlotNumber = slot.SlotNumber });
            }

            _directionSources.Add(new GPIODirectionVO() { Value = PinConfigEnum.unused, ValueDisplay = Help.GetUIString("GPIO_PIN_UNASSIGNED") });
            _directionSources.Add(new GPIODirectionVO() { Value = PinConfigEnum.input, ValueDisplay = Help.GetUIString("GPIO_PIN_INPUT") });
            _directionSources.Add(new GPIODirectionVO() { Value = PinConfigEnum.output, ValueDisplay = Help.GetUIString("GPIO_PIN_OUTPUT") });

            _directionSpecialSources.Add(new GPIODirectionVO() { Value = PinConfigEnum.unused, ValueDisplay = Help.GetUIString("GPIO_PIN_UNASSIGNED") });
            _directionSpecialSources.Add(new GPIODirectionVO() { Value = PinConfigEnum.output, ValueDisplay = Help.GetUIString("GPIO_PIN_OUTPUT") });

            _signalSources.Add(new GPIOSignalVO() { Value = SignalAssignmentEnum.LogicMute, DisplayValue = Help.GetUIString("GPIO_PIN_LOGICMUTE") });
            _signalSources.Add(new GPIOSignalVO() { Value = SignalAssignmentEnum.LowBattery, DisplayValue = Help.GetUIString("GPIO_PIN_LOWBAT") });
        }

        private void SwitchViewGPIOClickFunction()
        {
            if (ShowCurrentPinAssignment)
            {
                ShowGPIOState = true;
                ShowCurrentPinAssignment = false;
                SwitchViewGPIOText = Help.GetUIString("GPIO_ASSIGNMENTS");
            }  
            else
            {
                ShowGPIOState = false;
                ShowCurrentPinAssignment = true;
                SwitchViewGPIOText = Help.GetUIString("GPIO_PIN_STATES");
            }
        }
        private void ClickHelpFunction()
        {
            Help.ShowHelp(_currentWindow, "GPIO_HELP_TITLE", "GPIO_HELP_CONTENT");
        }
        /// <summary>
        /// Queues SaveGPIOPreset with the argument 4, the same value the user-preset load passes.
        /// It does not wait for a reply and does not refresh the grid.
        /// </summary>
        private void SaveUserPresetFunction()
        {
            var command = (new Command
            {
                Id = CommandType.SaveGPIOPreset,
                Device = CurrentReceiver.Id,
                Slot = 0
            }).ToCommand(4);
            BackgroundWriteThread.Instance.Queue(new ThreadingData
            {
                ConAddress = CurrentReceiver.Address,
                Command = command
            });
        }
        /// <summary>
        /// Preset numbers: 4 is the user preset, 3 the input preset and 2 the output preset;
        /// LoadGPIOPreset forces RS-232 mode after loading 2 or 3.
        /// </summary>
        private void LoadUserPresetFunction()
        {
            LoadGPIOPreset(4);
        }
        private void LoadInputPresetFuntion()
        {
            LoadGPIOPreset(3);
        }
        private void LoadOutputPresetFunction()
        {
            LoadGPIOPreset(2);
        }
        /// <summary>
        /// In RS-232 mode it applies at once. Otherwise, while the flag is set, the user must press
        /// OK; Cancel sends nothing and leaves the flag set, so the next apply asks again.
        /// </summary>
        private void ClickApplyFunction()
        {

            if (IsRS232)
            {
                ApplyFunction();
            }
            else
            {
                if (_flagToShowDialog > 0)
                {
                    if (MessageDialog.Show("GPIO_CONFIRM_MESSAGE_DISABLE_RS232_TITLE", "GPIO_CONFIRM_MESSAGE_DISABLE_RS232_CONTENT", MessageBoxButton.OKCancel,
                         MessageBoxImage.Asterisk, _currentWindow) == MessageBoxResult.OK)
                    {
                        ApplyFunction();
                        _flagToShowDialog = 0;
                    }
                }
                else
                {
                    ApplyFunction();
                }
            }


        }
        /// <summary>
        /// Each row becomes a GPIOType with its 1-based slot turned back into 0-based, so a row
        /// showing slot 2 sends SlotAssignment 1. The direction and signal go as shown, and the pin
        /// state is not sent.
        /// </summary>
        private void ApplyFunction()
        {
            var gpioM = new GPIOModel
            {
                IsRS232 = IsRS232,
                Pins = new List<GPIOType>(),
            };

            foreach (var s in GPIOSetups)
            {
                var gpio = new GPIOType()
                {
                    SignalAssignment = s.Signal,
                    SlotAssignment = s.SlotNumber - 1,
                    PinConfig = s.Direction
                };
                gpioM.Pins.Add(gpio);
            }
            // The grid never shows the 25th pin, so it is sent back as last read; with 24 rows the
            // write carries 25 pins.
            gpioM.Pins.Add(_gpios.Pins[24]);
            var gpios = new Model.Command.Command
            {
                Id = CommandType.SetGpioConfig,
                Device = CurrentReceiver.Id,
                Slot = 0
            }.ToCommand(gpioM);

            BackgroundWriteThread.Instance.Queue(new ThreadingData
            {
                ConAddress = CurrentReceiver.Address,
                Command = gpios,
            });

        }


        /// <summary>
        /// async void, so callers cannot await it. If the link is offline, no read is made, the
        /// grid stays empty, and only IsInitiating is cleared.
        /// </summary>
        private async void Window_Loaded(Window current)
        {
            _currentWindow = current;
            if (_currentReceiver.SystemStatus.CommLink != CommLink.Offline)
            {
                _cts = new CancellationTokenSource();
                // Serial (Com) links get a 1-second timeout and all other link types get 5
                // seconds; LoadGPIOPreset uses the same rule.
                var timeout = _currentReceiver.ConType == ConnectionType.Com ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(5);

                // A read that times out or is cancelled leaves the grid empty, as with no link.
                try
                {
                    var gpio = (GPIOModel)(await ThreadingUtils.ExecuteAsync(new Model.Command.Command
                    {
                        Id = CommandType.ReadGpioConfig,
                        Slot = 0,
                        Device = _currentReceiver.Id,
                    }, _currentReceiver.Address, _currentReceiver.ConType, timeout, _cts)).ToModel();
                    _gpios = gpio;
                    LoadGridGPIO();

                    // This must follow LoadGridGPIO because both setters index rows 1 and 2. Only
                    // the setter that receives true acts or raises events, so the two explicit
                    // notifications cover the flag that was set false.
                    IsRS232 = _gpios.IsRS232;
                    IsGPIO = !_gpios.IsRS232;
                    OnPropertyChanged("IsRS232");
                    OnPropertyChanged("IsGPIO");
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
            IsInitiating = false;
        }
        /// <summary>
        /// Cancels the pending read, if any; the null check covers an offline load, which never
        /// created a source.
        /// </summary>
        private void Window_Closed()
        {
            _cts?.Cancel();
        }
        /// <summary>
        /// async void. Replaces _cts without cancelling the previous source, so a cancel reaches
        /// only this latest read.
        /// </summary>
        private async void LoadGPIOPreset(int num)
        {
            IsInitiating = true;
            _cts = new CancellationTokenSource();
            var timeout = _currentReceiver.ConType == ConnectionType.Com ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(5);

            var cmd = (new Model.Command.Command
            {
                Id = CommandType.LoadGpioConfig,
                Slot = 0,
                Device = _currentReceiver.Id,
            }).ToCommand(num);
            // The load command is queued for the background writer and is also sent directly
            // below, where a reply is awaited with two retries.
            BackgroundWriteThread.Instance.Queue(new ThreadingData
            {
                ConAddress = _currentReceiver.Address,
                Command = cmd
            });

            try
            {
                await ThreadingUtils.ExecuteAsync((new Model.Command.Command
                {
                    Id = CommandType.LoadGpioConfig,
                    Slot = 0,
                    Device = _currentReceiver.Id,
                }).ToCommand(num), _currentReceiver.Address, _currentReceiver.ConType, timeout, _cts, retryTimes: 2);
            }
            catch (Exception ex)
            {
                // A failed or timed-out load is logged only at debug level, and the read-back
                // still runs.
                logger.Debug(ex);
            }

            // A read-back that times out or is cancelled leaves the grid as it was.
            try
            {
                var gpio = (GPIOModel)(await ThreadingUtils.ExecuteAsync(new Model.Command.Command
                {
                    Id = CommandType.ReadGpioConfig,
                    Slot = 0,
                    Device = _currentReceiver.Id,
                }, _currentReceiver.Address, _currentReceiver.ConType, timeout, _cts)).ToModel();
                _gpios = gpio;

                LoadGridGPIO();
                // After the output or input preset, the mode is forced to RS-232 whatever the
                // receiver reports. Setting IsGPIO to false only stores the value, and the IsRS232
                // setter raises both notifications and sets the confirmation flag.
                if (num == 2 || num == 3)
                {
                    IsRS232 = true;
                    IsGPIO = false;

                }
                else
                {
                    // The user preset takes its mode from the read-back, as on window load.
                    IsRS232 = _gpios.IsRS232;
                    IsGPIO = !_gpios.IsRS232;
                    OnPropertyChanged("IsRS232");
                    OnPropertyChanged("IsGPIO");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            IsInitiating = false;

        }

        /// <summary>
        /// Rebuilds the rows from _gpios.Pins with a 1-based index. Pins after the 24th are
        /// skipped, and every row shows SlotAssignment + 1, so a stored 0 displays as slot 1.
        /// </summary>
        private void LoadGridGPIO()
        {
            _gPIOSetups.Clear();
            int index = 0;

            foreach (GPIOType gpio in _gpios.Pins)
            {
                index++;
                if (index <= 24)
                {
                    // When the model's IsRS232 is false, pins 2 and 3 are fixed to a one-entry
                    // RS232 TX or RX direction with no slot or signal choices. When it is true,
                    // they get the special direction list and the values as read. The caller's
                    // later mode setter rewrites both rows again.
                    if (index == 2)
                    {
                        _pin2 = new GPIOSetupVO()
                        {
                            Index = index,
                            SlotSources = _gpios.IsRS232 == true ? _slotsVO : new List<SlotVO>(),
                            SlotNumber = gpio.SlotAssignment + 1,
                            Direction = _gpios.IsRS232 == true ? gpio.PinConfig : PinConfigEnum.RS232TX,
                            IsRS232 = _gpios.IsRS232,
                            Signal = gpio.SignalAssignment,
                            DirectionSources = _gpios.IsRS232 == false ? new List<GPIODirectionVO>() { new GPIODirectionVO() { Value = PinConfigEnum.RS232TX, ValueDisplay = "RS232 TX" } } : _directionSpecialSources,
                            SignalSources = _gpios.IsRS232 == true ? _signalSources : new List<GPIOSignalVO>(),
                            GpioState = gpio.GPIOState
                        };
                        _gPIOSetups.Add(_pin2);
                        continue;
                    }

                    if (index == 3)
                    {
                        _pin3 = new GPIOSetupVO()
                        {
                            Index = index,
                            SlotSources = _gpios.IsRS232 == true ? _slotsVO : new List<SlotVO>(),
                            SlotNumber = gpio.SlotAssignment + 1,
                            Direction = _gpios.IsRS232 == true ? gpio.PinConfig : PinConfigEnum.RS232RX,
                            IsRS232 = _gpios.IsRS232,
                            Signal = gpio.SignalAssignment,
                            DirectionSources = _gpios.IsRS232 == false ? new List<GPIODirectionVO>() { new GPIODirectionVO() { Value = PinConfigEnum.RS232RX, ValueDisplay = "RS232 RX" } } : _directionSpecialSources,
                            SignalSources = _gpios.IsRS232 == true ? _signalSources : new List<GPIOSignalVO>(),
                            GpioState = gpio.GPIOState
                        };
                        _gPIOSetups.Add(_pin3);
                        continue;
                    }

                    // Pin 9 always uses the direction list without input, whatever the mode.
                    if (index == 9)
                    {
                        _gPIOSetups.Add(new GPIOSetupVO()
                        {
                            Index = index,
                            SlotSources = _slotsVO,
                            SlotNumber = gpio.SlotAssignment + 1,
                            Direction = gpio.PinConfig,
                            IsRS232 = true,
                            Signal = gpio.SignalAssignment,
                            DirectionSources = _directionSpecialSources,
                            SignalSources = _signalSources,
                            GpioState = gpio.GPIOState
                        });
                        continue;
                    }
                    _gPIOSetups.Add(new GPIOSetupVO()
                    {
                        Index = index,
                        SlotSources = _slotsVO,
                        SlotNumber = gpio.SlotAssignment + 1,
                        Direction = gpio.PinConfig,
                        IsRS232 = true,
                        Signal = gpio.SignalAssignment,
                        DirectionSources = _directionSources,
                        SignalSources = _signalSources,
                        GpioState = gpio.GPIOState
                    });


                }
            }
            // Rows are rebuilt while the mode flags are unchanged, so views bound to them are
            // notified here.
            OnPropertyChanged("IsRS232");
            OnPropertyChanged("IsGPIO");
        }
        /// <summary>
        /// Setting true raises both notifications and reopens rows 1 and 2 for editing. They get
        /// the special direction list, the signal and slot lists, and the row IsRS232 flag set
        /// true. Their direction is reset to the value last read into _gpios rather than kept from
        /// the row. Setting false only stores the value. This needs the grid and _pin2/_pin3 from
        /// an earlier LoadGridGPIO.
        /// </summary>
        public bool IsGPIO
        {
            get => _isGPIO;
            set
            {
                    _isGPIO = value;
                    if (_isGPIO == true)
                    {
                        OnPropertyChanged("IsRS232");
                        OnPropertyChanged("IsGPIO");
                        _gPIOSetups[1].IsRS232 = _isGPIO;
                        _gPIOSetups[2].IsRS232 = _isGPIO;

                        _gPIOSetups[1].DirectionSources = _directionSpecialSources;
                        _gPIOSetups[1].SignalSources = _signalSources;
                        _gPIOSetups[1].SlotSources = _slotsVO;
                        _gPIOSetups[1].SlotNumber = _pin2.SlotNumber;
                        _gPIOSetups[1].Direction = _gpios.Pins[1].PinConfig;
                        _gPIOSetups[1].Signal = _pin2.Signal;

                        _gPIOSetups[2].SlotSources = _slotsVO;
                        _gPIOSetups[2].SlotNumber = _pin3.SlotNumber;
                        _gPIOSetups[2].DirectionSources = _directionSpecialSources;
                        _gPIOSetups[2].SignalSources = _signalSources;
                        _gPIOSetups[2].Direction = _gpios.Pins[2].PinConfig;
                        _gPIOSetups[2].Signal = _pin3.Signal;
                    }
            }
        }
        /// <summary>
        /// Setting true raises both notifications, arms the confirmation flag, and fixes rows 1 and
        /// 2 to RS232 TX and RX. Each row gets a one-entry direction list and empty slot and signal
        /// lists, and its IsRS232 flag set false; slot and signal are kept. Setting false only
        /// stores the value.
        /// </summary>
        public bool IsRS232
        {
            get => _isRS232;
            set
            {
                _isRS232 = value;
                if (_isRS232 == true)
                {
                    OnPropertyChanged("IsRS232");
                    OnPropertyChanged("IsGPIO");
                    _flagToShowDialog = 1;
                    _gPIOSetups[1].IsRS232 = !_isRS232;
                    _gPIOSetups[2].IsRS232 = !_isRS232;

                    _gPIOSetups[1].DirectionSources = new List<GPIODirectionVO>() { new GPIODirectionVO() { Value = PinConfigEnum.RS232TX, ValueDisplay = "RS232 TX" } };
                    _gPIOSetups[1].SignalSources = new List<GPIOSignalVO>();
                    _gPIOSetups[1].SlotSources = new List<SlotVO>();
                    _gPIOSetups[1].SlotNumber = _pin2.SlotNumber;
                    _gPIOSetups[1].Direction = PinConfigEnum.RS232TX;
                    _gPIOSetups[1].Signal = _pin2.Signal;

                    _gPIOSetups[2].SlotSources = new List<SlotVO>();
                    _gPIOSetups[2].SlotNumber = _pin3.SlotNumber;
                    _gPIOSetups[2].DirectionSources = new List<GPIODirectionVO>() { new GPIODirectionVO() { Value = PinConfigEnum.RS232RX, ValueDisplay = "RS232 RX" } };
                    _gPIOSetups[2].SignalSources = new List<GPIOSignalVO>();
                    _gPIOSetups[2].Direction = PinConfigEnum.RS232RX;
                    _gPIOSetups[2].Signal = _pin3.Signal;

                }
            }

        }
        /// <summary>
        /// Cancels any pending read, then brings forward the first open main window for the
        /// receiver's mode: the Renlato window in Renlato mode, otherwise the WS800 window. First
        /// throws if no such window is open.
        /// </summary>
        private void ClickCancelFunction()
        {
            _cts?.Cancel();
            if (_currentReceiver.Mode == ReceiverMode.Renlato)
            {
                var _receiver = Application.Current.Windows.OfType<RenlatoWindow>().First();
                _receiver.Activate();
                ClosingRequest?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                var _receiver = Application.Current.Windows.OfType<WS800Window>().First();
          
                _receiver.Activate();
                ClosingRequest?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
