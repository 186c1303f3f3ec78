namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    ///     Base work response class.
    /// </summary>
    public abstract class WorkResponse
    {
        /// <summary>
        ///     Holds the work item ID.
        /// </summary>
        public string WorkItemId { get; set; }
    }
}
