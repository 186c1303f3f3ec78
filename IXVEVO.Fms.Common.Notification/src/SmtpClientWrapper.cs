using System;
using System.Net.Mail;

namespace IXVEVO.Fms.Common.Notification
{
    public interface ISmtpClient
    {
        /// <summary>
        /// Implementations send the message but do not dispose it; the caller owns it.
        /// </summary>
        void SmtpClientSend(String smtpAddress, MailMessage message);
    }

    public class SmtpClientWrapper : ISmtpClient
    {
        /// <summary>
        /// Provide the wrapper for the system.net.mail.client.
        /// This is so it is testable
        /// </summary>
        /// <param name="smtpAddress">The smtp host to use</param>
        /// <param name="message">The message to send</param>
        public void SmtpClientSend(String smtpAddress, MailMessage message)
        {
            if (smtpAddress == null)
            {
                throw new ArgumentNullException("smtpAddress", "smtp location cannot be null");
            }
            
            if (message == null)
            {
                throw new ArgumentNullException("message", "message to send cannot be null");
            }

            SmtpClient sendFrom = null;
            try
            {
                // A new client per call, taking the host from the caller; the default port is
                // used.
                sendFrom = new SmtpClient(smtpAddress);
                // Encryption is always turned on, so the server must accept an encrypted
                // connection or Send throws.
                sendFrom.EnableSsl = true;
                sendFrom.Send(message);
            }
            finally
            {
                sendFrom.Dispose();
            }
        }
    }
}
