namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Privacy protocol used by SNMPv3
    /// </summary>
    public enum PrivacyProtocolType
    {
        /// <summary>
        /// Des
        /// </summary>
        Des = 0,

        /// <summary>
        /// Aes128
        /// </summary>
        Aes128 = 1,
    }
}
