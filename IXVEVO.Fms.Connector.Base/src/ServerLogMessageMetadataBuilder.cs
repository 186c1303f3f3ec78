using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// What a server log message is about.
    /// </summary>
    public enum DestinationTargetType
    {
        Connector,
        Device
    }

    /// <summary>
    /// Builds the correlation data of a server log work result: the target the cloud files the
    /// message under.
    /// </summary>
    public class ServerLogMessageMetadataBuilder
    {
        private readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

        public ServerLogMessageMetadataBuilder WithDestination(DestinationTargetType targetType, long? targetId)
        {
            metadata["DestinationTargetType"] = targetType.ToString();
            if (targetId.HasValue)
            {
                metadata["DestinationTargetId"] = targetId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            return this;
        }

        public IDictionary<string, string> Build()
        {
            return new Dictionary<string, string>(metadata);
        }
    }
}
