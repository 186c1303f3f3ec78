/*
 * Defines a two-member enum; Offline is zero, so it is also the default value.
 */
namespace IXVEVO.Fms.Common.Xmpplib
{
    public enum PresenceState
    {
        Offline,
        Online
    }
}
