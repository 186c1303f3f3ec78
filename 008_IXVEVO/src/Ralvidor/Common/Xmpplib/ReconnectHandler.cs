namespace IXVEVO.Ralvidor.Common.Xmpplib
{
    public delegate void ReconnectHandler();
}
