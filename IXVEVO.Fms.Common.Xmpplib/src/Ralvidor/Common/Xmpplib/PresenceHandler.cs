/*
 * Declares a callback delegate that receives a user string and a PresenceState value.
 */
namespace IXVEVO.Fms.Common.Xmpplib
{
    public delegate void PresenceHandler(string user, PresenceState state);
}
