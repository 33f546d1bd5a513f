using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LorneDex.WS800.Common.Mail;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Translation.Properties;
using netDumbster.smtp;
using Xunit;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// The alert e-mail and the "send test mail" of the e-mail setup, through Common's MailServer
    /// (MailKit) to a netDumbster SMTP server on 127.0.0.1. AlertManager itself lives in the WPF
    /// project, so the mail is built here as it builds it: the subject is ALERT_EMAIL_TITLE plus the
    /// alert line the main window formats, the body is the line, and the ticked recipients are
    /// joined with ';'; MailServer is set up as AlertManager.LoadAlertSetting sets it from
    /// ALERTSETTING.set ("NONE:port", sender line).
    /// </summary>
    public class AlertMailTests
    {
        [Fact]
        public void AlertMail_reaches_the_ticked_recipients_with_the_alert_subject_and_line()
        {
            using (var smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build())
            {
                var mailServer = new MailServer
                {
                    Host = "127.0.0.1",
                    Username = "",
                    Password = "",
                    ServerSettingOption = "NONE:" + smtp.Configuration.Port,
                    SenderAddress = "receiver@lornedex.test"
                };
                var line = string.Format(Resources.ALERT_TX_OFF_ON_SLOT, 2);
                var subject = Resources.ALERT_EMAIL_TITLE + line;

                mailServer.SendMails("first@lornedex.test;third@lornedex.test", subject, line);

                for (var i = 0; i < 50 && smtp.ReceivedEmailCount == 0; i++)
                {
                    Thread.Sleep(100);
                }
                var mail = Assert.Single(smtp.ReceivedEmail);
                Assert.Equal(new[] { "first@lornedex.test", "third@lornedex.test" }, mail.ToAddresses.Select(a => a.Address).OrderBy(a => a));
                Assert.Equal("receiver@lornedex.test", mail.FromAddress.Address);
                Assert.Equal(subject, mail.Subject);
                Assert.Equal(line, mail.MessageParts[0].BodyData.Trim());
            }
        }

        /// <summary>
        /// The test mail must report a failure, since the e-mail setup shows COULD_NOT_SEND_EMAIL
        /// from it.
        /// </summary>
        [Fact]
        public void TestMail_reports_an_unreachable_server()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var mailServer = new MailServer
            {
                Host = "127.0.0.1",
                ServerSettingOption = "NONE:" + closedPort,
                SenderAddress = "receiver@lornedex.test"
            };

            Assert.ThrowsAny<Exception>(() => mailServer.TestSendMails("first@lornedex.test", Resources.ALERT_EMAIL_TITLE, "test"));
        }

        /// <summary>
        /// The e-mail setup lists NONE, SSL and TLS and selects the option it builds from the
        /// file's "SSL:2525" line; the combo box finds it among the listed ones by Equals.
        /// </summary>
        [Fact]
        public void SecurityOption_read_from_the_settings_file_is_one_of_the_listed_options()
        {
            var listed = new[] { "NONE", "SSL", "TLS" }.Select(v => new AlertSettingOptionVO { OptionValue = v, PortNumber = "25" }).ToList();
            var saved = "SSL:2525".Split(':');

            Assert.Equal(1, listed.IndexOf(new AlertSettingOptionVO { OptionValue = saved[0], PortNumber = saved[1] }));
        }
    }
}
