using System;
using System.Collections.ObjectModel;

using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Access to stored settings by name. Disposing it releases the backing store.
    /// </summary>
    public interface IConfigFile : IDisposable
    {
        string GetConfigItem(string itemName, string itemDefault);

        /// <summary>
        /// If addDefaultToSettings is true, a missing item is written to the settings using the
        /// default value.
        /// </summary>
        string GetConfigItem(string itemName, string itemDefault, bool addDefaultToSettings);

        /// <summary>
        /// Reads an item that was stored through SetEncryptedConfigItem.
        /// </summary>
        string GetDecryptedConfigItem(string item, string itemDefault, bool addDefaultToSettings);

        void SetConfigItem(string itemName, string itemValue);

        void SetEncryptedConfigItem(string itemName, string itemValue);

        ConnectorConfigSettingsResults SetConnectorConfigurationSettings(ConnectorConfigurationSettings configSettings);

        /// <summary>
        /// Deletes every named entry in a single call.
        /// </summary>
        void RemoveConfigFileEntries(Collection<string> entriesToRemove);

        /// <summary>
        /// Gets the config item, or null when it is not set; nothing is added to the settings.
        /// </summary>
        string GetConfigItem(string itemName);
    }
}
