/*
 * Declares a public delegate type that takes no arguments and returns nothing.
 */
namespace IXVEVO.Fms.Common.Xmpplib
{
    public delegate void PingTimeoutHandler();
}
