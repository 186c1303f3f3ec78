/*
 * Declares the email-sending contract that EmailNotification implements.
 */
namespace IXVEVO.Fms.Common.Notification
{
    public interface IEmailNotification
    {
        /// <summary>
        /// EmailNotification throws ArgumentNullException when any argument is null.
        /// </summary>
        void SendEmail(string smtpLocation, string address, string message, string subject);
    }
}
