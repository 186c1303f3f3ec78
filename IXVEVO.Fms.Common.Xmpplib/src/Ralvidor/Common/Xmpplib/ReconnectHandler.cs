/*
 * Declares a callback type that takes no arguments and returns nothing, so subscribers get no
 * reconnect details.
 */
namespace IXVEVO.Fms.Common.Xmpplib
{
    public delegate void ReconnectHandler();
}
