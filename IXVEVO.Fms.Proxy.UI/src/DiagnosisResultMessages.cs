using System.Collections.Generic;

namespace IXVEVO.Fms.Proxy.UI
{
    /// <summary>
    /// A class used to associated diagnostic result messages for model displays.
    /// This is must be a reference type; therefore it is a class rather than
    /// a struct.
    /// </summary>
    public class DiagnosisResultMessages
    {
        private string message;
        private string correctiveActionMessage;
        /// <summary>
        /// This is never null after construction, so the lookup needs no null check.
        /// </summary>
        private Dictionary<int, string> specificCorrectiveActionMessageDictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosisResultMessages"/> class.
        /// </summary>
        /// <param name="generalMessage">The general message.</param>
        /// <param name="correctiveMessage">The corrective message.</param>
        /// <param name="specificMessageDictionary">The specific message dictionary.</param>
        public DiagnosisResultMessages(
            string generalMessage,
            string correctiveMessage,
            Dictionary<int, string> specificMessageDictionary)
        {
            this.Message = generalMessage;
            this.CorrectiveActionMessage = correctiveMessage;
            // A null dictionary is replaced with an empty one, so every lookup returns an empty
            // string. A non-null dictionary is shared with the caller, not copied.
            if (null != specificMessageDictionary)
            {
                this.specificCorrectiveActionMessageDictionary = specificMessageDictionary;
            }
            else
            {
                this.specificCorrectiveActionMessageDictionary = new Dictionary<int, string>();
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        /// <summary>
        /// Gets or sets the corrective action message.
        /// </summary>
        /// <value>
        /// The corrective action message.
        /// </value>
        public string CorrectiveActionMessage
        {
            get { return this.correctiveActionMessage; }
            set { this.correctiveActionMessage = value; }
        }

        /// <summary>
        /// Specifics the corrective action message.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        public string SpecificCorrectiveActionMessage(int error)
        {
            // Codes that are not in the dictionary give an empty string, never null and never an
            // exception.
            var message = "";

            if (this.specificCorrectiveActionMessageDictionary.ContainsKey(error))
            {
                message = this.specificCorrectiveActionMessageDictionary[error];
            }

            return message;
        }
    }
}
