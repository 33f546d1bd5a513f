using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Input;
using LorneDex.WS800.Common.Mail;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.GUI.View.Help;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.ModelVO;
using Application = System.Windows.Application;
using System.IO;






namespace LorneDex.WS800.GUI.ViewModel.Alerts
{
    public class EmailAlertSetupVM : ViewModelBase
    {
        #region Variables

        private readonly Receiver _receiver;
        /// <summary>
        /// Set by the WindowLoaded command and used as the owner of the test-mail result dialogs;
        /// it is null until the window has loaded.
        /// </summary>
        private Window _currentWindow;

        private const string AlertSettingFile = @"\ALERTSETTING.set";
        private string _senderEmail;
        private string _emailAddress1;
        private string _emailAddress2;
        private string _emailServername;
        private string _emailUsername;
        private string _emailPassword;
        private readonly string[] _alertInfor;
        private List<AlertSettingOptionVO> _alertSettingOptions;
        private AlertSettingOptionVO _alertSettingOption;

        private bool _isEnableTestButton;

        #endregion

        #region Commands
        public ICommand WindowLoaded { get; set; }
        #endregion

        #region Events
        public event EventHandler ClosingRequest;
        #endregion

        #region Commands
        public ICommand ClickOK { get; set; }
        public ICommand ClickCancel { get; set; }
        public ICommand ClickEmailAlertSetup { get; set; }
        public ICommand ClickTestSendMail { get; set; }
        public ICommand ClickHelp { get; private set; }

        #endregion

        #region Properties

        public List<AlertSettingOptionVO> AlertSettingOptions
        {
            get => _alertSettingOptions;
            set
            {
                _alertSettingOptions = value;
                OnPropertyChanged("AlertSettingOptions");
            }
        }
        public string EmailAddress1
        {
            get => _emailAddress1;
            set
            {
                _emailAddress1 = value;
                OnPropertyChanged("EmailAddress1");
            }
        }
        public string EmailAddress2
        {
            get => _emailAddress2;
            set
            {
                _emailAddress2 = value;
                OnPropertyChanged("EmailAddress2");
            }
        }
        public string EmailServername
        {
            get => _emailServername;
            set
            {
                _emailServername = value;
                OnPropertyChanged("EmailAddress3");
            }
        }
        public string EmailUsername
        {
            get => _emailUsername;
            set
            {
                _emailUsername = value;
                OnPropertyChanged("EmailUsername");
            }
        }
        public string EmailPassword
        {
            get => _emailPassword;
            set
            {
                _emailPassword = value;
                OnPropertyChanged("EmailPassword");
            }
        }
        /// <summary>
        /// A plain auto-property; it raises no change notification of its own.
        /// </summary>
        public string EmailAddress3 { get; set; }
        public AlertSettingOptionVO AlertSettingOption
        {
            get => _alertSettingOption;
            set
            {
                _alertSettingOption = value;
                OnPropertyChanged("AlertSettingOption");
            }
        }
        public bool IsEnableTestButton
        {
            get => _isEnableTestButton;
            set
            {
                _isEnableTestButton = value;
                OnPropertyChanged("IsEnableTestButton");
            }
        }
        public string SenderEmail
        {
            get => _senderEmail;
            set
            {
                _senderEmail = value;
                OnPropertyChanged("SenderEmail");
            }
        }
        #endregion

        //Constructor

        public EmailAlertSetupVM(Receiver receiver)
        {

            // Starts as 25 null slots and is replaced by the file's lines when the file exists and
            // can be read, so a missing file leaves Length at 25 and an empty file gives 0.
            string[] info = new string[25];
            string filePath = Help.CommonApplicationData + AlertSettingFile;
            IsEnableTestButton = true;

            if (File.Exists(filePath))
            {
                try
                {
                    info = File.ReadAllLines(filePath);
                }
                catch
                {
                    MessageBox.Show(@"Error when loading Data");
                }
            }

            _receiver = new Receiver();

           
            _receiver = receiver;
            WindowLoaded = new RelayCommand(param => Window_Loaded(param as Window));
            ClickOK = new RelayCommand(param => ClickOKFunction());
            ClickCancel = new RelayCommand(param => ClickCancelFunction());
            ClickTestSendMail = new RelayCommand(param => ClickSendMailFunction());

            if (info.Length != 0)
            {
                EmailAddress1 = info[0];
                EmailAddress2 = info[1];
                EmailAddress3 = info[2];
                EmailServername = info[3];
                EmailUsername = info[4];
                EmailPassword = Base64ToString(info[5].Trim(), Encoding.ASCII);
                // For "SSL:465" this gives ["SSL", "465"]; a line without ':' gives one part and
                // an empty PortNumber.
                var serverOption = info[6].Split(':');

                // NONE and SSL map to their own display names, and any other value, including TLS,
                // maps to the TLS name; this object is built fresh rather than taken from
                // AlertSettingOptions.
                AlertSettingOptionVO selectedAlertSettingOption = new AlertSettingOptionVO()
                {
                    OptionName = serverOption[0] == "NONE" ? Help.GetUIString("ALERT_USE_NONE_AUTHENTICATION") : serverOption[0] == "SSL" ? Help.GetUIString("ALERT_USE_SSL_AUTHENTICATION") : Help.GetUIString("ALERT_USE_TLS_AUTHENTICATION"),
                    OptionValue = info[6].Split(':')[0],
                    PortNumber = serverOption.Length > 1 ? serverOption[1]: ""
                };
                AlertSettingOption = selectedAlertSettingOption;

                SenderEmail = info[7];
                _alertInfor = info;
            }
            // Choices for the security option, each with its usual SMTP port: 25 without
            // encryption, 465 for SSL and 587 for TLS.
            AlertSettingOptions = new List<AlertSettingOptionVO>()
            {
                new AlertSettingOptionVO()
                {
                    OptionName = Help.GetUIString("ALERT_USE_NONE_AUTHENTICATION"),
                    OptionValue = "NONE",
                    PortNumber = "25"
                },
                new AlertSettingOptionVO()
                {
                    OptionName = Help.GetUIString("ALERT_USE_SSL_AUTHENTICATION"),
                    OptionValue = "SSL",
                    PortNumber = "465"
                },
                new AlertSettingOptionVO()
                {
                    OptionName = Help.GetUIString("ALERT_USE_TLS_AUTHENTICATION"),
                    OptionValue = "TLS",
                    PortNumber = "587"
                },
            };
            ClickHelp = new RelayCommand(param => Help.ShowHelp((Window)param, "HELP_TITLE_EMAIL_ALERT", "HELP_CONTENT_EMAIL_ALERT"));
        }

        /// <summary>
        /// Clears IsEnableTestButton for the length of the synchronous send; SendTestEmail catches
        /// send errors itself, so the flag is also restored after a failed send.
        /// </summary>
        private void ClickSendMailFunction()
        {

            IsEnableTestButton = false;
            SendTestEmail();
            IsEnableTestButton = true;
        }

        private void ClickOKFunction()
        {
            // List of string for writing Setting to file
            List<string> data = new List<string>();
            string filePath = Help.CommonApplicationData + AlertSettingFile;

            data.Add(EmailAddress1);
            data.Add(EmailAddress2);
            data.Add(EmailAddress3);
            data.Add(EmailServername);
            data.Add(EmailUsername);
            // Trimmed and Base64-encoded from ASCII bytes, the inverse of the decode in the
            // constructor; EmailPassword and AlertSettingOption must be non-null here.
            data.Add(ToBase64(EmailPassword.Trim(), Encoding.ASCII));
            data.Add(AlertSettingOption.OptionValue + ":" + AlertSettingOption.PortNumber);
            data.Add(SenderEmail);

            // End get value from property and add to list of string
            for (int i = 8; i < 24; i++)
            {
                // Add file to list of string
                data.Add(_alertInfor[i]);
            }
            data.Add(_alertInfor[24]);

            // Write data to file
            File.WriteAllLines(filePath, data);
            ClickCancelFunction();
        }

        private void ClickCancelFunction()
        {
            ClosingRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The inverse of ToBase64: "cGFzcw==" in ASCII decodes to "pass", and malformed input
        /// throws FormatException.
        /// </summary>
        public string Base64ToString(string src, Encoding encoding)
        {
            var dot = Convert.FromBase64String(src);
            return encoding.GetString(dot);
        }
        public string ToBase64(string src, Encoding encoding)
        {
            return Convert.ToBase64String(encoding.GetBytes(src));
        }

        private void Window_Loaded(Window current)
        {
            _currentWindow = current;
        }

        /// <summary>
        /// Builds a MailServer from the current fields, with the security setting in the same
        /// "OPTION:PORT" form as the file, then sends one test message to each non-empty address in
        /// order.
        /// </summary>
        private void SendTestEmail()
        {


            MailServer mailServer = new MailServer()
            {
                Host = EmailServername,
                Username = _emailUsername,
                Password = _emailPassword,
                ServerSettingOption = AlertSettingOption.OptionValue + ":" + AlertSettingOption.PortNumber,
                SenderAddress = SenderEmail
            };

            try
            {
                string content = Help.GetUIString("TEST_SEND_EMAIL_CONTENT");
                string title = Help.GetUIString("TEST_SEND_EMAIL_TITLE");

                // If one send throws, the later addresses are skipped and the error dialog shows
                // the exception message; if all three addresses are empty, nothing is sent and the
                // success dialog still appears.
                if (!string.IsNullOrEmpty(EmailAddress1)) mailServer.TestSendMails(EmailAddress1, title, content);
                if (!string.IsNullOrEmpty(EmailAddress2)) mailServer.TestSendMails(EmailAddress2, title, content);
                if (!string.IsNullOrEmpty(EmailAddress3)) mailServer.TestSendMails(EmailAddress3, title, content);

                MessageDialog.Show(Help.GetUIString("NOTIFICATION"),
                Help.GetUIString("SEND_EMAIL_SUCCESS"),
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk,
                _currentWindow,
                null);
            }
            catch (Exception e)
            {
                MessageDialog.Show(Help.GetUIString("NOTIFICATION"),
                Help.GetUIString("COULD_NOT_SEND_EMAIL"),
                MessageBoxButton.OK,
                MessageBoxImage.Error,
                _currentWindow, e.Message);
            }
        }
    }
}
