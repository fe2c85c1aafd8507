/*
 * Sends one plain-text mail through SmtpClient and reports the outcome as an EmailCode instead of
 * throwing. Every failure is also logged.
 */
using System;
using System.Net;
using System.Net.Mail;
using MelviRix.Log;

namespace MelviRix.LibMailSender
{
    /// <summary>
    /// Sends mails through the framework's SMTP client.
    /// </summary>
    public static class MailSender
    {
        /// <summary>
        /// Sends a plain text mail to sendTo (addresses separated by commas); the error is logged.
        /// </summary>
        public static EmailCode Send(EmailServer server, string sendTo, string subject, string body)
        {
            MailMessage message;
            try
            {
                // The constructor rejects a missing or malformed sender or recipient address,
                // which is reported as AddressInvalid before any server is contacted.
                message = new MailMessage(server.MailFrom, sendTo, subject, body);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return EmailCode.AddressInvalid;
            }

            try
            {
                // The message and the client are both disposed whether Send succeeds or throws.
                // Any error from connecting, logging in or sending becomes SendFailed.
                using (message)
                using (SmtpClient client = new SmtpClient(server.Host, server.Port) { EnableSsl = server.EnableSsl })
                {
                    if (!String.IsNullOrEmpty(server.UserName))
                    {
                        client.Credentials = new NetworkCredential(server.UserName, server.Password);
                    }
                    client.Send(message);
                }
                return EmailCode.None;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return EmailCode.SendFailed;
            }
        }
    }
}
