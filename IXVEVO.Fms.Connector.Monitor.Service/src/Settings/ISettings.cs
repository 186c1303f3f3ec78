namespace IXVEVO.Fms.Connector.Monitor.Settings
{
    /// <summary>
    /// The Monitor's own settings file; protected settings are kept per owner id and expire.
    /// </summary>
    public interface ISettings
    {
        string Read(string setting);

        void Save(string setting, string value);

        string ProtectedRead(string setting, string id);

        void ProtectedSave(string setting, string value, string id);

        void PurgeExpiredSettings();
    }
}
