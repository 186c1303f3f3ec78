namespace IXVEVO.Fms.Common.Code.EventRouter
{
    /// <summary>
    /// Published when a config item is set or removed; filters match its "name" and "value".
    /// </summary>
    public class ConfigItemChangedEvent : FmsEvent
    {
        public ConfigItemChangedEvent(string key, string value)
        {
            Key = key;
            Value = value;
            this["name"] = key;
            this["value"] = value;
        }

        public string Key { get; private set; }

        public string Value { get; private set; }
    }
}
