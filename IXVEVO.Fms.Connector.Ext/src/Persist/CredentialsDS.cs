/*
 * Keeps device credential records and one entropy record in a LiteDB file that other stores also
 * use. Every call opens its own LiteDatabase on that file and disposes it, inside the shared
 * LiteDBLock.DbLock. Records are matched by device document id plus the credentials type name.
 * UpdateCredentials hands the stored record to UpsertCredentials, which either copies in the
 * incoming credential kinds or clears one kind, and the record is deleted once no kind is left.
 * Most LiteException failures are logged and turned into false or null, and RetrieveEntropy
 * creates its random value the first time it is asked for one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.Credentials;
using LiteDB;

namespace IXVEVO.Fms.Connector.Ext.Persist
{
    /// <summary>
    ///     The credentials repository.
    /// </summary>
    public class CredentialsDS : ICredentialsDS
    {
        /// <summary>
        /// Credential records live in this collection, and the entropy record in a separate one in
        /// the same database file.
        /// </summary>
        private const string collectionName = "credentials";
        private const string entropyCollectionName = "entropy";
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CredentialsDS));
        /// <summary>
        /// Resolved once in the constructor. No database handle is kept between calls, so this path
        /// is the only state the instance holds.
        /// </summary>
        private readonly string connectionString;

        public CredentialsDS()
        {
            tracer.DebugMsg("Connection created.");
            connectionString = DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db");
            // DeviceListDeviceDS uses the same lock object on the same file, so calls from both
            // stores run one at a time.
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var credentialsCollection = db.GetCollection<DeviceDSCredentials>(collectionName);
                    // Both indexes are non-unique because one device can hold one record per
                    // credentials type, and many devices share a type.
                    credentialsCollection.EnsureIndex(x => x.DeviceDocumentId, false);
                    credentialsCollection.EnsureIndex(x => x.DSCredentialsType, false);
                }
            }
        }

        /// <summary>
        /// Removes every record for the device and type, compared by the enum's name. It returns
        /// true even when nothing matched, and returns false only after a LiteException.
        /// </summary>
        public bool DeleteCredentials(int deviceDocumentId, DSCredentialsType credentialsType)
        {
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DeviceDSCredentials>(collectionName);
                        col.DeleteMany(x => x.DeviceDocumentId == deviceDocumentId && x.DSCredentialsType == credentialsType.ToString());
                        return true;
                    }
                }
            }
            catch (LiteException ex)
            {
                tracer.ErrorMsg("LiteException occurred", ex);
                return false;
            }
        }

        /// <summary>
        ///     Persist credentials in to CredentialRepository.
        ///     New set of credentials will insert an entry in DB.
        ///     Existing set of credentials will override (upsert) credentials of same kind.
        /// </summary>
        /// <param name="credentials"></param>
        /// <param name="isDeleteCredentials"></param>
        /// <returns></returns>
        public bool UpdateCredentials(DeviceDSCredentials credentials, bool isDeleteCredentials)
        {
            // Throws before the database is opened when credentials is null.
            Guard.ArgumentNotNull(credentials, collectionName);

            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DeviceDSCredentials>(collectionName);
                        // Skip 0 with limit int.MaxValue returns every match, but only the first
                        // match is used below.
                        var retVal = col.Find(x => x.DeviceDocumentId == credentials.DeviceDocumentId && x.DSCredentialsType == credentials.DSCredentialsType, 0, int.MaxValue);

                        // With no stored record the incoming credentials are inserted as they are,
                        // unless isDeleteCredentials is true.
                        if (retVal == null || !retVal.Any())
                        {
                            // A delete request for a device and type with nothing stored does
                            // nothing and still returns true.
                            if (!isDeleteCredentials)
                            {
                                col.Insert(credentials);
                            }
                        }
                        else
                        {
                            var persistedCredential = retVal.FirstOrDefault();
                            if (persistedCredential == null)
                            {
                                tracer.ErrorMsg("No persisted credential for credential to update.");
                                return true;
                            }

                            // The merge changes the stored object and returns it, or returns null
                            // when a delete leaves no credential kind set.
                            credentials = UpsertCredentials(persistedCredential, credentials, isDeleteCredentials);

                            if (credentials == null)
                            {
                                // The whole document is removed, not only the cleared field.
                                col.Delete(persistedCredential.Id);
                            }
                            else
                            {
                                // Update finds the document by its Id, so the stored Id must be on
                                // the object that is written.
                                credentials.Id = persistedCredential.Id;
                                col.Update(credentials);
                            }
                        }

                        return true;
                    }
                }
            }
            catch (LiteException ex)
            {
                tracer.ErrorMsg("LiteException occurred", ex);
                return false;
            }
        }

        /// <summary>
        /// On a delete request only the first non-null kind in incoming is cleared, checked in the
        /// order Admin, SnmpV1V2Read, SnmpV1V2ReadWrite, SnmpV3. For example, incoming with Admin
        /// and SnmpV3 set clears only Admin. Otherwise each non-null kind in incoming overwrites
        /// the stored one, and null kinds keep their stored values. When incoming is null, even on
        /// a delete request, the else branch runs and returns the stored record unchanged.
        /// </summary>
        private static DeviceDSCredentials UpsertCredentials(DeviceDSCredentials persisted, DeviceDSCredentials incoming, bool isDeleteRequest)
        {
            if (isDeleteRequest && incoming != null)
            {
                if (incoming.Admin != null)
                {
                    persisted.Admin = null;
                }
                else if (incoming.SnmpV1V2Read != null)
                {
                    persisted.SnmpV1V2Read = null;
                }
                else if (incoming.SnmpV1V2ReadWrite != null)
                {
                    persisted.SnmpV1V2ReadWrite = null;
                }
                else if (incoming.SnmpV3 != null)
                {
                    persisted.SnmpV3 = null;
                }

                // Example: the stored record holds only Admin and the delete names Admin, so all
                // four kinds become null and null is returned, which makes the caller delete the
                // document.
                if (persisted.SnmpV3 == null && persisted.SnmpV1V2ReadWrite == null && persisted.SnmpV1V2Read == null && persisted.Admin == null)
                {
                    persisted =  null;
                }
            }
            else
            {
                // The null-conditional operators let a null incoming fall through with no change.
                if (incoming?.Admin != null)
                {
                    persisted.Admin = incoming.Admin;
                }

                if (incoming?.SnmpV1V2Read != null)
                {
                    persisted.SnmpV1V2Read = incoming.SnmpV1V2Read;
                }

                if (incoming?.SnmpV1V2ReadWrite != null)
                {
                    persisted.SnmpV1V2ReadWrite = incoming.SnmpV1V2ReadWrite;
                }

                if (incoming?.SnmpV3 != null)
                {
                    persisted.SnmpV3 = incoming.SnmpV3;
                }
            }

            return persisted;
        }

        /// <summary>
        ///     When called, retrieves credentials persisted in the CredentialRepository.
        /// </summary>
        /// <returns>Credentials</returns>
        public IReadOnlyCollection<DeviceDSCredentials> RetrieveCredentials()
        {
            // Stays null when a LiteException is thrown, so callers get null rather than an empty
            // list.
            List<DeviceDSCredentials> retVal = null;
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DeviceDSCredentials>(collectionName);
                        // Materialised before the database is disposed at the end of the using
                        // block.
                        retVal = col.FindAll().ToList();
                    }
                }
            }
            catch (LiteException ex)
            {
                tracer.ErrorMsg("LiteException occurred", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the first record for the device and type, or null when there is none or a
        /// LiteException was logged.
        /// </summary>
        public DeviceDSCredentials RetrieveCredentials(int deviceDocumentId, DSCredentialsType dsCredentialsType)
        {
            Guard.ArgumentNotNull(dsCredentialsType, nameof(dsCredentialsType));

            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DeviceDSCredentials>(collectionName);
                        var retVal = col.Find(x => x.DeviceDocumentId == deviceDocumentId && x.DSCredentialsType == dsCredentialsType.ToString(), 0, int.MaxValue);

                        if (retVal == null || !retVal.Any())
                        {
                            return null;
                        }

                        return retVal.FirstOrDefault();
                    }
                }
            }
            catch (LiteException ex)
            {
                tracer.ErrorMsg("LiteException occurred", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns all records for the device, of any type. When nothing is stored it returns null,
        /// not an empty list.
        /// </summary>
        public IReadOnlyCollection<DeviceDSCredentials> RetrieveCredentials(int deviceDocumentId)
        {
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DeviceDSCredentials>(collectionName);
                        var retVal = col.Find(x => x.DeviceDocumentId == deviceDocumentId, 0, int.MaxValue);

                        if (retVal == null || !retVal.Any())
                        {
                            return null;
                        }

                        // The query result is copied into a list while the database is still open.
                        return retVal.ToList();
                    }
                }
            }
            catch (LiteException ex)
            {
                tracer.ErrorMsg("LiteException occurred", ex);
            }

            return null;
        }

        /// <summary>
        /// Retrieves credentials captured for all the devices in a LX cloud, that are saved, to be used while handling device jams.
        /// Should look for type to be GlobalCloud and Cloud. If not found, return empty collection.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<DeviceDSCredentials> RetrieveJamCredentials()
        {
            // Searches all devices, not a single one.
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DeviceDSCredentials>(collectionName);
                        // Types are compared by name, so a record matches when its stored string
                        // equals either enum name.
                        var retVal = col.Find(x => x.DSCredentialsType == DSCredentialsType.GlobalCloud.ToString() || x.DSCredentialsType == DSCredentialsType.Cloud.ToString(), 0, int.MaxValue);

                        // An empty list means no match, while the null at the end of the method
                        // means a LiteException was logged.
                        return retVal?.ToList() ?? new List<DeviceDSCredentials>();
                    }
                }
            }
            catch (LiteException ex)
            {
                tracer.ErrorMsg("LiteException occurred", ex);
            }

            return null;
        }

        /// <summary>
        /// The first call stores a Base64 string of fresh random entropy and returns it. Later
        /// calls return the first stored record, so the value stays the same across calls and
        /// instances while the entropy collection exists.
        /// </summary>
        public DSEntropy RetrieveEntropy()
        {
            try
            {
                lock (LiteDBLock.DbLock)
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var col = db.GetCollection<DSEntropy>(entropyCollectionName);
                        var retVal = col.FindAll();

                        if (retVal == null || !retVal.Any())
                        {
                            var entropy = new DSEntropy()
                            {
                                Entropy = Convert.ToBase64String(Encryption.GenerateRandomEntropy())
                            };

                            col.Insert(entropy);
                            return entropy;
                        }
                        return retVal.FirstOrDefault();
                    }
                }
            }
            catch (LiteException ex)
            {
                tracer.ErrorMsg("LiteException occurred", ex);
            }

            return null;
        }

        /// <summary>
        /// Drops only the credentials collection. The entropy record and the other stores'
        /// collections in the same file are kept.
        /// </summary>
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
            // Nothing is released here, because no database handle outlives a single call.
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
