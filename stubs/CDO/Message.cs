// Stand-in for CDO.Message (CDO COM interop): a plain-text message that Send hands to MailKit, using the configuration fields.
using System;
using System.Collections.Generic;
using MailKit.Net.Smtp;
using MimeKit;

namespace CDO
{
    public class Message
    {
        private const string Schema = "http://schemas.microsoft.com/cdo/configuration/";

        public IConfiguration Configuration { get; } = new Configuration();

        public string Subject { get; set; }
        public string From { get; set; }
        // Recipients separated by commas or semicolons.
        public string To { get; set; }
        public string TextBody { get; set; }

        // Sends over the network (sendusing 2) to smtpserver:smtpserverport;
        // smtpusessl connects over SSL and smtpauthenticate 1 logs in with sendusername/sendpassword.
        public void Send()
        {
            // The sendusing field is never read, so Send always connects over SMTP, unlike CDO,
            // which with sendusing 1 writes the message to a pickup directory.
            var fields = Configuration.Fields;
            string host = Convert.ToString(fields[Schema + "smtpserver"].Value);
            int port = Convert.ToInt32(fields[Schema + "smtpserverport"].Value);
            bool useSsl = Convert.ToBoolean(fields[Schema + "smtpusessl"].Value);
            // Only 1 logs in here, whereas CDO takes 2 as NTLM authentication.
            bool authenticate = Convert.ToInt32(fields[Schema + "smtpauthenticate"].Value) == 1;

            var mimeMessage = new MimeMessage();
            mimeMessage.From.Add(MailboxAddress.Parse(From));
            var tos = new List<MailboxAddress>();
            foreach (string to in (To ?? string.Empty).Split(',', ';'))
            {
                if (!string.IsNullOrWhiteSpace(to))
                {
                    tos.Add(MailboxAddress.Parse(to.Trim()));
                }
            }
            mimeMessage.To.AddRange(tos);
            mimeMessage.Subject = Subject;
            mimeMessage.Body = new TextPart("plain")
            {
                Text = TextBody
            };

            using (var client = new SmtpClient())
            {
                client.Connect(host, port, useSsl);
                if (authenticate)
                {
                    client.Authenticate(Convert.ToString(fields[Schema + "sendusername"].Value), Convert.ToString(fields[Schema + "sendpassword"].Value));
                }
                client.Send(mimeMessage);
                client.Disconnect(true);
            }
        }
    }
}
