using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using LiteDB;

namespace IXVEVO.Fms.Connector.Ext.Persist
{
    /// <summary>
    /// IPAddress is the lookup key for these records; the data store gives it a unique index.
    /// </summary>
    public class DSDeviceListDevice
    {
        /// <summary>
        /// Gets or sets the IP Address of device
        /// </summary>
        public string IPAddress { get; set; }

        public string Result { get; set; }
        /// <summary>
        /// Gets or sets the InsertTime of device received time
        /// </summary>
        public DateTime? InsertTime { get; set; }

        /// <summary>
        /// Gets or sets the UpdateTime of device received time
        /// </summary>
        public DateTime? UpdateTime { get; set; }

        public int Id { get; set; }
    }

    /// <summary>
    /// Interacts with database for DS Device List Device table.
    /// </summary>
    public class DeviceListDeviceDS : IDeviceListDeviceDS
    {
        /// <summary>
        /// This collection shares ConnectorData.db with the credentials store, so the same
        /// LiteDBLock.DbLock guards it.
        /// </summary>
        private const string collectionName = "devicelist";
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DeviceListDeviceDS));

        /// <summary>
        ///     The connection string used to access the data store
        /// </summary>
        private readonly string connectionString = DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db");

        public DeviceListDeviceDS()
        {
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    try
                    {
                        // The unique index rejects a second record with the same IP address; a
                        // failure here is logged and construction continues.
                        db.GetCollection<DSDeviceListDevice>(collectionName).EnsureIndex(x => x.IPAddress, true);
                        tracer.DebugMsg("DeviceListDeviceDS Connection created.");
                    }
                    catch (LiteException ex)
                    {
                        tracer.ErrorMsg("Exception thrown while initializing data store", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Updates existing device and inserts if it is not found in the DB
        /// </summary>
        /// <param name="devices">The device list</param>
        public void UpsertDevices(IReadOnlyCollection<DSDeviceListDevice> devices)
        {
            Guard.ArgumentNotNull(devices, nameof(devices));

            lock (LiteDBLock.DbLock)
            {
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<DSDeviceListDevice>(collectionName);

                        if (collection != null)
                        {
                            // One UTC timestamp is taken for the whole batch, so every device
                            // upserted in a call gets the same time.
                            var currentTime = DateTime.UtcNow;
                            foreach (var dev in devices)
                            {
                                // Devices are matched by IP address, so duplicates within one
                                // batch update the same record one after another.
                                var newDev = collection.Find(d => d.IPAddress == dev.IPAddress, 0, int.MaxValue)?.FirstOrDefault();

                                if (newDev == null)
                                {
                                    // A new device gets equal insert and update times.
                                    dev.InsertTime = currentTime;
                                    dev.UpdateTime = currentTime;
                                    collection.Insert(dev);
                                }
                                else
                                {
                                    // The stored Id and InsertTime are copied onto the incoming
                                    // object, so the original insert time is kept and only
                                    // UpdateTime advances.
                                    dev.Id = newDev.Id;
                                    dev.InsertTime = newDev.InsertTime;
                                    dev.UpdateTime = currentTime;
                                    collection.Update(dev);
                                }
                            }
                        }
                    }
                }
                catch (LiteException ex)
                {
                    // A LiteException stops the batch, and devices already written before it stay
                    // written.
                    tracer.ErrorMsg("Exception while upserting device", ex);
                }
            }
        }

        /// <summary>
        /// Returns the list of devices that are persisted from the JSON, with the latest computed scans.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<DSDeviceListDevice> RetrieveDevices()
        {
            // This method catches no LiteException, so database errors reach the caller.
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var col = db.GetCollection<DSDeviceListDevice>(collectionName);
                    var devices = col?.FindAll();

                    // An empty list is returned when the read yields null, so callers need no null
                    // check.
                    if (devices == null)
                    {
                        tracer.WarningMsg("No devices were found.");
                        return new List<DSDeviceListDevice>();
                    }

                    // Count() enumerates the result once more before ToList().
                    tracer.InfoMsg("Retrieved {0} devices from database.", null, devices.Count());
                    return devices.ToList();
                }
            }
        }

        /// <summary>
        /// Deletes a batch of devices
        /// </summary>
        /// <param name="devices">The list of devices to be removed</param>
        public void RemoveDevices(IReadOnlyCollection<DSDeviceListDevice> devices)
        {
            Guard.ArgumentNotNull(devices, nameof(devices));

            lock (LiteDBLock.DbLock)
            {
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DSDeviceListDevice>(collectionName);
                        foreach (var mDev in devices)
                        {
                            // A device that deletes nothing is logged and skipped, and removal
                            // continues with the remaining devices.
                            if (!Convert.ToBoolean(col.DeleteMany(d => d.IPAddress == mDev.IPAddress)))
                            {
                                tracer.ErrorMsg("Failed to remove device {0}", null, mDev.IPAddress);
                                continue;
                            }

                            tracer.InfoMsg("Removed device {0}", null, mDev.IPAddress);
                        }
                    }
                }
                catch (LiteException ex)
                {
                    tracer.ErrorMsg("Exception while removing device", ex);
                }
            }
        }

        public void DropCollection()
        {
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    db.DropCollection(collectionName);
                }
            }
        }

        #region IDisposable

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or
        ///     resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or
        ///     resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing"> Determine whether managed resources should be managed as well. </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
