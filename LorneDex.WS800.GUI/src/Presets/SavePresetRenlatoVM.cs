using LorneDex.WS800.Model;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.Utilities;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Presets
{
    /// <summary>
    /// ViewModel class for LorneDex.WS800.GUI.View.SavePresetRenlatoView.
    /// </summary>
    public class SavePresetRenlatoVM : ViewModelBase
    {
        private Preset _preset;
        private readonly Receiver _receiver;
        private ICommand _clickSavePreset;
        private Window _currentWindow;

        /// <summary>
        /// Gets or sets the preset.
        /// </summary>
        /// <value>
        /// The preset.
        /// </value>
        public Preset Preset
        {
            get
            {
                return _preset;
            }

            set
            {
                _preset = value;
                this.OnPropertyChanged("Preset");
            }
        }

        /// <summary>
        /// Gets or sets the preset number.
        /// </summary>
        /// <value>
        /// The preset number.
        /// </value>
        public int PresetNumber { get; set; }

        /// <summary>
        /// Gets or sets the command call when Window Loaded.
        /// </summary>
        /// <value>
        /// The Windows Loaded.
        /// </value>
        public ICommand WindowLoaded { get; set; }

        /// <summary>
        /// Gets or sets the click cancel.
        /// </summary>
        /// <value>
        /// The click cancel.
        /// </value>
        public ICommand ClickCancel { get; set; }

        /// <summary>
        /// Gets or sets the click save preset.
        /// </summary>
        /// <value>
        /// The click save preset.
        /// </value>
        public ICommand ClickSavePreset
        {
            get
            {
                if (_clickSavePreset == null)
                {
                    // The command is built on first read and cached. The setter can replace it.
                    // canSavePresetCommand always returns true, so Save is always enabled.
                    _clickSavePreset = new RelayCommand(
                        param => doSavePresetCommand(param),
                        param => canSavePresetCommand(param));
                }
                return _clickSavePreset;
            }

            set
            {
                _clickSavePreset = value;
            }
        }

        /// <summary>
        /// The closing request event handler.
        /// </summary>
        public event EventHandler ClosingRequest;

        /// <summary>
        /// Initializes a new instance of the <see cref="SavePresetRenlatoVM" /> class.
        /// </summary>
        /// <param name="preset">The preset.</param>
        public SavePresetRenlatoVM(Preset preset, Receiver receiver)
        {
            // preset and preset.Name must not be null. Preset is the caller's own object, so the
            // trimmed name is written back into it.
            _receiver  = receiver;
            Preset = preset;
            Preset.Name = preset.Name.Trim();
            PresetNumber = preset.PresetNumber;

            //Setting up button event handlers
            ClickCancel = new RelayCommand(param => { this.ClickCancelFunction(); });

            WindowLoaded = new RelayCommand(param => Window_Loaded(param as Window));

        }

        /// <summary>
        /// The doSavePresetCommand call method.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void doSavePresetCommand(object obj)
        {
            // Registered recipients get the preset before any device write is queued, whatever the
            // device later does with it.
            Messenger.Default.Send(Preset);
            // The save command goes out with Slot 0. The preset's data is added by
            // ToCommand(Preset).
            var command = new Command
                              {
                                  Id = RenlatoCommandType.SavePreset,
                                  Device = _receiver.Id,
                                  Slot = 0
                              }.ToCommand(Preset);


            BackgroundWriteThread.Instance.Queue(
                new ThreadingData
                {
                    ConAddress = _receiver.Address,
                    Command = command
                });


                // This is queued after the save. It asks for preset names using Slot =
                // Preset.PresetNumber, not the Slot 0 used by the save.
                BackgroundWriteThread.Instance.Queue(
                  new ThreadingData
                  {
                      ConAddress = _receiver.Address,
                      Command =
                          new Command
                              {
                                  Id = RenlatoCommandType.GetPresetNames,
                                  Device = _receiver.Id,
                                  Slot = Preset.PresetNumber
                              }
                  });


            // The dialog opens as soon as both commands are queued, not when the device answers.
            // Its owner is _currentWindow, which stays null if Loaded never fired.
            MessageDialog.Show("NOTIFICATION", Utilities.Help.GetUIString("SAVE_USER_PRESET_MESSAGE", Preset.Name != "" ? Preset.Name.Trim() : Preset.Name, Preset.PresetNumber), MessageBoxButton.OK, MessageBoxImage.Information, _currentWindow);
            ClickCancelFunction();
        }

        /// <summary>
        /// The Window Loaded.
        /// </summary>
        /// <param name="window">The window.</param>
        void Window_Loaded(Window window)
        {
            // Kept so the confirmation dialog in doSavePresetCommand is owned by this window.
            _currentWindow = window;
        }

        #region Command functions

        /// <summary>
        /// The canSavePresetCommand call method.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>Execution status.</returns>
        private bool canSavePresetCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        private void ClickCancelFunction()
        {
            // Brings the main window for the current receiver mode to the front, then asks the
            // view to close. First() throws InvalidOperationException if no window of that type is
            // open.
            if (_receiver.Mode == ReceiverMode.Renlato)
            {
                Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
                ClosingRequest?.Invoke(this, EventArgs.Empty);
            }
            else if (_receiver.Mode == ReceiverMode.Dialog10)
            {
                Application.Current.Windows.OfType<Dialog10Window>().First().Activate();
                ClosingRequest?.Invoke(this, EventArgs.Empty);

            }
            else
            {
                Application.Current.Windows.OfType<WS800Window>().First().Activate();
                ClosingRequest?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
