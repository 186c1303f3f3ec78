using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Common.Api.Proxy.Poller
{
    /// <summary>
    /// Reads the untyped data of a polling instruction or request (JSON as read into an object)
    /// as the type its kind says it is.
    /// </summary>
    public static class GenericDeserializationUtility
    {
        /// <summary>
        /// The data as a T; default when there is no data or it does not read as a T.
        /// </summary>
        public static T DeserializeAs<T>(object data)
        {
            if (data == null)
            {
                return default(T);
            }

            if (data is T)
            {
                return (T)data;
            }

            try
            {
                var token = data as JToken ?? JToken.Parse(data as string ?? JsonConvert.SerializeObject(data));
                return token.ToObject<T>();
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
    }
}
