namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// The numeric values are fixed explicitly, so renumbering would change what stored settings
    /// mean.
    /// </summary>
    public enum WebProxySelection
    {
        /// <summary>
        /// Use default (autodiscover) web proxy
        /// </summary>
        UseDefault = 0,

        /// <summary>
        /// Use user-defined web proxy
        /// </summary>
        UseUserDefined = 1,

        /// <summary>
        /// Use autoconfig json file web proxy
        /// </summary>
        UseAutoConfigScript = 2,

        IsDirect = 3,
    }
}
