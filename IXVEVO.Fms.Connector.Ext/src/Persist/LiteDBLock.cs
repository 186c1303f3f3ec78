namespace IXVEVO.Fms.Connector.Ext.Persist
{
    /// <summary>
    /// Process-wide lock shared by every LiteDB store that opens the connector database.
    /// </summary>
    public static class LiteDBLock
    {
        /// <summary>
        /// This static lock protects access to the LiteDB database for the device table.
        /// This DB is used for device discovery.  This lock should only be used during
        /// read/write operations.
        /// </summary>
        public static readonly object DbLock = new object();
    }
}
