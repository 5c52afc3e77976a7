/*
 * Sends one HTML email to a single recipient over SMTP, taking the host and port from the
 * SMTP_HOST and SMTP_PORT environment variables, with fallbacks when they are unset.
 */
using System.Net;
using System.Net.Mail;

namespace Dralaza.Pos.Framework.Utils
{
    public static class Email
    {
        public static void Send(string email, string body, string subject)
        {
            // If SMTP_PORT is set but is not an integer, int.Parse throws before any message is
            // built, and send failures also reach the caller.
            var smtpClient = new SmtpClient(Environment.GetEnvironmentVariable("SMTP_HOST") ?? "secure.emailsrvr.com", int.Parse(Environment.GetEnvironmentVariable("SMTP_PORT") ?? "587"))
            {
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential("info@mailer.example", "<SMTP_PASSWORD>"),
            };

            var mailMessage = new MailMessage();
            mailMessage.IsBodyHtml = true;
            mailMessage.From = new MailAddress("info@mailer.example");
            mailMessage.To.Add(email);
            mailMessage.Body = body;
            mailMessage.Subject = subject;
            smtpClient.Send(mailMessage);
        }
    }
}
