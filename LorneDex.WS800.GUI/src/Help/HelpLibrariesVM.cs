/*
 * Provides the commands of a help library window. Most commands open a PDF from the Resources
 * folder beside the executing assembly through the shell's file association. Others show in-app
 * help text for standby mode and presets, open a web page in the default handler, or show an error
 * box for the two D10 documents. Cancel reactivates the welcome window and raises ClosingRequest.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;

namespace LorneDex.WS800.GUI.ViewModel.HelpMenu
{
    public class HelpLibrariesVM : ViewModelBase
    {
        public event EventHandler ClosingRequest;

        public ICommand QuickStattGuideClick { get; set; }

        public ICommand AntennaPlacementGuideClick { get; set; }

        public ICommand SettingChannelParamettersClick { get; set; }

        public ICommand StandbyModeClick { get; set; }

        public ICommand PresetsClick { get; set; }

        public ICommand SerialControlProtocolClick { get; set; }

        public ICommand VisitToLorneDexWebsiteClick { get; set; }

        public ICommand ClickCancel { get; set; }

        /// <summary>
        /// The getter of each of these four properties returns a new RelayCommand on every read,
        /// unlike the commands assigned once in the constructor.
        /// </summary>
        public ICommand AntennaPlacementGuideDayClick
        {
            get
            {
                return new RelayCommand(p =>
                {
                    showDocument("DOC-0307-001_Dialog20-AntennaInstallationGuide V1.0.pdf");
                });
            }
        }

        public ICommand QuickStattGuideDayClick
        {
            get
            {
                return new RelayCommand(p =>
                {
                    showDocument("QSG-0033-001_LorneDex_Dialog20_QuickStartGuide-V2.0.pdf");
                });
            }
        }

        public ICommand AntennaPlacementGuideD10Click
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Shows an error message box with the Asterisk icon instead of opening a file.
                    MessageBox.Show("This Document can't load", "ERROR", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                });
            }
        }

        public ICommand QuickStattGuideD10Click
        {
            get
            {
                return new RelayCommand(p =>
                {
                    MessageBox.Show("This Document can't load", "ERROR", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                });
            }
        }

        public HelpLibrariesVM()
        {
            QuickStattGuideClick = new RelayCommand(param => QuickStattGuideClickFunction());
            AntennaPlacementGuideClick = new RelayCommand(param => AntennaPlacementGuideClickFunction());
            SettingChannelParamettersClick = new RelayCommand(param => SettingChannelParamettersClickFunction());
            // The command parameter is cast to Window and passed to ShowHelp along with the title
            // and content keys.
            StandbyModeClick = new RelayCommand(param => Utilities.Help.ShowHelp(param as Window,
                "HELP_STANDBY_MODE", "HELP_STANDBY_MODE_CONTENT"));
            PresetsClick = new RelayCommand(param => Utilities.Help.ShowHelp(param as Window,
                "HELP_WITH_PRESET_UPPER", "HELP_WITH_PRESET"));
            SerialControlProtocolClick = new RelayCommand(param => SerialControlProtocolClickFunction());
            VisitToLorneDexWebsiteClick = new RelayCommand(param => VisitToLorneDexWebsiteClickFunction());
            ClickCancel = new RelayCommand(param => ClickCancelFunction());
        }

        private void VisitToLorneDexWebsiteClickFunction()
        {
            // UseShellExecute = true makes the system open the address with its default handler
            // instead of launching it as an executable.
            Process.Start(new ProcessStartInfo("http://www.wireless-mics.example/wireless_microphone_systems") { UseShellExecute = true });
        }

        private void SerialControlProtocolClickFunction()
        {
            showDocument("LorneDex_WS800_Wireless_Microphone_System_Serial_Protocol_Definition_Guide.pdf");
        }

        private void SettingChannelParamettersClickFunction()
        {
            showDocument("LorneDexSettingChannelParameters.pdf");
        }

        private void AntennaPlacementGuideClickFunction()
        {
            showDocument("LorneDex_WS800_Wireless_Microphone_System_Antenna_Design_Guide.pdf");
        }


        private void ClickCancelFunction()
        {
            // With no subscriber the method does nothing at all, and the welcome window is not
            // activated either.
            if (ClosingRequest != null)
            {
                // First throws InvalidOperationException when no WelcomeWindow is open.
                System.Windows.Application.Current.Windows.OfType<WelcomeWindow>().First().Activate();
                ClosingRequest(this, EventArgs.Empty);
            }
        }

        private void QuickStattGuideClickFunction()
        {
            showDocument("LorneDex_WS800_Wireless_Microphone_System_Quick_Start_Guide.pdf");
        }

        /// <summary>
        /// Builds the path as the assembly's directory + "\Resources\" + name and hands it to the
        /// shell. No existence check is made here first.
        /// </summary>
        void showDocument(string name)
        {
            Process.Start(new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\" + name) { UseShellExecute = true });
        }

    }
}
