/*
 * A view model drives a main window that shows one or more wireless receivers, one tab each, and
 * edits their channel slots. When the window loads, it either builds one default receiver for
 * offline editing or queries each connected receiver in turn for its full state. It then starts
 * the shared background read, write and sync threads, whose reports come back through UpdateUI;
 * UpdateUI merges slot status into the models, raises alerts and reconnects dropped links. User
 * actions either queue device commands on the write thread for the receiver at CurrentIndexTab or
 * open modal dialogs that get that receiver. State shared across methods includes _currentWindow
 * and Receivers, which Window_Loaded fills and most actions assume are set. It also includes
 * _dirty, which gates the offline save prompts, and per-slot lists that hold back level updates
 * after local changes and preset loads.
 */
#region Header

using LorneDex.WS800.Common.Controls.Channel;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Printer;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View;
using LorneDex.WS800.GUI.View.Alerts;
using LorneDex.WS800.GUI.View.EditChannel;
using LorneDex.WS800.GUI.View.Factory;
using LorneDex.WS800.GUI.View.File;
using LorneDex.WS800.GUI.View.GPIO;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.Presets;
using LorneDex.WS800.GUI.View.RFScan;
using LorneDex.WS800.GUI.View.Settings;
using LorneDex.WS800.GUI.View.UpdateWizard;
using LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.Alerts;
using LorneDex.WS800.GUI.ViewModel.EditChannel;
using LorneDex.WS800.GUI.ViewModel.Factory;
using LorneDex.WS800.GUI.ViewModel.FileMenu;
using LorneDex.WS800.GUI.ViewModel.GPIO;
using LorneDex.WS800.GUI.ViewModel.HelpMenu;
using LorneDex.WS800.GUI.ViewModel.Presets;
using LorneDex.WS800.GUI.ViewModel.RFScan;
using LorneDex.WS800.GUI.ViewModel.Settings;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800.UpdateFirmware;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800.UpdateFirmware.WS800.RX;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Connection;
using LorneDex.WS800.Model.DataContext;
using LorneDex.WS800.Model.GPIO;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Model.Slot;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Model.TX;
using LorneDex.WS800.Repository;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Repository.ImportExport;
using LorneDex.WS800.Repository.Repository.OfflineMode;
using LorneDex.WS800.Repository.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using RJCP.IO.Ports;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using WPFLocalizeExtension.Engine;

using LorneDex.WS800.Common.Helper;


using Command = LorneDex.WS800.Model.Command;
using Slot = LorneDex.WS800.Model.Slot;
using Channel = LorneDex.WS800.Common.Controls.Channel.Channel;
using GPIOModel = LorneDex.WS800.Model.GPIO.GPIOModel;
using GPIOType = LorneDex.WS800.Model.GPIO.GPIOType;

#endregion Header

namespace LorneDex.WS800.GUI.ViewModel
{
    public class WS800WindowVM : ViewModelBase
    {
        private const string AlertSettingFile = "\\ALERTSETTING.set";

        /// <summary>
        /// Set in the constructor for every connection type except Offline. It decides whether
        /// several commands can run and whether mute toggles change the model at once.
        /// </summary>
        private bool _isOnline;
        /// <summary>
        /// True when offline edits have not been saved to a file. It only changes from false to
        /// true when a load or an edit happens, and it is cleared by a successful save or by
        /// ClickHomeFunction.
        /// </summary>
        private bool _dirty;
        private bool _factoryVisible;
        private DataContext _context;
        /// <summary>
        /// Dispatcher of the thread that built this view model. Window_Loaded uses it to add
        /// receivers to the bound collection.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private bool _visibleTourMode;
        private int _currentIndexTab;
        /// <summary>
        /// The main window, taken from the WindowLoaded command. Every dialog uses it as Owner, so
        /// the dialog commands need Window_Loaded to have run first.
        /// </summary>
        private Window _currentWindow;
        /// <summary>
        /// Cancels the startup query loop and any reconnect in progress. ClickHomeFunction and the
        /// startup failure path cancel it; UpdateUI replaces it when it begins a reconnect.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// These fields keep the RF scan dialog's state between openings. ClickRF fills them when
        /// the dialog closes and hands them back to the next dialog it creates. _from and _to are
        /// indexes into the active channel list.
        /// </summary>
        private object _selectedChannel;
        private object _scanSlot;
        private object _rFChannelData;
        private object _recallText;
        private object _overloadChannels;
        private int _from;
        private int _to;
        /// <summary>
        /// Starts true so the window counts as initialising before Window_Loaded runs.
        /// Window_Loaded sets it to false again when it finishes.
        /// </summary>
        private bool _initiating = true;

        public ObservableCollection<Receiver> Receivers { get; set; }
        public Receiver _activeReceiver { get; set; }

        public bool IsOnline
        {
            get { return _isOnline; }
            set
            {
                _isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        public bool FactoryVisible
        {
            get { return _factoryVisible; }
            set
            {
                _factoryVisible = value;
                OnPropertyChanged("FactoryVisible");
            }
        }

        public DataContext Context
        {
            get { return _context; }
            set
            {
                _context = value;
                OnPropertyChanged("Context");
            }
        }

        /// <summary>
        /// True while Window_Loaded is querying receivers or building the offline default, and
        /// false once it returns.
        /// </summary>
        public bool IsInitiating
        {
            get { return _initiating; }
            set
            {
                _initiating = value;
                OnPropertyChanged("IsInitiating");
            }
        }

        /// <summary>
        /// Copied from the current receiver when each receiver is loaded and again on every tab
        /// change.
        /// </summary>
        public bool VisibleTourMode
        {
            get { return _visibleTourMode; }
            set
            {
                _visibleTourMode = value;
                OnPropertyChanged("VisibleTourMode");
            }
        }

        /// <summary>
        /// Menu sources that ReloadPresetMenu rebuilds from the current receiver's presets. The
        /// load menus use factory and user presets; the save menu lists user presets only.
        /// </summary>
        public ObservableCollection<Preset> FactoryPresets { get; set; }
        public ObservableCollection<Preset> LoadUserPresets { get; set; }
        public ObservableCollection<Preset> SaveUserPresets { get; set; }

        /// <summary>
        /// Index into Receivers of the tab on screen. Nearly every command, dialog and save path
        /// sends to or reads this receiver.
        /// </summary>
        public int CurrentIndexTab
        {
            get { return _currentIndexTab; }
            set
            {
                _currentIndexTab = value;
                OnPropertyChanged("CurrentIndexTab");
            }
        }

        /// <summary>
        /// Localized label resolved once at construction. A receiver's display index is this prefix
        /// plus its 1-based position; for example, the second receiver added gets the prefix
        /// followed by "2".
        /// </summary>
        private readonly string RECEIVER_PREFIX = Utilities.Help.GetUIString("MAIN_RECEIVER");

        //When loading a preset or changing boardcast mode, there is a chance that the receiver will accept the AudioVolume commands first so the UI will pick up that
        //update and override the new Audio Volume Level associated with the new boardcast mode.  The variable below is used to prevent that from happening during preset loads.
        //Be sure to set these to False after receiving a single update.
        private readonly List<bool> _updateMainOuputWhenLoadPreset = new List<bool> { false, false, false, false, false, false, false, false };

        /// <summary>
        /// Headphone counterpart of the list above, indexed by slot number minus one.
        /// UpdateGUIAfterLoadPreset sets the flag, and UpdateUI clears it after one differing
        /// report.
        /// </summary>
        private readonly List<bool> updateHeadphoneWhenLoadPreset = new List<bool> { false, false, false, false, false, false, false, false };

        /// <summary>
        /// Per-slot flag, indexed by slot number minus one. AudioLockCommand sets it when a slot's
        /// level control reports a drag.
        /// </summary>
        private readonly List<bool> _onDrag = new List<bool> { false, false, false, false, false, false, false, false };
        /// <summary>
        /// Turned on by the first preset load request, even if the user then cancels. After that,
        /// every status report logs each slot in full at debug level.
        /// </summary>
        private bool _flagLoadPreset = false;

        //Per-slot countdowns that hold back level updates from the device after a level change
        private readonly List<int> _flashUpdateMainOutputLevel = new List<int> { 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Headphone twin of the countdown above. UpdateUI sets an entry to 30 while model and
        /// device agree and counts it down on each differing report.
        /// </summary>
        private readonly List<int> _flashUpdateHeadphoneLevel = new List<int> { 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Only sets up state, commands and messenger handlers; it talks to no device. Receivers
        /// stay empty until Window_Loaded runs.
        /// </summary>
        public WS800WindowVM(DataContext dataContext)
        {
            Context = dataContext;
            // Any connection type other than Offline counts as online. The backing field is set
            // directly, so no change notification is raised during construction.
            if (dataContext.ConnectionType != ConnectionType.Offline)
            {
                _isOnline = true;
            }
            // Captures the dispatcher of the constructing thread. Window_Loaded later uses it to
            // change Receivers on that thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            this.Receivers = new ObservableCollection<Receiver>();
            this.FactoryPresets = new ObservableCollection<Preset>();
            this.LoadUserPresets = new ObservableCollection<Preset>();
            this.SaveUserPresets = new ObservableCollection<Preset>();

            ClickHome = new RelayCommand(param => ClickHomeFunction());
            ClickSavePresetToDisk = new RelayCommand(param => ClickSavePresetToDiskFunction());
            ClickLoadPresetFromDisk = new RelayCommand(param => ClickLoadPresetFromDiskFunction());
            ClickSetReceiverName = new RelayCommand(param => ClickSetReceiverNameFunction());
            ClickReceiverOLEDDimming = new RelayCommand(param => ClickReceiverOLEDDimmingFunction());
            ClickPrintCurrentSetting = new RelayCommand(param => ClickPrintCurrentSettingFunction(param));
            // The second delegate is CanExecute. The phantom power and mix-out dialogs are only
            // offered while online.
            ClickAntennaPhantomPower = new RelayCommand(
                                                            (param) =>
                                                                {
                                                                    this.ClickAntennaPhantomPowerFunction();
                                                                },
                                                            param => IsOnline);
            ClickMixOutHeadphoneMode = new RelayCommand(
                                                            (param) =>
                                                                {
                                                                    this.ClickMixOutHeadphoneModeFunction();
                                                                },
                                                            param => IsOnline);
            ClickEthernetSetting = new RelayCommand(param => ClickEthernetSettingFunction());
            ClickRedundancy = new RelayCommand(param => ClickRedundancyFunction());
            ClickTourMode = new RelayCommand((param) => { this.ClickTourModeFunction(); });
            ClickAntennaSetup = new RelayCommand((param) => { this.ClickAntennaSetupFunction(); });
            ClickAlerts = new RelayCommand(param => ClickAlertsFunction());
            ClickGPIO = new RelayCommand(param => ClickGPIOFunction());
            AboutHelpClick = new RelayCommand(param => AboutHelpClickFunction());
            QuickStattGuideClick = new RelayCommand((param) => { this.QuickStattGuideClickFunction(); });
            AntennaPlacementGuideClick = new RelayCommand((param) => { this.AntennaPlacementGuideClickFunction(); });
            SettingChannelParamettersClick = new RelayCommand((param) => { this.SettingChannelParamettersClickFunction(); });
            StandbyModeClick = new RelayCommand((param) => { this.StandbyModeClickFunction(); });
            PresetsClick = new RelayCommand((param) => { this.PresetsClickFunction(); });
            SerialControlProtocolClick = new RelayCommand((param) => { this.SerialControlProtocolClickFunction(); });
            VisitToLorneDexWebsiteClick = new RelayCommand((param) => { this.VisitToLorneDexWebsiteClickFunction(); });
            ReceiverChanged = new RelayCommand(param => Receiver_Changed());
            WindowLoaded = new RelayCommand(param => Window_Loaded(param as Window));
            WindowClosing = new RelayCommand(param => Window_Closing());

            // MvvmLight Messenger delivers any RedundancyModel or Preset that another view model
            // sends. Here those messages update I2S modes or preset names of the receiver on the
            // current tab.
            Messenger.Default.Register<RedundancyModel>(this, (RedundancyModel action) =>
            {
                OnUpdateRedundancy(action);
            });
            Messenger.Default.Register<Preset>(this, (Preset action) =>
            {
                OnUpdatePreset(action);
            });
        }

        /// <summary>
        /// Copies the new name and display name onto every preset of the current receiver with the
        /// same number. It then rebuilds the menus, because they hold copies made by
        /// ReloadPresetMenu rather than the receiver's own objects.
        /// </summary>
        private void OnUpdatePreset(Preset action)
        {
            Receivers[this._currentIndexTab].Presets.ForEach((preset) =>
            {
                if (preset.PresetNumber == action.PresetNumber)
                {
                    preset.Name = action.Name;
                    preset.GuiName = action.GuiName;
                }
            });
            ReloadPresetMenu();
        }

        #region Commands

        public ICommand ClickHome { get; set; }
        public ICommand ClickSavePresetToDisk { get; set; }
        public ICommand ClickLoadPresetFromDisk { get; set; }

        public ICommand ClickSetReceiverName { get; set; }
        public ICommand ClickReceiverOLEDDimming { get; set; }
        public ICommand ClickPrintCurrentSetting { get; set; }
        public ICommand ClickAntennaPhantomPower { get; set; }
        public ICommand ClickRedundancy { get; set; }
        public ICommand ClickMixOutHeadphoneMode { get; set; }
        public ICommand ClickEthernetSetting { get; set; }
        public ICommand ClickTourMode { get; set; }
        public ICommand ClickAntennaSetup { get; set; }
        public ICommand QuickStattGuideClick { get; set; }
        public ICommand AntennaPlacementGuideClick { get; set; }
        public ICommand SettingChannelParamettersClick { get; set; }
        public ICommand StandbyModeClick { get; set; }
        public ICommand PresetsClick { get; set; }
        public ICommand SerialControlProtocolClick { get; set; }
        public ICommand VisitToLorneDexWebsiteClick { get; set; }
        public ICommand ReceiverChanged { get; }
        public ICommand WindowLoaded { get; set; }
        public ICommand WindowClosing { get; set; }
        public ICommand ClickAlerts { get; set; }
        public ICommand ClickGPIO { get; set; }
        public ICommand AboutHelpClick { get; set; }

        #region Functions

        /// <summary>
        /// Opens the About dialog for the current receiver; each dialog command that follows uses
        /// the same pattern.
        /// </summary>
        private void AboutHelpClickFunction()
        {
            // Returns without opening a second copy when a window of this type is already open.
            if (Utilities.Help.CheckWindowExistence<View.Help.About>()) return;
            var vm = new GUI.ViewModel.HelpMenu.AboutVM(Receivers[CurrentIndexTab]);
            var view = new View.Help.About();
            // The view model asks to close through an event, so it never holds a reference to its
            // view.
            vm.ClosingRequest += (sender, e) => view.Close();
            view.DataContext = vm;
            // Owner keeps the dialog above the main window. ShowDialog blocks this handler until
            // the dialog closes.
            view.Owner = this._currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Returns to the welcome window. When offline with unsaved edits it first asks to save;
        /// Cancel or a failed save keeps the user here.
        /// </summary>
        private void ClickHomeFunction()
        {
            // The prompt only appears when offline; online changes have already been sent to the
            // receivers as commands.
            if (!IsOnline & _dirty)
            {
                MessageBoxResult result = MessageSave.ShowSave("SAVE_SETTINGS_TO_FILE_TITLE", "SAVE_BEFORE", _currentWindow, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
                else if (result != MessageBoxResult.No)
                {
                    // Any answer other than Cancel or No saves. A result of false or null from
                    // SavePresetToDisk means the save did not happen, so navigation stops.
                    var returnValue = SavePresetToDisk();
                    if (!(returnValue == true))
                    {
                        return;
                    }
                }
            }
            // Cleared before the window closes, so the Closing handler from Window_Loaded does not
            // ask to save a second time.
            _dirty = false;
            // Drops every connection and cancels pending startup or reconnect work before this
            // window goes away.
            ConnectionManager.Instance.RemoveAll();
            _cts?.Cancel();

            // The stored language setting is applied to this thread and to the localization
            // engine. The welcome window and later windows then use that culture.
            object lang = Utilities.Help.LoadSetting("lang");

            var welcomeWindow = new WelcomeWindow();
            welcomeWindow.Show();
            CultureInfo newCulture = CultureInfo.GetCultureInfo(lang.ToString());
            Thread.CurrentThread.CurrentCulture = newCulture;
            Thread.CurrentThread.CurrentUICulture = newCulture;
            LocalizeDictionary.Instance.Culture = newCulture;

            // Closing the main window runs its Closing handler and, through the WindowClosing
            // command, whatever stop logic is bound to it.
            this._currentWindow.Close();
        }

        /// <summary>
        /// Opens the GPIO dialog for the receiver on the current tab.
        /// </summary>
        private void ClickGPIOFunction()
        {
            if (Utilities.Help.CheckWindowExistence<View.GPIO.GPIO>()) return;
            var vm = new GPIOVM(Receivers[CurrentIndexTab]);
            var view = new View.GPIO.GPIO();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm;
            view.Owner = this._currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Opens the alert settings dialog for the receiver on the current tab.
        /// </summary>
        private void ClickAlertsFunction()
        {
            if (Utilities.Help.CheckWindowExistence<Alert>()) return;
            var vm = new AlertVM(this.Receivers[CurrentIndexTab], true);
            var view = new Alert();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm;
            view.Owner = this._currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Opens the antenna setup dialog for the current receiver.
        /// </summary>
        private void ClickAntennaSetupFunction()
        {
            if (Utilities.Help.CheckWindowExistence<AntennaSetup>()) return;
            var vm = new GUI.ViewModel.Settings.AntennaSetupVM(Receivers[CurrentIndexTab]);
            var view = new GUI.View.Settings.AntennaSetup();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm; view.Owner = this._currentWindow; view.ShowDialog();
        }

        /// <summary>
        /// The tour mode dialog also gets the data context, not just the receiver.
        /// </summary>
        private void ClickTourModeFunction()
        {
            if (Utilities.Help.CheckWindowExistence<TourMode>()) return;
            var vm = new TourModeVM(this.Receivers[CurrentIndexTab], this._context);
            var view = new GUI.View.Settings.TourMode();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm;
            view.Owner = this._currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Opens the Ethernet settings dialog for the current receiver.
        /// </summary>
        private void ClickEthernetSettingFunction()
        {
            if (Utilities.Help.CheckWindowExistence<EthernetSettings>()) return;
            // Holds the calling UI thread for 1.5 seconds before the view model is built; the
            // window does not respond during that time.
            Thread.Sleep(1500);
            var vm = new EthernetSettingVM(this.Receivers[CurrentIndexTab]);
            var view = new EthernetSettings();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm;
            view.Owner = this._currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Opens the mix-out and headphone mode dialog. The constructor only allows this command
        /// while online.
        /// </summary>
        private void ClickMixOutHeadphoneModeFunction()
        {
            if (Utilities.Help.CheckWindowExistence<MixOutHeadphoneMode>()) return;
            Thread.Sleep(1500); //delay 1.5s
            var vm = new MixOutHeadphoneModeVM(this.Receivers[CurrentIndexTab]);
            var view = new MixOutHeadphoneMode();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm;
            view.Owner = this._currentWindow;
            view.ShowDialog();
        }

        #endregion Functions

        #endregion Commands

        /// <summary>
        /// Runs when the tab changes and points the shared background machinery at the newly
        /// selected receiver.
        /// </summary>
        private void Receiver_Changed()
        {
            logger.Info($"Receiver changed, Current: {this.Receivers[this._currentIndexTab].Name.Trim()}");
            this.VisibleTourMode = this.Receivers[_currentIndexTab].VisibleTourMode;

            // The read thread and sync thread serve one receiver at a time. After this, polling
            // and sync work follow the visible tab.
            BackgroundReadThread.Instance.ConnectionAddress = this.Receivers[_currentIndexTab].Address;
            SynchronizeThread.Instance.CurrentReceiver = this.Receivers[_currentIndexTab];
            this.ReloadPresetMenu();

            // The frequency table is global, so it is rebuilt from the new receiver's channel
            // count and PLL mode. Otherwise channel lists would still show the previous receiver's
            // band.
            ChannelFrequencyTable.Init((int)this.Receivers[_currentIndexTab].ChannelCount, this.Receivers[_currentIndexTab].PLLMode, false);
        }

        /// <summary>
        /// Opens the redundancy dialog. Its changes come back through the RedundancyModel message
        /// handled by OnUpdateRedundancy.
        /// </summary>
        private void ClickRedundancyFunction()
        {
            if (Utilities.Help.CheckWindowExistence<Redundancy>()) return;
            var vm = new RedundancyVM(this.Receivers[CurrentIndexTab]);
            var view = new Redundancy();
            vm.ClosingRequest += (sender, e) => view.Close();
            view.DataContext = vm;
            view.Owner = this._currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Opens the antenna phantom power dialog after the same 1.5 second blocking pause used by
        /// the Ethernet dialog.
        /// </summary>
        private void ClickAntennaPhantomPowerFunction()
        {
            if (Utilities.Help.CheckWindowExistence<AntenaPhantomPowerView>()) return;
            Thread.Sleep(1500);
            var vm = new AntenaPhantomPowerVM(this.Receivers[CurrentIndexTab]);
            var view = new AntenaPhantomPowerView();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm;
            view.Owner = _currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Prints the window passed as the command parameter; a parameter that is not the main
        /// window type becomes null.
        /// </summary>
        private void ClickPrintCurrentSettingFunction(object window)
        {
            var win = window as WS800Window;
            // The job name gets a time stamp from the format string. hh is the 12-hour clock, so
            // 14:05 and 02:05 both give 0205.
            Printer.Instance.Print(win, "WS800_Preset_" + DateTime.Now.ToString("yyyyMMdd_hhmm"));
        }

        /// <summary>
        /// Opens the OLED dimming dialog for the current receiver.
        /// </summary>
        private void ClickReceiverOLEDDimmingFunction()
        {
            if (Utilities.Help.CheckWindowExistence<ReceiverOLEDDimming>()) return;
            var vm = new ReceiverOLEDDimmingVM(this.Receivers[CurrentIndexTab]);
            var view = new ReceiverOLEDDimming();
            vm.ClosingRequest += (sender, e) => view.Close();

            view.DataContext = vm;
            view.Owner = _currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// The name dialog gets the whole receiver list rather than only the current tab's
        /// receiver.
        /// </summary>
        private void ClickSetReceiverNameFunction()
        {
            if (Utilities.Help.CheckWindowExistence<SetReceiverName>()) return;
            var vm = new SetReceiverNameVM(this.Receivers);
            var view = new SetReceiverName();
            vm.ClosingRequest += (sender, e) => view.Close();
            view.DataContext = vm;
            view.Owner = _currentWindow;
            view.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the three preset menus from the current receiver's preset list. Each entry is a
        /// new object whose display name starts with a localized load or save prefix.
        /// </summary>
        private void ReloadPresetMenu()
        {
            var activedReceiver = Receivers[this.CurrentIndexTab];
            FactoryPresets.Clear();
            LoadUserPresets.Clear();
            SaveUserPresets.Clear();
            // The first six presets are treated as factory presets and can only be loaded. With
            // sixteen presets, indexes 0 to 5 go here.
            activedReceiver.Presets.Take(6).ToList().ForEach(preset =>
            {
                FactoryPresets.Add(new Preset
                {
                    Name = preset.Name,
                    GuiName = Utilities.Help.GetUIString("PRESET_LOAD") + preset.Name,
                    PresetNumber = preset.PresetNumber,
                    IsLoad = true,
                    Visible = preset.Visible
                });
            });

            // Everything after the sixth preset is a user preset, offered in both the load menu
            // and the save menu.
            List<Preset> userPresets = activedReceiver.Presets.Skip(6).ToList();

            userPresets.ForEach(preset =>
            {
                LoadUserPresets.Add(new Preset
                {
                    Name = preset.Name,
                    GuiName = Utilities.Help.GetUIString("PRESET_LOAD") + preset.Name,
                    PresetNumber = preset.PresetNumber,
                    IsLoad = true,
                    Visible = preset.Visible
                });
            });

            // The save entries reuse the same presets with IsLoad false, and DoPresetSourceCommand
            // uses that flag to open the save dialog instead.
            userPresets.ForEach(preset =>
            {
                SaveUserPresets.Add(new Preset
                {
                    Name = preset.Name,
                    GuiName = Utilities.Help.GetUIString("PRESET_SAVE") + preset.Name,
                    PresetNumber = preset.PresetNumber,
                    IsLoad = false,
                    Visible = preset.Visible
                });
            });
        }

        /// <summary>
        /// Opens the load-from-file dialog. Once the dialog closes, a successful load marks the
        /// session as holding unsaved changes.
        /// </summary>
        private void ClickLoadPresetFromDiskFunction()
        {
            if (Utilities.Help.CheckWindowExistence<LoadSettingsFromFile>()) return;
            var view = new LoadSettingsFromFile();
            var vm = new LoadSettingsFromFileVM(this.Receivers[CurrentIndexTab]);
            vm.ClosingRequest += (sender, e) => view.Close();
            view.DataContext = vm;
            view.Owner = _currentWindow;
            view.ShowDialog();

            // A dirty flag that is already set stays set, whatever this load did.
            if (!_dirty)
            {
                _dirty = vm.Loaded;
            }
        }

        /// <summary>
        /// Opens the save-to-file dialog and clears the dirty flag only when its view model reports
        /// that the file was saved.
        /// </summary>
        private void ClickSavePresetToDiskFunction()
        {
            if (Utilities.Help.CheckWindowExistence<SaveSettingsToFile>()) return;

            var vm = new SaveSettingsToFileVM(this.Receivers[CurrentIndexTab]);
            var saveV = new SaveSettingsToFile();
            vm.ClosingRequest += (sender, e) => saveV.Close();

            saveV.DataContext = vm;
            saveV.Owner = _currentWindow;
            saveV.ShowDialog();

            if (vm.Saved)
            {
                this._dirty = false;
            }
        }

        /// <summary>
        /// Reads a receiver document from an XML file and converts it into a receiver model, in two
        /// steps done by ImportUtil.
        /// </summary>
        private Receiver LoadReceiverFromXmlFile(string fileName)
        {
            ImportUtil importer = new ImportUtil();
            ReceiverDocument document = importer.ReadXmlFileForReceiver(fileName);
            return importer.ConvertToReceiver(document);
        }

        #region Reporter

        /// <summary>
        /// Handles every report from the read and write threads. Progress&lt;T&gt; posts it to the
        /// context captured in Window_Loaded. A "ConError" payload starts a reconnect; anything
        /// else is a device reply, merged into the matching receiver by command id.
        /// </summary>
        private async void UpdateUI(ThreadingData state)
        {
            // A null report is logged and ignored.
            if (state == null)
            {
                logger.Error("ThreadingData null! Skip...");
                return;
            }

            // Disconnect handlers send reports whose Data is "ConError" and whose ConAddress is
            // the lost address.
            if (state.Data as string == "ConError")
            {
                // Single throws when no receiver, or more than one, has this address. This branch
                // has no try block, so that exception leaves the async void method.
                Receiver receiver = this.Receivers.Single(r => r.Address.Equals(state.ConAddress));
                // Only a link that is currently OK starts a reconnect. Further error reports that
                // arrive while the state is LinkReconnect return here.
                if (receiver.SystemStatus.CommLink != CommLink.LinkOk)
                    return;

                // The state moves to LinkReconnect before the error dialog is shown, so error
                // reports that arrive meanwhile are ignored by the check above.
                receiver.SystemStatus.CommLink = CommLink.LinkReconnect;
                if (_currentWindow != null && state.ConAddress != null)
                {
                    View.Help.MessageDialog.ShowError("CONNECTION_ERROR", Utilities.Help.GetUIString("CONNECTION_ERROR_INFO", state.ConAddress), _currentWindow);
                }

                Command.Command command = new Command.Command
                {
                    Device = 100,
                    Slot = 0,
                    Id = CommandType.GetRcvrName
                };
                // A new token source replaces the old one, so ClickHomeFunction can cancel this
                // reconnect.
                _cts = new CancellationTokenSource();
                receiver.SystemStatus.CommLink = CommLink.LinkReconnect;

                // The read thread is told that a reconnect is in progress, and the old connection
                // is dropped before a new one is opened for the same address.
                BackgroundReadThread.Instance.Reconnecting = true;
                ConnectionManager.Instance.Remove(state.ConAddress);
                // The await lets the UI keep running while the connection is rebuilt. A null
                // result means no connection was made, but the threads below are restarted anyway.
                var con = await ThreadingUtils.Reconnect(state.ConAddress, this.Context.ConnectionType, ReceiverMode.WS880, _cts);
                if (con != null)
                {
                    // The new connection gets the same disconnect handler as at startup: stop all
                    // three threads, then report ConError so this method runs again.
                    con.OnDisconnect += (s, e) =>
                    {
                        ThreadingData data = new ThreadingData();

                        data.Command = new Model.Command.Command();
                        data.ConAddress = e;
                        data.Data = "ConError";

                        SynchronizeThread.Instance.Stop();
                        BackgroundWriteThread.Instance.Stop();
                        BackgroundReadThread.Instance.Stop();
                        BackgroundReadThread.Instance.ProgressReporter?.Report(data);
                    };
                }

                // The threads restart in this order: writer, reader (after Reconnecting is
                // cleared), then sync.
                con?.SetConnectable(true);
                BackgroundWriteThread.Instance.Start();
                BackgroundReadThread.Instance.Reconnecting = false;
                BackgroundReadThread.Instance.Start();
                SynchronizeThread.Instance.Start();

                // The link is marked OK again, so a later disconnect can start another reconnect.
                // The one second sleep then blocks the thread running this method.
                receiver.SystemStatus.CommLink = CommLink.LinkOk;
                System.Threading.Thread.Sleep(1000);
            }
            else
            {
                Receiver receiver = null;
                try
                {
                    // From here on, errors such as an unknown address or an unexpected payload
                    // type are logged by the catch below.
                    receiver = this.Receivers.Single(r => r.Address.Equals(state.ConAddress));
                    Command.Command cmd = state.Command;
                    object data = cmd.ToModel();
                    logger.Info(string.Format("Get a command output to update UI: {0}", cmd.Id));
                    // Command ids are compared by their GetValue result, and only the ids listed
                    // below change the model.
                    if (cmd.Id.GetValue() == CommandType.ReadStatus.GetValue())
                    {
                        // A WS840 receiver ignores status for the upper group of slots (command
                        // slot 4).
                        if (receiver.Mode == ReceiverMode.WS840 && cmd.Slot == 4)
                        {
                            return;
                        }

                        ((List<Slot.Slot>)data).ForEach((Slot.Slot s) =>
                        {
                            // Set by DoPresetSourceCommand; from then on each reported slot is
                            // logged in full.
                            if (this._flagLoadPreset)
                            {
                                logger.Debug("=============Debug Slot name: "+ s.Name + "============Slot Number: "+ s.SlotNumber);
                                logger.Debug(s);
                            }
                            // The model slot is found by number and copied. The whole copy is
                            // later put back into the collection, so the change appears as one
                            // replacement.
                            Slot.Slot slot = null;
                            for (int i = 0; i < receiver.Slots.Count; i++)
                            {
                                if (receiver.Slots[i].SlotNumber == s.SlotNumber)
                                {
                                    slot = receiver.Slots[i].DeepCopy();
                                    break;
                                }
                            }

                            // The RF channel data from the device always replaces the model's.
                            slot.RfChannel = s.RfChannel;

                            // While the transmitter is off, all three alert flags count as already
                            // raised. The RF and battery checks below then send no notifications
                            // for that slot.
                            if (s.TxStatus == TxStatus.Off)
                            {
                                slot.IsAlertRFSignalLow = true;
                                slot.IsAlertBatteryRuntimeHours = true;
                                slot.IsAlertBatteryLow = true;
                            }

                            // The slot keeps a link to its receiver's address, and its battery
                            // data always comes from the device.
                            slot.ReceiverAddress = receiver.Address;
                            slot.Battery = s.Battery;

                            // Only a change of TX status gets here, so the TX-off notification is
                            // sent once per change to Off, not on every poll.
                            if (s.TxStatus != slot.TxStatus)
                            {
                                slot.TxStatus = s.TxStatus;
                                if (slot.TxStatus == TxStatus.Off)
                                {
                                    var alertLine = Utilities.Help.GetUIString("ALERT_TX_OFF_ON_SLOT", slot.SlotNumber);
                                    var fullMessage = Utilities.Help.GetUIString("ALERT_EMAIL_TITLE") + alertLine;
                                    // AlertManager sends the notification itself. The GUI
                                    // condition below only decides whether the slot and the status
                                    // bar show it.
                                    AlertManager.Instance.SendTxOffNotification(fullMessage, alertLine);
                                    if (AlertManager.Instance.TXOFFCondition["GUI"])
                                    {
                                        slot.Alert = Utilities.Help.GetUIString("SLOTALERT_TX_OFF");
                                        // Setting false before true means the last change
                                        // listeners see is a rise to true, even if the flag was
                                        // already true.
                                        slot.IsAlert = false;
                                        slot.IsAlert = true;
                                        receiver.SystemStatus.Alert = Utilities.Help.GetUIString("ALERT_ON_CHANNEL", slot.SlotNumber);
                                    }
                                }
                                else
                                {
                                    // When the transmitter comes back, all three alert flags and
                                    // the display are cleared, so each condition can alert again.
                                    slot.IsAlertRFSignalLow = false;
                                    slot.IsAlertBatteryRuntimeHours = false;
                                    slot.IsAlertBatteryLow = false;
                                    slot.IsAlert = false;
                                    slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                    receiver.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                                }
                            }

                            // Both antenna readings must be above 195. For example, A=200 and
                            // B=190 gives a minimum of 190, so no low-RF alert.
                            if (Math.Min(slot.RfChannel.RfSignalA, slot.RfChannel.RfSignalB) > 195)
                            {

                                if (!slot.IsAlertRFSignalLow)
                                {
                                    var alertLine = Utilities.Help.GetUIString("ALERT_LOW_RF_ON_SLOT", slot.SlotNumber);
                                    var fullMessage = Utilities.Help.GetUIString("ALERT_EMAIL_TITLE") + alertLine;
                                    AlertManager.Instance.SendLowRfNotification(fullMessage, alertLine);
                                    if (AlertManager.Instance.LowRFCondition["GUI"])
                                    {
                                        slot.Alert = Utilities.Help.GetUIString("SLOTALERT_LOWRF");
                                        receiver.SystemStatus.Alert = Utilities.Help.GetUIString("ALERT_ON_CHANNEL", slot.SlotNumber);
                                        slot.IsAlert = true;
                                    }

                                    // The flag is set whether or not the GUI shows the alert, so
                                    // the notification is sent once until the reading drops back
                                    // to 195 or below.
                                    slot.IsAlertRFSignalLow = true;
                                }
                            }
                            else
                            {
                                // The display is cleared only when the transmitter is on and
                                // neither battery alert is active, so clearing one condition does
                                // not hide another.
                                slot.IsAlertRFSignalLow = false;

                                if (slot.TxStatus != TxStatus.Off && !slot.IsAlertBatteryLow && !slot.IsAlertBatteryRuntimeHours)
                                {
                                    slot.IsAlert = false;
                                    slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                    receiver.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                                }
                            }

                            // The raw runtime value times 5 is compared with the threshold times
                            // 60. With a threshold of 8, 480 is the limit, so 97 alerts (485) and
                            // 96 does not (480).
                            if (slot.Battery.RunTimeHour * 5 > AlertManager.Instance.BatteryRuntimeThreshold * 60)
                            {
                                if (!slot.IsAlertBatteryRuntimeHours)
                                {
                                    var alertLine = Utilities.Help.GetUIString("ALERT_BATTERY_RUNTIME_ON_SLOT", AlertManager.Instance.BatteryRuntimeThreshold, slot.SlotNumber);
                                    var fullMessage = Utilities.Help.GetUIString("ALERT_EMAIL_TITLE") + alertLine;
                                    AlertManager.Instance.SendBatteryHourNotification(fullMessage, alertLine);
                                    if (AlertManager.Instance.BatteryRuntimeCondition["GUI"])
                                    {
                                        slot.Alert = Utilities.Help.GetUIString("SLOTALERT_BATTERY_RUNTIME");
                                        receiver.SystemStatus.Alert = Utilities.Help.GetUIString("ALERT_ON_CHANNEL", slot.SlotNumber);
                                        slot.IsAlert = false;
                                        slot.IsAlert = true;
                                    }

                                    slot.IsAlertBatteryRuntimeHours = true;
                                }
                            }
                            else
                            {
                                slot.IsAlertBatteryRuntimeHours = false;
                                if (slot.TxStatus != TxStatus.Off && !slot.IsAlertBatteryLow && !slot.IsAlertRFSignalLow)
                                {
                                    slot.IsAlert = false;
                                    slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                    receiver.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                                }
                            }

                            // A battery level below 10 raises the low-battery alert; 10 or more
                            // clears it, as long as no other alert is active.
                            if (slot.Battery.Level < 10)
                            {
                                if (!slot.IsAlertBatteryLow)
                                {
                                    var alertLine = Utilities.Help.GetUIString("ALERT_LOW_BATTERY_ON_SLOT", slot.SlotNumber);
                                    var fullMessage = Utilities.Help.GetUIString("ALERT_EMAIL_TITLE") + alertLine;
                                    AlertManager.Instance.SendBatteryLowNotification(fullMessage, alertLine);

                                    if (AlertManager.Instance.BatteryLowCondition["GUI"])
                                    {
                                        slot.Alert = Utilities.Help.GetUIString("SLOTALERT_BATTERY_LOW");
                                        receiver.SystemStatus.Alert = Utilities.Help.GetUIString("ALERT_ON_CHANNEL", slot.SlotNumber);
                                        slot.IsAlert = false;
                                        slot.IsAlert = true;
                                        // The low-battery alert goes away from the display after
                                        // 20 seconds. IsAlertBatteryLow stays true, so it does not
                                        // come back until the level reaches 10 or more and drops
                                        // again.
                                        var timer = new DispatcherTimer();
                                        timer.Tick += (sender, e) =>
                                        {
                                            slot.IsAlert = false;
                                            slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                            timer.Stop();
                                        };
                                        timer.Interval = new TimeSpan(0, 0, 20);
                                        timer.Start();
                                    }

                                    // Set whether or not the GUI showed the alert, so the
                                    // notification is sent once per drop below 10.
                                    slot.IsAlertBatteryLow = true;
                                }
                            }
                            else
                            {
                                slot.IsAlertBatteryLow = false;
                                if (slot.TxStatus != TxStatus.Off && !slot.IsAlertRFSignalLow && !slot.IsAlertBatteryRuntimeHours)
                                {
                                    slot.IsAlert = false;
                                    slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                    receiver.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                                }
                            }

                            // These transmitter settings are taken from the device without checks.
                            slot.Pad = s.Pad;
                            slot.TxPreampGain = s.TxPreampGain;
                            slot.LowCut = s.LowCut;
                            slot.TxRfPower = s.TxRfPower;
                            slot.PowerSwitchMode = s.PowerSwitchMode;
                            slot.TxLock = s.TxLock;
                            slot.ButtonMode = s.ButtonMode;
                            slot.MuteMode = s.MuteMode;
                            slot.StandbyMode = s.StandbyMode;
                            slot.TxType = s.TxType;
                            slot.Ber = s.Ber;
                            // The audio meter shows 0 while the transmitter is off or muted,
                            // whatever level the device reports.
                            slot.AudioLevel = (s.TxStatus == TxStatus.Off ||s.TxStatus == TxStatus.Mute)? 0 : s.AudioLevel;

                            // A device level that differs from the model counts the slot's
                            // countdown down, and the device level is taken at 0; while the levels
                            // agree the countdown stays at 30. If a preset load armed this slot,
                            // the device level is taken at once and the arming flag is cleared, so
                            // it covers a single update.
                            if (slot.MainOutput.Level != s.MainOutput.Level)
                            {
                                if (this._updateMainOuputWhenLoadPreset[s.SlotNumber - 1])
                                {
                                    this._flashUpdateMainOutputLevel[slot.SlotNumber - 1] = 0;
                                    slot.MainOutput.Level = s.MainOutput.Level;
                                    this._updateMainOuputWhenLoadPreset[s.SlotNumber - 1] = false;
                                }
                                // Trace: after the levels agree, the counter is 30. Each differing
                                // report lowers it by one, so the 31st differing report in a row
                                // is the first one applied. An armed preset load sets the counter
                                // to 0 first, so this check applies the level at once.
                                if (this._flashUpdateMainOutputLevel[slot.SlotNumber - 1] <= 0)
                                {
                                    this._flashUpdateMainOutputLevel[slot.SlotNumber - 1] = 0;
                                    slot.MainOutput.Level = s.MainOutput.Level;
                                }
                                else
                                {
                                    this._flashUpdateMainOutputLevel[slot.SlotNumber - 1]--;
                                }
                            }
                            else
                            {
                                this._flashUpdateMainOutputLevel[slot.SlotNumber - 1] = 30;
                            }

                            // Same countdown for the headphone level, using the headphone flags
                            // and counters.
                            if (slot.Headphone.Level != s.Headphone.Level)
                            {
                                if (this.updateHeadphoneWhenLoadPreset[s.SlotNumber - 1])
                                {
                                    this._flashUpdateHeadphoneLevel[slot.SlotNumber - 1] = 0;
                                    slot.Headphone.Level = s.Headphone.Level;
                                    this.updateHeadphoneWhenLoadPreset[s.SlotNumber - 1] = false;
                                }
                                if (this._flashUpdateHeadphoneLevel[slot.SlotNumber - 1] <= 0)
                                {
                                    this._flashUpdateHeadphoneLevel[slot.SlotNumber - 1] = 0;
                                    slot.Headphone.Level = s.Headphone.Level;
                                }
                                else
                                {
                                    this._flashUpdateHeadphoneLevel[slot.SlotNumber - 1]--;
                                }
                            }
                            else
                            {
                                this._flashUpdateHeadphoneLevel[slot.SlotNumber - 1] = 30;
                            }

                            // The finished copy is marked online and replaces the model slot with
                            // the same number, which notifies the bound collection.
                            slot.SlotNumber = s.SlotNumber;
                            slot.IsOnlineMode = true;

                            for (int i = 0; i < receiver.Slots.Count; i++)
                            {
                                if (receiver.Slots[i].SlotNumber == s.SlotNumber)
                                {
                                    receiver.Slots[i] = slot;
                                    logger.Debug($"Get info from slot {receiver.Slots[i]}");
                                    break;
                                }
                            }
                        });
                    }
                    else if (cmd.Id.GetValue() == CommandType.GetInit.GetValue())
                    {
                        // GetInit replies update only OLED, phantom, headphone jack and per-slot
                        // I2S mode. The I2S slots are matched by position, not by slot number.
                        Receiver r = (Receiver)data;
                        receiver.OLEDTimeout = r.OLEDTimeout;
                        receiver.PhantomMode = r.PhantomMode;
                        receiver.HeadphoneJackMode = r.HeadphoneJackMode;
                        for (int i = 0; i < r.Slots.Count; i++)
                        {
                            receiver.Slots[i].I2SMode = r.Slots[i].I2SMode;
                        }
                    }
                    else if (cmd.Id.GetValue() == CommandType.GetPresetNames.GetValue())
                    {
                        ((List<Preset>)data).ForEach(s =>
                        {
                            // Preset numbers are used as indexes into the receiver's presets. Only
                            // numbers below 15 are stored.
                            if (s.PresetNumber < 15)
                            {
                                receiver.Presets[s.PresetNumber].Name = s.Name;
                            }
                        });

                        // The menus hold copies, so they are rebuilt to show the new names.
                        ReloadPresetMenu();
                    }
                    else if (cmd.Id.GetValue() == CommandType.GetTxNames.GetValue())
                    {
                        // A reply to command slot 4 carries names for the upper group. Name i goes
                        // to slot i+5, so index 0 is slot 5. Other replies map name i to slot i+1.
                        List<string> nameList = data as List<string>;
                        if (cmd.Slot == 4)
                        {
                            for (int i = 0; i < nameList.Count; i++)
                            {
                                for (int j = 0; j < receiver.Slots.Count; j++)
                                {
                                    if (receiver.Slots[j].SlotNumber == i + 5)
                                    {
                                        receiver.Slots[j].OldName = nameList[i];
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Only OldName is written to the model slot in this branch.
                            for (int i = 0; i < nameList.Count; i++)
                            {
                                for (int j = 0; j < receiver.Slots.Count; j++)
                                {
                                    if (receiver.Slots[j].SlotNumber == i + 1)
                                    {
                                        Slot.Slot s = receiver.Slots[j].DeepCopy();
                                        s.OldName = nameList[i];
                                        receiver.Slots[j].OldName = nameList[i];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (cmd.Id.GetValue() == CommandType.GetEnet.GetValue())
                    {
                        receiver.Ethernet = (EthernetModel)data;
                    }
                    else if (cmd.Id.GetValue() == CommandType.GetRcvrName.GetValue())
                    {
                        // The receiver name is stored without surrounding spaces.
                        string name = (string)data;
                        receiver.Name = name.Trim();
                    }
                    else if (cmd.Id.GetValue() == CommandType.GetTourMode.GetValue())
                    {
                        // Tour mode flags are read by slot position, one per slot.
                        List<bool> tms = (List<bool>)data;
                        for (int i = 0; i < receiver.Slots.Count; i++)
                        {
                            receiver.Slots[i].TourMode = tms[i];
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged, not shown, so one bad report does not interrupt later
                    // polling.
                    logger.Error(ex);
                }
                finally
                {
                    // Whenever a matching receiver was found, even if handling failed, every
                    // slot's mute states are overwritten from the static Receiver.MAIN_MUTE_DATA
                    // and HP_MUTE_DATA arrays, by slot position.
                    if (receiver != null)
                    {
                        for (int i = 0; i < receiver.Slots.Count; i++)
                        {
                            receiver.Slots[i].MainOutput.Mute = Receiver.MAIN_MUTE_DATA[i];
                            receiver.Slots[i].Headphone.Mute = Receiver.HP_MUTE_DATA[i];
                        }
                    }
                }
            }
        }

        private void SyncUpdater(ThreadingData state)
        {
        }

        /// <summary>
        /// log4net logger named after this class, shared by all instances.
        /// </summary>
        private static readonly log4net.ILog logger =
                log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Reporter

        /// <summary>
        /// Runs once the main window has loaded. It hooks the save prompt on close, then builds the
        /// receiver list offline or by querying each device, starts the background threads, and
        /// selects the current tab. Any online failure restarts the application.
        /// </summary>
        private async void Window_Loaded(Window current)
        {
            // The UI can show busy state until the last line of this method runs.
            this.IsInitiating = true;

            this._currentWindow = current;
            // The Closing handler cancels the close when an offline user cancels the save prompt
            // or the save fails.
            this._currentWindow.Closing += (s, e) =>
            {
                try
                {
                    // Same rule as ClickHomeFunction: only offline, unsaved edits lead to a
                    // prompt.
                    if (!this.IsOnline & this._dirty)
                    {
                        MessageBoxResult result = MessageSave.ShowSave("SAVE_SETTINGS_TO_FILE_TITLE", "SAVE_BEFORE", _currentWindow, MessageBoxButton.OKCancel);

                        if (result == MessageBoxResult.Cancel)
                        {
                            // Setting e.Cancel keeps the window open; WPF checks it after the
                            // handler returns.
                            e.Cancel = true;
                            return;
                        }
                        else if (result != MessageBoxResult.No)
                        {
                            var returnValue = this.SavePresetToDisk();
                            if (!(returnValue == true))
                            {
                                // A dialog that is cancelled or a file that cannot be written both
                                // keep the window open, so the changes are not lost.
                                e.Cancel = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            };

            // Offline mode creates a single default receiver for the chosen model, with no device
            // traffic and no background threads.
            if (this.Context.ConnectionType == ConnectionType.Offline)
            {
                try
                {
                    var receiver = Exporter.CreateDefault(this.Context.ReceiverModeSelectedOffline);
                    if (receiver != null)
                    {
                        // Receivers is empty here, so the offline receiver gets the prefix
                        // followed by "1".
                        receiver.ReceiverIndex = this.RECEIVER_PREFIX + Convert.ToString(this.Receivers.Count + 1);
                        this.Receivers.Add(receiver);

                        ReloadPresetMenu();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
            else
            {
                try
                {
                    // A new token for the whole query loop. A cancel takes effect at the next loop
                    // check or awaited command.
                    this._cts = new CancellationTokenSource();
                    int i = 0;
                    while (i < this.Context.Receivers.Count)
                    {
                        // Checked at the start of each receiver, so a cancel stops before the next
                        // device is queried.
                        this._cts.Token.ThrowIfCancellationRequested();
                        Receiver receiver = this.Context.Receivers[i];
                        string address = receiver.Address;
                        // Serial links get a 2 second timeout per command; all other connection
                        // types get 10 seconds.
                        TimeSpan timeout = receiver.ConType == ConnectionType.Com
                            ? TimeSpan.FromSeconds(2)
                            : TimeSpan.FromSeconds(10);

                        // Device ids are 1-based in list order. Later commands use this id as
                        // their Device field.
                        receiver.Id = i + 1;

                        // The read thread is pointed at this receiver before any traffic, so
                        // replies are read from the right connection.
                        BackgroundReadThread.Instance.ConnectionAddress = receiver.Address;
                        Command.Command cmdGetInit = await ThreadingUtils.ExecuteAsync(
                                                              new Command.Command { Id = CommandType.GetInit, Device = receiver.Id },
                                                              address,
                                                              this.Context.ConnectionType,
                                                              timeout,
                                                              _cts);

                        // GetInit is tried up to three more times, four attempts in all. If all
                        // fail, ToModel below throws and the catch restarts the application.
                        for (int tryTime = 0; cmdGetInit == null && tryTime < 3; tryTime++)
                        {
                            cmdGetInit = await ThreadingUtils.ExecuteAsync(
                                                  new Command.Command { Id = CommandType.GetInit, Device = receiver.Id },
                                                  address,
                                                  this.Context.ConnectionType,
                                                  timeout,
                                                  _cts);
                        }

                        // The GetInit reply replaces the receiver object, so address, connection
                        // type, id and status are set again on the new model.
                        receiver = (Receiver)cmdGetInit.ToModel();

                        receiver.SystemStatus =
                            new ReceiverSystemStatus()
                            {
                                Alert = Utilities.Help.GetUIString("MAIN_NO_ALERT"),
                                CommLink = CommLink.LinkOk,
                                Connection = this.Context.ConnectionType
                            };
                        // The address and connection type are copied back from the original entry,
                        // since the replaced model is not known to carry them.
                        receiver.Address = address;
                        receiver.ConType = this.Context.ConnectionType;
                        this.VisibleTourMode = receiver.VisibleTourMode;

                        // The GPIO reply is copied into a fresh model with its own pin list, so
                        // the receiver does not share the reply's list.
                        GPIOModel gPIO = (GPIOModel)(await ThreadingUtils.ExecuteAsync(
                                                             new Command.Command { Id = CommandType.ReadGpioConfig, Slot = 0, Device = receiver.Id },
                                                             address,
                                                             this.Context.ConnectionType,
                                                             timeout,
                                                             _cts)).ToModel();

                        receiver.GPIO = new GPIOModel()
                        {
                            IsRS232 = gPIO.IsRS232,
                            Pins = new List<GPIOType>()
                        };

                        foreach (var pin in gPIO.Pins)
                        {
                            receiver.GPIO.Pins.Add(pin);
                        }

                        // The name reply is converted with ToString and is not trimmed here,
                        // unlike the GetRcvrName handling in UpdateUI.
                        Command.Command cmdGetName = await ThreadingUtils.ExecuteAsync(
                                                         new Command.Command { Id = CommandType.GetRcvrName, Device = receiver.Id,
                                                             Slot = 0 },
                                                         address,
                                                         this.Context.ConnectionType,
                                                         timeout,
                                                         _cts);

                        receiver.Name = cmdGetName.ToModel().ToString();
                        // The index is based on receivers already added. The first receiver gets
                        // "1", the second "2", and so on.
                        receiver.ReceiverIndex = this.RECEIVER_PREFIX + Convert.ToString(this.Receivers.Count + 1);

                        this._dispatcher.Invoke(() =>
                        {
                            this.Receivers.Add(receiver); //Need to add the receiver model before firing any commands to it since the reader thread will need to identify which slot the incoming data is coming from.
                        });

                        // Presets are read in four groups, with command slots 0, 4, 8 and 12. They
                        // are appended in that order, so a preset's list position matches its
                        // group order.
                        Command.Command cmdGetPresetNameSlot03 = await ThreadingUtils.ExecuteAsync(
                                                                     new Command.Command { Id = CommandType.GetPresetNames, Slot = 0 }, address, this.Context.ConnectionType, timeout, _cts);

                        Command.Command cmdGetPresetNameSlot47 = await ThreadingUtils.ExecuteAsync(
                                                                     new Command.Command { Id = CommandType.GetPresetNames, Slot = 4 }, address, this.Context.ConnectionType, timeout, _cts);

                        Command.Command cmdGetPresetNameSlot811 = await ThreadingUtils.ExecuteAsync(
                                                                      new Command.Command { Id = CommandType.GetPresetNames, Slot = 8 }, address, this.Context.ConnectionType, timeout, _cts);

                        Command.Command cmdGetPresetNameSlot1215 = await ThreadingUtils.ExecuteAsync(
                                                                       new Command.Command { Id = CommandType.GetPresetNames, Slot = 12 }, address, this.Context.ConnectionType, timeout, _cts);

                        var preset03 = (List<Preset>)cmdGetPresetNameSlot03.ToModel();
                        var preset47 = (List<Preset>)cmdGetPresetNameSlot47.ToModel();
                        var preset811 = (List<Preset>)cmdGetPresetNameSlot811.ToModel();
                        var preset1215 = (List<Preset>)cmdGetPresetNameSlot1215.ToModel();

                        receiver.Presets.AddRange(preset03);
                        receiver.Presets.AddRange(preset47);
                        receiver.Presets.AddRange(preset811);
                        receiver.Presets.AddRange(preset1215);

                        // Positions 4 and 5 are always hidden from the menus.
                        receiver.Presets.Skip(4).Take(2).ToList().ForEach(p => p.Visible = false);

                        // Stage channel mode also hides positions 2 and 3.
                        if (receiver.ChannelCount == Slot.ChannelMode.Stage)
                        {
                            receiver.Presets.Skip(2).Take(2).ToList().ForEach(p => p.Visible = false);
                        }
                        // Firmware versions below 3.9 hide positions 8 to 15, so in the menus user
                        // presets beyond positions 6 and 7 disappear.
                        if (receiver.ReceiverVersion < 3.9)
                        {
                            receiver.Presets.Skip(8).Take(8).ToList().ForEach(p => p.Visible = false);
                        }
                        // The menus are built as each receiver loads, so they show the last
                        // receiver loaded until Receiver_Changed runs at the end.
                        this.ReloadPresetMenu();

                        Command.Command cmdGetEthernetSettings = await ThreadingUtils.ExecuteAsync(
                                                                     new Command.Command { Id = CommandType.GetEnet, Device = receiver.Id, Slot = 0 }, address, this.Context.ConnectionType, timeout, _cts);

                        var ethernet = (EthernetModel)cmdGetEthernetSettings.ToModel();
                        receiver.Ethernet = ethernet;
                        Command.Command cmdGetStatus = await ThreadingUtils.ExecuteAsync(
                                                           new Command.Command { Id = CommandType.ReadStatus, Device = receiver.Id, Slot = 0 },
                                                           address,
                                                           this.Context.ConnectionType,
                                                           timeout,
                                                           _cts);

                        var slots = (List<Slot.Slot>)cmdGetStatus.ToModel();
                        // Eight-slot receivers answer status in two groups, slots 0 and 4. The
                        // lists are joined so that index j matches receiver slot j.
                        if (receiver.Slots.Count == 8)
                        {
                            Command.Command _cmdGetStatus = await ThreadingUtils.ExecuteAsync(
                                                                new Command.Command { Id = CommandType.ReadStatus, Device = receiver.Id, Slot = 4 },
                                                                address,
                                                                this.Context.ConnectionType,
                                                                timeout,
                                                                _cts);
                            var _slots = _cmdGetStatus.ToModel();
                            slots.AddRange((List<Slot.Slot>)_slots);
                        }
                        for (int j = 0; j < receiver.Slots.Count; j++)
                        {
                            // The status reply replaces each slot, but I2S mode comes from the
                            // earlier GetInit. It is saved and then put back on the new slot.
                            bool i2SModeBackup = receiver.Slots[j].I2SMode;
                            slots[j].Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                            slots[j].IsAlert = false;
                            receiver.Slots[j] = slots[j];
                            receiver.Slots[j].I2SMode = i2SModeBackup;
                        }

                        Command.Command cmdGetSlotName;

                        // Slot names follow the same two-group rule, and every slot is then marked
                        // as in sync.
                        cmdGetSlotName = await ThreadingUtils.ExecuteAsync(new Command.Command { Id = CommandType.GetNames, Device = receiver.Id, Slot = 0}, address, this.Context.ConnectionType, timeout, _cts);
                        var names = (List<string>)cmdGetSlotName.ToModel();
                        if (receiver.Slots.Count == 8)
                        {
                            var cmd = await ThreadingUtils.ExecuteAsync(new Command.Command { Id = CommandType.GetNames, Device = receiver.Id, Slot = 4 }, address, this.Context.ConnectionType, timeout, _cts);
                            names.AddRange((List<string>)cmd.ToModel());
                        }
                        for (int i1 = 0; i1 < receiver.Slots.Count; i1++)
                        {
                            receiver.Slots[i1].Name = names[i1];
                            receiver.Slots[i1].Sync = SyncStatus.SyncOK;
                        }

                        // Receiver card details are also read in one or two groups and stored as
                        // one list.
                        List<ReceiverCardVO> rxCards = new List<ReceiverCardVO>();
                        Command.Command cmdGetRXCards = await ThreadingUtils.ExecuteAsync(new Command.Command { Id = CommandType.SendRxInfo, Device = receiver.Id, Slot = 0 }, address, this.Context.ConnectionType, timeout, _cts);
                        rxCards.AddRange((List<ReceiverCardVO>)cmdGetRXCards.ToModel());

                        if (receiver.Slots.Count == 8)
                        {
                            Command.Command cmdGetRXCards2 = await ThreadingUtils.ExecuteAsync(new Command.Command { Id = CommandType.SendRxInfo, Device = receiver.Id, Slot = 4 }, address, this.Context.ConnectionType, timeout, _cts);
                            rxCards.AddRange((List<ReceiverCardVO>)cmdGetRXCards2.ToModel());
                        }

                        receiver.RXCards = rxCards;

                        // The frequency table is rebuilt for each receiver, so it ends up matching
                        // the last one loaded until Receiver_Changed runs.
                        ChannelFrequencyTable.Init((int)receiver.ChannelCount, receiver.PLLMode, false);

                        // A drop on this address stops all three background threads and reports
                        // ConError, which UpdateUI turns into a reconnect.
                        ConnectionManager.Instance.Get(address).OnDisconnect += (s, e) =>
                        {
                            ThreadingData data = new ThreadingData();

                            data.Command = new Command.Command();
                            data.ConAddress = e;
                            data.Data = "ConError";

                            SynchronizeThread.Instance.Stop();
                            BackgroundWriteThread.Instance.Stop();
                            BackgroundReadThread.Instance.Stop();
                            BackgroundReadThread.Instance.ProgressReporter?.Report(data);
                        };
                        // The index only advances after the receiver is fully loaded; any
                        // exception leaves the loop through the catch.
                        i++;
                    }

                    // The writer and reader start before their reporters are set, so reports
                    // raised in between go nowhere.
                    BackgroundWriteThread.Instance.Start();
                    BackgroundReadThread.Instance.Start();

                    // Progress<T> posts each report to the synchronization context captured when
                    // it is constructed. UpdateUI therefore runs there, not on the reporting
                    // thread.
                    BackgroundReadThread.Instance.ProgressReporter = new Progress<ThreadingData>(UpdateUI);
                    BackgroundWriteThread.Instance.ProgressReporter = new Progress<ThreadingData>(UpdateUI);
                    SynchronizeThread.Instance.ProgressReporter = new Progress<ThreadingData>(SyncUpdater);

                    // The sync thread gets the receiver at the current tab index before it starts.
                    SynchronizeThread.Instance.CurrentReceiver = this.Receivers?[this._currentIndexTab];
                    SynchronizeThread.Instance.Start();

                    // Selects the current tab's receiver for the read thread, the menus and the
                    // frequency table, undoing the last-loaded settings above.
                    this.Receiver_Changed();
                }
                catch (Exception ex)
                {
                    // Any failure while connecting is shown, all threads and connections are torn
                    // down, and the application restarts.
                    logger.Error(ex);
                    View.Help.MessageDialog.Show(Utilities.Help.GetUIString("COMMONP_EXCEPTION"),
                        Utilities.Help.GetUIString("DEVICE_CONNECT_ERROR"), MessageBoxButton.OK,
                        MessageBoxImage.Error, this._currentWindow, ex.Message);

                    BackgroundWriteThread.Instance.Stop();
                    BackgroundReadThread.Instance.Stop();
                    SynchronizeThread.Instance.Stop();

                    ConnectionManager.Instance.RemoveAll();
                    this._cts?.Cancel();

                    Utilities.Help.Restart();
                }
            }

            // Also reached after the restart call and on the offline path, so the busy state
            // always ends.
            this.IsInitiating = false;
        }

        /// <summary>
        /// Stops the three background threads and drops every connection when the window closes.
        /// </summary>
        private void Window_Closing()
        {
            BackgroundWriteThread.Instance.Stop();
            BackgroundReadThread.Instance.Stop();
            SynchronizeThread.Instance.Stop();
            ConnectionManager.Instance.RemoveAll();
        }

        #region Properties

        /// <summary>
        /// Decodes base64 text and then reads the bytes with the given encoding. Text that is not
        /// valid base64 throws FormatException.
        /// </summary>
        public string Base64ToString(string src, Encoding encoding)
        {
            var bytes = Convert.FromBase64String(src);
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// Each read of this property builds a new command. It runs only while online.
        /// </summary>
        public ICommand PresetSourceCommand
        {
            get
            {
                return new RelayCommand((object param) =>
                {
                    DoPresetSourceCommand(param);
                },
                    (param) => { return _isOnline; });
            }
        }

        /// <summary>
        /// Handles a click on a preset menu entry. A load entry asks for confirmation, then queues
        /// LoadPreset and refreshes the GUI; a save entry opens the save preset dialog.
        /// </summary>
        public void DoPresetSourceCommand(object obj)
        {
            if (obj is Preset preset)
            {
                    if (preset.IsLoad)
                    {
                    // Set before the confirmation, so a cancelled load still turns on the detailed
                    // status logging in UpdateUI.
                    this._flagLoadPreset = true;
                        if (View.Help.MessageDialog.Show(Utilities.Help.GetUIString("CONFIRM_LOAD_PRESET2"),
                                Utilities.Help.GetUIString("CONFRIM_LOAD_PRESET", preset.Name), MessageBoxButton.OKCancel,
                                MessageBoxImage.None, _currentWindow) == MessageBoxResult.OK)
                        {
                            for (int i = 0; i < Receivers[this._currentIndexTab].Slots.Count; i++)
                            {
                                // Every slot of the current receiver is marked as taking a preset
                                // load, with an update counter of 25.
                                Receivers[this._currentIndexTab].Slots[i].TimeUpdates = 25;
                                Receivers[_currentIndexTab].Slots[i].IsLoadedPreset = true;
                            }
                    // The preset number is sent as a single body byte. Preset 7, for example,
                    // becomes the body byte 7.
                    Command.Command commandLoadPreset = new Command.Command
                            {
                                Id = CommandType.LoadPreset,
                                Device = this.Receivers[this.CurrentIndexTab].Id,
                                Slot = 0,
                                Body = new byte[] { (byte)preset.PresetNumber }
                            };
                            BackgroundWriteThread.Instance.Queue(new ThreadingData()
                            {
                                ConAddress = this.Receivers[this.CurrentIndexTab].Address,
                                Command = commandLoadPreset
                            });

                    // Async void: this call returns at its first await, while the one second sleep
                    // inside it still blocks this thread first.
                    this.UpdateGUIAfterLoadPreset(preset);
                }
                    }
                    else
                    {
                    SavePreset snd = new SavePreset();
                    // Online, the number is reduced by 5 before the save dialog opens. For
                    // example, menu preset 6 becomes 1; this changes the menu entry's own object.
                    if (IsOnline)
                    {
                        preset.PresetNumber -= 5;
                    }
                    var dialog = new SavePresetVM(preset, Receivers[this.CurrentIndexTab]);
                        dialog.ClosingRequest += (sender, e) => snd.Close();

                    snd.DataContext = dialog;
                    snd.Owner = this._currentWindow;
                    snd.ShowDialog();
                    }
            }
        }

        /// <summary>
        /// Re-reads the receiver after a preset load, copies the I2S modes and arms every slot so
        /// the next differing level report is taken at once. It then tells the user which preset
        /// was loaded.
        /// </summary>
        private async void UpdateGUIAfterLoadPreset(Preset preset)
        {
            try
            {
                // Blocks the calling thread for one second, giving the receiver time before it is
                // asked for its state.
                Thread.Sleep(1000); //delay 1s
                CancellationTokenSource cts = new CancellationTokenSource();

                var ConAddress = Receivers[this.CurrentIndexTab].Address;
                TimeSpan timeout = Receivers[this.CurrentIndexTab].ConType == ConnectionType.Com
                                                                ? TimeSpan.FromSeconds(2)
                                                                : TimeSpan.FromSeconds(10);

                // A private token source is used, so cancelling _cts does not affect this request.
                var rec = await ThreadingUtils.ExecuteAsync(
                                new Command.Command { Id = CommandType.GetInit },
                                ConAddress,
                                this.Context.ConnectionType,
                                timeout,
                                cts);

                // I2S modes are copied by slot position from the fresh GetInit reply.
                var slots = ((Receiver)rec.ToModel()).Slots;

                for (int i = 0; i < Receivers[this.CurrentIndexTab].Slots.Count; i++)
                {
                    // Arming these flags lets the first differing main and headphone level report
                    // after the load win over the countdowns in UpdateUI.
                    this._updateMainOuputWhenLoadPreset[Receivers[this.CurrentIndexTab].Slots[i].SlotNumber - 1] = true;
                    this.updateHeadphoneWhenLoadPreset[Receivers[this.CurrentIndexTab].Slots[i].SlotNumber - 1] = true;
                    this.Receivers[this.CurrentIndexTab].Slots[i].I2SMode = slots[i].I2SMode;
                }

                // Numbers 6 and up are shown as user presets counted from 1 (6 becomes 1); lower
                // numbers are factory presets shown as number plus 1 (0 becomes 1).
                if (preset.PresetNumber >= 6)
                {
                    View.Help.MessageDialog.Show("NOTIFICATION", Utilities.Help.GetUIString("LOAD_USER_PRESET_MESSAGE", preset.Name != "" ? preset.Name.Trim() : preset.Name, (preset.PresetNumber - 5)), MessageBoxButton.OK,
                    MessageBoxImage.Information, _currentWindow);
                }
                else
                {
                    View.Help.MessageDialog.Show("NOTIFICATION", Utilities.Help.GetUIString("LOAD_FACTORY_PRESET_MESSAGE", preset.Name != "" ? preset.Name.Trim() : preset.Name, (preset.PresetNumber + 1)), MessageBoxButton.OK,
                    MessageBoxImage.Information, _currentWindow);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                // Clears any filter on the read thread, even when the re-read failed.
                BackgroundReadThread.Instance.Filter = null;
            }
        }

        /// <summary>
        /// Opens the channel editor for a 1-based slot number given as the parameter. When it
        /// closes, chosen changes are applied to every slot ticked in the editor, and those changes
        /// are queued as device commands.
        /// </summary>
        public ICommand EditSlotCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (Utilities.Help.CheckWindowExistence<View.EditChannel.EditChannel>()) return;

                    View.EditChannel.EditChannel editChView = new View.EditChannel.EditChannel();
                    var activedReceiver = this.Receivers[this.CurrentIndexTab];
                    // The slot is fetched by position before the collection is rotated, so the
                    // parameter must be the slot number in original order.
                    var slot = activedReceiver.Slots[(int)param - 1];
                    // The channel list is also captured before rotation, in slot order.
                    var listRfChannel = activedReceiver.Slots.Select(s => s.RfChannel.ChannelNumberString).ToList();

                    // The edited slot is moved to the front and all others are disabled while the
                    // editor is open.
                    ShiftToFirst(slot.SlotNumber, activedReceiver.Slots);

                    editChView.Owner = this._currentWindow;
                    // The editor opens 110 pixels below the main window's top, with its right edge
                    // 100 pixels in from the main window's right edge.
                    editChView.Top = this._currentWindow.Top + 110;
                    editChView.Left = this._currentWindow.Left + this._currentWindow.Width - editChView.Width - 100;
                    // The editor gets a deep copy, so nothing changes in the model until the
                    // Closed handler copies values back.
                    EditChannelVM editChViewModel = new EditChannelVM(slot.DeepCopy(), this.Context.ConnectionType == ConnectionType.Offline, listRfChannel, (int)activedReceiver.Mode);
                    editChView.DataContext = editChViewModel;

                    // Runs after the editor closes; order and disabled flags are restored even
                    // when the user cancelled.
                    editChView.Closed += (sender, e) =>
                    {
                        this._currentWindow.Activate();
                        RevertShiftToFirst(slot.SlotNumber, activedReceiver.Slots);

                        if (editChViewModel.IsCanceled)
                        {
                            return;
                        }
                        Command.Command savePresetCommand = new Command.Command() { Id = CommandType.GetSync };

                        for (int i = 0; i < activedReceiver.Slots.Count; i++)
                        {
                            // Each slot is copied, changed and put back as a whole, which raises
                            // one replacement per slot.
                            Slot.Slot item = activedReceiver.Slots[i].DeepCopy();

                            // The editor's checkbox for each slot is found by its text matching
                            // the slot number. First throws when no checkbox matches.
                            var cbModel = editChViewModel.ApplyingSlots.Where(cb => cb.Content.Equals(item.SlotNumber.ToString())).First();
                            // Slots whose checkbox is not enabled get the editor's name and
                            // channel, with SetChannel and SetName queued for them.
                            if (!cbModel.IsEnabled)
                            {
                                item.Name = editChViewModel.Slot.Name;
                                item.RfChannel.ChannelNumber = editChViewModel.Slot.RfChannel.ChannelNumber;

                                BackgroundWriteThread.Instance.Queue(activedReceiver.Address, new Command.Command
                                {
                                    Device = activedReceiver.Id,
                                    Id = CommandType.SetChannel,
                                    Slot = item.SlotNumber - 1
                                }.ToCommand(editChViewModel.Slot.RfChannel.ChannelNumber));

                                BackgroundWriteThread.Instance.Queue(activedReceiver.Address, new Command.Command
                                {
                                    Device = activedReceiver.Id,
                                    Id = CommandType.SetName,
                                    Slot = item.SlotNumber - 1
                                }.ToCommand(editChViewModel.Slot.Name));
                            }

                            // Ticked slots get the editor's transmitter settings and are marked
                            // edited. Gain and telemetry commands are queued first, in the order
                            // shown.
                            if (cbModel.IsChecked)
                            {
                                BackgroundWriteThread.Instance.Queue(activedReceiver.Address, new Command.Command
                                {
                                    Device = activedReceiver.Id,
                                    Id = CommandType.SetTxGain,
                                    Slot = item.SlotNumber - 1
                                }.ToCommand(editChViewModel.Slot.TxPreampGain));

                                BackgroundWriteThread.Instance.Queue(activedReceiver.Address, new Command.Command
                                {
                                    Device = activedReceiver.Id,
                                    Id = CommandType.SetTelem,
                                    Slot = item.SlotNumber - 1
                                }.ToCommand(editChViewModel.Slot));

                                BackgroundWriteThread.Instance.Queue(activedReceiver.Address, new Command.Command
                                {
                                    Device = activedReceiver.Id,
                                    Id = CommandType.SetTxGain,
                                    Slot = item.SlotNumber - 1
                                }.ToCommand(editChViewModel.Slot.TxPreampGain));

                                BackgroundWriteThread.Instance.Queue(activedReceiver.Address, new Command.Command
                                {
                                    Device = activedReceiver.Id,
                                    Id = CommandType.SetTelem,
                                    Slot = item.SlotNumber - 1
                                }.ToCommand(editChViewModel.Slot));

                                item.TxRfPower = editChViewModel.Slot.TxRfPower;
                                item.PowerSwitchMode = editChViewModel.Slot.PowerSwitchMode;
                                item.TxPreampGain = editChViewModel.Slot.TxPreampGain;
                                item.Pad = editChViewModel.Slot.Pad;
                                item.TxGainLock = editChViewModel.Slot.TxGainLock;
                                item.LowCut = editChViewModel.Slot.LowCut;
                                item.StandbyMode = editChViewModel.Slot.StandbyMode;
                                item.MuteMode = editChViewModel.Slot.MuteMode;
                                item.TxLock = editChViewModel.Slot.TxLock;
                                item.ButtonMode = editChViewModel.Slot.ButtonMode;
                                // The transmitter type is copied only when offline.
                                if (this.Context.ConnectionType == ConnectionType.Offline)
                                {
                                    item.TxType = editChViewModel.Slot.TxType;
                                }

                                item.IsEdited = true;
                            }

                            // The slot that was being edited is always marked edited, ticked or
                            // not.
                            if (item.SlotNumber == editChViewModel.Slot.SlotNumber)
                            {

                                item.IsEdited = true;
                            }

                            activedReceiver.Slots[i] = item;

                            // Once any slot needs sync, the session counts as dirty, and later
                            // slots cannot clear it.
                            if (!this._dirty)
                            {
                                this._dirty = activedReceiver.Slots[i].Sync == SyncStatus.NeedToSync;
                            }
                        }
                    };
                    editChView.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Undoes ShiftToFirst. It re-enables every slot and rotates the last item to the front
        /// until the last slot number equals the count. For example, 3..8,1,2 becomes 2,3..8,1 and
        /// then 1..8.
        /// </summary>
        private void RevertShiftToFirst(int slotNumber, ObservableCollection<Slot.Slot> collection)
        {
            foreach (var item in collection)
            {
                item.IsDisabled = false;
            }

            if (slotNumber == 1)
            {
                return;
            }

            int count = collection.Count;

            // This loop ends only through the break, once the list is back in 1..count order.
            for (var i = count - 1; i >= 0; i++)
            {
                if (collection[count - 1].SlotNumber == count)
                {
                    break;
                }
                collection.Move(count - 1, 0);
            }
        }

        /// <summary>
        /// Disables every other slot and rotates the list so the chosen slot comes first. For
        /// example, choosing 3 from 1..8 moves 1 and then 2 to the end, giving 3,4,...,8,1,2.
        /// </summary>
        private void ShiftToFirst(int slotNumber, ObservableCollection<Slot.Slot> collection)
        {
            foreach (var item in collection)
            {
                if (item.SlotNumber != slotNumber)
                {
                    item.IsDisabled = true;
                }
            }

            if (slotNumber == 1)
            {
                return;
            }

            int count = collection.Count;

            // This runs count times, but after the chosen slot reaches the front the condition is
            // false, so later passes change nothing.
            for (int i = 0; i < count; i++)
            {
                if (collection[0].SlotNumber < slotNumber)
                {
                    collection.Move(0, count - 1);
                }
            }
        }

        /// <summary>
        /// Toggles main or headphone mute for a slot. The event's OriginalSource carries a bool
        /// choosing main (true) or headphone (false), and Source is the channel control.
        /// </summary>
        public ICommand MuteCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    bool mainMuteClick = (bool)((RoutedEventArgs)param).OriginalSource;
                    Channel item = (Channel)((RoutedEventArgs)param).Source;

                    if (mainMuteClick)
                    {
                        int mute = 0;

                        // The new value is the opposite of the model's: 0 sends 1, any other value
                        // sends 0.
                        if (item.Slot.MainOutput.Mute == 0)
                        {
                            mute = 1;
                        }

                        // Offline, the model changes here. Online, only the command is queued, and
                        // the model's mute is set from the mute data in UpdateUI's finally block.
                        if (!IsOnline)
                        {
                            item.Slot.MainOutput.Mute = mute;
                        }
                        // Device slots are zero-based, so slot number 3 is sent as slot 2.
                        Command.Command queueCommand = new Command.Command
                        {
                            Id = CommandType.SetMainMute,
                            Slot = item.Slot.SlotNumber - 1
                        }.ToCommand(mute);
                        BackgroundWriteThread.Instance.Queue(new ThreadingData()
                        {
                            Command = queueCommand,
                            ConAddress = this.Receivers[this.CurrentIndexTab].Address
                        });
                    }
                    else
                    {
                        int mute = 0;

                        if (item.Slot.Headphone.Mute == 0)
                        {
                            mute = 1;
                        }
                        if (!IsOnline)
                        {
                            item.Slot.Headphone.Mute = mute;
                        }

                        Command.Command queueCommand = new Command.Command
                        {
                            Id = CommandType.HpMute,
                            Slot = item.Slot.SlotNumber - 1
                        }.ToCommand(mute);

                        BackgroundWriteThread.Instance.Queue(new ThreadingData()
                        {
                            Command = queueCommand,
                            ConAddress = this.Receivers[this.CurrentIndexTab].Address
                        });
                    }
                });
            }
        }

        public ICommand EventGetSyncCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                });
            }
        }

        /// <summary>
        /// Sends GetSync directly to the current receiver and converts the reply to a sync model.
        /// </summary>
        private async void SendGetStatusCommand()
        {
            CancellationTokenSource cts = new CancellationTokenSource();

            string ConAddress = Receivers[this._currentIndexTab].Address;
            TimeSpan timeout = Receivers[this._currentIndexTab].ConType == ConnectionType.Com
                                                   ? TimeSpan.FromSeconds(2)
                                                   : TimeSpan.FromSeconds(10);

            Command.Command cmdGetSync = await ThreadingUtils.ExecuteAsync(
                                             new Command.Command { Id = CommandType.GetSync, Device = Receivers[this._currentIndexTab].Id},
                                             ConAddress,
                                             this.Context.ConnectionType,
                                             timeout,
                                             cts);

            var t = (TxSyncModel)cmdGetSync.ToModel();
        }

        /// <summary>
        /// Marks the slot behind the event's channel control as being dragged, indexed by slot
        /// number minus one.
        /// </summary>
        public ICommand AudioLockCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    Channel item = (Channel)((RoutedEventArgs)p).Source;
                    this._onDrag[item.Slot.SlotNumber - 1] = true;
                });
            }
        }

        public ICommand UpdateGUINoAlertCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    Channel item = (Channel)((RoutedEventArgs)p).Source;
                    // The receiver is the one whose slots contain this exact slot object. Single
                    // throws if none or more than one does.
                    Receiver receiver = Receivers.Single(r => r.Slots.Contains(item.Slot));
                    receiver.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                });
            }
        }

        /// <summary>
        /// Sends a level change from a channel control. Main output goes through the write queue.
        /// Headphone level is written straight to the connection after 20 ms, and is also queued
        /// when byte 5 of the frame is 0 or 100.
        /// </summary>
        public ICommand ValueChangedCommand
        {
            get
            {
                return new RelayCommand(async param =>
                {
                    // OriginalSource carries the main/headphone choice and Source the channel
                    // control, as in MuteCommand.
                    bool isMainOutput = (bool)((RoutedEventArgs)param).OriginalSource;
                    Channel item = (Channel)((RoutedEventArgs)param).Source;

                    if (isMainOutput)
                    {
                        Command.Command queueCommand = new Command.Command
                        {
                            Id = CommandType.SetMainVolume,
                            Slot = item.Slot.SlotNumber - 1
                        }.ToCommand(item.Slot.MainOutput.Level);
                        BackgroundWriteThread.Instance.Queue(new ThreadingData()
                        {
                            Command = queueCommand,
                            ConAddress = this.Receivers[this.CurrentIndexTab].Address
                        });
                        // The model slot at position SlotNumber-1 gets the new level. This assumes
                        // the slots are in slot-number order at that moment.
                        this.Receivers[this.CurrentIndexTab].Slots[(item.Slot.SlotNumber - 1)].MainOutput.Level = item.Slot.MainOutput.Level;
                    }
                    else
                    {
                        // Build(-1) turns the command into raw bytes, so it can be written
                        // directly rather than queued.
                        byte[] setHPCmd = new Command.Command
                        {
                            Id = CommandType.SetHpVolume,
                            Slot = item.Slot.SlotNumber - 1
                        }.ToCommand(item.Slot.Headphone.Level).Build(-1);

                        // If the address has no connection, only an error is logged, but the model
                        // level below is still updated.
                        var conn = ConnectionManager.Instance.Get(this.Receivers[this.CurrentIndexTab].Address);

                        if (conn != null)
                        {
                            logger.Info($"Write {CommandType.SetHpVolume} to {Receivers[this.CurrentIndexTab].Address}");
                            await Task.Delay(20);
                            Console.WriteLine(DateTime.Now.Millisecond.ToString()+"::"+ setHPCmd[5].ToString());
                            conn.Write(setHPCmd, false);
                            // When byte index 5 of the frame is 0 or 100, the same command also
                            // goes through the write queue after the direct write.
                            if(setHPCmd[5] == 0|| setHPCmd[5] == 100)
                            {
                                BackgroundWriteThread.Instance.Queue(this.Receivers[this.CurrentIndexTab].Address, new Command.Command
                                {
                                    Id = CommandType.SetHpVolume,
                                    Slot = item.Slot.SlotNumber - 1
                                }.ToCommand(item.Slot.Headphone.Level));
                            }
                        }
                        else
                        {
                            logger.Error("Connection: '" + Receivers[this.CurrentIndexTab].Address + "' does not exist");
                        }

                        this.Receivers[this.CurrentIndexTab].Slots[(item.Slot.SlotNumber - 1)].Headphone.Level = item.Slot.Headphone.Level;
                    }
                });
            }
        }

        /// <summary>
        /// Kept across openings of the RF scan dialog, so a second opening can restore the previous
        /// scan.
        /// </summary>
        private RFScanVM _rfScanVm;

        public ICommand ClickRF
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (Utilities.Help.CheckWindowExistence<RFScanView>()) return;

                    var rfScanView = new RFScanView { Owner = this._currentWindow };

                    // After the first opening, a fresh view model is built and filled from the
                    // saved fields. Channel indexes _from and _to are looked up in the active
                    // channel list.
                    if (this._rfScanVm != null)
                    {
                        this._rfScanVm = new RFScanVM(this.Receivers[this.CurrentIndexTab], this.IsOnline)
                        {
                            _toChannelRange = ChannelFrequencyTable.ActiveChannel
                        };
                        this._rfScanVm.ToChannel = this._rfScanVm._toChannelRange[this._to];
                        this._rfScanVm.FromChannel = this._rfScanVm._toChannelRange[this._from];
                        this._rfScanVm.SelectedChannel = (RFDataModel) this._selectedChannel;
                        this._rfScanVm.ScanSlot = (int) this._scanSlot;
                        this._rfScanVm.RFChannelData = (ObservableCollection<RFDataModel>) this._rFChannelData;
                        this._rfScanVm.RecallText = (string) this._recallText;
                        this._rfScanVm.OverloadChannels = (SortedSet<int>) this._overloadChannels;
                    }
                    else
                    {
                        this._rfScanVm = new RFScanVM(this.Receivers[this.CurrentIndexTab], this.IsOnline);
                    }

                    rfScanView.DataContext = _rfScanVm;

                    // Saves the scan state when the dialog closes, so the next ClickRF can restore
                    // it.
                    rfScanView.Closing += (s, e) =>
                    {
                        this._from = this._rfScanVm._from;
                        this._to = this._rfScanVm._to;
                        this._selectedChannel = this._rfScanVm.SelectedChannel;
                        this._scanSlot = this._rfScanVm.ScanSlot;
                        this._rFChannelData = this._rfScanVm.RFChannelData;
                        this._recallText = this._rfScanVm.RecallText;
                        this._overloadChannels = this._rfScanVm.OverloadChannels;
                    };

                    rfScanView.ShowDialog();
                });
            }
        }

        #endregion Properties

        #region Help for quick start

        /// <summary>
        /// Opens the public website in the default browser through the shell.
        /// </summary>
        private void VisitToLorneDexWebsiteClickFunction()
        {
            Process.Start(new ProcessStartInfo("http://www.lornedex.example/") { UseShellExecute = true });
        }

        private void SerialControlProtocolClickFunction()
        {
            showDocument("LorneDex_WS800_Wireless_Microphone_System_Serial_Protocol_Definition_Guide.pdf");
        }

        private void PresetsClickFunction()
        {
            Utilities.Help.ShowHelp(this._currentWindow, "HELP_WITH_PRESET_UPPER", "HELP_WITH_PRESET");
        }

        private void StandbyModeClickFunction()
        {
            HelpStanbyMode helpStanbyMode = new HelpStanbyMode();
            helpStanbyMode.ShowDialog();
        }

        private void SettingChannelParamettersClickFunction()
        {
            showDocument("LorneDexSettingChannelParameters.pdf");
        }

        private void AntennaPlacementGuideClickFunction()
        {
            showDocument("LorneDex_WS800_Wireless_Microphone_System_Antenna_Design_Guide.pdf");
        }

        private void QuickStattGuideClickFunction()
        {
            showDocument("LorneDex_WS800_Wireless_Microphone_System_Quick_Start_Guide.pdf");
        }

        /// <summary>
        /// Builds the path to a file in the Resources folder next to the running assembly.
        /// UseShellExecute lets the shell open the PDF with its associated program.
        /// </summary>
        private void showDocument(string name)
        {
            Process.Start(new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\" + name) { UseShellExecute = true });
        }

        #endregion Help for quick start

        /// <summary>
        /// Opens the channel frequency assignment dialog for the current receiver.
        /// </summary>
        public ICommand ChannelFrequencyAssignmentCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    ChannelFrequencyAssignment channelFrequencyAssignment = new ChannelFrequencyAssignment()
                    {
                        DataContext = new ChannelFrequencyAssignmentVM(this.Receivers[this._currentIndexTab]),
                        Owner = this._currentWindow,
                    };

                    channelFrequencyAssignment.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Splits comma-separated text into a list after trimming only the outer spaces. For
        /// example, "a, b" gives "a" and " b"; an empty string gives an empty list.
        /// </summary>
        private List<string> AddEmailSetupToList(string str)
        {
            List<string> listString = new List<string>();
            if (str != "")
            {
                str = str.Trim();
                listString = new List<string>(str.Split(','));
            }
            return listString;
        }

        /// <summary>
        /// Writes a fresh settings file of 24 lines: six empty lines, then 17 "False" lines, then
        /// "1".
        /// </summary>
        private void WriteInitAlerSetupData(string filePathName)
        {
            var initContents = new List<string>
            {
                "",
                "",
                "",
                "",
                "",
                "",
                "False"
            };

            for (int i = 0; i < 16; i++)
            {
                initContents.Add("False");
            }

            initContents.Add("1");

            WriteSettingFile(filePathName, initContents);
        }

        private void WriteSettingFile(string filePath, List<string> data)
        {
            System.IO.File.WriteAllLines(filePath, data);
        }

        /// <summary>
        /// Sets I2S mode on the slot numbered Slot2 and on the slot numbered one below it. For
        /// example, Slot2 = 4 changes slots 3 and 4. The loop stops at Slot2, so a lower slot
        /// placed after it is not reached.
        /// </summary>
        private object OnUpdateRedundancy(RedundancyModel redundancyModel)
        {
            foreach (Slot.Slot item in Receivers[this.CurrentIndexTab].Slots)
            {
                if (item.SlotNumber + 1 == redundancyModel.Slot2)
                {
                    item.I2SMode = redundancyModel.Value;
                }

                if (item.SlotNumber == redundancyModel.Slot2)
                {
                    item.I2SMode = redundancyModel.Value;
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens the band shift dialog unless the RF scan, channel editor or frequency assignment
        /// window is open.
        /// </summary>
        public ICommand BandShift
        {
            get
            {
                return new RelayCommand((p) =>
                {
                    if (Utilities.Help.CheckWindowExistence<RFScanView>() || Utilities.Help.CheckWindowExistence<View.EditChannel.EditChannel>()
                        || Utilities.Help.CheckWindowExistence<ChannelFrequencyAssignment>())
                    {
                        return;
                    }

                    var bandShiftViewModel = new BandShiftVM(Receivers[this.CurrentIndexTab]);

                    var bandShiftView = new BandShiftView()
                    {
                        DataContext = bandShiftViewModel,
                        Owner = this._currentWindow
                    };
                    p = bandShiftView.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Returns the dialog result, or false when the file could not be written. Callers treat
        /// anything but true as a cancel. Small-mode receivers get a different default file name
        /// and the Renlato format.
        /// </summary>
        private bool? SavePresetToDisk()
        {
            // The default file name depends on receiver mode; the extension and filter are the
            // same for both modes.
            var dialog = new SaveFileDialog { FileName = "ws800" };

            if (this.Receivers[this._currentIndexTab].Mode == ReceiverMode.Renlato)
            {
                dialog.FileName = "dialog20";
            }

            dialog.DefaultExt = ".ssf";
            dialog.Filter = "System Settings files (*.ssf)|*.ssf|All files (*.*)|*.*";
            dialog.RestoreDirectory = true;

            // ShowDialog returns true only when the user confirms a file name, and only then is
            // the file written.
            var result = dialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    if (this.Receivers[this._currentIndexTab].Mode == ReceiverMode.Renlato)
                    {
                        this.SavePresetForRenlato(dialog.FileName);
                    }
                    else
                    {
                        this.SavePresetForWS800(dialog.FileName);
                    }
                }
                catch (Exception ex)
                {
                    // The file was not written, so the caller keeps the unsaved changes.
                    logger.Error(ex);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Renlato format: a timestamp, a header, then per-slot fields in the order written, then
        /// OLED dim time and mode, then each GPIO pin's Enabled value. The line order is the file
        /// format.
        /// </summary>
        private void SavePresetForRenlato(string fileName)
        {
            // Both the line order and the number of lines per slot define the file.
            List<string> contentFile = new List<string>()
            {
                DateTime.Now.ToString(),
                "LorneDex Renlato System File " + Utilities.Module.AppVersion,
            };

            foreach (var slot in this.Receivers[this._currentIndexTab].Slots)
            {
                contentFile.Add(slot.Name);
                contentFile.Add(slot.RfChannel.ChannelNumber.ToString());

                // For slots that are not off, changed transmitter settings are set back to their
                // stored old values, both in the model and in the file.
                if(slot.TxStatus != TxStatus.Off)
                {

                    if (slot.LowCut != slot.OldLowCut)
                    {
                        slot.LowCut = slot.OldLowCut;
                    }

                    if (slot.ButtonMode != slot.OldTXButtonMode)
                    {
                        slot.ButtonMode = slot.OldTXButtonMode;
                    }

                    if (slot.PowerSwitchMode != slot.OldPowerSwitchMode)
                    {
                        slot.PowerSwitchMode = slot.OldPowerSwitchMode;
                    }

                    if (slot.TxLock != slot.OldTxLock)
                    {
                        slot.TxLock = slot.OldTxLock;
                    }

                    if (slot.TxRfPower != slot.OldTxRFPower)
                    {
                        slot.TxRfPower = slot.OldTxRFPower;
                    }

                    if (slot.StandbyMode != slot.OldRFStandbyMode)
                    {
                        slot.StandbyMode = slot.OldRFStandbyMode;
                    }
                }

                contentFile.Add(slot.TxPreampGain.ToString());
                contentFile.Add(slot.LowCut.ToString());
                contentFile.Add(slot.ButtonMode.ToString());

                contentFile.Add(slot.Headphone.Level.ToString());
                contentFile.Add(slot.MainOutput.Level.ToString());

                contentFile.Add(slot.MuteMode.ToString());
                contentFile.Add(slot.PowerSwitchMode.ToString());
                contentFile.Add(slot.TxLock.ToString());
                contentFile.Add(slot.TxRfPower.ToString());
                contentFile.Add(slot.StandbyMode.ToString());

                contentFile.Add(slot.Headphone.Mute.ToString());
                contentFile.Add(slot.MainOutput.Mute.ToString());

                contentFile.Add(slot.TxType.ToString());
            }

            contentFile.Add(this.Receivers[this._currentIndexTab].OLEDTimeout.DimAfter.ToString());
            contentFile.Add(this.Receivers[this._currentIndexTab].OLEDTimeout.OledMode.ToString());

            // When GPIO is null, the lifted comparison with a null count is false, so no pin lines
            // are written.
            for (int i = 0; i < this.Receivers[this._currentIndexTab].GPIO?.Pins.Count; i++)
            {
                contentFile.Add(this.Receivers[this._currentIndexTab].GPIO.Pins[i].Enabled.ToString());
            }

            try
            {
                System.IO.File.WriteAllLines(fileName, contentFile);
                View.Help.MessageDialog.ShowInfo("NOTIFICATION", Utilities.Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", fileName), _currentWindow);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Rethrown so SavePresetToDisk can report false and callers keep the unsaved
                // state.
                throw;
            }
        }

        /// <summary>
        /// Writes the file format used by other modes: a time stamp and header, nine values per
        /// slot, then per-slot mute and type values, GPIO pin settings, an RS232 flag and one OLED
        /// value.
        /// </summary>
        private void SavePresetForWS800(string fileName)
        {
            // The using block closes the file before the confirmation dialog. Any exception leaves
            // the method and is caught by SavePresetToDisk.
            using (StreamWriter outputFile = new StreamWriter(fileName))
            {
                outputFile.WriteLine(DateTime.Now);
                outputFile.WriteLine("LorneDex System File " + Utilities.Module.AppVersion);

                foreach (var slot in Receivers[this._currentIndexTab].Slots)
                {
                    outputFile.WriteLine(slot.Name);
                    outputFile.WriteLine(slot.RfChannel.ChannelNumber);

                    // Gain and pad are set back to their old values for every slot. The other
                    // transmitter settings below are set back only when the transmitter is not
                    // off.
                    if (slot.TxPreampGain != slot.OldTxPreampGain)
                    {
                        slot.TxPreampGain = slot.OldTxPreampGain;
                    }

                    int txPreampGain = slot.TxPreampGain;

                    if (slot.Pad != slot.OldPad)
                    {
                        slot.Pad = slot.OldPad;
                    }

                    if (slot.Pad == AudioPad.On)
                    {
                        // With the pad on, gain is stored negated, and a gain of 0 is stored as
                        // -20. For example, 12 becomes -12.
                        txPreampGain = slot.TxPreampGain == 0 ? -20 : 0 - slot.TxPreampGain;
                    }

                    outputFile.WriteLine(txPreampGain);

                    if (slot.TxStatus != TxStatus.Off)
                    {
                        if (slot.LowCut != slot.OldLowCut)
                        {
                            slot.LowCut = slot.OldLowCut;
                        }

                        if (slot.ButtonMode != slot.OldTXButtonMode)
                        {
                            slot.ButtonMode = slot.OldTXButtonMode;
                        }

                        if (slot.PowerSwitchMode != slot.OldPowerSwitchMode)
                        {
                            slot.PowerSwitchMode = slot.OldPowerSwitchMode;
                        }

                        if (slot.TxLock != slot.OldTxLock)
                        {
                            slot.TxLock = slot.OldTxLock;
                        }

                        if (slot.TxRfPower != slot.OldTxRFPower)
                        {
                            slot.TxRfPower = slot.OldTxRFPower;
                        }

                        if (slot.StandbyMode != slot.OldRFStandbyMode)
                        {
                            slot.StandbyMode = slot.OldRFStandbyMode;
                        }
                    }

                    outputFile.WriteLine((int)slot.LowCut);
                    outputFile.WriteLine((int)slot.ButtonMode);
                    // Levels are stored offset by 100. For example, a level of -30 is written as
                    // 70.
                    outputFile.WriteLine((100 + slot.Headphone.Level).ToString());
                    outputFile.WriteLine((100 + slot.MainOutput.Level).ToString());
                    outputFile.WriteLine((int)slot.MuteMode);
                    outputFile.WriteLine((int)slot.PowerSwitchMode);
                    outputFile.WriteLine((int)slot.TxLock);
                    outputFile.WriteLine((int)slot.TxRfPower);
                    outputFile.WriteLine((int)slot.StandbyMode);
                }

                // The second pass writes, for each slot, main mute and headphone mute as True or
                // False, then the transmitter type.
                foreach (var slot in Receivers[this._currentIndexTab].Slots)
                {
                    outputFile.WriteLine(slot.MainOutput.Mute == 1 ? "True" : "False");
                    outputFile.WriteLine(slot.Headphone.Mute == 1 ? "True" : "False");
                    outputFile.WriteLine((int) slot.TxType);
                }

                foreach (var pin in Receivers[this._currentIndexTab].GPIO.Pins)
                {
                    outputFile.WriteLine((int) pin.PinConfig);
                }

                // The RS232 flag is stored as 1 or 0.
                outputFile.WriteLine(Receivers[this._currentIndexTab].GPIO.IsRS232 ? 1 : 0);

                // OLED mode and dim time share one value: the dim time plus 0, 64 or 128 by mode.
                // For example, a dim time of 5 with BrightAtSyncing is written as 69.
                if (Receivers[this._currentIndexTab].OLEDTimeout.OledMode == OLEDModeEnum.BrightIfAnyTxOnline)
                {
                    outputFile.WriteLine(Receivers[this._currentIndexTab].OLEDTimeout.DimAfter);
                }else if (Receivers[this._currentIndexTab].OLEDTimeout.OledMode == OLEDModeEnum.BrightAtSyncing)
                {
                    outputFile.WriteLine(Receivers[this._currentIndexTab].OLEDTimeout.DimAfter + 64);
                }
                else
                {
                    outputFile.WriteLine(Receivers[this._currentIndexTab].OLEDTimeout.DimAfter + 128);
                }
            }

            View.Help.MessageDialog.Show("NOTIFICATION", Utilities.Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", fileName),
                MessageBoxButton.OK, MessageBoxImage.Information, this._currentWindow);
        }

        #region Factory

        /// <summary>
        /// Only sets FactoryVisible, which views can bind to.
        /// </summary>
        public ICommand Factory
        {
            get
            {
                return new RelayCommand(_ =>
                {
                    this.FactoryVisible = true;
                });
            }
        }

        /// <summary>
        /// Opens the TX hub firmware dialog without any port search.
        /// </summary>
        public ICommand UpdateFirmwareTXHub
        {
            get
            {
                return new RelayCommand((e) =>
                {
                    UpgradeTXHub updateFirmwareDialog = new UpgradeTXHub
                    {
                        Owner = this._currentWindow
                    };

                    var upgradeTXHubViewModel = new UpgradeTXHubVM(updateFirmwareDialog);
                    updateFirmwareDialog.DataContext = upgradeTXHubViewModel;
                    e = updateFirmwareDialog.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Finds a transmitter port, reads its info to learn whether its image is compressed, then
        /// opens the flash update dialog with that flag.
        /// </summary>
        public ICommand UpdateFirmwareTXFPGA
        {
            get
            {
                return new RelayCommand(async _ =>
                {
                    // A null port ends quietly.
                    var txPort = Utilities.Help.FindTransmitter(this._currentWindow);

                    if (txPort == null)
                    {
                        return;
                    }

                    // Same port conventions as the receiver updates: null ends quietly, while an
                    // empty string or "Renlato" means no transmitter was found.
                    if (txPort == "" || txPort == "Renlato")
                    {
                        _ = View.Help.MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_NOT_FOUND", this._currentWindow);
                        return;
                    }
                    Model.Command.Command infoCmd = new Model.Command.Command
                    {
                        Id = TXCommandType.ReadAll
                    };

                    bool isDatarom;
                    try
                    {
                        // The info read uses a serial connection with a 100 second timeout. A
                        // connection failure shows an error and stops before any dialog opens.
                        isDatarom = ((TxInfoModel)(await ThreadingUtils.ExecuteAsyncTX(infoCmd, txPort, TimeSpan.FromSeconds(100), null,
                            ConnectionType.Com))?.ToModel()).Compressed;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        _ = View.Help.MessageDialog.ShowError("COMMON_ERROR", Utilities.Help.GetUIString("UPDATE_TX_ERROR_CONNECTION", ex.Message), this._currentWindow);
                        return;
                    }

                    // The port is stored in a static property of UpdateTXVM for the update dialogs
                    // to read.
                    UpdateTXVM.TXPort = txPort;

                    UpgradeTXFlash updateFirmwareDialog = new UpgradeTXFlash
                    {
                        Owner = this._currentWindow
                    };
                    updateFirmwareDialog.DataContext = new UpgradeTXFlashVM(updateFirmwareDialog, isDatarom);
                    _ = updateFirmwareDialog.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Same port search and checks as the FPGA update, then opens the EEPROM update dialog
        /// without reading transmitter info.
        /// </summary>
        public ICommand UpdateFirmwareTXEE
        {
            get
            {
                return new RelayCommand((e) =>
                {
                    var txPort = Utilities.Help.FindTransmitter(this._currentWindow);

                    if (txPort == null)
                    {
                        return;
                    }

                    if (txPort == "" || txPort == "Renlato")
                    {
                        e = View.Help.MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_NOT_FOUND", this._currentWindow);
                        return;
                    }

                    UpdateTXVM.TXPort = txPort;

                    UpgradeTXEE updateFirmwareDialog = new UpgradeTXEE
                    {
                        Owner = this._currentWindow
                    };
                    var vm = new UpgradeTXEEVM(updateFirmwareDialog);
                    updateFirmwareDialog.DataContext = vm;
                    e = updateFirmwareDialog.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Pauses the write and sync threads while it searches for a receiver and updates card FPGA
        /// firmware. The read thread is left running. The finally block restarts both paused
        /// threads even on early return.
        /// </summary>
        public ICommand UpdateFirmwareCardFPGA
        {
            get
            {
                return new RelayCommand(async _ =>
                {
                    try
                    {
                        BackgroundWriteThread.Instance.Stop();
                        SynchronizeThread.Instance.Stop();
                        // The receiver search is given 10000, passed as its second argument.
                        var port = Utilities.Help.FindWS800Receiver(this._currentWindow, 10000);

                        // null means the search ended without a port. An empty string or "Renlato"
                        // is reported as no receiver to update.
                        if (port == null)
                        {
                            return;
                        }

                        if (port == "" || port == "Renlato")
                        {
                            _ = View.Help.MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_RX_NOT_FOUND", this._currentWindow);
                            return;
                        }

                        Model.Command.Command infoCmd = new Model.Command.Command
                        {
                            Id = CommandType.GetInit
                        };

                        // GetInit on the found port decides how many cards are listed. Any
                        // receiver other than WS880 gets four slots.
                        Receiver receiver = (Receiver)(await ThreadingUtils.ExecuteAsync(infoCmd, port,
                            ConnectionType.Com, TimeSpan.FromSeconds(5), new CancellationTokenSource())).ToModel();
                        List<int> listSlot;
                        // FPGA slots are zero-based: 0-3, or 0-7 for WS880.
                        if (receiver.Mode != ReceiverMode.WS880)
                        {
                            listSlot = new List<int>()
                                {
                                    0,
                                    1,
                                    2,
                                    3
                                };
                        }
                        else
                        {
                            listSlot = new List<int>()
                                {
                                    0,
                                    1,
                                    2,
                                    3,
                                    4,
                                    5,
                                    6,
                                    7
                                };
                        }

                        UpgradeRXFlash updateFirmwareDialog = new UpgradeRXFlash
                        {
                            Owner = this._currentWindow
                        };
                        var vm = new UpgradeRXFlashVM(updateFirmwareDialog, listSlot, receiver, port);
                        updateFirmwareDialog.DataContext = vm;
                        _ = updateFirmwareDialog.ShowDialog();
                    }
                    finally
                    {
                        BackgroundWriteThread.Instance.Start();
                        SynchronizeThread.Instance.Start();
                    }
                });
            }
        }

        /// <summary>
        /// Same flow as the FPGA update, but slots are listed 1-based and any exception is
        /// swallowed before the threads restart.
        /// </summary>
        public ICommand UpdateFirmwareCardEEPROM
        {
            get
            {
                return new RelayCommand(async _ =>
                {
                    try
                    {
                        BackgroundWriteThread.Instance.Stop();
                        SynchronizeThread.Instance.Stop();
                        var port = Utilities.Help.FindWS800Receiver(this._currentWindow, 10000);

                        if (port == null)
                        {
                            return;
                        }

                        if (port == "" || port == "Renlato")
                        {
                            _ = View.Help.MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_RX_NOT_FOUND", this._currentWindow);
                            return;
                        }
                        Model.Command.Command infoCmd = new Model.Command.Command
                        {
                            Id = CommandType.GetInit
                        };

                        Receiver receiver = (Receiver)(await ThreadingUtils.ExecuteAsync(infoCmd, port,
                            ConnectionType.Com, TimeSpan.FromSeconds(5), new CancellationTokenSource())).ToModel();
                        List<int> listSlot;
                        // EEPROM slots are one-based: 1-4, or 1-8 for WS880.
                        if (receiver.Mode != ReceiverMode.WS880)
                        {
                            listSlot = new List<int>()
                            {
                                1,
                                2,
                                3,
                                4
                            };
                        }
                        else
                        {
                            listSlot = new List<int>()
                            {
                                1,
                                2,
                                3,
                                4,
                                5,
                                6,
                                7,
                                8
                            };
                        }

                        UpgradeRXEE updateFirmwareDialog = new UpgradeRXEE
                        {
                            Owner = this._currentWindow
                        };
                        var vm = new UpgradeRXEEVM(updateFirmwareDialog, listSlot, receiver, port);
                        updateFirmwareDialog.DataContext = vm;
                        _ = updateFirmwareDialog.ShowDialog();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    finally
                    {
                        BackgroundWriteThread.Instance.Start();
                        SynchronizeThread.Instance.Start();
                    }
                });
            }
        }

        /// <summary>
        /// Pauses the write and sync threads, finds a receiver port and opens the hub update
        /// dialog. The threads restart in finally however the command ends.
        /// </summary>
        public ICommand UpdateFirmwareDRFHub
        {
            get
            {
                return new RelayCommand((e) =>
                {
                    try
                    {
                        BackgroundWriteThread.Instance.Stop();
                        SynchronizeThread.Instance.Stop();

                        var port = Utilities.Help.FindWS800Receiver(this._currentWindow, 10000);

                        if (port == null)
                        {
                            return;
                        }
                        if (port == "" || port == "Renlato")
                        {
                            e = View.Help.MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_RX_NOT_FOUND", this._currentWindow);
                            return;
                        }
                        UpgradeRXHub updateFirmwareDialog = new UpgradeRXHub() { Owner = this._currentWindow };
                        var upgradeRXHubViewModel = new UpgradeRXHubVM(updateFirmwareDialog, port, false);
                        updateFirmwareDialog.DataContext = upgradeRXHubViewModel;
                        e = updateFirmwareDialog.ShowDialog();
                    }
                    finally
                    {
                        BackgroundWriteThread.Instance.Start();
                        SynchronizeThread.Instance.Start();
                    }
                });
            }
        }

        /// <summary>
        /// Same flow as the hub update, opening the MUX update dialog for the found port.
        /// </summary>
        public ICommand UpdateFirmwareDRFMUX
        {
            get
            {
                return new RelayCommand((e) =>
                {
                    try
                    {
                        BackgroundWriteThread.Instance.Stop();
                        SynchronizeThread.Instance.Stop();

                        var port = Utilities.Help.FindWS800Receiver(this._currentWindow, 10000);

                        if (port == null)
                        {
                            return;
                        }
                        if (port == "" || port == "Renlato")
                        {
                            e = View.Help.MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_RX_NOT_FOUND", this._currentWindow);
                            return;
                        }
                        UpgradeRXMux updateFirmwareDialog = new UpgradeRXMux() { Owner = this._currentWindow };
                        var upgradeRXMuxViewModel = new UpgradeRXMuxVM(updateFirmwareDialog, port);
                        updateFirmwareDialog.DataContext = upgradeRXMuxViewModel;
                        e = updateFirmwareDialog.ShowDialog();
                    }
                    finally
                    {
                        BackgroundWriteThread.Instance.Start();
                        SynchronizeThread.Instance.Start();
                    }
                });
            }
        }

        /// <summary>
        /// Opens the diagnostics window for the current receiver. Show is not modal, so the main
        /// window stays usable.
        /// </summary>
        public ICommand Diagnostics
        {
            get
            {
                return new RelayCommand(_ =>
                {

                    Diagnostisc updateFirmwareDialog = new Diagnostisc
                    {
                        Owner = this._currentWindow
                    };

                    DiagnostiscVM viewModel = new DiagnostiscVM(this._currentWindow, this.Receivers[this._currentIndexTab]);
                    updateFirmwareDialog.DataContext = viewModel;
                    updateFirmwareDialog.Show();
                });
            }
        }

        public ICommand ReadChargerLog
        {
            get
            {
                return new RelayCommand(_ =>
                {

                });
            }
        }

        public ICommand ReadTXEE
        {
            get
            {
                return new RelayCommand(_ =>
                {
                });
            }
        }

        /// <summary>
        /// Opens the beta firmware download dialog.
        /// </summary>
        public ICommand GetBetaFW
        {
            get
            {
                return new RelayCommand((e) =>
                {
                    GetBetaFWNew updateFirmwareDialog = new GetBetaFWNew() { Owner = this._currentWindow };
                    var viewModel = new GetBetaFirmwareNewVM(updateFirmwareDialog, false);
                    updateFirmwareDialog.DataContext = viewModel;
                    e = updateFirmwareDialog.ShowDialog();
                });
            }
        }

        public ICommand EnableBatLog
        {
            get
            {
                return new RelayCommand(_ =>
                {

                });
            }
        }

        /// <summary>
        /// Opens the decoder update with all eight slot indexes 0-7 for the current receiver's
        /// address, whatever the receiver mode.
        /// </summary>
        public ICommand UpdateDecoder
        {
            get
            {
                return new RelayCommand((e) =>
                {
                    UpdateFirmwareProgress updateFirmwareDialog = new UpdateFirmwareProgress() { Owner = this._currentWindow };
                    UpdateDecoderVM updateDecoderVM = new UpdateDecoderVM(updateFirmwareDialog, this.Receivers[this._currentIndexTab].Address,
                        new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7 });
                    updateFirmwareDialog.DataContext = updateDecoderVM;
                    e = updateFirmwareDialog.ShowDialog();
                });
            }
        }
        #endregion Factory
    }
}
