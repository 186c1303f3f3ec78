namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    ///     Base work request class.
    /// </summary>
    public abstract class WorkRequest
    {
        /// <summary>
        ///     Holds the work item ID.
        /// </summary>
        public string WorkItemId { get; set; }
    }
}
