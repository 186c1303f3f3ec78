namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// JSON serialization behind an interface.
    /// </summary>
    public interface IJsonConvert
    {
        /// <summary>
        /// The object as indented JSON.
        /// </summary>
        string SerializeObjectIndentedFormatting(object value);
    }
}
