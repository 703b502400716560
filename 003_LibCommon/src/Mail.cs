/*
 * Sends one plain-text UTF-8 message over SMTP with SSL, signing in with the sender address as the
 * user name and the given password.
 */
using System.Linq;
using System.Text;
using System.Net.Mail;

namespace Lib.Common
{
    public static class Mail
    {
        public static void SendMail(string smtpServer, string password, 
            string from, string subject, string body, params string[] tos)
        {
            var client = new SmtpClient(smtpServer);
            client.Credentials = new System.Net.NetworkCredential(from, password);
            client.EnableSsl = true;

            MailMessage message = new MailMessage();
            message.From = new MailAddress(from);

            // Each address in tos becomes a To recipient; an empty list leaves none.
            foreach(var to in tos)
                message.To.Add(new MailAddress(to));

            message.Subject = subject;
            message.Body = body;
            message.BodyEncoding = System.Text.Encoding.UTF8;
            message.SubjectEncoding = System.Text.Encoding.UTF8;
            message.IsBodyHtml = false;
            message.Priority = MailPriority.Normal;
            // Sends synchronously; address or SMTP errors propagate to the caller.
            client.Send(message);
        }
    }
}
