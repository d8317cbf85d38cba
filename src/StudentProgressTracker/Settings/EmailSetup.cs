/*
 * Holds the mail settings and delivers a report in one of two ways: over SMTP, or as a web-mail
 * compose link. Send builds one SmtpClient and one MailMessage from the properties and disposes
 * both after a single send. Any exception becomes a message box and a false result, so callers
 * only need to check the boolean. GetGmailCommand needs no server; it only escapes the recipients,
 * subject and body into a query string.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Windows;

namespace StudentProgressTracker.Settings
{
    public class EmailSetup
    {
        public bool IsSendEmail { get; set; }
        public bool IsWebMailByGoogle { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ToEmails { get; set; }
        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; }
        public bool EnableSsl { get; set; }

        /// <summary>
        /// A new setup starts with port 587 and SSL on; XML loading replaces these with the saved
        /// values where the file has them.
        /// </summary>
        public EmailSetup()
        {
            this.SmtpPort = 587;
            this.EnableSsl = true;
        }

        /// <summary>
        /// Sends an HTML mail from UserName to ToEmails (comma-separated) through the SMTP server.
        /// </summary>
        public bool Send(string html, string subject)
        {
            try
            {
                // The string form of MailMessage's recipient argument accepts a comma-separated
                // list, so each address in ToEmails becomes its own recipient, as the SMTP test
                // checks with two.
                using (var client = new SmtpClient(this.SmtpServer, this.SmtpPort))
                using (var message = new MailMessage(this.UserName, this.ToEmails, subject, html) { IsBodyHtml = true })
                {
                    client.EnableSsl = this.EnableSsl;
                    client.Credentials = new NetworkCredential(this.UserName, this.Password);
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                ShowError(ex);
                return false;
            }
        }

        private static void ShowError(Exception ex)
        {
            MessageBox.Show(ex.Message, "Email", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Each value goes through Uri.EscapeDataString, so an "&amp;" in the body becomes %26 and
        /// cannot start a new query parameter; a null ToEmails becomes an empty recipient.
        /// </summary>
        public string GetGmailCommand(string body, string subject)
        {
            return string.Format("https://mail.google.com/mail/?view=cm&fs=1&to={0}&su={1}&body={2}",
                Uri.EscapeDataString(this.ToEmails ?? string.Empty), Uri.EscapeDataString(subject), Uri.EscapeDataString(body));
        }
    }
}
