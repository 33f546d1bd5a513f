/*
 * Main-window view model for a Renlato-mode receiver system, binding one or two receivers to
 * channel tiles, menus and modal dialogs. Window_Loaded either creates a default offline receiver
 * or connects and reads each device's init, name, presets, status, slot names, redundancy and
 * versions in a fixed order. It then starts the background write, read and synchronize threads,
 * whose progress reports return through UpdateUI. UpdateUI merges each reply into the Receivers
 * collection, raises slot alerts and handles reconnecting. Most commands act on the receiver at
 * CurrentIndexTab, and offline edits set _dirty, which prompts a save before the window closes or
 * returns home.
 */
using LorneDex.WS800.Common.Controls.RenlatoChannel;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Common.Printer;
using LorneDex.WS800.Common.Utilities;
using LorneDex.WS800.CommandVersioning;
using LorneDex.WS800.GUI.Properties;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Alerts;
using LorneDex.WS800.GUI.View.EditChannel;
using LorneDex.WS800.GUI.View.File;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.GUI.View.Presets;
using LorneDex.WS800.GUI.View.RFScan;
using LorneDex.WS800.GUI.View.Settings;
using LorneDex.WS800.GUI.View.UpdateWizard.UpgradeFirmware;
using LorneDex.WS800.GUI.ViewModel.Alerts;
using LorneDex.WS800.GUI.ViewModel.EditChannel;
using LorneDex.WS800.GUI.ViewModel.Factory;
using LorneDex.WS800.GUI.ViewModel.FileMenu;
using LorneDex.WS800.GUI.ViewModel.HelpMenu;
using LorneDex.WS800.GUI.ViewModel.Presets;
using LorneDex.WS800.GUI.ViewModel.RFScan;
using LorneDex.WS800.GUI.ViewModel.Settings;
using LorneDex.WS800.GUI.ViewModel.UpdateWizard.UpgradeFirmware.Dialog20;
using LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato.UpgradeFirmware;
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
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Connection;
using LorneDex.WS800.Repository.Repository.ImportExport;
using LorneDex.WS800.Repository.Repository.OfflineMode;
using LorneDex.WS800.Repository.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using ModelVO = LorneDex.WS800.Model.ModelVO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using MessageBox = System.Windows.MessageBox;

namespace LorneDex.WS800.GUI.ViewModel
{
    using GPIOModel = LorneDex.WS800.Model.GPIO.GPIOModel;
    using GPIOType = LorneDex.WS800.Model.GPIO.GPIOType;
    using Module = LorneDex.WS800.GUI.Utilities.Module;

    /// <summary>
    /// Most members index Receivers with the current tab directly, so they expect at least one
    /// receiver and a tab index within range. The virtual openers, commands and save hooks let a
    /// derived window replace parts of this behaviour. SlotOf also accepts the one-slot channel
    /// tile.
    /// </summary>
    public class RenlatoWindowVM : ViewModelBase
    {
        #region "Member"
        protected static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string AlertSettingFile = "\\ALERTSETTING.set";
        /// <summary>
        /// Written as the second line of every Renlato-mode settings file, followed by the
        /// application version.
        /// </summary>
        public const string RenlatoFileHeader = "LorneDex Renlato System File ";

        /// <summary>
        /// Recreated when the window loads and on every reconnect, and passed to each awaited query
        /// in those sequences. ClickHomeFunction and the load failure path cancel whichever source
        /// is current.
        /// </summary>
        public CancellationTokenSource _cts = null;
        /// <summary>
        /// Set only in the constructor, from the connection type. Offline, MuteCommand changes the
        /// model directly instead of queueing commands, and several commands are disabled.
        /// </summary>
        public bool _isOnline = false;
        

        /// <summary>
        /// Set when settings are loaded from a file or when an edit leaves a slot needing sync.
        /// Cleared by a successful save and by ClickHomeFunction. The save prompt on close or home
        /// appears only when this is set and the window is offline.
        /// </summary>
        public bool _dirty;

        /// <summary>
        /// Localized text that is joined with the receiver's 1-based position in Receivers to form
        /// its ReceiverIndex, as in prefix + "1", prefix + "2".
        /// </summary>
        private readonly string RECEIVER_PREFIX = Utilities.Help.GetUIString("MAIN_RECEIVER");

        public DataContext _context;
        /// <summary>
        /// Index 0 is the receiver at the connection address. When GetRXCount reports 1, index 1 is
        /// the second device, which has Id 1. UpdateUI uses a command's Device value as an index
        /// into this list.
        /// </summary>
        public ObservableCollection<Receiver> Receivers { get; set; }
        public Receiver _activeReceiver { get; set; }
        /// <summary>
        /// One flag per slot, indexed by SlotNumber - 1, so slot numbers 1 to 8 are the only valid
        /// ones. AudioLockCommand sets a flag when a level drag starts. While it is set, status
        /// readings leave that slot's main and headphone levels alone.
        /// </summary>
        protected List<bool> _updateVolumnLocked = new List<bool>(){false,false,false,false,false,false,false,false};
        /// <summary>
        /// Per-slot drag marker. ValueChangedCommand clears it and checks it again one second
        /// later, and releases the lock only if no new drag has set it in the meantime.
        /// </summary>
        private readonly List<bool> _onDrag = new List<bool>(){ false, false, false, false, false, false, false, false };
        /// <summary>
        /// Per-slot countdowns that UpdateUI uses to delay adopting a device level that differs
        /// from the shown level. They start at 0, so the first differing reading after the window
        /// opens is taken at once.
        /// </summary>
        protected List<int> _flashUpdateMainOutputLevel = new List<int>() {0, 0, 0, 0, 0, 0, 0, 0};
        protected List<int> _flashUpdateHeadphoneLevel = new List<int>() {0, 0, 0, 0, 0, 0, 0, 0};
        /// <summary>
        /// Captured in the constructor, so the view model must be built on the UI thread for the
        /// Receivers.Add calls that go through it.
        /// </summary>
        public Dispatcher _dispatcher;
        /// <summary>
        /// Stays true until Window_Loaded finishes, on both the offline and online paths and also
        /// after its failure handling.
        /// </summary>
        public bool _initiating = true;
        public bool _factoryVisible = false;

        /// <summary>
        /// Selects the receiver for almost every command. A value at or past Receivers.Count makes
        /// those commands throw ArgumentOutOfRangeException.
        /// </summary>
        public int _currentIndexTab = 0;

        /// <summary>
        /// Set by Window_Loaded and used as the owner of every dialog. It is null until the window
        /// has loaded.
        /// </summary>
        public Window _currentWindow;

        /// <summary>
        /// Together with the next five fields, keeps the RF scan state between openings of the scan
        /// window. ClickRF fills them when the window closes and restores them when it opens again.
        /// </summary>
        private RFScanVM _rfScanVm;
        private ObservableCollection<RFDataModel> _rFChannelData;
        private int _rfScanSlot;
        private string _recallText;
        private ObservableCollection<RFScanVM.ColorState> _marker;
        private int _fade;
        /// <summary>
        /// Holds 234 after a ReadStatus from device 1 reports that value in body bytes 4 and 5, and
        /// 0 after any other ReadStatus. UpdateUI uses the 234 to refresh that receiver on the next
        /// good reading.
        /// </summary>
        private int _slaveStatus;
        /// <summary>
        /// Result of GetRXCount during loading. A value of 1 means a second receiver was read, and
        /// SendMondo passes that fact on.
        /// </summary>
        private int _rxCount;

        /// <summary>
        /// The constructor writes the field directly, so the initial value raises no change
        /// notification.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                _isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        public DataContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                OnPropertyChanged("Context");
            }
        }

        public bool IsInitiating
        {
            get
            {
                return _initiating;
            }
            set
            {
                _initiating = value;
                OnPropertyChanged("IsInitiating");
            }
        }

        public bool FactoryVisible
        {
            get
            {
                return _factoryVisible;
            }
            set
            {
                _factoryVisible = value;
                OnPropertyChanged("FactoryVisible");
            }
        }

        /// <summary>
        /// Rebuilt by ReloadPresetMenu: the factory list holds the receiver's first preset, while
        /// the load and save lists both hold the rest, differing only in GuiName prefix and IsLoad.
        /// </summary>
        public ObservableCollection<LorneDex.WS800.Model.Preset> FactoryPresets { get; set; }
        public ObservableCollection<LorneDex.WS800.Model.Preset> LoadUserPresets { get; set; }
        public ObservableCollection<LorneDex.WS800.Model.Preset> SaveUserPresets { get; set; }
        #endregion

        #region "Command"

        /// <summary>
        /// The setter only notifies. Re-pointing the sync thread and rebuilding the preset menus
        /// takes the ReceiverChanged command.
        /// </summary>
        public int CurrentIndexTab
        {
            get
            {
                return _currentIndexTab;
            }
            set
            {
                _currentIndexTab = value;
                OnPropertyChanged("CurrentIndexTab");
            }
        }

        /// <summary>
        /// Each command property is assigned once in the constructor. The setters raise no
        /// notification, so bindings see only those first values.
        /// </summary>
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
        /// <summary>
        /// Compares the first RX card's firmware version with 1.5.6 using numeric Version ordering,
        /// so "1.5.10" passes and "1.5.5" does not. A null receiver, an empty card list, a null
        /// version or an unparsable version all throw inside the try and give false. The result
        /// gates redundancy reads, the Redundancy menu and the LED mode in the channel editor.
        /// </summary>
        public static bool CheckLedMode(Receiver receiver) {
            try {
                return Version.Parse(receiver?.RXCards[0]?.FrFirmwareVersion) >= Version.Parse("1.5.6");
            } catch (Exception) {
                return false;
            }
        }

        public ICommand ClickAlerts { get; set; }
        public ICommand ClickGPIO { get; set; }
        public ICommand AboutHelpClick { get; set; }

        #endregion "Command"

        #region "Constructor"
        public RenlatoWindowVM(DataContext dataContext)
        {
            Context = dataContext;
            

            // The shared Module flag is only set to true here. Constructing the view model offline
            // leaves that flag as it was.
            if (dataContext.ConnectionType != ConnectionType.Offline)
            {                
                _isOnline = true;
                Module.IsOnline = true;
            }
            _dispatcher = Dispatcher.CurrentDispatcher;

            Receivers = new ObservableCollection<Receiver>();
            LoadUserPresets = new ObservableCollection<LorneDex.WS800.Model.Preset>();
            SaveUserPresets = new ObservableCollection<LorneDex.WS800.Model.Preset>();
            FactoryPresets = new ObservableCollection<LorneDex.WS800.Model.Preset>();

            ClickHome = new RelayCommand(param => ClickHomeFunction());
            ClickSavePresetToDisk = new RelayCommand(param => ClickSavePresetToDiskFunction());
            ClickLoadPresetFromDisk = new RelayCommand(param => ClickLoadPresetFromDiskFunction());
            ClickSetReceiverName = new RelayCommand(param => ClickSetReceiverNameFunction());
            ClickReceiverOLEDDimming = new RelayCommand(param => ClickReceiverOLEDDimmingFunction());
            ClickPrintCurrentSetting = new RelayCommand(param => ClickPrintCurrentSettingFunction(param));

            // These CanExecute predicates are checked by WPF's command manager, so the phantom
            // power and mix-out dialogs can only open online.
            ClickAntennaPhantomPower = new RelayCommand(param => ClickAntennaPhantomPowerFunction(),
                new System.Predicate<object>(_ => {
                    return IsOnline;
                }));
            ClickMixOutHeadphoneMode = new RelayCommand(param => ClickMixOutHeadphoneModeFunction(),
                new System.Predicate<object>(_ => {
                    return IsOnline;
                }));
            ClickEthernetSetting = new RelayCommand(param => ClickEthernetSettingFunction());

            // ElementAtOrDefault returns null for an out-of-range tab, and CheckLedMode turns that
            // null into false, so the predicate cannot throw while Receivers is still empty.
            ClickRedundancy = new RelayCommand(param => ClickRedundancyFunction(),
                new System.Predicate<object>(_ => {
                    return CheckLedMode(Receivers.ElementAtOrDefault(_currentIndexTab));
                }));
            ClickTourMode = new RelayCommand(param => ClickTourModeFunction());
            ClickAntennaSetup = new RelayCommand(param => ClickAntennaSetupFunction());

            ClickAlerts = new RelayCommand(param => ClickAlertsFunction());
            ClickGPIO = new RelayCommand(param => ClickGPIOFunction());
            AboutHelpClick = new RelayCommand(param => this.AboutHelpClickFunction());

            QuickStattGuideClick = new RelayCommand(param => QuickStattGuideClickFunction());
            AntennaPlacementGuideClick = new RelayCommand(param => AntennaPlacementGuideClickFunction());
            SettingChannelParamettersClick = new RelayCommand(param => SettingChannelParamettersClickFunction());
            StandbyModeClick = new RelayCommand(param => StandbyModeClickFunction());
            PresetsClick = new RelayCommand(param => PresetsClickFunction());
            SerialControlProtocolClick = new RelayCommand(param => SerialControlProtocolClickFunction());
            VisitToLorneDexWebsiteClick = new RelayCommand(param => VisitToLorneDexWebsiteClickFunction());

            ReceiverChanged = new RelayCommand(param => Receiver_Changed());
            WindowLoaded = new RelayCommand(param => Window_Loaded(param as Window));
            WindowClosing = new RelayCommand(param => Window_Closing());
            
            // Every RedundancyModel message sent through the default
            // messenger updates the I2S mode of the selected receiver's slots.
            Messenger.Default.Register<RedundancyModel>(this, action => OnUpdateRedundancy(action));

        }
        /// <summary>
        /// Like the other openers below, this returns early when a window of the checked type is
        /// already open. Otherwise it builds the view and a view model for the current tab's
        /// receiver, makes the main window the owner and blocks in ShowDialog until the dialog
        /// closes.
        /// </summary>
        protected virtual void AboutHelpClickFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Help.About>()) return;
            var window = new View.Help.AboutForRenlato();
            var vm = new AboutRenlatoVM(Receivers[CurrentIndexTab], window);
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
            
        }
        /// <summary>
        /// Offline with unsaved changes, the prompt decides the outcome: Cancel stays on this
        /// window, No discards the changes, and Yes leaves only if SavePresetToDisk returns true.
        /// </summary>
        private void ClickHomeFunction()
        {
            if (!IsOnline && _dirty)
            {
                var mr = LorneDex.WS800.GUI.View.Help.MessageSave.ShowSave("SAVE_SETTINGS_TO_FILE_TITLE", "SAVE_BEFORE", _currentWindow);
                     if (mr == MessageBoxResult.Cancel) return;
                else if (mr == MessageBoxResult.No)
                {
                    // no action
                }
                else if(SavePresetToDisk() != true)
                {
                    return;
                }
            }

            // Clearing the flag before the window closes matters: Close runs the Closing handler
            // attached in Window_Loaded, and a set flag there would prompt a second time.
            _dirty = false;
            // All connections are dropped and any pending load or reconnect sequence is cancelled
            // before the welcome window takes over.
            ConnectionManager.Instance.RemoveAll();
            _cts?.Cancel();
            var selectedLang = Utilities.Help.LoadSetting("lang");
            var welcome = new WelcomeWindow();
            welcome.Show();
            // The saved language is applied to the thread's culture, UI culture and the
            // localization engine. A missing setting would fail at ToString.
            var culture = System.Globalization.CultureInfo.GetCultureInfo(selectedLang.ToString());
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = culture;
            _currentWindow.Close();
        }

        protected virtual void ClickGPIOFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.GPIO.GPIO>()) return;
            var window = new View.GPIO.RenlatoGPIO();
            var vm = new LorneDex.WS800.GUI.ViewModel.GPIO.RenlatoGPIOVM(Receivers[_currentIndexTab], window);
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
            
        }
        protected virtual void ClickAlertsFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Alerts.Alert>()) return;
            // The alert view model raises ClosingRequest when it is done, and the window closes in
            // response. The other dialogs wired through ClosingRequest work the same way.
            var vm = new AlertVM(Receivers[CurrentIndexTab]);
            var window = new View.Alerts.Alert();
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
        }

        private void ClickAntennaSetupFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.AntennaSetup>()) return;
            var vm = new AntennaSetupVM(Receivers[CurrentIndexTab]);
            var window = new View.Settings.AntennaSetup();
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
        }

        protected virtual void ClickTourModeFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.TourMode>()) return;
            var window = new View.Settings.TourMode();
            var vm = new TourModeRenlatoVM(Receivers[CurrentIndexTab], window);
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();

        }

        private void ClickEthernetSettingFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.EthernetSettings>()) return;
            var vm = new EthernetSettingVM(Receivers[CurrentIndexTab]);
            var window = new View.Settings.EthernetSettings();
            vm.ClosingRequest += (sender, e) => window.Close();            
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
        }

        private void ClickMixOutHeadphoneModeFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.MixOutHeadphoneMode>()) return;
            var vm = new MixOutHeadphoneModeVM(Receivers[CurrentIndexTab]);
            var window = new View.Settings.MixOutHeadphoneMode();
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
        }


        /// <summary>
        /// The name logged is the current tab's receiver. The read thread address and the sync
        /// thread receiver are taken from Receivers[0], whose address Window_Loaded also gives to
        /// the second receiver. Only the device ID follows the tab. ReloadPresetMenu then shows the
        /// current tab's presets.
        /// </summary>
        private void Receiver_Changed()
        {
            logger.Info("Receiver changed, Current: " + Receivers[CurrentIndexTab].Name);
            BackgroundReadThread.Instance.ConnectionAddress = Receivers[0].Address;
            RenlatoSynchronizeThread.Instance.CurrentReceiver = Receivers[0];
            RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID = CurrentIndexTab;
            ReloadPresetMenu();
        }

        private void ClickRedundancyFunction() {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.RedundancyRenlato>()) return;
            var vm = new RedundancyRenlatoVM(Receivers[CurrentIndexTab]);
            var window = new View.Settings.RedundancyRenlato();
            // This view model exposes a Close event instead of ClosingRequest.
            vm.Close += (s, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
        }

        private void ClickAntennaPhantomPowerFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.AntenaPhantomPowerView>()) return;
            var vm = new AntenaPhantomPowerVM(Receivers[CurrentIndexTab]);
            var window = new View.Settings.AntenaPhantomPowerView();
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
        }

        protected virtual void ClickPrintCurrentSettingFunction(object window)
        {
            var w = window as RenlatoWindow;

            // The command parameter is expected to be the RenlatoWindow itself. The "hh" specifier
            // uses a 12-hour clock, so the name carries no AM or PM marker.
            Printer.Instance.Print(w, "Dialog20_Preset_" + DateTime.Now.ToString("yyyyMMdd_hhmm"));
        }

        protected virtual void ClickReceiverOLEDDimmingFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.ReceiverOLEDDimming>()) return;
            var vm = new ReceiverOLEDDimmingVM(Receivers[CurrentIndexTab]);
            var window = new View.Settings.ReceiverOLEDDimming();
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();

        }

        protected virtual void ClickSetReceiverNameFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.Settings.SetReceiverName>()) return;
            // Unlike the other dialogs, this one receives the whole Receivers collection, so every
            // receiver's name can be set.
            var vm = new SetReceiverNameVM(Receivers);
            var window = new View.Settings.SetReceiverName();
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();

        }

        protected virtual void ClickLoadPresetFromDiskFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.File.LoadSettingsFromFile>()) return;
            var window = new View.File.LoadSettingsFromFile();
            var vm = new LoadSettingsFromFileVM(Receivers[CurrentIndexTab]);
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
            // A successful load marks unsaved changes. An already set flag is never cleared here.
            if (!_dirty) _dirty = vm.Loaded;
        }

        protected virtual void ClickSavePresetToDiskFunction()
        {
            if (Utilities.Help.CheckWindowExistence<GUI.View.File.SaveSettingsToFile>()) return;
            var vm = new SaveSettingsToFileVM(Receivers[CurrentIndexTab]);
            var window = new View.File.SaveSettingsToFile();
            vm.ClosingRequest += (sender, e) => window.Close();
            window.DataContext = vm;
            window.Owner = _currentWindow;
            window.ShowDialog();
            // Only a save that reports Saved clears the unsaved-changes flag. Cancelling the
            // dialog leaves it as it was.
            if (vm.Saved) _dirty = false;
        }
        /// <summary>
        /// Reads the XML through ImportUtil and converts the resulting document into a Receiver
        /// model.
        /// </summary>
        private Receiver LoadReceiverFromXmlFile(string fileName)
        {
            var importUtil = new ImportUtil();
            var document = importUtil.ReadXmlFileForReceiver(fileName);
            return importUtil.ConvertToReceiver(document);
        }
        #endregion "Function"

        #region "Public Function"
        /// <summary>
        /// Both background threads report here through the Progress objects created in
        /// Window_Loaded, so the callbacks post to the context captured there. The string
        /// "ConError" in Data starts a reconnect. Any other report is a device reply, handled
        /// according to its command Id.
        /// </summary>
        protected virtual async void UpdateUI(ThreadingData state)
        {
            if (state == null) { logger.Error("ThreadingData null! Skip..."); return; }
            if (state.Data as string == "ConError") {
                try {
                    // Where is lazy, so each loop below filters Receivers again. If no receiver
                    // has the address, First throws and the catch logs it.
                    var receiversNeedToReconnect = Receivers.Where(r => r.Address.Equals(state.ConAddress));
                    // Only a link that is currently LinkOk starts a reconnect. A second ConError
                    // for the same address arrives while the state is LinkReconnect and returns
                    // here, so only one reconnect runs at a time.
                    if (receiversNeedToReconnect.First().SystemStatus.CommLink != CommLink.LinkOk) {
                        return;
                    }

                    foreach (var receiver1 in receiversNeedToReconnect)
                    {
                        receiver1.SystemStatus.CommLink = CommLink.LinkError;
                    }
                    if (_currentWindow != null && state.ConAddress != null) {
                        // The error dialog is modal, so the reconnect below starts only after the
                        // user dismisses it.
                        View.Help.MessageDialog.ShowError("CONNECTION_ERROR", Utilities.Help.GetUIString("CONNECTION_ERROR_INFO", state.ConAddress), _currentWindow);
                    }
                    // The new source replaces the field, so ClickHomeFunction cancels the
                    // reconnect rather than the earlier load.
                    _cts = new CancellationTokenSource();
                    foreach (var receiver3 in receiversNeedToReconnect) {
                        receiver3.SystemStatus.CommLink = CommLink.LinkReconnect;
                    }
                    // Reconnecting is true while the old connection is removed and the new one is
                    // awaited. It is cleared just before the read thread starts again.
                    BackgroundReadThread.Instance.Reconnecting = true;
                    ConnectionManager.Instance.Remove(state.ConAddress);
                    var con = await ThreadingUtils.Reconnect(state.ConAddress, this.Context.ConnectionType, ReceiverMode.Renlato, _cts);
                    // The new connection gets the same disconnect handler as in Window_Loaded: it
                    // stops the three threads and reports ConError back to this method, which
                    // starts the cycle again.
                    con.OnDisconnect += (s, e) =>
                    {
                        var t = new ThreadingData
                        {
                            Command = new Command(),
                            ConAddress = e,
                            Data = "ConError"
                        };
                        RenlatoSynchronizeThread.Instance.Stop();
                        BackgroundWriteThread.Instance.Stop();
                        BackgroundReadThread.Instance.Stop();
                        BackgroundReadThread.Instance.ProgressReporter?.Report(t);
                    };
                    con?.SetConnectable(true);
                    // Restart order is write thread, then read thread after Reconnecting is
                    // cleared, then sync thread, and only after that are the links marked LinkOk.
                    BackgroundWriteThread.Instance.Start();
                    BackgroundReadThread.Instance.Reconnecting = false;
                    BackgroundReadThread.Instance.Start();
                    
                    RenlatoSynchronizeThread.Instance.Start();
                    foreach (var receiver3 in receiversNeedToReconnect) {
                        receiver3.SystemStatus.CommLink = CommLink.LinkOk;
                    }
                    
                    // Blocks the calling thread for one second after the reconnect finishes.
                    Thread.Sleep(1000);
                } catch (Exception e) {
                    logger.Error(e);
                }
            }
            else {
                Receiver resultReceiver = null;
                try {


                    // Device 221 selects the current tab. Any other value is used as the index
                    // into Receivers, where 0 is the first device and 1 the second. An index past
                    // the end throws and the catch below logs it.
                    resultReceiver = state.Command.Device == 221 ? Receivers[_currentIndexTab] : Receivers[state.Command.Device];
                    var cmd = state.Command;
                    // The model type depends on the command: a Slot list for ReadStatus, a
                    // Receiver for GetInit, a string for names, a Preset list for preset names and
                    // a RedundancySetting for redundancy. Ids are compared through GetValue, so
                    // ids from CommandType and RenlatoCommandType match when their values are
                    // equal.
                    var modelObj = cmd.ToModel();
                    if (cmd.Id.GetValue() == RenlatoCommandType.ReadStatus.GetValue()) {
                        // When device 1 reports 234 in both body bytes 4 and 5, the receiver is
                        // marked LinkError and the slot merge is skipped for this reading.
                        if (CheckIfSlaveDevice(cmd) && IsDeviceDisconected(cmd)) {
                            _slaveStatus = 234;
                            ChangeSytemStatusTo(resultReceiver, CommLink.LinkError);
                            return;
                        }
                        else {
                            ChangeSytemStatusTo(resultReceiver, CommLink.LinkOk);
                            // The first good reading after such a report queues GetInit and both
                            // slot names for that receiver, to refresh values that may have
                            // changed while it was disconnected.
                            if (_slaveStatus == 234) {
                                //refresh state after reconnecting
                                BackgroundWriteThread.Instance.Queue(resultReceiver.Address, new Command { Id = RenlatoCommandType.GetInit });
                                BackgroundWriteThread.Instance.Queue(new ThreadingData
                                {
                                    Command = new Command { Id = RenlatoCommandType.GetNames, Slot = 0 },
                                    ConAddress = resultReceiver.Address
                                });
                                BackgroundWriteThread.Instance.Queue(new ThreadingData
                                {
                                    Command = new Command { Id = RenlatoCommandType.GetNames, Slot = 1 },
                                    ConAddress = resultReceiver.Address
                                });
                            }
                            _slaveStatus = 0;
                        }
                        ((List<Slot>)modelObj).ForEach(s => {
                            Slot slot = null;
                            for (int i = 0; i < resultReceiver.Slots.Count; i++) {
                                if (resultReceiver.Slots[i].SlotNumber == s.SlotNumber)
                                {
                                    slot = resultReceiver.Slots[i].DeepCopy();
                                    break;
                                }
                            }
                            slot.RfChannel = s.RfChannel;
                            slot.ReceiverAddress = resultReceiver.Address;
                            slot.Battery = s.Battery;

                            // A transmitter reported off has all three alert flags marked raised.
                            // They are cleared only when a later reading changes the stored status
                            // to something other than Off.
                            if (s.TxStatus == TxStatus.Off)
                            {
                                slot.IsAlertRFSignalLow = true;
                                slot.IsAlertBatteryRuntimeHours = true;
                                slot.IsAlertBatteryLow = true;
                            }

                            slot.IsBadKey = slot.TxStatus == TxStatus.KeyMismatch;

                            // Alerts are sent only when the stored status changes. A change to Off
                            // sends the TX-off notification and, if the GUI condition is on, shows
                            // the slot alert. A change to any other status clears every alert on
                            // the slot and on the receiver.
                            if (s.TxStatus != slot.TxStatus)
                            {
                                slot.TxStatus = s.TxStatus;
                                if (slot.TxStatus == TxStatus.Off)
                                {
                                    var txMessage = Utilities.Help.GetUIString("ALERT_TX_OFF_ON_SLOT", slot.SlotNumber);
                                    var subject = Utilities.Help.GetUIString("ALERT_EMAIL_TITLE") + txMessage;
                                    AlertManager.Instance.SendTxOffNotification(subject, txMessage);
                                    if (AlertManager.Instance.TXOFFCondition["GUI"])
                                    {
                                        slot.Alert = Utilities.Help.GetUIString("SLOTALERT_TX_OFF");
                                        slot.IsAlert = false;
                                        slot.IsAlert = true;
                                        resultReceiver.SystemStatus.Alert =
                                            Utilities.Help.GetUIString("ALERT_ON_CHANNEL", slot.SlotNumber);
                                    }
                                }
                                else
                                {
                                    slot.IsAlertRFSignalLow = false;
                                    slot.IsAlertBatteryRuntimeHours = false;
                                    slot.IsAlertBatteryLow = false;
                                    slot.IsAlert = false;
                                    slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                    resultReceiver.SystemStatus.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                }

                            }

                            // The RF and battery checks run only for transmitters that are not
                            // off. Their notifications fire on the reading that first raises a
                            // flag. Because the flags persist through the copies, one continuous
                            // dip sends one notification.
                            if (s.TxStatus != TxStatus.Off)
                            {
                                // The weaker of the two antenna signals decides: with A = 200 and
                                // B = 190, the minimum is 190, which is below 195 and counts as
                                // low RF.
                                if (Math.Min(slot.RfChannel.RfSignalA, slot.RfChannel.RfSignalB) < 195)
                                {
                                    if (!slot.IsAlertRFSignalLow)
                                    {
                                        var rfMessage = Utilities.Help.GetUIString("ALERT_LOW_RF_ON_SLOT", slot.SlotNumber);
                                        var subject = Utilities.Help.GetUIString("ALERT_EMAIL_TITLE") + rfMessage;
                                        AlertManager.Instance.SendLowRfNotification(subject, rfMessage);
                                        if (AlertManager.Instance.LowRFCondition["GUI"])
                                        {
                                            slot.Alert = Utilities.Help.GetUIString("SLOTALERT_LOWRF");
                                            resultReceiver.SystemStatus.Alert =
                                                Utilities.Help.GetUIString("ALERT_ON_CHANNEL", slot.SlotNumber);
                                            slot.IsAlert = true;
                                        }
                                    }

                                    slot.IsAlertRFSignalLow = true;
                                }
                                else
                                {
                                    slot.IsAlertRFSignalLow = false;
                                    // Recovery clears the slot alert text only when no other alert
                                    // condition is still raised on a transmitting slot.
                                    if (slot.TxStatus != TxStatus.Off && !slot.IsAlertBatteryLow && !slot.IsAlertBatteryRuntimeHours)
                                    {
                                        slot.IsAlert = false;
                                        slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                        resultReceiver.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                                    }
                                }

                                // A battery level below 10 counts as low. When the GUI condition
                                // is on, the slot alert is shown and a DispatcherTimer clears this
                                // slot object's alert after 20 seconds, then stops itself.
                                if (slot.Battery.Level < 10)
                                {
                                    if (!slot.IsAlertBatteryLow)
                                    {
                                        var batMessage = Utilities.Help.GetUIString("ALERT_LOW_BATTERY_ON_SLOT", slot.SlotNumber);
                                        var subject = Utilities.Help.GetUIString("ALERT_EMAIL_TITLE") + batMessage;
                                        AlertManager.Instance.SendBatteryLowNotification(subject, batMessage);
                                        if (AlertManager.Instance.BatteryLowCondition["GUI"])
                                        {
                                            slot.Alert = Utilities.Help.GetUIString("SLOTALERT_BATTERY_LOW");
                                            resultReceiver.SystemStatus.Alert =
                                                Utilities.Help.GetUIString("ALERT_ON_CHANNEL", slot.SlotNumber);
                                            slot.IsAlert = false;
                                            slot.IsAlert = true;
                                            var dispatcherTimer = new DispatcherTimer();
                                            dispatcherTimer.Tick += (sender, e) =>
                                            {
                                                slot.IsAlert = false;
                                                slot.Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT");
                                                dispatcherTimer.Stop();
                                            };

                                            dispatcherTimer.Interval = new TimeSpan(0, 0, 20);
                                            dispatcherTimer.Start();
                                        }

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
                                        resultReceiver.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                                    }
                                }
                            }

                            // watchDog is one counter shared by every slot and receiver. It
                            // advances once for each reading of an edited slot, and the slot being
                            // read when it reaches 50 has its IsEdited flag cleared. With two
                            // edited slots on one receiver, that is the 25th status reading.
                            if (slot.IsEdited) {
                                watchDog++;
                                if (watchDog == 50) {
                                    slot.IsEdited = false;
                                    watchDog = 0;
                                    slot.RfChannel = s.RfChannel;
                                }
                            }
                            slot.TxPreampGain = s.TxPreampGain;
                            slot.LowCut = s.LowCut;
                            slot.TxRfPower = s.TxRfPower;
                            slot.PowerSwitchMode = s.PowerSwitchMode;
                            slot.ButtonMode = s.ButtonMode;
                            slot.StandbyMode = s.StandbyMode;
                            slot.MuteMode = s.MuteMode;
                            slot.TxType = s.TxType;
                            slot.TxLock = s.TxLock;
                            slot.ChannelMode = s.ChannelMode;
                            slot.AutoScan = s.AutoScan;
                            slot.MainOutput.Mute = s.MainOutput.Mute;
                            slot.Headphone.Mute = s.Headphone.Mute;

                            slot.Ber = s.Ber;
                            // Muted and off transmitters show an audio level of 0, whatever level
                            // the device reports.
                            slot.AudioLevel = (s.TxStatus == TxStatus.Mute || s.TxStatus == TxStatus.Off) ? 0 : s.AudioLevel;
                            // While the user is dragging a level, both levels are left alone. The
                            // countdown lists are indexed by SlotNumber - 1, so the device must
                            // report slot numbers 1 to 8.
                            if (!_updateVolumnLocked[s.SlotNumber - 1])
                            {
                                // A differing device level counts the countdown down and is taken
                                // at 0; while the levels agree the countdown stays at 30.
                                if (slot.MainOutput.Level != s.MainOutput.Level) {
                                    // Example: after the levels agree the count is 30. Each
                                    // differing reading then lowers it by one, so the 31st
                                    // consecutive differing reading adopts the device level. Any
                                    // agreeing reading in between resets the count to 30.
                                    if (_flashUpdateMainOutputLevel[slot.SlotNumber - 1] == 0) {
                                        _flashUpdateMainOutputLevel[slot.SlotNumber - 1] = 0;
                                        slot.MainOutput.Level = s.MainOutput.Level;
                                    }
                                    else {
                                        _flashUpdateMainOutputLevel[slot.SlotNumber - 1]--;
                                    }
                                }
                                else {
                                    _flashUpdateMainOutputLevel[slot.SlotNumber - 1] = 30;
                                }

                                if (slot.Headphone.Level != s.Headphone.Level) {
                                    if (_flashUpdateHeadphoneLevel[slot.SlotNumber - 1] == 0) {
                                        _flashUpdateHeadphoneLevel[slot.SlotNumber - 1] = 0;
                                        slot.Headphone.Level = s.Headphone.Level;
                                    }
                                    else {
                                        _flashUpdateHeadphoneLevel[slot.SlotNumber - 1]--;
                                    }
                                }
                                else {
                                    _flashUpdateHeadphoneLevel[slot.SlotNumber - 1] = 30;
                                }
                            }
                            slot.SlotNumber = s.SlotNumber;
                            slot.IsOnlineMode = true;
                            // Assigning by index raises a replace notification on the
                            // ObservableCollection, so a tile bound to this slot picks up the new
                            // copy.
                            for (int i = 0; i < resultReceiver.Slots.Count; i++)
                            {
                                if (resultReceiver.Slots[i].SlotNumber == s.SlotNumber)
                                {
                                    resultReceiver.Slots[i] = slot;
                                    break;
                                }
                            }
                        });
                    }
                    else if (cmd.Id.GetValue() == RenlatoCommandType.GetInit.GetValue()) {                        
                        // GetInit refreshes the OLED timeout and the output levels. The headphone
                        // level is shared, so slot 0's value is written to every slot (two on a
                        // Dialog20, one on a Dialog10).
                        var init = (Receiver)modelObj;
                        resultReceiver.OLEDTimeout = init.OLEDTimeout;

                        for (var i = 0; i < resultReceiver.Slots.Count; i++) {
                            // The init reply must contain at least as many slots as the stored
                            // receiver. A shorter reply throws and the catch logs it.
                            resultReceiver.Slots[i].MainOutput.Level = init.Slots[i].MainOutput.Level;
                            resultReceiver.Slots[i].Headphone.Level = init.Slots[0].Headphone.Level;
                        }
                    }
                    else if (cmd.Id.GetValue() == RenlatoCommandType.GetRcvrName.GetValue()) {
                        var name = (modelObj as string);
                        // Trim removes padding around the name. A null name throws and the
                        // exception is logged.
                        resultReceiver.Name = name.Trim();
                    }
                    else if (cmd.Id.GetValue() == RenlatoCommandType.GetNames.GetValue()) {
                        // Slot 0 names the first slot, and any other slot value names the second.
                        if (cmd.Slot == 0) {
                            resultReceiver.Slots[0].Name = modelObj as string;
                        }
                        else {
                            resultReceiver.Slots[1].Name = modelObj as string;
                        }
                    }else if (cmd.Id.GetValue() == CommandType.GetPresetNames.GetValue()) {
                        ((List<LorneDex.WS800.Model.Preset>)modelObj).ForEach(s => {
                            // Only presets numbered 0 to 9 are applied, each at the list index
                            // equal to its number. That relies on the receiver's Presets list
                            // being ordered by number.
                            if (s.PresetNumber < 10) {
                                resultReceiver.Presets[s.PresetNumber].Name = s.Name;
                            }
                        });
                        ReloadPresetMenu();
                    }else if (cmd.Id.GetValue() == RenlatoCommandType.GetRedundancy.GetValue()) {
                        // The redundancy flag is stored on the second slot only; LED modes are
                        // stored per slot. A Dialog10 has only the first slot.
                        var red = (modelObj as RedundancySetting);
                        resultReceiver.Slots[0].LEDMode = red.Slot1LEDMode;
                        if (resultReceiver.Slots.Count > 1) {
                            resultReceiver.Slots[1].Redundancy = red.Enabled;
                            resultReceiver.Slots[1].LEDMode = red.Slot2LEDMode;
                        }
                    }

                    
                } catch (Exception e) {

                    logger.Error(e);
                }

            }
        }
        public int watchDog = 0;
        public void ChangeSytemStatusTo(Receiver rx, CommLink link) {
            rx.SystemStatus.CommLink = link;
        }
        /// <summary>
        /// True only when body bytes 4 and 5 both equal 234. A body shorter than six bytes throws.
        /// </summary>
        public bool IsDeviceDisconected(Command command) {
            return command.Body[4] == 234 && command.Body[5] == 234;
        }
        /// <summary>
        /// Device 1 is the Id Window_Loaded gives to the second receiver.
        /// </summary>
        private bool CheckIfSlaveDevice(Command command) { 
            return command.Device == 1;
        }
        private void SyncUpdater(ThreadingData state)
        {
        }


        /// <summary>
        /// The window's first load is expected to run this exactly once. It stores the window,
        /// attaches the save-on-close prompt, builds Receivers and starts the background threads.
        /// Every device query awaits the previous one, so a timeout or error at any step skips the
        /// rest and goes to the catch at the end.
        /// </summary>
        public virtual async void Window_Loaded(Window current)
        {
            IsInitiating = true;
            _currentWindow = current;
            // The handler mirrors ClickHomeFunction: Cancel, or a Yes whose save does not return
            // true, sets e.Cancel and keeps the window open. An exception is logged and the window
            // still closes.
            _currentWindow.Closing += (s, e) =>
            {
                try
                {
                    if (!this.IsOnline && _dirty)
                    {
                        var mr = LorneDex.WS800.GUI.View.Help.MessageSave.ShowSave("SAVE_SETTINGS_TO_FILE_TITLE", "SAVE_BEFORE", _currentWindow);
                             if (mr == MessageBoxResult.Cancel) { e.Cancel = true; return; }
                        else if (mr == MessageBoxResult.No)
                        {
                        }
                        else if (SavePresetToDisk() != true)
                        {
                            e.Cancel = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }

            };

            if (Context.ConnectionType == ConnectionType.Offline) {
                try {
                    // Offline, a default receiver for the mode chosen on the welcome screen is
                    // created locally. A null result adds nothing.
                    var newReceiver = Exporter.CreateDefault(Context.ReceiverModeSelectedOffline);
                    if (newReceiver != null) {
                        var currentReceiverIndex = Receivers.Count;
                        newReceiver.ReceiverIndex = RECEIVER_PREFIX + (currentReceiverIndex + 1);
                        Receivers.Add(newReceiver);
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
                    _cts = new CancellationTokenSource();
                    // Context.Receivers[0] supplies only the address. The receiver object itself
                    // is replaced by the GetInit reply below.
                    var receiver = Context.Receivers[0];
                    var address = receiver.Address;
                    var timeout = TimeSpan.FromSeconds(10);
                    // The connection is registered for the address before the first query is sent
                    // to it.
                    ConnectionManager.Instance.CreateNew(address, Context.ConnectionType, ReceiverMode.Renlato);

                    var result = await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.GetInit }, address,
                        Context.ConnectionType, timeout, _cts);
                    var modelObj = result.ToModel();
                    receiver = modelObj as Receiver;
                    receiver.Address = address;
                    receiver.ConType = Context.ConnectionType;
                    // The receiver is added through the UI dispatcher. Receivers.Count read
                    // afterwards gives its 1-based position for ReceiverIndex.
                    _dispatcher.Invoke(() => Receivers.Add(receiver));
                    receiver.ReceiverIndex = RECEIVER_PREFIX + Receivers.Count;
                    // Renlato mode has two slots. The else branch reads and writes slot 0 only.
                    if (receiver.Mode == ReceiverMode.Renlato)
                    {
                        var receiver1 = receiver;
                        //Get name
                        var nameRs = await ThreadingUtils.ExecuteAsync(
                            new Command { Id = RenlatoCommandType.GetRcvrName }, address, Context.ConnectionType, timeout, _cts);
                        receiver1.Name = (nameRs.ToModel()).ToString();
                        receiver1 = null;
                        // Four default GPIO pins are created locally rather than read from the
                        // device.
                        receiver.GPIO = new GPIOModel
                        {
                            Pins = new List<GPIOType>
                            {
                                new GPIOType(),
                                new GPIOType(),
                                new GPIOType(),
                                new GPIOType()
                            }
                        };
                        // Firmware 1.2.2 or later reads preset names in three requests starting at
                        // slots 0, 4 and 8, and appends them in that order. Older firmware gets a
                        // built-in list of "System Default" as number 0 and "Preset 1" to "Preset
                        // 9", ten presets in all.
                        if (Version.Parse(receiver.RXCards[0].FrFirmwareVersion) >= Version.Parse("1.2.2")) {
                            var result1 = await ThreadingUtils.ExecuteAsync(
                                new Command { Id = RenlatoCommandType.GetPresetNames, Slot = 0 }, address,
                                Context.ConnectionType, timeout, _cts);
                            var result2 = await ThreadingUtils.ExecuteAsync(
                                new Command { Id = RenlatoCommandType.GetPresetNames, Slot = 4 },
                                address, Context.ConnectionType, timeout, _cts);
                            var result3 = await ThreadingUtils.ExecuteAsync(
                                new Command { Id = RenlatoCommandType.GetPresetNames, Slot = 8 },
                                address, Context.ConnectionType, timeout, _cts);

                            var presetFactory1 = (List<LorneDex.WS800.Model.Preset>)result1.ToModel();
                            var presetFactory2 = (List<LorneDex.WS800.Model.Preset>)result2.ToModel();
                            var presetFactory3 = (List<LorneDex.WS800.Model.Preset>)result3.ToModel();
                            receiver.Presets.AddRange(presetFactory1);
                            receiver.Presets.AddRange(presetFactory2);
                            receiver.Presets.AddRange(presetFactory3);
                        }
                        else
                        {    //Manual add system default and Load Preset for older version not support Get Present name
                            receiver.Presets.AddRange(new List<LorneDex.WS800.Model.Preset> { new LorneDex.WS800.Model.Preset { Name = "System Default", PresetNumber = 0 } });
                            for(var i=1;i<10;i++)
                            {
                                receiver.Presets.Add((new LorneDex.WS800.Model.Preset { Name = "Preset " + i, PresetNumber = i }));
                            }
                        }


                        // At this point the current tab is 0 and this receiver is Receivers[0], so
                        // the menus show its presets.
                        ReloadPresetMenu();

                        var statusResult = await ThreadingUtils.ExecuteAsync(new Command {Id = RenlatoCommandType.ReadStatus}, address, Context.ConnectionType, timeout, _cts);
                        var slots = statusResult.ToModel() as List<Slot>;
                        // ReadStatus replaces both slot objects, but the output levels from
                        // GetInit are kept. Slot 0's headphone level is written to both slots. The
                        // status reply must hold at least two slots.
                        var mainVol1 = receiver.Slots[0].MainOutput.Level;
                        var mainVol2 = receiver.Slots[1].MainOutput.Level;
                        var headVol = receiver.Slots[0].Headphone.Level;
                        receiver.Slots[0] = slots[0];
                        receiver.Slots[1] = slots[1];
                        receiver.Slots[0].MainOutput.Level = mainVol1;
                        receiver.Slots[1].MainOutput.Level = mainVol2;
                        receiver.Slots[0].Headphone.Level = headVol;
                        receiver.Slots[1].Headphone.Level = headVol;
                        // The RF reference mode is set for the whole program from slot 0's channel
                        // mode.
                        RenlatoRFReferences.SetMode(slots[0].ChannelMode);

                        var nameResult11 = await ThreadingUtils.ExecuteAsync(new Command {Id = RenlatoCommandType.GetNames,Slot = 0},address, Context.ConnectionType, timeout, _cts);
                        var nameResult12 = await ThreadingUtils.ExecuteAsync(new Command {Id = RenlatoCommandType.GetNames,Slot = 1},address, Context.ConnectionType, timeout, _cts);

                        var name11 = nameResult11.ToModel() as string;
                        var name12 = nameResult12.ToModel() as string;
                        receiver.Slots[0].Name = name11;
                        receiver.Slots[1].Name = name12;


                        //Get Redundancy
                        if (CheckLedMode(receiver))
                        {
                            var redRs = await ThreadingUtils.ExecuteAsync(
                                new Command() { Id = RenlatoCommandType.GetRedundancy, }, address, Context.ConnectionType, timeout, _cts);
                            var red = redRs.ToModel() as RedundancySetting;
                            receiver.Slots[1].Redundancy = red.Enabled;
                            receiver.Slots[0].LEDMode = red.Slot1LEDMode;
                            receiver.Slots[1].LEDMode = red.Slot2LEDMode;
                        }
              
                        // The bootloader read runs only when VersioningHelper accepts both RX card
                        // firmware versions. Master goes to card 0 and Slave to card 1.
                        if (VersioningHelper.IsSupport(RenlatoCommandType.BootloaderVersion, receiver.RXCards[0].FrFirmwareVersion, receiver.RXCards[1].FrFirmwareVersion)) {
                            var rsult = await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.BootloaderVersion }, address, Context.ConnectionType, timeout, _cts);
                            var rs = (BootloaderVersion)rsult.ToModel();
                            receiver.RXCards[0].Bootloader = rs.Master;
                            receiver.RXCards[1].Bootloader = rs.Slave;
                        }

                        if (VersioningHelper.IsSupport(RenlatoCommandType.GetMondoVersion, receiver.RXCards[0].FrFirmwareVersion, receiver.RXCards[1].FrFirmwareVersion))
                        {
                            // The Mondo version is read through CommandExecutor with a 5-second
                            // timeout, and is stored only when the result reports success.
                            var rsMondoFw = await CommandExecutor.Execute(new Command { Id = RenlatoCommandType.GetMondoVersion }, address, Context.ConnectionType, TimeSpan.FromSeconds(5), _cts);
                            if (rsMondoFw.IsSucceed)
                            { 
                                receiver.MondoVersion = (string)rsMondoFw.Command.ToModel();
                            }
                        }


                        if (VersioningHelper.IsSupport(RenlatoCommandType.GetRXCount, receiver.RXCards[0].FrFirmwareVersion, receiver.RXCards[1].FrFirmwareVersion)) {
                            var rsRxCount = await ThreadingUtils.ExecuteAsync(new Command() { Id = RenlatoCommandType.GetRXCount }, address,
                                        Context.ConnectionType, timeout, _cts);
                            // ToModel must return a boxed byte here. Any other type fails the
                            // unboxing cast.
                            _rxCount = (byte)rsRxCount.ToModel();

                            // When the count is 1, a second Receiver is built from a GetInit sent
                            // to device 1. It is added with Id 1 and then filled through the same
                            // sequence of reads used for the first receiver.
                            if (_rxCount == 1) {
                                //query RX1
                                byte deviceIdRx1 = 1;
                                // The sync thread is pointed at device 1 while the second receiver
                                // is read, and is set back to the current tab after both branches
                                // finish.
                                RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID = deviceIdRx1;
                                var rxResult1 = await ThreadingUtils.ExecuteAsync(new Command
                                {
                                    Device = deviceIdRx1,
                                    Id = RenlatoCommandType.GetInit
                                }, address, Context.ConnectionType, timeout, _cts);

                                var receiver2 = rxResult1.ToModel() as Receiver;
                                receiver2.Address = address;
                                receiver2.ConType = Context.ConnectionType;
                                _dispatcher.Invoke(() => Receivers.Add(receiver2));
                                receiver2.Id = deviceIdRx1;
                                receiver2.ReceiverIndex = RECEIVER_PREFIX + Receivers.Count;
                                receiver1 = receiver2;
                                //Get name
                                var nameRs1 = await ThreadingUtils.ExecuteAsync(
                                    new Command {Id = RenlatoCommandType.GetRcvrName}, address,
                                    Context.ConnectionType, timeout, _cts);
                                receiver1.Name = (nameRs1.ToModel()).ToString();
                                receiver1 = null;

                                receiver2.GPIO = new GPIOModel
                                {
                                    Pins = new List<GPIOType>
                                    {
                                        new GPIOType(),
                                        new GPIOType(),
                                        new GPIOType(),
                                        new GPIOType()
                                    }
                                };
                                if (Version.Parse(receiver2.RXCards[0].FrFirmwareVersion) >= Version.Parse("1.2.2")) {
                                    var r1 = await ThreadingUtils.ExecuteAsync(
                                        new Command() { Id = RenlatoCommandType.GetPresetNames, Slot = 0, Device = 1 }, address,
                                        Context.ConnectionType, timeout, _cts);
                                    var r2 = await ThreadingUtils.ExecuteAsync(
                                        new Command() { Id = RenlatoCommandType.GetPresetNames, Slot = 4, Device = 1 },
                                        address, Context.ConnectionType, timeout, _cts);
                                    var r3 = await ThreadingUtils.ExecuteAsync(
                                        new Command() { Id = RenlatoCommandType.GetPresetNames, Slot = 8, Device = 1 },
                                        address, Context.ConnectionType, timeout, _cts);

                                    var presetFactory4 = (List<LorneDex.WS800.Model.Preset>)r1.ToModel();
                                    var presetFactory5 = (List<LorneDex.WS800.Model.Preset>)r2.ToModel();
                                    var presetFactory6 = (List<LorneDex.WS800.Model.Preset>)r3.ToModel();

                                    receiver2.Presets.AddRange(presetFactory4);
                                    receiver2.Presets.AddRange(presetFactory5);
                                    receiver2.Presets.AddRange(presetFactory6);
                                }
                                else
                                {
                                    receiver2.Presets.AddRange(new List<LorneDex.WS800.Model.Preset> { new LorneDex.WS800.Model.Preset { Name = "System Default", PresetNumber = 0 } });
                                    for (var i = 1; i < 10; i++)
                                    {
                                        receiver2.Presets.Add((new LorneDex.WS800.Model.Preset { Name = "Preset " + i, PresetNumber = i }));
                                    }
                                }

                                var statusResult1 = await ThreadingUtils.ExecuteAsync(
                                    new Command { Id = RenlatoCommandType.ReadStatus }, address, Context.ConnectionType,
                                    timeout, _cts);
                                var slots3 = statusResult1.ToModel() as List<Slot>;
                                var mainVol3 = receiver2.Slots[0].MainOutput.Level;
                                var mainVol4 = receiver2.Slots[1].MainOutput.Level;
                                var headVol2 = receiver2.Slots[0].Headphone.Level;
                                receiver2.Slots[0] = slots3[0];
                                receiver2.Slots[1] = slots3[1];
                                receiver2.Slots[0].MainOutput.Level = mainVol3;
                                receiver2.Slots[1].MainOutput.Level = mainVol4;
                                receiver2.Slots[0].Headphone.Level = headVol2;
                                receiver2.Slots[1].Headphone.Level = headVol2;

                                var nameResult21 = await ThreadingUtils.ExecuteAsync(new Command {Id = RenlatoCommandType.GetNames,Slot = 0 },address, Context.ConnectionType, timeout, _cts);
                                var nameResult22 = await ThreadingUtils.ExecuteAsync(new Command {Id = RenlatoCommandType.GetNames,Slot = 1 },address, Context.ConnectionType, timeout, _cts);

                                var name21 = nameResult21.ToModel() as string;
                                var name22 = nameResult22.ToModel() as string;
                                receiver2.Slots[0].Name = name21;
                                receiver2.Slots[1].Name = name22;

                                //Get Redundancy
                                if (CheckLedMode(receiver)) {
                                    var redRs1 = await ThreadingUtils.ExecuteAsync(
                                                        new Command() { Id = RenlatoCommandType.GetRedundancy, }, address, Context.ConnectionType, timeout, _cts);
                                    var red1 = redRs1.ToModel() as RedundancySetting;
                                    receiver2.Slots[1].Redundancy = red1.Enabled;
                                    receiver2.Slots[0].LEDMode = red1.Slot1LEDMode;
                                    receiver2.Slots[1].LEDMode = red1.Slot2LEDMode;
                                }

                                receiver2.SystemStatus = new ReceiverSystemStatus {
                                    Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT"),
                                    CommLink = CommLink.LinkOk,
                                    Connection = ConnectionType.Com
                                };

                                if (VersioningHelper.IsSupport(RenlatoCommandType.BootloaderVersion,
                                    receiver.RXCards[0]?.FrFirmwareVersion, receiver.RXCards[1]?.FrFirmwareVersion)) {
                                    var rsult1 = await ThreadingUtils.ExecuteAsync(
                                        new Command { Id = RenlatoCommandType.BootloaderVersion }, address,
                                        Context.ConnectionType, timeout, _cts);

                                    var rs1 = (BootloaderVersion)rsult1.ToModel();
                                    receiver2.RXCards[0].Bootloader = rs1.Master;
                                    receiver2.RXCards[1].Bootloader = rs1.Slave;
                                }

                                if (VersioningHelper.IsSupport(RenlatoCommandType.GetMondoVersion, receiver2.RXCards[0].FrFirmwareVersion, receiver2.RXCards[1].FrFirmwareVersion)) {
                                    var rsMondoFw1 = await CommandExecutor.Execute(new Command { Id = RenlatoCommandType.GetMondoVersion }, address, Context.ConnectionType, TimeSpan.FromSeconds(5), _cts);
                                    if (rsMondoFw1.IsSucceed) {
                                        receiver2.MondoVersion = (string)rsMondoFw1.Command.ToModel();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This branch also skips the RX count query, so it never adds a second
                        // receiver, and it does not read the Mondo version.
                        var receiver1 = receiver;
                        //Get name
                        var nameRs = await ThreadingUtils.ExecuteAsync(
                            new Command { Id = RenlatoCommandType.GetRcvrName }, address, Context.ConnectionType, timeout, _cts);
                        receiver1.Name = (nameRs.ToModel()).ToString();
                        receiver1 = null;
                        receiver.GPIO = new GPIOModel
                        {
                            Pins = new List<GPIOType>
                            {
                                new GPIOType(),
                                new GPIOType(),
                                new GPIOType(),
                                new GPIOType()
                            }
                        };
                        if (Version.Parse(receiver.RXCards[0].FrFirmwareVersion) >= Version.Parse("1.2.2")) {
                            var result1 = await ThreadingUtils.ExecuteAsync(
                                new Command { Id = RenlatoCommandType.GetPresetNames, Slot = 0 }, address,
                                Context.ConnectionType, timeout, _cts);
                            var result2 = await ThreadingUtils.ExecuteAsync(
                                new Command { Id = RenlatoCommandType.GetPresetNames, Slot = 4 },
                                address, Context.ConnectionType, timeout, _cts);
                            var result3 = await ThreadingUtils.ExecuteAsync(
                                new Command { Id = RenlatoCommandType.GetPresetNames, Slot = 8 },
                                address, Context.ConnectionType, timeout, _cts);

                            var presetFactory1 = (List<LorneDex.WS800.Model.Preset>)result1.ToModel();
                            var presetFactory2 = (List<LorneDex.WS800.Model.Preset>)result2.ToModel();
                            var presetFactory3 = (List<LorneDex.WS800.Model.Preset>)result3.ToModel();
                            receiver.Presets.AddRange(presetFactory1);
                            receiver.Presets.AddRange(presetFactory2);
                            receiver.Presets.AddRange(presetFactory3);
                        }
                        else
                        {
                            receiver.Presets.AddRange(new List<LorneDex.WS800.Model.Preset> { new LorneDex.WS800.Model.Preset { Name = "System Default", PresetNumber = 0 } });
                            for (var i = 1; i < 10; i++)
                            {
                                receiver.Presets.Add((new LorneDex.WS800.Model.Preset { Name = "Preset " + i, PresetNumber = i }));
                            }
                        }

                        ReloadPresetMenu();

                        var statusResult = await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.ReadStatus }, address, Context.ConnectionType, timeout, _cts);
                        var slots = statusResult.ToModel() as List<Slot>;
                        var mainVol = receiver.Slots[0].MainOutput.Level;
                        var headVol = receiver.Slots[0].Headphone.Level;
                        receiver.Slots[0] = slots[0];
                        receiver.Slots[0].MainOutput.Level = mainVol;
                        receiver.Slots[0].Headphone.Level = headVol;
                        RenlatoRFReferences.SetMode(slots[0].ChannelMode);

                        var nameResult = await ThreadingUtils.ExecuteAsync(new Command { Id = RenlatoCommandType.GetNames, Slot = 0 }, address, Context.ConnectionType, timeout, _cts);
                        receiver.Slots[0].Name = nameResult.ToModel() as string;

                        //Get Redundancy
                        if (CheckLedMode(receiver))
                        {
                            var redRs = await ThreadingUtils.ExecuteAsync(
                                new Command() { Id = RenlatoCommandType.GetRedundancy, }, address, Context.ConnectionType, timeout, _cts);
                            var red = redRs.ToModel() as RedundancySetting;
                            receiver.Slots[0].LEDMode = red.Slot1LEDMode;
                        }

                        if (VersioningHelper.IsSupport(RenlatoCommandType.BootloaderVersion,
                            receiver.RXCards[0].FrFirmwareVersion, receiver.RXCards[1].FrFirmwareVersion)) {
                            var rsult1 = await ThreadingUtils.ExecuteAsync(
                                new Command { Id = RenlatoCommandType.BootloaderVersion }, address,
                                Context.ConnectionType, timeout, _cts);

                            var rs1 = (BootloaderVersion)rsult1.ToModel();
                            receiver.RXCards[0].Bootloader = rs1.Master;
                            receiver.RXCards[1].Bootloader = rs1.Slave;
                        }
                    }

                    // The sync thread is set back to the current tab, which is 0 after a fresh
                    // load.
                    RenlatoSynchronizeThread.Instance.CurrentReceiverDeviceID = CurrentIndexTab;
                    receiver.SystemStatus = new ReceiverSystemStatus {
                        Alert = Utilities.Help.GetUIString("SLOTALERT_NOALERT"),
                        CommLink = CommLink.LinkOk,
                        Connection = ConnectionType.Com
                    };
                    // A disconnect stops the sync, write and read threads, then sends ConError
                    // with the address through the read thread's reporter, which leads to the
                    // reconnect path in UpdateUI.
                    ConnectionManager.Instance.Get(address).OnDisconnect += (s, e) => {
                        var t = new ThreadingData {
                            Command = new Command(),
                            ConAddress = e,
                            Data = "ConError"
                        };
                        RenlatoSynchronizeThread.Instance.Stop();
                        BackgroundWriteThread.Instance.Stop();
                        BackgroundReadThread.Instance.Stop();
                        BackgroundReadThread.Instance.ProgressReporter?.Report(t);
                    };

                    BackgroundWriteThread.Instance.Start();
                    BackgroundReadThread.Instance.Start();
                    // Replies from both threads arrive at UpdateUI from here on.
                    BackgroundReadThread.Instance.ProgressReporter = new Progress<ThreadingData>(UpdateUI);
                    BackgroundWriteThread.Instance.ProgressReporter = new Progress<ThreadingData>(UpdateUI);
                    
                    // Receiver_Changed below points the threads at the receivers and builds the
                    // preset menus for the current tab.
                    RenlatoSynchronizeThread.Instance.CurrentReceiver = Receivers?[_currentIndexTab];
                    RenlatoSynchronizeThread.Instance.Start();
                    Receiver_Changed();
                }
                catch (OperationCanceledException) {
                    
                }
                catch (Exception ex) {
                    
                    logger.Error(ex);
                    // Any other failure is logged, reported only if this window is active, and
                    // then everything is stopped, all connections are dropped and the application
                    // restarts.
                    if (_currentWindow.IsActive)
                    {
                        MessageDialog.Show(
                            Utilities.Help.GetUIString("COMMONP_EXCEPTION"),
                            Utilities.Help.GetUIString("DEVICE_CONNECT_ERROR"),
                            MessageBoxButton.OK, MessageBoxImage.Error, _currentWindow, ex.Message);
                    }
                    BackgroundWriteThread.Instance.Stop();
                    BackgroundReadThread.Instance.Stop();
                    RenlatoSynchronizeThread.Instance.Stop();
                    ConnectionManager.Instance.RemoveAll();
                    _cts?.Cancel();
                    Utilities.Help.Restart();
                }

            }
            IsInitiating = false;
        }

        /// <summary>
        /// Called through the WindowClosing command. It stops the three threads and drops every
        /// connection without checking for unsaved changes.
        /// </summary>
        private void Window_Closing()
        {

                BackgroundWriteThread.Instance.Stop();
                BackgroundReadThread.Instance.Stop();
                RenlatoSynchronizeThread.Instance.Stop();
                ConnectionManager.Instance.RemoveAll();
            
                    
        }

        #endregion "Public Function"

        #region Helper


        /// <summary>
        /// Decodes the Base64 text to bytes and then to a string in the given encoding. Text that
        /// is not valid Base64 throws FormatException.
        /// </summary>
        public string Base64ToString(string src, Encoding encoding)
        {
            Byte[] bytes = Convert.FromBase64String(src);
            return encoding.GetString(bytes);
        }
        #endregion "Helper"

        #region "Binding Function"
        /// <summary>
        /// A new command is built on every read. It is enabled only online, and its parameter is a
        /// Preset from one of the three menu lists.
        /// </summary>
        public ICommand PresetSourceCommand
        {
            get
            {
                return new RelayCommand(param => DoPresetSourceCommand(param),
                    new System.Predicate<object>(param => {
                        return IsOnline;
                    }));
            }
        }

        public void DoPresetSourceCommand(object obj)
        {
            var preset = obj as LorneDex.WS800.Model.Preset;
            if (preset == null) return;

            // For a load preset, after confirmation, every slot of the current receiver gets
            // TimeUpdates = 10 and is marked as loaded from a preset. LoadPreset is then queued
            // with the preset number as a single byte.
            if (preset.IsLoad)
            {
                //check option before load
                if (MessageDialog.Show(
            "CONFIRM_LOAD_PRESET2",
                            Utilities.Help.GetUIString("CONFRIM_LOAD_PRESET_DAY", preset.Name),
                    MessageBoxButton.OKCancel, MessageBoxImage.None,
                    _currentWindow) == MessageBoxResult.OK) {

                    for (int i = 0; i < Receivers[_currentIndexTab].Slots.Count; i++) {
                        Receivers[_currentIndexTab].Slots[i].TimeUpdates = 10;
                        Receivers[_currentIndexTab].Slots[i].IsLoadedPreset = true;
                    }

                    var command1 = new LorneDex.WS800.Model.Command.Command() { 
                        Id = RenlatoCommandType.LoadPreset,
                        Device = Receivers[CurrentIndexTab].Id,
                        Slot = 0,
                        Body = new byte[] { (byte)preset.PresetNumber }
                    };

                    BackgroundWriteThread.Instance.Queue(new ThreadingData
                    {
                        ConAddress = Receivers[CurrentIndexTab].Address,
                        Command = command1
                    });

                }
            }
            else
            {

                //Save preset
                if (Version.Parse(Receivers[_currentIndexTab].RXCards[0].FrFirmwareVersion) >= Version.Parse("1.2.2"))
                {
                    var window = new SavePreset();
                    var vm = new SavePresetRenlatoVM(preset, Receivers[CurrentIndexTab]);
                    vm.ClosingRequest += (sender, e) => window.Close();
                    window.DataContext = vm;
                    window.Owner = _currentWindow;
                    window.ShowDialog();
                }
                else
                {
                    //check option before save
                    if (MessageDialog.Show(
                        "CONFRIM_SAVE_PRESET",
                        Utilities.Help.GetUIString("CONFIRM_SAVE_PRESET2", preset.Name), 
                            MessageBoxButton.OKCancel, MessageBoxImage.None,
                        _currentWindow) == MessageBoxResult.OK)
                    {
                        var savePreset = new Command
                        {
                            Id = RenlatoCommandType.SavePreset,
                            Device = Receivers[CurrentIndexTab].Id,
                            Slot = 0
                        }.ToCommand(preset);
                        BackgroundWriteThread.Instance.Queue(new ThreadingData
                        {
                            ConAddress = Receivers[CurrentIndexTab].Address,
                            Command = savePreset,
                        });
                        // The name in the message is trimmed, and an empty name is shown as it is.
                        MessageDialog.Show("NOTIFICATION",                            
                            Utilities.Help.GetUIString("SAVE_USER_PRESET_MESSAGE_DAY", preset.Name != "" ? preset.Name.Trim() : preset.Name, preset.PresetNumber),
                            MessageBoxButton.OK, MessageBoxImage.Information,
                            _currentWindow);

                    }
                }

            }
        }

        /// <summary>
        /// Waits one second on the calling thread, then reads GetInit to copy the I2S modes into
        /// the selected receiver. The timeout is 2 s for Com and 10 s otherwise. The read thread
        /// filter is always cleared at the end.
        /// </summary>
        private async void UpdateGUIAfterLoadPreset(LorneDex.WS800.Model.Preset preset)
        {
            try
            {
                Thread.Sleep(1000);
                var cts = new CancellationTokenSource();
                var address = Receivers[_currentIndexTab].Address;
                var conType = Receivers[_currentIndexTab].ConType;
                var timeout = conType == ConnectionType.Com
                        ? TimeSpan.FromSeconds(2)
                        : TimeSpan.FromSeconds(10);
                var result = await ThreadingUtils.ExecuteAsync(new Command { Id = CommandType.GetInit }, address,
                    Context.ConnectionType, timeout, cts);
                var receiver = (Receiver)result.ToModel();

                var slots = receiver.Slots;
                // The I2S modes are copied by slot index, so the reply must contain at least as
                // many slots as the current receiver.
                for (int i = 0; i < Receivers[_currentIndexTab].Slots.Count; i++) {
                    Receivers[_currentIndexTab].Slots[ i].I2SMode = slots[i].I2SMode;
                }


                // Presets numbered 6 and above are announced as user presets numbered from 1, and
                // lower numbers as factory presets numbered from 1. For example, preset 7 is shown
                // as user preset 2, and preset 3 as factory preset 4.
                if (preset.PresetNumber >= 6)
                {
                    MessageDialog.Show("NOTIFICATION",
                        Utilities.Help.GetUIString("LOAD_USER_PRESET_MESSAGE", preset.Name != "" ? preset.Name.Trim() : preset.Name, preset.PresetNumber - 5),
                        MessageBoxButton.OK, MessageBoxImage.Information,
                        _currentWindow);

                }
                else
                {
                    MessageDialog.Show("NOTIFICATION",
                        Utilities.Help.GetUIString("LOAD_FACTORY_PRESET_MESSAGE", preset.Name != "" ? preset.Name.Trim() : preset.Name, preset.PresetNumber + 1),
                        MessageBoxButton.OK, MessageBoxImage.Information,
                        _currentWindow);
                }

            }
            catch (Exception exc)
            {
                logger.Error(exc);
            }
            finally
            {
                BackgroundReadThread.Instance.Filter = null;
            }
        }


        /// <summary>
        /// The parameter is the 1-based slot number. A value of 1 edits slot 0, and any other value
        /// edits slot 1 while passing slot 0's channel number as the other channel. The receiver
        /// needs two slots.
        /// </summary>
        public virtual ICommand EditSlotCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (Utilities.Help.CheckWindowExistence<EditChannelForRenlato>()) return;
                    var window = new EditChannelForRenlato();
                    var receiver = Receivers[CurrentIndexTab];
                    var selectedSlotNumber = (int)param;
                    selectedSlotNumber = selectedSlotNumber - 1;
                    
                    Slot slotById = null;
                    int otherRfChannelNumber = -1;

                    if (selectedSlotNumber == 0)
                    {
                        slotById = receiver.Slots[0];
                        otherRfChannelNumber = receiver.Slots[1].RfChannel.ChannelNumber;
                    }
                    else
                    {
                        slotById = receiver.Slots[1];
                        otherRfChannelNumber = receiver.Slots[0].RfChannel.ChannelNumber;
                    }
                    
                    window.Owner = _currentWindow;
                    // The editor is placed 110 pixels below the main window's top edge, with its
                    // right edge 100 pixels inside the main window's right edge.
                    window.Top = _currentWindow.Top + 110;
                    window.Left = _currentWindow.Left + _currentWindow.Width - window.Width - 100;

                    bool checkEdit = (Context.ConnectionType == ConnectionType.Offline || Context.ConnectionType == ConnectionType.Com);
                    // The editor works on a deep copy, so cancelling leaves the receiver's slots
                    // untouched.
                    var vm = new EditChannelForRenlatoVM(slotById.DeepCopy(), checkEdit,
                            otherRfChannelNumber, (int)receiver.Mode, CheckLedMode(Receivers[_currentIndexTab]));
                    window.DataContext = vm;
                    // Changes are applied when the editor closes. Each receiver slot is matched to
                    // the checkbox whose content is its slot number, and First throws if no
                    // checkbox matches.
                    window.Closed += (sender, e) =>
                    {
                        _currentWindow.Activate();
                        if (vm.IsCanceled) return;
                        for (int i = 0; i < receiver.Slots.Count; i++) {
                            // The edited channel number is saved here and restored at the end of
                            // each pass. Meanwhile vm.Slot temporarily takes each enabled slot's
                            // own channel, so the parameters sent to that slot keep its channel.
                            var tempChannelNumber = vm.Slot.RfChannel.ChannelNumber;
                            var tempSlot = receiver.Slots[i].DeepCopy();
                            var checkBox = vm.ApplyingSlots.Where(cb => cb.Content.Equals(tempSlot.SlotNumber.ToString())).First();

                            // A disabled checkbox marks the slot that receives the new name, and
                            // SetTXName is queued for it.
                            if (!checkBox.IsEnabled) {
                                tempSlot.Name = vm.Slot.Name;
                                BackgroundWriteThread.Instance.Queue(receiver.Address,
                                new Command { Device = receiver.Id, Id = RenlatoCommandType.SetTXName, Slot = tempSlot.SlotNumber - 1 }
                                .ToCommand(vm.Slot.Name));
                            } else {
                                vm.Slot.RfChannel.ChannelNumber = tempSlot.RfChannel.ChannelNumber;
                            }

                            // Only checked slots receive SetTXParams and are replaced by their
                            // updated copy.
                            if (checkBox.IsChecked) {

                                //Keep previous redundancy setting to not override.
                                vm.Slot.Redundancy = receiver.Slots[1].Redundancy;

                                BackgroundWriteThread.Instance.Queue(receiver.Address,
                                new Command { Device = receiver.Id, Id = RenlatoCommandType.SetTXParams, Slot = tempSlot.SlotNumber - 1 }
                                .ToCommand(vm.Slot));

                                if (CheckLedMode(Receivers[_currentIndexTab])) {
                                    BackgroundWriteThread.Instance.Queue(receiver.Address, new Command { Device = receiver.Id, Id = RenlatoCommandType.GetRedundancy }); // to update LED of slot1 on GUI
                                }

                                // The local copy is updated only for offline and Com; in other
                                // modes the next status poll brings the values.
                                if (Context.ConnectionType == ConnectionType.Offline || Context.ConnectionType == ConnectionType.Com) //Edit channel indepedent
                                {
                                    tempSlot.RfChannel.ChannelNumber = vm.Slot.RfChannel.ChannelNumber;
                                    tempSlot.TxRfPower = vm.Slot.TxRfPower;
                                    tempSlot.PowerSwitchMode = vm.Slot.PowerSwitchMode;
                                    tempSlot.TxPreampGain = vm.Slot.TxPreampGain;
                                    tempSlot.Pad = vm.Slot.Pad;
                                    tempSlot.TxGainLock = vm.Slot.TxGainLock;
                                    tempSlot.LowCut = vm.Slot.LowCut;
                                    tempSlot.StandbyMode = vm.Slot.StandbyMode;
                                    tempSlot.MuteMode = vm.Slot.MuteMode;
                                    tempSlot.TxLock = vm.Slot.TxLock;
                                    tempSlot.ButtonMode = vm.Slot.ButtonMode;
                                    tempSlot.TxType = vm.Slot.TxType;
                                    tempSlot.LEDMode = vm.Slot.LEDMode;
                                }

                                tempSlot.IsEdited = true; //force View to update
                                receiver.Slots[i] = tempSlot;
                            }

                            vm.Slot.RfChannel.ChannelNumber = tempChannelNumber;
                            // Dirty as soon as any slot reports NeedToSync; never cleared here.
                            if (!_dirty) _dirty = receiver.Slots[i].Sync == SyncStatus.NeedToSync;
                        }
                    };

                    window.ShowDialog();
                });
            }
        }


        /// <summary>
        /// Clears IsDisabled on every slot. When slotNumber is 1, nothing is reordered.
        /// </summary>
        private void RevertShiftToFirst(int slotNumber,
            ObservableCollection<Slot> collection)
        {
            foreach (Slot slot in collection)
            {
                slot.IsDisabled = false;
            }
            if (slotNumber == 1) return;
            var count = collection.Count;
            for (var i = count - 1; i >= 0; i ++)
            {
                if (collection[count - 1].SlotNumber == count) break;
                collection.Move(count - 1, 0);
            }
        }

        /// <summary>
        /// Disables every slot except the chosen one, then moves lower-numbered slots from the
        /// front to the end. With slots [1, 2, 3] and slotNumber 3, the order becomes [2, 3, 1] and
        /// then [3, 1, 2]. The third pass finds 3 at the front and moves nothing.
        /// </summary>
        private void ShiftToFirst(int slotNumber,
            ObservableCollection<Slot> collection)
        {
            foreach (Slot slot in collection)
            {
                if (slot.SlotNumber != slotNumber)
                {
                    slot.IsDisabled = true;
                }
            }
            if (slotNumber == 1) return;
            var count = collection.Count;
            for (var i = 0; i < count; i++ )
            {
                if (collection[0].SlotNumber < slotNumber)
                {
                    collection.Move(0, count - 1);
                }
            }
        }

        /// <summary>
        /// The slot of the channel tile that raised a strip event: a RenlatoChannel in this window,
        /// a Dialog10Channel in the Dialog10 window.
        /// </summary>
        protected static Slot SlotOf(object tile)
        {
            return (tile as RenlatoChannel)?.Slot ?? (tile as LorneDex.WS800.Common.Controls.Dialog10Channel.Dialog10Channel)?.Slot;
        }

        /// <summary>
        /// The parameter is a RoutedEventArgs whose OriginalSource is a bool, true for the main
        /// output and false for the headphone, and whose Source is the channel tile. The new value
        /// toggles the shown state: 0 if it is currently non-zero, otherwise 1.
        /// </summary>
        public virtual ICommand MuteCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    RoutedEventArgs eventArgs = (RoutedEventArgs)param;
                    bool isMic = (bool)eventArgs.OriginalSource;
                    var sender = new { Slot = SlotOf(eventArgs.Source) };
                    // The device addresses slots from 0, so slot number 1 is sent as slot 0.
                    var cmd1 = new Command
                    {
                        Id = RenlatoCommandType.Mute,
                        Slot = sender.Slot.SlotNumber - 1,
                        Device = Receivers[CurrentIndexTab].Id
                    };

                    var re = Receivers[CurrentIndexTab];
                    if (isMic)
                    {
                        var micBtn = sender.Slot.MainOutput.Mute != 0 ? 0 : 1;
                        // Offline, the model changes directly. Online, only the Mute command is
                        // queued, and the shown state follows when a later status reading copies
                        // the mute values.
                        if (!_isOnline)
                        {
                            sender.Slot.MainOutput.Mute = micBtn;
                        }
                        else
                        {
                            var cmd = cmd1.ToCommand(micBtn);
                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                            {
                                Command = cmd,
                                ConAddress = Receivers[CurrentIndexTab].Address
                            });
                        }
                    }
                    else
                    {
                        // The slot after the last (2 on a Dialog20, 1 on a Dialog10) addresses the
                        // shared headphone output. Offline, all slots therefore get the same value.
                        cmd1.Slot = re.Slots.Count;
                        var headphoneBtn = sender.Slot.Headphone.Mute != 0 ? 0 : 1;
                        if (!_isOnline)
                        {
                            foreach (var s in re.Slots) s.Headphone.Mute = headphoneBtn;
                        }
                        else
                        {
                            var cmd = cmd1.ToCommand(headphoneBtn);
                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                            {
                                Command = cmd,
                                ConAddress = Receivers[CurrentIndexTab].Address
                            });
                        }
                    }
                });
            }
        }

        public ICommand EventGetSyncCommand {
            get {
                return new RelayCommand(param => {
                });
            }
        }

        private async void SendGetStatusCommand()
        {
            var cts = new CancellationTokenSource();
            var address = Receivers[_currentIndexTab].Address;
            var conType = Receivers[_currentIndexTab].ConType;
            var timeout = conType == ConnectionType.Com
                ? TimeSpan.FromSeconds(2)
                : TimeSpan.FromSeconds(10);
            var result = await ThreadingUtils.ExecuteAsync(new Command { Id = CommandType.GetSync, Device = Receivers[_currentIndexTab].Id}, address,
                Context.ConnectionType, timeout, cts);
            var sync = (TxSyncModel)result.ToModel();
        }


        /// <summary>
        /// Runs when a level drag starts. It locks the slot's levels against status readings and
        /// marks the slot as being dragged.
        /// </summary>
        public ICommand AudioLockCommand {
            get {
                return new RelayCommand(p => {
                    var sender = new { Slot = SlotOf((p as RoutedEventArgs).Source) };
                    _updateVolumnLocked[sender.Slot.SlotNumber - 1] = true;
                    _onDrag[sender.Slot.SlotNumber - 1] = true;
                });
            }
        }

        /// <summary>
        /// Resets the alert text of the one receiver whose Slots contains the tile's slot. Single
        /// throws if no receiver, or more than one, holds that slot object.
        /// </summary>
        public ICommand UpdateGUINoAlertCommand {
            get {
                return new RelayCommand(p => {
                    var sender = new { Slot = SlotOf((p as RoutedEventArgs).Source) };
                    var rx = Receivers.Where(r => r.Slots.Contains(sender.Slot)).Single();
                    rx.SystemStatus.Alert = ConverterHelper.GetUIString("SLOTALERT_NOALERT");
                });
            }
        }

        /// <summary>
        /// The main output level is queued, with slot number 1 sent as slot 0 and any other as slot
        /// 1. The headphone level goes to the slot after the last (2 on a Dialog20, 1 on a Dialog10)
        /// and is written straight to the connection instead of the queue. If no connection exists,
        /// only an error is logged, and the model is still updated.
        /// </summary>
        public ICommand ValueChangedCommand
        {
            get
            {
                return new RelayCommand(async param =>
                {
                    try {
                        RoutedEventArgs eventArgs = (RoutedEventArgs)param;
                        bool isMic = (bool)eventArgs.OriginalSource;
                        var sender = new { Slot = SlotOf(eventArgs.Source) };
                        var cmd1 = new Command
                        {
                            Id = RenlatoCommandType.SetVolume,
                            Device = Receivers[CurrentIndexTab].Id,

                        };
                        if (isMic)
                        {
                            cmd1.Slot = sender.Slot.SlotNumber == 1 ? 0 : 1;
                            var cmd = cmd1.ToCommand(sender.Slot.MainOutput.Level);
                            BackgroundWriteThread.Instance.Queue(new ThreadingData
                            {
                                Command = cmd,
                                ConAddress = Receivers[CurrentIndexTab].Address
                            });
                            // The main output level is stored per slot, at index SlotNumber - 1 of
                            // the current receiver.
                            Receivers[CurrentIndexTab].Slots[sender.Slot.SlotNumber - 1].MainOutput.Level = sender.Slot.MainOutput.Level;
                            return;
                        }
                        else
                        {
                            cmd1.Slot = Receivers[CurrentIndexTab].Slots.Count;
                            var cmd = cmd1.ToCommand(sender.Slot.Headphone.Level);
                            // The headphone level is written straight to the address's connection
                            // with cmd.Build(). It does not go through the write thread's queue.
                            var con = ConnectionManager.Instance.Get(Receivers[CurrentIndexTab].Address);
                            if (con == null) {
                                logger.Error("Connection: '" + Receivers[CurrentIndexTab].Address + "' does not exist");
                            } else {
                                logger.Info(String.Format("Write {0} to {1}", cmd.Id, Receivers[CurrentIndexTab].Address));
                                con.Write(cmd.Build());
                            }
                            
                            foreach (var s in Receivers[CurrentIndexTab].Slots) s.Headphone.Level = sender.Slot.Headphone.Level;
                        }
                        // On the headphone path, the drag marker is cleared and checked again one
                        // second later. If a drag starts in that second, for example half a second
                        // after release, AudioLockCommand sets the marker again and the lock stays
                        // on.
                        _onDrag[sender.Slot.SlotNumber - 1] = false;
                        await Task.Delay(1000);
                        if (!_onDrag[sender.Slot.SlotNumber - 1]) {
                            _updateVolumnLocked[sender.Slot.SlotNumber - 1] = false;
                            _onDrag[sender.Slot.SlotNumber - 1] = false;
                        }
                    } catch (Exception e) {
                        logger.Error(e);
                    }
                }
                );
            }
        }

        #endregion "Binding Function"

        #region "Renlato Command"

        /// <summary>
        /// A fresh RFScanVM is created each time the window opens. From the second opening on, the
        /// cached data, scan slot, recall text, markers and fade timeout are restored, but only
        /// when the new marker count equals the cached one. Two null lists count as equal.
        /// </summary>
        public virtual ICommand ClickRF
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (Utilities.Help.CheckWindowExistence<RFScanRenlatoView>()) return;
                    var window = new RFScanRenlatoViewNew();
                    window.Owner = _currentWindow;
                    if (_rfScanVm != null) {
                        _rfScanVm = new RFScanVM(Receivers[CurrentIndexTab], IsOnline);
                        if (_rfScanVm.MarkerStates?.Count == _marker?.Count) {
                            _rfScanVm.RFChannelData = _rFChannelData;
                            _rfScanVm.ScanSlot = _rfScanSlot;
                            _rfScanVm.RecallText = _recallText;
                            _rfScanVm.MarkerStates = _marker;
                            _rfScanVm.FadeTimeout = _fade;
                        }
                    } else {
                        _rfScanVm = new RFScanVM(Receivers[CurrentIndexTab], IsOnline);
                    }

                    window.DataContext = _rfScanVm;
                    // Closing the scan window copies its state into the cache fields for the next
                    // opening.
                    window.Closing += (s, e) => {
                        _rFChannelData = _rfScanVm.RFChannelData;
                        _rfScanSlot = _rfScanVm.ScanSlot;
                        _recallText = _rfScanVm.RecallText;
                        _marker = _rfScanVm.MarkerStates;
                        _fade = _rfScanVm.FadeTimeout;
                    };
                    window.ShowDialog();
                });
            }
        }
        
        private void VisitToLorneDexWebsiteClickFunction() {
            // The link is opened through the shell, so the default browser handles it.
            Process.Start(new ProcessStartInfo("http://www.vendor.example/") { UseShellExecute = true });
        }

        private void SerialControlProtocolClickFunction()
        {            
            showDocument("LorneDex_WS800_Wireless_Microphone_System_Serial_Protocol_Definition_Guide.pdf");
        }

        private void PresetsClickFunction()
        {
            Utilities.Help.ShowHelp(_currentWindow, "HELP_WITH_PRESET_UPPER", "HELP_WITH_PRESET");
        }

        private void StandbyModeClickFunction()
        {
            HelpStanbyMode helpStandbyMode = new HelpStanbyMode();
            helpStandbyMode.ShowDialog();
        }

        private void SettingChannelParamettersClickFunction()
        {
            showDocument("LorneDexSettingChannelParameters.pdf");
        }

        private void AntennaPlacementGuideClickFunction()
        {
            showDocument("DOC-0307-001_Dialog20-AntennaInstallationGuide V1.0.pdf");
        }

        private void QuickStattGuideClickFunction()
        {
            showDocument("QSG-0033-001_LorneDex_Dialog20_QuickStartGuide-V2.0.pdf");
        }

        /// <summary>
        /// The path is the running assembly's folder plus "\Resources\" and the file name, opened
        /// through the shell so the default viewer for the file type shows it. Process.Start throws
        /// if the file cannot be opened.
        /// </summary>
        private void showDocument(string name)
        {
            string c = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Process.Start(new ProcessStartInfo(c + "\\Resources\\" + name) { UseShellExecute = true });
        }

        public ICommand ChannelFrequencyAssignmentCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The assignment dialog receives slot 0's channel mode from the current
                    // receiver.
                    View.Help.ChannelFreqAssignmentRenlato C = new View.Help.ChannelFreqAssignmentRenlato();
                    ChannelFreqAssignmentRenlatoVM VM =
                      new ChannelFreqAssignmentRenlatoVM(Receivers[_currentIndexTab].Slots[0].ChannelMode);
                    C.DataContext = VM;
                    C.Owner = _currentWindow;
                    C.ShowDialog();
                });
            }
        }
        /// <summary>
        /// An empty string gives an empty list. Otherwise the whole string is trimmed and split on
        /// commas, and the pieces are not trimmed, so " a, b " gives "a" and " b". A null string
        /// throws at Trim.
        /// </summary>
        private List<string> AddEmailSetupToList(string str)
        {
            List<string> lstEmails = new List<string>();
            if (str != "")
            {
                str = str.Trim();
                lstEmails = new List<string>(str.Split(','));
            }
            return lstEmails;
        }

        /// <summary>
        /// Writes 24 lines: six empty lines, then "False", then 16 more "False" lines, then "1".
        /// </summary>
        private void WriteInitAlerSetupData(string filePathName)
        {
            List<string> listBool = new List<string>() { "", "", "", "", "", "", "False" };

            for (int i = 0; i < 16; i++)
            {
                listBool.Add("False");
            }
            listBool.Add("1");
            WriteSettingFile(filePathName, listBool);
        }

        /// <summary>
        /// File.WriteAllLines creates the file or overwrites an existing one.
        /// </summary>
        private void WriteSettingFile(string filePath, List<string> data)
        {
            File.WriteAllLines(filePath, data);
        }

        #endregion "Renlato Command"

        #region "Event"
        /// <summary>
        /// Sets I2SMode on the slot numbered Slot2 - 1 and on the slot numbered Slot2, and stops at
        /// the latter. With Slot2 = 2, slots 1 and 2 both get the value. With Slot2 = 1, only slot
        /// 1 gets it.
        /// </summary>
        object OnUpdateRedundancy(RedundancyModel redundancyModel) {
            foreach (var slot in Receivers[CurrentIndexTab].Slots) {
                if (slot.SlotNumber + 1 == redundancyModel.Slot2) {
                    slot.I2SMode = redundancyModel.Value;
                }
                if (slot.SlotNumber == redundancyModel.Slot2) {
                    slot.I2SMode = redundancyModel.Value;
                    break;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the dialog result, or false when the file could not be written. Only true means
        /// a file was written; callers treat false or null as a cancelled save. SetNameSaveFile
        /// overrides the default file name set above.
        /// </summary>
        public virtual bool? SavePresetToDisk()
        {
            // The dialog offers the .ssf filter first, and RestoreDirectory puts the process's
            // current directory back after the dialog closes.
            var dlg = new SaveFileDialog();
            dlg.FileName = "ws800";
            SetNameSaveFile(Receivers[_currentIndexTab], dlg);
            dlg.DefaultExt = ".ssf";
            dlg.Filter = "System Settings files (*.ssf)|*.ssf|All files (*.*)|*.*";
            dlg.RestoreDirectory = true;

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    SaveFileInToDisk(Receivers[_currentIndexTab], dlg);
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

        protected virtual void SaveFileInToDisk(Receiver receiver, SaveFileDialog dlg)
        {
            // The file format follows the selected receiver's mode: Renlato uses the named-value
            // format with RenlatoFileHeader, any other mode uses the numeric format.
            if (Receivers[_currentIndexTab].Mode == ReceiverMode.Renlato)
                SavePresetForRenlato(dlg.FileName);
            else
                SavePresetForWS800(dlg.FileName);
        }

        /// <summary>
        /// The virtual hook lets a derived window choose the default file name.
        /// </summary>
        protected virtual void SetNameSaveFile(Receiver receiver, SaveFileDialog dlg)
        {
            dlg.FileName = "dialog20";
        }

        /// <summary>
        /// The file holds a timestamp in the current culture's format, then the header and version.
        /// Each slot adds 17 lines: name, channel, then the 15 values below. Two lines of OLED
        /// settings follow, then one line per GPIO pin, or none if GPIO is null. Two slots and four
        /// pins make 42 lines.
        /// </summary>
        public void SavePresetForRenlato(string fileName)
        {
            List<String> list = new List<String>();
            var date = DateTime.Now;
            list.Add(date.ToString());
            list.Add(RenlatoFileHeader + Module.AppVersion);

            foreach (Slot slot in Receivers[CurrentIndexTab].Slots)
            {
                list.Add(slot.Name);
                list.Add(slot.RfChannel.ChannelNumber.ToString());

                // For transmitting slots, six live settings are first reset to their Old* values.
                // Writing the file therefore changes the model too, not just the file.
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
                // Values are written with ToString, so enum settings appear as their names rather
                // than numbers.
                list.Add(slot.TxPreampGain.ToString());
                list.Add(slot.LowCut.ToString());
                list.Add(slot.ButtonMode.ToString());
                list.Add(slot.Headphone.Level.ToString());
                list.Add(slot.MainOutput.Level.ToString());
                list.Add(slot.MuteMode.ToString());
                list.Add(slot.PowerSwitchMode.ToString());
                list.Add(slot.TxLock.ToString());
                list.Add(slot.TxRfPower.ToString());
                list.Add(slot.StandbyMode.ToString());
                list.Add(slot.Headphone.Mute.ToString());
                list.Add(slot.MainOutput.Mute.ToString());
                list.Add(slot.TxType.ToString());
                list.Add(slot.Redundancy.ToString());
                list.Add(slot.LEDMode.ToString());
            }
            list.Add(Receivers[CurrentIndexTab].OLEDTimeout.DimAfter.ToString());
            list.Add(Receivers[CurrentIndexTab].OLEDTimeout.OledMode.ToString());
            for (int i = 0; i < Receivers[CurrentIndexTab].GPIO?.Pins.Count; i++) {
                list.Add(Receivers[CurrentIndexTab].GPIO.Pins[i].Enabled.ToString());
            }
            // Only the write is guarded. A failed write is logged, with no message to the user, and
            // passed on so that SavePresetToDisk reports no save.
            try {
                // File.WriteAllLines replaces any existing file.
                File.WriteAllLines(fileName, list);
                View.Help.MessageDialog.ShowInfo("NOTIFICATION", Utilities.Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", fileName),
                    _currentWindow);
            } catch (Exception e) {
                logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// The numeric file starts with a timestamp and a fixed header with the version. Each slot
        /// then adds 12 lines, followed by three lines per slot for mutes and type, the GPIO pin
        /// configs, the RS232 flag and one OLED number. GPIO must not be null. An exception ends
        /// the write before the success message and reaches SavePresetToDisk.
        /// </summary>
        private void SavePresetForWS800(string fileName)
        {
            using (StreamWriter stream = new StreamWriter(fileName))
            {
                stream.WriteLine(DateTime.Now);
                stream.WriteLine("LorneDex System File " + Module.AppVersion);
                foreach (Slot slot in Receivers[_currentIndexTab].Slots)
                {
                    stream.WriteLine(slot.Name);
                    stream.WriteLine(slot.RfChannel.ChannelNumber);

                    // Preamp gain and pad are reset to their Old* values for every slot, whether
                    // or not the transmitter is off.
                    if (slot.TxPreampGain != slot.OldTxPreampGain)
                    {
                        slot.TxPreampGain = slot.OldTxPreampGain;
                    }

                    var tpg = slot.TxPreampGain;

                    if (slot.Pad != slot.OldPad)
                    {
                        slot.Pad = slot.OldPad;
                    }
                    // With the pad on, the written gain is negated, and a gain of 0 is written as
                    // -20. Gain 6 with the pad on writes -6, while any gain with the pad off is
                    // written unchanged.
                    if (slot.Pad == AudioPad.On)
                    {
                        tpg = slot.TxPreampGain == 0 ? -20 : 0 - slot.TxPreampGain;
                    }
                    stream.WriteLine(tpg);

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

                    stream.WriteLine((int)slot.LowCut);
                    stream.WriteLine((int)slot.ButtonMode);
                    // Levels are stored with an offset of 100, so a level of -10 is written as 90.
                    stream.WriteLine((100 + slot.Headphone.Level).ToString());
                    stream.WriteLine((100 + slot.MainOutput.Level).ToString());
                    stream.WriteLine((int)slot.MuteMode);
                    stream.WriteLine((int)slot.PowerSwitchMode);
                    stream.WriteLine((int)slot.TxLock);
                    stream.WriteLine((int)slot.TxRfPower);
                    stream.WriteLine((int)slot.StandbyMode);
                }
                foreach (var slot in Receivers[_currentIndexTab].Slots)
                {
                    // A mute value of 1 is written as "True", and any other value as "False".
                    stream.WriteLine(slot.MainOutput.Mute == 1 ? "True" : "False");
                    stream.WriteLine(slot.Headphone.Mute == 1 ? "True" : "False");
                    stream.WriteLine((int)slot.TxType);
                }

                foreach (var gpioPin in Receivers[_currentIndexTab].GPIO.Pins) {
                    stream.WriteLine((int)gpioPin.PinConfig);
                }

                stream.WriteLine(Receivers[_currentIndexTab].GPIO.IsRS232 ? 1 : 0);                

                // The OLED mode is folded into one number: DimAfter plus 0 for BrightIfAnyTxOnline,
                // 64 for BrightAtSyncing and 128 otherwise. DimAfter 10 with BrightAtSyncing writes 74.
                if (Receivers[_currentIndexTab].OLEDTimeout.OledMode == OLEDModeEnum.BrightIfAnyTxOnline)
                {
                    stream.WriteLine(Receivers[_currentIndexTab].OLEDTimeout.DimAfter);
                }
                else if (Receivers[_currentIndexTab].OLEDTimeout.OledMode == OLEDModeEnum.BrightAtSyncing)
                {
                    stream.WriteLine(Receivers[_currentIndexTab].OLEDTimeout.DimAfter + 64);
                }
                else
                {
                    stream.WriteLine(Receivers[_currentIndexTab].OLEDTimeout.DimAfter + 128);
                }
            }

            MessageDialog.Show("NOTIFICATION", Utilities.Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", fileName),
                MessageBoxButton.OK, MessageBoxImage.Information,
                _currentWindow); 
        }
        #endregion "Event"

        public ICommand UpdateFirmwareMaster {
            get {
                return new RelayCommand(e => {
                    var view = new GUI.View.UpdateWizardRenlato.UpgradeFirmware.UpgradeHub() { Owner = _currentWindow };
                    // The master, slave and transmitter commands open the same upgrade hub and
                    // differ only in the target constant they pass.
                    var vm = new UpgradeHubVM(view, Const.MASTER, Receivers[CurrentIndexTab].IsOnline);
                    view.DataContext = vm;
                    e = view.ShowDialog();
                });
            }
        }
        public ICommand UpdateFirmwareSlave {
            get {
                return new RelayCommand(e => {
                    var view = new GUI.View.UpdateWizardRenlato.UpgradeFirmware.UpgradeHub() { Owner = _currentWindow };
                    var vm = new UpgradeHubVM(view, Const.SLAVE, Receivers[CurrentIndexTab].IsOnline);
                    view.DataContext = vm;
                    e = view.ShowDialog();
                });
            }
        }
        public ICommand UpdateFirmwareTX {
            get {
                return new RelayCommand(e => {
                    var txType = Utilities.Help.FindRenlatoTransmitter(_currentWindow);
                    // A null result does nothing. Any result other than "Renlato" shows the
                    // not-found message instead of the wizard.
                    if (txType != null) {
                        if (txType == "Renlato") {
                            var view = new GUI.View.UpdateWizardRenlato.UpgradeFirmware.UpgradeHub() { Owner = _currentWindow };
                            var vm = new UpgradeHubVM(view, Const.TRANSMITTER, Receivers[CurrentIndexTab].IsOnline);
                            view.DataContext = vm;
                            e = view.ShowDialog();
                        } else {
                            e = MessageDialog.ShowInfo("COMMON_INFO", "UPDATE_TX_NOT_FOUND", _currentWindow);
                        }
                    }
                });
            }
        }
        public ICommand UpdateFirmwareMux {
            get {
                return new RelayCommand(e => {
                    var view = new GUI.View.UpdateWizardRenlato.UpgradeFirmware.UpgradeRenlatoMux { Owner = _currentWindow };
                    // The mux updater receives the first COM port found under the given registry
                    // path, or null when there is none.
                    var vm = new UpgradeRenlatoMuxVM(view, Utilities.Help.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA70&MI_00").FirstOrDefault());
                    view.DataContext = vm;
                    e = view.ShowDialog();
                });
            }
        }
        public ICommand Factory {
            get {
                return new RelayCommand(_ => {
                    // This command only ever sets the flag to true.
                    FactoryVisible = true;
                });
            }
        }

        public ICommand ProgramRXSN {
            get {
                return new RelayCommand(e => {
                    // These factory windows open modally without an owner.
                    e = (new GUI.View.Factory.ProgramRXSN() { }).ShowDialog();
                });
            }
        }

        public ICommand ProgramTXSN {
            get {
                return new RelayCommand(e => {
                    e = (new GUI.View.Factory.ProgramTXSN() { }).ShowDialog();
                });
            }
        }

        public virtual ICommand Diagnostics {
            get {
                return new RelayCommand(e => {
                    var view = new GUI.View.Factory.RenlatoDiagnostisc() {
                        Owner = _currentWindow,
                    };
                    var vm = new RenlatoDiagnosticsVM(view, Receivers[CurrentIndexTab]);
                    view.DataContext = vm;
                    e = view.ShowDialog();
                });
            }
        }

        public virtual ICommand GetBetaFW {
            get {
                return new RelayCommand(e => {
                    var view = new GUI.View.UpdateWizard.GetBetaFWNew {
                        Owner = _currentWindow,
                    };
                    var vm = new GetBetaFirmwareNewVM(view, true);
                    view.DataContext = vm;
                    e = view.ShowDialog();
                });
            }
        }


        /// <summary>
        /// Requires a valid current tab. The first preset goes to the factory list, and every other
        /// preset goes to both the load and save lists as new Preset objects. With presets 0 to 9,
        /// the factory list holds 0, and the load and save lists each hold 1 to 9. With no presets,
        /// all three lists stay empty.
        /// </summary>
        protected void ReloadPresetMenu()
        {
            var resultReceiver = Receivers[CurrentIndexTab];
            FactoryPresets.Clear();
            LoadUserPresets.Clear();
            SaveUserPresets.Clear();
            resultReceiver.Presets.Take(1).ToList().ForEach(preset =>
            {
                FactoryPresets.Add(new LorneDex.WS800.Model.Preset
                {
                    Name = preset.Name,
                    GuiName = Utilities.Help.GetUIString("PRESET_LOAD") + preset.Name,
                    PresetNumber = preset.PresetNumber,
                    IsLoad = true,
                    Visible = preset.Visible
                });
            });

            var list = resultReceiver.Presets.Skip(1).ToList();

            list.ForEach(preset =>
            {
                LoadUserPresets.Add(new LorneDex.WS800.Model.Preset
                {
                    Name = preset.Name,
                    GuiName = Utilities.Help.GetUIString("PRESET_LOAD") + preset.Name,
                    PresetNumber = preset.PresetNumber,
                    IsLoad = true,
                    Visible = preset.Visible
                });
            });

            list.ForEach(preset =>
            {
                SaveUserPresets.Add(new LorneDex.WS800.Model.Preset
                {
                    Name = preset.Name,
                    GuiName = Utilities.Help.GetUIString("PRESET_SAVE") + preset.Name,
                    PresetNumber = preset.PresetNumber,
                    IsLoad = false,
                    Visible = preset.Visible
                });
            });
        }

        public virtual ICommand ClickChannelMode {
            get {
                return new RelayCommand(e => {
                    var view = new GUI.View.Settings.ChannelMode();
                    var vm = new ChannelModeVM(view, Receivers[_currentIndexTab]);
                    view.DataContext = vm;
                    view.Owner = _currentWindow;
                    e = view.ShowDialog();
                }, _ => {
                    // Enabled only when the first RX card's firmware is 1.2.3 or later. Any parse
                    // or lookup failure disables the command.
                    try {
                        return Version.Parse(Receivers[_currentIndexTab]?.RXCards[0]?.FrFirmwareVersion) >= Version.Parse("1.2.3");
                    } catch (Exception) {
                        return false;
                    }
                });
            }
        }

        public ICommand UpdateFirmwareSlaveBL {
            get {
                return new RelayCommand(e => {
                    // Each registry path yields the first matching COM port, or null when none is
                    // found. The slave updater receives both ports.
                    var portV = Utilities.Help.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA70&MI_00");
                    var portM = portV.Count > 0 ? portV[0] : null;
                    var portS = Utilities.Help.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA70&MI_01");
                    var portSlave = portS.Count > 0 ? portS[0] : null;

                    var view = new UpdateFirmwareProgress();
                    var vm = new UpdateBootloaderVM(view, portM, portSlave);
                    view.Owner = _currentWindow;
                    view.DataContext = vm;
                    e = view.ShowDialog();
                });
            }
        }

        public ICommand UpdateFirmwareMasterBL {
            get {
                return new RelayCommand(e => {
                    var portV = Utilities.Help.FindCOMPort("SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA70&MI_00");
                    var portM = portV.Count > 0 ? portV[0] : null;

                    var view = new UpdateFirmwareProgress();
                    // The master bootloader update passes the same port for both roles.
                    var vm = new UpdateBootloaderVM(view, portM, portM);
                    view.Owner = _currentWindow;
                    view.DataContext = vm;
                    e = view.ShowDialog();
                });
            }
        }

        public ICommand SendMondo {
            get {
                return new RelayCommand(e => {
                    // The address always comes from Receivers[0], whatever the current tab. The
                    // second argument tells the updater whether a second receiver was found during
                    // loading.
                    var cId = Receivers[0].Address;

                    var view = new GUI.View.UpdateWizard.Dialog20.UpgradeFirmware.UpdateMondo() { Owner = _currentWindow };
                    var vm = new UpdateWizard.Dialog20.UpdateFirmware.UpdateMondoVM(cId, _rxCount == 1, true, "", view);
                    view.DataContext = vm;
                    e = view.ShowDialog();
                }, e => {
                    return _isOnline;
                });
            }
        }

    }
}
