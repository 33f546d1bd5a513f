using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using LorneDex.WS800.Common.Mail;
using LorneDex.WS800.GUI.Utilities;
using log4net;

namespace LorneDex.WS800.GUI.ViewModel.Alerts
{
    /// <summary>
    /// Holds the alert policy read from ALERTSETTING.set and sends the alert e-mails the main
    /// windows raise while they poll the receiver. The file has 25 lines: the three recipient
    /// addresses, the SMTP host, the user name, the password in Base64, "MODE:port", the sender,
    /// then four lines (e-mail 1, e-mail 2, e-mail 3, on screen) for each alert type in the order
    /// TX off, low RF, battery runtime, low battery, and last the battery runtime threshold in
    /// hours.
    /// </summary>
    public class AlertManager
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string AlertSettingFile = @"\ALERTSETTING.set";

        public static AlertManager Instance { get; } = new AlertManager();

        private readonly string _filePath;
        private string[] _emailAddresses = new string[3];

        public Dictionary<string, bool> TXOFFCondition { get; private set; } = NewCondition();

        public Dictionary<string, bool> LowRFCondition { get; private set; } = NewCondition();

        public Dictionary<string, bool> BatteryRuntimeCondition { get; private set; } = NewCondition();

        public Dictionary<string, bool> BatteryLowCondition { get; private set; } = NewCondition();

        public double BatteryRuntimeThreshold { get; private set; } = 1;

        /// <summary>
        /// A first start has no settings file yet; the default one is written so that the alert
        /// dialogs, which read every line of it, find it.
        /// </summary>
        private AlertManager()
        {
            _filePath = Help.CommonApplicationData + AlertSettingFile;
            if (!File.Exists(_filePath))
            {
                WriteInitAlertSetting(_filePath);
            }
            LoadAlertSetting();
        }

        /// <summary>
        /// Reads the file again and hands the mail server settings to MailServer.Instance. A file
        /// that cannot be read is logged and the previous policy is kept.
        /// </summary>
        public void LoadAlertSetting()
        {
            try
            {
                var info = File.ReadAllLines(_filePath);

                _emailAddresses = new[] { info[0], info[1], info[2] };
                MailServer.Instance.Host = info[3];
                MailServer.Instance.Username = info[4];
                MailServer.Instance.Password = Encoding.ASCII.GetString(Convert.FromBase64String(info[5].Trim()));
                MailServer.Instance.ServerSettingOption = info[6];
                MailServer.Instance.SenderAddress = info[7];

                TXOFFCondition = ReadCondition(info, 8);
                LowRFCondition = ReadCondition(info, 12);
                BatteryRuntimeCondition = ReadCondition(info, 16);
                BatteryLowCondition = ReadCondition(info, 20);

                double.TryParse(info[24], System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                    System.Globalization.CultureInfo.InvariantCulture, out var hours);
                BatteryRuntimeThreshold = hours;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        public void SendTxOffNotification(string subject, string message)
        {
            SendNotification(TXOFFCondition, subject, message);
        }

        public void SendLowRfNotification(string subject, string message)
        {
            SendNotification(LowRFCondition, subject, message);
        }

        public void SendBatteryHourNotification(string subject, string message)
        {
            SendNotification(BatteryRuntimeCondition, subject, message);
        }

        public void SendBatteryLowNotification(string subject, string message)
        {
            SendNotification(BatteryLowCondition, subject, message);
        }

        /// <summary>
        /// One mail goes to every address whose box is ticked for this alert type, recipients
        /// separated by ';'. It is sent off the UI thread, since the callers run in the status
        /// poll; MailServer.SendMails logs a failure.
        /// </summary>
        private void SendNotification(Dictionary<string, bool> condition, string subject, string message)
        {
            var tos = string.Join(";", Enumerable.Range(0, 3)
                .Where(i => condition["Email" + (i + 1)] && !string.IsNullOrWhiteSpace(_emailAddresses[i]))
                .Select(i => _emailAddresses[i].Trim()));
            if (tos.Length == 0)
            {
                return;
            }

            Task.Run(() => MailServer.Instance.SendMails(tos, subject, message));
        }

        private static Dictionary<string, bool> ReadCondition(string[] info, int first)
        {
            return new Dictionary<string, bool>
            {
                { "Email1", Convert.ToBoolean(info[first]) },
                { "Email2", Convert.ToBoolean(info[first + 1]) },
                { "Email3", Convert.ToBoolean(info[first + 2]) },
                { "GUI", Convert.ToBoolean(info[first + 3]) }
            };
        }

        private static Dictionary<string, bool> NewCondition()
        {
            return new Dictionary<string, bool> { { "Email1", false }, { "Email2", false }, { "Email3", false }, { "GUI", false } };
        }

        /// <summary>
        /// No addresses, no server, no password, no security on port 25, no sender, every alert
        /// off and a threshold of 1 hour.
        /// </summary>
        private static void WriteInitAlertSetting(string filePath)
        {
            var data = new List<string> { "", "", "", "", "", "", "NONE:25", "" };
            for (int i = 0; i < 16; i++)
            {
                data.Add("False");
            }
            data.Add("1");
            File.WriteAllLines(filePath, data);
        }
    }
}
