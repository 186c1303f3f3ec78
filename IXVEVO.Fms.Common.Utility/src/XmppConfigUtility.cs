namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// The XMPP settings used while the cloud's XmppConfig or the config file gives none.
    /// </summary>
    public static class XmppConfigUtility
    {
        public const int DefaultInitialXmppBackOffLimitMin = 1;

        public const int DefaultMaxXmppBackOffLimitMin = 15;

        public const int DefaultWhiteSpaceIntervalSec = 30;

        public const int DefaultXmppIbbBlockSizeBytes = 4096;

        public const int DefaultXmppIbbTimeoutSec = 60;

        public const int DefaultXmppPingTimeoutSec = 120;
    }
}
