using System;
using System.Net.Mail;

namespace IXVEVO.Fms.Common.Notification
{
    public class EmailNotification : IEmailNotification
    {
        /// <summary>
        /// All sending goes through this interface so tests can swap in a fake and no mail server
        /// is contacted.
        /// </summary>
        private ISmtpClient smtpClientWrapper;
        private String fmsEmail = "noreply@mailer.example";

        public EmailNotification(ISmtpClient smtpClient)
        {
            smtpClientWrapper = smtpClient;
        }
        
        /// <summary>
        /// Send the email to the destination address over the provided smtp address
        /// 
        /// This sends the email from noreply@mailer.example
        /// </summary>
        /// <param name="smtpLocation">The smtp location to send the email from</param>
        /// <param name="address">The address to send the email to</param>
        /// <param name="message">The message that should be sent</param>
        /// <param name="subject">The subject of the message</param>
        public void SendEmail(String smtpLocation, String address, String message, String subject)
        {
            // Null checks run in parameter order, so the first missing argument is the one
            // reported.
            if(smtpLocation == null)
            {
                throw new ArgumentNullException("smtpLocation", "Need to have an smtp location to send from.");
            }
            if(address == null)
            {
                throw new ArgumentNullException("address", "Need to have a destination address.");
            }
            if(message == null)
            {
                throw new ArgumentNullException("message", "Need to have a message to send.");
            }
            if(subject == null)
            {
                throw new ArgumentNullException("subject", "Need to have a subject for the message.");
            }

            // The message is built only after all four arguments pass, so a rejected call never
            // creates a MailMessage; an empty or malformed address is left to the MailMessage
            // constructor.
            MailMessage finalMessage = new MailMessage(fmsEmail, address, subject, message);

            try
            {
                smtpClientWrapper.SmtpClientSend(smtpLocation, finalMessage);
            }
            finally
            {
                // Disposing here releases the message whether or not the send throws; the client
                // must not keep the message after SmtpClientSend returns.
                finalMessage.Dispose();
            }
        }
    }
}
