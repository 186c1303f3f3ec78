namespace IXVEVO.Fms.Connector.Ext.Persist
{
    /// <summary>
    /// Entropy for device credentials
    /// </summary>
    public class DSEntropy
    {
        /// <summary>
        /// Gets or sets entropy id
        /// </summary>
        /// <value>
        /// Entropy Id (1 or 2)
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets base64 encoded entropy
        /// </summary>
        /// <value>
        /// Base64 encoded entropy
        /// </value>
        public string Entropy { get; set; }
    }
}
