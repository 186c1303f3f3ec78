/*
 * Declares named settings read with a default, in plain or decrypted form, with an
 * addDefaultToSettings flag on some reads. It also has plain and encrypted writes and a Changed
 * event.
 */
namespace IXVEVO.Fms.Proxy
{
    using System;

    public interface IConfigFile
    {
        string GetConfigItem(string itemName, string itemDefault);

        string GetConfigItem(string itemName, string itemDefault, bool addDefaultToSettings);

        string GetDecryptedConfigItem(string item, string itemDefault, bool addDefaultToSettings);

        void SetConfigItem(string itemName, string itemValue);

        void SetEncryptedConfigItem(string itemName, string itemValue);

        event EventHandler Changed;
    }
}
