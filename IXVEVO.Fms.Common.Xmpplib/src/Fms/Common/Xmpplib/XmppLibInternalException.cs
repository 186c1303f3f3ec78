namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///  Below exceptions are intended for 
    ///     1. consume w/ in XmppLib ( not to be exposed to the product code )
    ///     2. Wrap the inner exception to avoid XmppLib expose its details to other modules/code
    /// </summary>
    [Serializable]
    [SuppressMessage(
      "Microsoft.Naming",
      "CA1702:CompoundWordsShouldBeCasedCorrectly",
      MessageId = "XmppLib")]
    public class XmppLibInternalException : XmppLibException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public XmppLibInternalException()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public XmppLibInternalException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected XmppLibInternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public XmppLibInternalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///  Below exceptions are intended for 
    ///     1. consume w/ in XmppLib ( not to be exposed to the product code )
    ///     2. Wrap the inner exception to avoid XmppLib expose its details to other modules/code
    /// </summary>
    [Serializable]
    [SuppressMessage(
      "Microsoft.Naming",
      "CA1702:CompoundWordsShouldBeCasedCorrectly",
      MessageId = "XmppLib")]
    [SuppressMessage(
     "Microsoft.Naming",
     "CA1726:UsePreferredTerms",
     MessageId = "Login")]
    public class XmppLibLoginException : XmppLibException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public XmppLibLoginException() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public XmppLibLoginException(string message) : base(message) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected XmppLibLoginException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public XmppLibLoginException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
