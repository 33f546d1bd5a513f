using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.Mail;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Alerts;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.ModelVO;
using System.IO;
using Application = System.Windows.Application;







namespace LorneDex.WS800.GUI.ViewModel.Alerts
{
    public class AlertVM : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Appended to Help.CommonApplicationData, so the leading backslash acts as the path
        /// separator; EmailAlertSetupVM reads and writes the same file name.
        /// </summary>
        private const string AlertSettingFile = @"\ALERTSETTING.set";
        private readonly string filePath;
        private readonly Receiver _receiver;
        private List<AlertModelVO> _alertVOs;
        private EmailAlertSetup _emailAlertSetup;
        /// <summary>
        /// Lines of the settings file as read at construction: 0-2 addresses, 3 server, 4 user
        /// name, 5 Base64 password, 6 "OPTION:PORT", 7 sender, 8-23 four groups of four flags, 24
        /// hours.
        /// </summary>
        private readonly string[] _alertInfor;
        private List<double> _hoursList;
        private double _settingHours;
        #endregion

        #region Events
        /// <summary>
        /// Raised at the end of both OK and Cancel so the subscriber can close the window; it
        /// carries no data.
        /// </summary>
        public event EventHandler ClosingRequest;

        #endregion

        #region Commands
        public ICommand ClickOK { get; set; }
        public ICommand ClickCancel { get; set; }
        public ICommand ClickEmailAlertSetup { get; set; }
        public ICommand ClickHelp { get; private set; }

        #endregion

        #region Properties

        public List<AlertModelVO> AlertVOs
        {
            get => _alertVOs;
            set
            {
                _alertVOs = value;
                OnPropertyChanged("AlertVOs");
            }
        }

        public List<double> HoursList
        {
            get => _hoursList;
            set
            {
                _hoursList = value;
                OnPropertyChanged("HoursList");
            }
        }

        public double SettingHours
        {
            get => _settingHours;
            set
            {
                _settingHours = value;
                OnPropertyChanged("SettingHours");
            }
        }

        public bool IsWS800 { get; set; }
        #endregion

        //Constructor
        public AlertVM(Receiver receiver, bool isWS800 = true)
        {
            filePath = Help.CommonApplicationData + AlertSettingFile;
            _receiver = new Receiver();
            _receiver = receiver;


            ClickOK = new RelayCommand(param => ClickOKFunction());
            ClickCancel = new RelayCommand(param => ClickCancelFunction());
            ClickEmailAlertSetup = new RelayCommand(param => ClickEmailAlertSetupFunction());

            AlertVOs = new List<AlertModelVO>();
            _hoursList = new List<double>();
            var alertManager = AlertManager.Instance;
            _alertInfor = LoadSetupFromCache();
            for (int i = 8; i < 24; i += 4)
            {
                AlertVOs.Add(new AlertModelVO
                {
                    AlertSource = null,
                    EnableEmail1 = Convert.ToBoolean(_alertInfor[i]),
                    EnableEmail2 = Convert.ToBoolean(_alertInfor[i + 1]),
                    EnableEmail3 = Convert.ToBoolean(_alertInfor[i + 2]),
                    EnableGUI = Convert.ToBoolean(_alertInfor[i + 3])
                });
            }

            // Writes the field directly, so no change notification fires; "2.5" parses to 2.5
            // under the invariant culture, and text that fails to parse leaves SettingHours at 0.
            double.TryParse(_alertInfor[24], System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out _settingHours);
            // i runs from 0.5 to 8.0 in sixteen steps and each entry is i + 0.5, so the list holds
            // 1.0, 1.5 up to 8.5; a saved value outside that set stays in SettingHours without
            // matching an entry.
            for (double i = 0.5; i <= 8.0; i += 0.5)
            {
                _hoursList.Add(i + 0.5);
            }

            IsWS800 = isWS800;
            ClickHelp = new RelayCommand(param => Help.ShowHelp((Window)param, "HELP_TITLE_ALERT", "HELP_CONTENT_ALERT"));
        }

        /// <summary>
        /// Builds a fresh EmailAlertSetupVM and window on each click and shows it modally; the
        /// window is kept in _emailAlertSetup so ClickOKFunction can read its view model later. The
        /// owner is the first open Alert window, or null if there is none.
        /// </summary>
        private void ClickEmailAlertSetupFunction()
        {
            EmailAlertSetupVM  emailAlertSetupViewModel= new EmailAlertSetupVM(_receiver);
            _emailAlertSetup = new EmailAlertSetup();
            emailAlertSetupViewModel.ClosingRequest += (sender, e) => _emailAlertSetup.Close();
            _emailAlertSetup.DataContext = emailAlertSetupViewModel;
            _emailAlertSetup.Owner = Application.Current.Windows.OfType<Alert>().FirstOrDefault();
            _emailAlertSetup.ShowDialog();
        }

        private void ClickOKFunction()
        {
            // List of string for writing Setting to file
            List<string> data = new List<string>();

            // Non-null once the email dialog has been opened, whichever button closed it, so its
            // view model's values as they stood at closing are saved here.
            if (_emailAlertSetup != null)
            {
                var emailSetupDataContext = _emailAlertSetup.DataContext;
                // using relection to get value from property
                var emailAddress1 = emailSetupDataContext.GetType().GetProperty("EmailAddress1").GetValue(emailSetupDataContext);
                var emailAddress2 = emailSetupDataContext.GetType().GetProperty("EmailAddress2").GetValue(emailSetupDataContext);
                var emailAddress3 = emailSetupDataContext.GetType().GetProperty("EmailAddress3").GetValue(emailSetupDataContext);
                var emailServername = emailSetupDataContext.GetType().GetProperty("EmailServername").GetValue(emailSetupDataContext);
                var emailUsername = emailSetupDataContext.GetType().GetProperty("EmailUsername").GetValue(emailSetupDataContext);
                var emailPassword = emailSetupDataContext.GetType().GetProperty("EmailPassword").GetValue(emailSetupDataContext);
                var senderEmail = emailSetupDataContext.GetType().GetProperty("SenderEmail").GetValue(emailSetupDataContext);
                // These names must match the EmailAlertSetupVM properties exactly; GetProperty
                // returns null for an unknown name, and the GetValue call then throws.
                var alertSettingOption = (AlertSettingOptionVO)emailSetupDataContext.GetType().GetProperty("AlertSettingOption").GetValue(emailSetupDataContext);

                // ToString throws on a null property value, so each of these must hold at least an
                // empty string.
                data.Add(emailAddress1.ToString());
                data.Add(emailAddress2.ToString());
                data.Add(emailAddress3.ToString());
                data.Add(emailServername.ToString());
                data.Add(emailUsername.ToString());
                // Stored as Base64 of the trimmed ASCII bytes, which
                // EmailAlertSetupVM.Base64ToString reverses when the dialog loads; characters
                // outside ASCII become '?' before encoding.
                data.Add(ToBase64(emailPassword.ToString().Trim(), Encoding.ASCII));
                // Written as, for example, "SSL:465"; EmailAlertSetupVM splits this line on ':' to
                // rebuild the selected option.
                data.Add(alertSettingOption.OptionValue + ":" + alertSettingOption.PortNumber);
                data.Add(senderEmail.ToString());

                // End get value from property and add to list of string
                foreach (var t1 in AlertVOs)
                {
                    // Add file to list of string
                    data.Add(t1.EnableEmail1.ToString());
                    data.Add(t1.EnableEmail2.ToString());
                    data.Add(t1.EnableEmail3.ToString());
                    data.Add(t1.EnableGUI.ToString());
                }
                // The invariant culture keeps a decimal point, e.g. 2.5, which matches the
                // invariant parse in the constructor.
                data.Add(SettingHours.ToString(System.Globalization.CultureInfo.InvariantCulture));
                WriteSettingFile(filePath, data);
            }
            else
            {
                data.Add(_alertInfor[0]);
                data.Add(_alertInfor[1]);
                data.Add(_alertInfor[2]);
                data.Add(_alertInfor[3]);
                data.Add(_alertInfor[4]);
                data.Add(_alertInfor[5]);
                data.Add(_alertInfor[6]);
                data.Add(_alertInfor[7]);

                // End get value from property and add to list of string
                foreach (var t1 in AlertVOs)
                {
                    // Add file to list of string
                    data.Add(t1.EnableEmail1.ToString());
                    data.Add(t1.EnableEmail2.ToString());
                    data.Add(t1.EnableEmail3.ToString());
                    data.Add(t1.EnableGUI.ToString());
                }
                data.Add(SettingHours.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            // Write data to file
            WriteSettingFile(filePath, data);
            // Called after the write so the manager picks up the new file contents.
            AlertManager.Instance.LoadAlertSetting();
            // Reuses the cancel path to reactivate the main window and raise ClosingRequest.
            ClickCancelFunction();
        }

        private void ClickCancelFunction()
        {
            SetCurrentReceiver(_receiver);
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the file's lines, or null when the file is missing or the read fails; a failed
        /// read also shows a localized error box.
        /// </summary>
        private string[] LoadSetupFromCache()
        {
            string[] info = null;
            string filePath = Help.CommonApplicationData + AlertSettingFile;


            if (File.Exists(filePath))
            {
                try
                {
                    info = File.ReadAllLines(filePath);
                }
                catch
                {
                    MessageBox.Show(Help.GetUIString("ERROR_WHEN_LOADING_DATA"));
                }
            }
            return info;
        }

        private void WriteSettingFile(string filePath, List<string> data)
        {
            File.WriteAllLines(filePath,data);
        }
        /// <summary>
        /// Encodes src with the given encoding and returns the Base64 text; for example, "pass" in
        /// ASCII gives "cGFzcw==".
        /// </summary>
        public string ToBase64(string src, Encoding encoding)
        {
            return Convert.ToBase64String(encoding.GetBytes(src));
        }


        /// <summary>
        /// Brings the main window to the front, choosing RenlatoWindow or WS800Window by the mode
        /// of the receiver held in _receiver; First throws if no window of that type is open.
        /// </summary>
        public virtual void SetCurrentReceiver(Receiver receiver)
        {
            // Check if current form is receiveForm
            if (_receiver.Mode == ReceiverMode.Renlato)
            {
                Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
            }
            else
            {
                Application.Current.Windows.OfType<WS800Window>().First().Activate();
            }
        }
    }
}
