using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Presets
{
    /// <summary>
    /// Save-preset dialog that sends the device the preset number plus 5 and shows the user the
    /// number minus 5.
    /// </summary>
    public class SavePresetVM : ViewModelBase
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
                return this._preset;
            }
            set
            {
                this._preset = value;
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
                    _clickSavePreset = new RelayCommand(
                        param => this.doSavePresetCommand(param),
                        param => this.canSavePresetCommand(param));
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
        /// Initializes a new instance of the <see cref="SavePresetVM" /> class.
        /// </summary>
        /// <param name="preset">The preset.</param>
        public SavePresetVM(Preset preset, Receiver receiver)
        {
            Preset = new Preset();
            _receiver = new Receiver();
            _receiver = receiver;  
            Preset = preset;
            Preset.Name = preset.Name.Trim();
            // This changes the caller's preset. A passed number of 2 becomes 7, and building a
            // second VM on the same preset would make it 12.
            Preset.PresetNumber = preset.PresetNumber + 5;            

            // The PresetNumber property gets the unshifted value (2 in the example) only when the
            // receiver is online. Offline it stays 0.
            if (receiver.IsOnline)
            {
                PresetNumber = Preset.PresetNumber - 5;
            }

            //Setting up button event handlers
            ClickCancel = new RelayCommand(param => { this.ClickCancelFunction(); });

            WindowLoaded = new RelayCommand(param => this.Window_Loaded(param as Window));
            

        }

        /// <summary>
        /// The doSavePresetCommand call method.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void doSavePresetCommand(object obj)
        {
            // The preset is broadcast with its shifted number, 7 in the example.
            Messenger.Default.Send(Preset);
            // The save command uses Slot 0. The preset, shifted number included, is added by
            // ToCommand(Preset).
            var command = new Command
                              {
                                  Id = CommandType.SavePreset,
                                  Device = _receiver.Id,
                                  Slot = 0
                              }.ToCommand(Preset);             

            BackgroundWriteThread.Instance.Queue(
              new ThreadingData 
              { 
                  ConAddress = _receiver.Address,
                  Command = command
              }
               );


                    // The names request uses the shifted number as its slot, for example 7.
                    BackgroundWriteThread.Instance.Queue(
                      new ThreadingData 
                      { 
                          ConAddress= _receiver.Address,
                          Command = 
                              new Command 
                                  { 
                                      Id = CommandType.GetPresetNames,
                                      Device= _receiver.Id, 
                                      Slot =  Preset.PresetNumber
                                } 
                      });

            // The dialog takes 5 off again, so the user sees 2, the number passed in. It opens
            // once the commands are queued, before the device replies.
            MessageDialog.Show("NOTIFICATION", Utilities.Help.GetUIString("SAVE_USER_PRESET_MESSAGE", Preset.Name != "" ? Preset.Name.Trim():Preset.Name, Preset.PresetNumber-5), MessageBoxButton.OK, MessageBoxImage.Information, _currentWindow);
            ClickCancelFunction();
        }

        /// <summary>
        /// The Window Loaded.
        /// </summary>
        /// <param name="window">The window.</param>
        void Window_Loaded(Window window)
        {
            // Kept so the confirmation dialog is owned by this window.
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
            // Only Monitor mode goes back to RenlatoWindow. Every other mode goes to the
            // WS800Window. First() throws if that window is not open.
            if (_receiver.Mode == ReceiverMode.Renlato)
            {
                Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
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
