using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// IJsonConvert over Json.NET.
    /// </summary>
    public class JsonConvertWrapper : IJsonConvert
    {
        /// <summary>
        /// Indented output; any JsonConvert.DefaultSettings still apply.
        /// </summary>
        public string SerializeObjectIndentedFormatting(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }
    }
}
