/*
 * An internal contract for sending one subject and message to recipients.
 */
namespace LorneDex.WS800.Common.Mail
{
    interface IMailServer
    {
        void SendMails(string tos, string subject, string message);
    }
}
