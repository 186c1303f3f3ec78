/*
 * Lists three operation kinds, numbered from zero in the order Login, Reconnect, Send.
 */
namespace IXVEVO.Fms.Common.Xmpplib
{
    using System.Diagnostics.CodeAnalysis;

    public enum RetryOperation
    {
        /// <summary>
        /// Silences the code-analysis naming rule that flags the term in the member name Login.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Login")]
        Login,
        Reconnect,
        Send
    }
}
