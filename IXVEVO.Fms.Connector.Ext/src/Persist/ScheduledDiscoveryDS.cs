/*
 * Stores scheduled discoveries as DSScheduledDiscovery records in the "discoveries" collection of
 * the LiteDB file named by ConnectionString. Each operation takes the static LiteDBLock.DbLock,
 * opens a new LiteDatabase, does its work and disposes it, so calls run one at a time with any
 * other code that takes the same lock. Domain objects are converted to the stored shape on the way
 * in and converted back with ToScheduledDiscovery on the way out. A LiteException is logged and
 * rethrown as a PersistenceException that carries only its message.
 */
namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Ext.Discovery;
    using LiteDB;

    public class ScheduledDiscoveryDS : IScheduledDiscoveryDS
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ScheduledDiscoveryDS));

        /// <summary>
        /// Name of collection
        /// </summary>
        public static readonly string CollectionName = "discoveries";

        /// <summary>
        /// connection string to LiteDB
        /// </summary>
        public static readonly string ConnectionString = DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db");

        public IEnumerable<ScheduledDiscovery> RetrieveDiscoveries()
        {
            // Add the lock to define an exclusive access block for writing to the database
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (LiteDatabase db = new LiteDatabase(ConnectionString))
                    {
                        var dsDiscoveries = db.GetCollection<DSScheduledDiscovery>(CollectionName);
                        // ToList runs the query while the database is still open. A lazy sequence
                        // returned from here would be enumerated after the using block had
                        // disposed the database.
                        return dsDiscoveries.FindAll().Select(d => d.ToScheduledDiscovery()).ToList();
                    }
                }
            }
            catch (LiteException x)
            {
                tracer.ErrorMsg("Error trying to retrieve scheduled discoveries", x);
                // The original LiteException goes to the log but is not attached as an inner
                // exception.
                throw new PersistenceException(x.Message);
            }
        }

        public ScheduledDiscovery Create(DeviceDiscoverySettings settings)
        {
            Guard.ArgumentNotNull(settings, "settings");
            var now = DateTime.UtcNow;

            // Only Settings is set here; the stored Id comes from the insert below.
            ScheduledDiscovery sdiscovery = new ScheduledDiscovery { Settings = settings };

            DSScheduledDiscovery dsDiscovery = new DSScheduledDiscovery(sdiscovery)
                                       {
                                           InsertTime = now,
                                           UpdateTime = now
                                       };

            // Results.NextRun is null unless the input arrived with Info carrying a NextRun, so by
            // default the first run is due now. This uses local DateTime.Now, while InsertTime and
            // UpdateTime use UTC.
            if (!dsDiscovery.Results.NextRun.HasValue)
            {
                dsDiscovery.Results.NextRun = DateTime.Now;
            }

            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (LiteDatabase db = new LiteDatabase(ConnectionString))
                    {
                        var dsDiscoveries = db.GetCollection<DSScheduledDiscovery>(CollectionName);
                        // LiteDB maps the int Id property to the document key. Because Id is still
                        // 0, LiteDB assigns an auto-incremented value and writes it back to
                        // dsDiscovery.Id, which the log line and the returned object then carry.
                        dsDiscoveries.Insert(dsDiscovery);
                        tracer.InfoMsg("Inserted scheduled discovery with Id: {0}", dsDiscovery.Id);
                    }
                }
            }
            catch (LiteException x)
            {
                tracer.ErrorMsg("Error trying to create a scheduled discovery", x);
                throw new PersistenceException(x.Message);
            }

            return dsDiscovery.ToScheduledDiscovery();
        }

        public bool UpdateInfo(int id, DiscoveryScheduleInfo info)
        {
            // A null info returns false without opening the database.
            if (info == null)
            {
                return false;
            }

            bool updated = false;
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (LiteDatabase db = new LiteDatabase(ConnectionString))
                    {
                        var dsDiscoveries = db.GetCollection<DSScheduledDiscovery>(CollectionName);

                        // Returning false here still releases the lock and disposes the database,
                        // because both lock and using unwind on return.
                        var sdiscovery = dsDiscoveries.Find(d => d.Id == id).FirstOrDefault();
                        if (sdiscovery == null)
                        {
                            return false;
                        }

                        sdiscovery.UpdateTime = DateTime.UtcNow;
                        // Results are replaced as a whole and UpdateTime is refreshed, while
                        // Settings and InsertTime keep their stored values.
                        sdiscovery.Results = new DSDiscoveryResults
                                                 {
                                                     DevicesFoundCount = info.DeviceFound,
                                                     ElapsedSec = info.ElapsedTime?.TotalSeconds,
                                                     LastRun = info.LastRun,
                                                     NextRun = info.NextRun
                                                 };

                        // Update reports whether a document with this key was found and rewritten;
                        // a false result is logged as a warning and returned.
                        updated = dsDiscoveries.Update(sdiscovery);

                        if (updated)
                        {
                            tracer.InfoMsg("Updated results for scheduled discovery with Id: {0}", sdiscovery.Id);
                        }
                        else
                        {
                            tracer.WarningMsg("Failed to update scheduled discovery with Id: {0}", sdiscovery.Id);
                        }
                    }
                }
            }
            catch (LiteException x)
            {
                tracer.ErrorMsg("Error trying to update scheduled discovery", x);
                throw new PersistenceException(x.Message);
            }

            return updated;
        }

        public bool Delete(int id)
        {
            bool deleted;
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (LiteDatabase db = new LiteDatabase(ConnectionString))
                    {
                        var dsDiscoveries = db.GetCollection<DSScheduledDiscovery>(CollectionName);
                        // DeleteMany returns the number of documents removed. Deleted is true when
                        // at least one record had this Id and false when none did, for example an
                        // id that was already deleted.
                        deleted = dsDiscoveries.DeleteMany(d => d.Id == id) != 0;

                        if (deleted)
                        {
                            tracer.InfoMsg("Deleted scheduled discovery with Id: {0}", id);
                        }
                        else
                        {
                            tracer.WarningMsg("Failed to delete scheduled discovery with Id: {0}", id);
                        }
                    }
                }
            }
            catch (LiteException x)
            {
                tracer.ErrorMsg("Error trying to delete scheduled discovery", x);
                throw new PersistenceException(x.Message);
            }

            return deleted;
        }
    }
}
