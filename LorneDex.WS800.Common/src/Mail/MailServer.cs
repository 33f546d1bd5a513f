/*
 * Sends plain-text mail from a shared singleton over one of two routes: the CDO COM library, or
 * MailKit. Callers first set Host, the optional Username and Password, and ServerSettingOption as
 * "MODE:port", for example "SSL:465". Both routes read these properties on every send. The CDO
 * route writes the sender address into _senderAddress, and the MailKit route reads that field as
 * its From address. So the sender must be set through SenderAddress, or by an earlier CDO send,
 * before MailKit is used. SendMails and SendMailsWithCDO log failures and swallow them, while
 * TestSendMails lets them reach the caller.
 */
using ADODB;
using CDO;
using log4net;
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LorneDex.WS800.Common.Mail
{
    public class MailServer : IMailServer
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared between the two send routes. CDO overwrites it on each send, and MailKit only
        /// reads it.
        /// </summary>
        private string _senderAddress;

        public static MailServer Instance { get; } = new MailServer();

        public void SendMailsWithCDO(string tos, string subject, string message)
        {
            try
            {
                SendmailMethod(tos, subject, message);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        public string Host { get; set; }
        public string Username { set; get; }
        public string Password { set; get; }
        public string SenderAddress
        {
            // Throws NullReferenceException until an address has been set or a CDO send has run.
            get { return _senderAddress.ToString(); }
            set { _senderAddress = value; }
        }

        public string ServerSettingOption { get; set; }

        public bool UseSSL { get; set; }


        /// <summary>
        /// Unlike SendMails, this method catches nothing, so a caller testing the settings sees the
        /// connection or authentication exception itself.
        /// </summary>
        public void TestSendMails(string tos, string subject, string message)
        {
            SendEmailWithMailKitMethod(tos, subject, message);
        }


        private void SendmailMethod(string tos,
                        string subject, string message)
        {
            IConfiguration iConfg;
            Fields oFields;
            // Index 1 must hold the port. "SSL" alone throws IndexOutOfRangeException, and a port
            // that is not a number makes int.Parse throw FormatException.
            string[] serverSettingOption = this.ServerSettingOption.Split(':');
            // Creates the CDO Message COM object from its class ID. The configuration fields below
            // belong to this message only.
            Message cdoMessage = (Message)Activator.CreateInstance(
                                Marshal.GetTypeFromCLSID(
                                new Guid(@"CD000001-8B95-11D1-82DB-00C04FB1625D")));
            iConfg = cdoMessage.Configuration;
            oFields = iConfg.Fields;
            oFields["http://schemas.microsoft.com/cdo/configuration/sendusing"].Value = 2;
            oFields["http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value = this.Host;
            oFields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value = int.Parse(serverSettingOption[1]);
            // Any mode other than "NONE" turns SSL on here, "TLS:587" included. The MailKit route
            // enables SSL only for "SSL".
            if (!"NONE".Equals(serverSettingOption[0]))
            {
                oFields["http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value = true;
            }

            // Supplying either credential alone is enough to turn authentication on.
            if (!string.IsNullOrEmpty(this.Username) || !string.IsNullOrEmpty(this.Password))
            {
                oFields["http://schemas.microsoft.com/cdo/configuration/sendusername"].Value = this.Username;
                oFields["http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value = this.Password;
                oFields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value = 1; // 1 is auth request
            }

            // The sender becomes the user name, or a fixed mailbox name when the user name is
            // empty, followed by "@" and Host. This replaces any value set through SenderAddress.
            _senderAddress = (String.IsNullOrEmpty(this.Username) ? "LorneDex_WS800_Dialog20@" + this.Host : this.Username + "@" + this.Host);

            // The field changes take effect on the configuration only after Update, which must
            // come before Send.
            oFields.Update();
            cdoMessage.Subject = subject;
            cdoMessage.From = _senderAddress;
            cdoMessage.To = tos;
            cdoMessage.TextBody = message;
            cdoMessage.Send();
        }

        private void SendEmailWithMailKitMethod(string tos, string subject, string message)
        {
            string[] serverSettingOption = this.ServerSettingOption.Split(':');
            // Overwrites Port on each call, so its default of 25 is never what this route connects
            // with.
            this.Port = int.Parse(serverSettingOption[1]);

            var mimeMessage = new MimeMessage();
            mimeMessage.From.Add(new MailboxAddress("", _senderAddress));
            List<MailboxAddress> mailBoxAddresses = new List<MailboxAddress>();
            // Recipients are separated by ";" and blank or whitespace-only entries are skipped.
            // For example, "a;;b; " yields two recipients.
            string[] sTos = tos.Split(';');
            for (int i = 0; i < sTos.Length; i++)
            {
                if (!string.IsNullOrEmpty(sTos[i]) && !string.IsNullOrWhiteSpace(sTos[i]))
                {
                    mailBoxAddresses.Add(new MailboxAddress("", sTos[i]));
                }
            }

            mimeMessage.To.AddRange(mailBoxAddresses);
            mimeMessage.Subject = subject;

            mimeMessage.Body = new TextPart("plain")
            {
                Text = message
            };

            using (var client = new SmtpClient())
            {
                if ("SSL".Equals(serverSettingOption[0]))
                {
                    // Passing true opens an SSL connection from the start. Passing false lets
                    // MailKit upgrade with STARTTLS if the server offers it.
                    client.Connect(Host, Port, true);
                }
                else
                {
                    client.Connect(Host, Port, false);
                }


                // Dropping XOAUTH2 makes Authenticate fall back to a password-based mechanism for
                // the given user name and password.
                client.AuthenticationMechanisms.Remove("XOAUTH2");

                if (!string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password))
                {
                    client.Authenticate(Username, Password);
                }

                client.Send(mimeMessage);
                client.Disconnect(true);
            }

        }

        public int Port { get; set; } = 25;

        /// <summary>
        /// The completion message is logged even when sending failed, because it follows the catch
        /// block.
        /// </summary>
        public void SendMails(string tos, string subject, string message)
        {
            logger.Info("Starting send mail...");
            try
            {
                SendEmailWithMailKitMethod(tos, subject, message);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            logger.Info("Sending mail completed!");
        }
    }
}
