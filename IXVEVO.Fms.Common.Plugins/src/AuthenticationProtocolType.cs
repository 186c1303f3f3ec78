namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Authentication protocol used by SNMPv3
    /// </summary>
    public enum AuthenticationProtocolType
    {
        /// <summary>
        /// MD5 authentication
        /// </summary>
        MD5 = 0,

        /// <summary>
        /// Sha1 authentication
        /// </summary>
        Sha1 = 1,
    }
}
