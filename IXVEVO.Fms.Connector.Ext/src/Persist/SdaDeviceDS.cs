using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using LiteDB;

namespace IXVEVO.Fms.Connector.Ext.Persist
{
    /// <summary>
    /// The devices that announced themselves through the Smart Device Agent, in the "sdadevices"
    /// collection of ConnectorData.db, one record per SDA device id (a new announcement replaces
    /// the old record). One instance serves the process.
    /// </summary>
    public sealed class SdaDeviceDS
    {
        private const string CollectionName = "sdadevices";
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(SdaDeviceDS));

        private readonly string connectionString = DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db");

        public static SdaDeviceDS Instance { get; } = new SdaDeviceDS();

        private SdaDeviceDS()
        {
        }

        public IReadOnlyCollection<SdaDevice> GetSdaDevices()
        {
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    return db.GetCollection<SdaDevice>(CollectionName).FindAll().ToList();
                }
            }
        }

        /// <summary>
        /// False when the device has no SDA id or the store fails.
        /// </summary>
        public bool InsertSdaDevice(SdaDevice device)
        {
            if (string.IsNullOrEmpty(device?.SdaDeviceId))
            {
                return false;
            }

            lock (LiteDBLock.DbLock)
            {
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<SdaDevice>(CollectionName);
                        collection.DeleteMany(x => x.SdaDeviceId == device.SdaDeviceId);
                        collection.Insert(device);
                        return true;
                    }
                }
                catch (LiteException ex)
                {
                    Tracer.ErrorMsg("Storing SDA device {0} failed", ex, device.SdaDeviceId);
                    return false;
                }
            }
        }
    }
}
