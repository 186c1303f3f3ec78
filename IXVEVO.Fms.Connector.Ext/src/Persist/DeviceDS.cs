namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Credentials;
    using IXVEVO.Fms.Connector.Ext.DeviceComm;
    using LiteDB;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Local datastore that stores specific device information for communication and associated communication messages.
    /// </summary>
    public class DeviceDS : IDeviceDS
    {
        /// <summary>
        /// The instrumentation tracer.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DeviceDS));

        /// <summary>
        /// Object to lock to preserve encryption integrity.
        /// </summary>
        private static readonly object encryptionLock = new object();

        /// <summary>
        /// The database collection name.
        /// </summary>
        private const string collectionName = "devices";

        /// <summary>
        /// The entropy collection name.
        /// </summary>
        private const string entropyCollectionName = "entropy";

        /// <summary>
        /// The encryption object.
        /// </summary>
        private readonly Encryption encryption;

        /// <summary>
        /// The responder for posting results to queue.
        /// </summary>
        private readonly IWorkResultResponder responder;

        /// <summary>
        /// The configuration file for CC configs
        /// </summary>
        private readonly IConfigFile configFile;

        /// <summary>
        /// Represents the database connection string (path).
        /// </summary>
        private readonly string connectionString = DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db");

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDS"/> class.
        /// </summary>
        /// <param name="responder">
        /// A posting mechanism for DataStore Tracking messages
        /// </param>
        /// <param name="configFile">
        /// Configuration Reader for CC Configs
        /// </param>
        public DeviceDS(IWorkResultResponder responder, IConfigFile configFile)
        {
            Guard.ArgumentNotNull(responder, "responder");
            Guard.ArgumentNotNull(configFile, "configFile");

            this.responder = responder;
            this.configFile = configFile;

            // Every database open in this class happens under the shared LiteDBLock.DbLock, and
            // each call opens and disposes its own LiteDatabase on the same file.
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(this.connectionString))
                {
                    try
                    {
                        // The unique index on IntrinsicAttribute makes a second record with the
                        // same model name and intrinsic id fail with a LiteException, which the
                        // upsert path catches and reports as false.
                        db.GetCollection<DSDevice>(collectionName).EnsureIndex(x => x.IntrinsicAttribute, true);
                        tracer.DebugMsg("Connection created.");
                    }
                    catch (LiteException ex)
                    {
                        tracer.ErrorMsg("Exception thrown while initializing data store", ex);
                    }
                }
            }

            // Entropy is read, or created on first run, after the index setup, and every later
            // encrypt and decrypt call uses this one Encryption instance.
            this.encryption = new Encryption(this.RetrieveEntropy().Entropy);
        }

        /// <summary>
        /// Retrieve a specific device with its Id.
        /// </summary>
        /// <param name="id">
        /// The Id of the device.
        /// </param>
        /// <returns>
        /// The <see cref="DSDevice"/>.
        /// </returns>
        public DSDevice GetDevice(int id)
        {
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(this.connectionString))
                {
                    var collection = db.GetCollection<DSDevice>(collectionName);
                    // FindById looks up the LiteDB document id, not the cloud DeviceId.
                    var device = collection.FindById(id);

                    if (device != null)
                    {
                        // Stored credentials are encrypted, so every read path decrypts before
                        // handing a device out.
                        device = DecryptDSDeviceCredentials(device, this.encryption);
                    }

                    return device;
                }
            }
        }

        /// <summary>
        /// Retrieves a device with a specific model name and serial number.
        /// </summary>
        /// <param name="modelName">
        /// The model name of the device.
        /// </param>
        /// <param name="serialNumber">
        /// The intrinsic id of the device.
        /// </param>
        /// <returns>
        /// The record <see cref="DSDevice"/>.
        /// </returns>
        public DSDevice GetDevice(string modelName, string serialNumber)
        {
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(this.connectionString))
                {
                    // ToList runs the query before the database is disposed at the end of the
                    // using block. Matching here is exact and case-sensitive on
                    // IntrinsicAttribute.
                    var lookup = db.GetCollection<DSDevice>(collectionName).Find(d => d.IntrinsicAttribute.ModelName == modelName && d.IntrinsicAttribute.IntrinsicId == serialNumber).ToList();
                    var device = lookup.FirstOrDefault();
                    return device == null ? null : DecryptDSDeviceCredentials(device, this.encryption);
                }
            }
        }

        /// <summary>
        /// Finds the device who has a specified Device Id from the cloud.
        /// </summary>
        /// <param name="id">
        /// The device id from the cloud.
        /// </param>
        /// <returns>
        /// The <see cref="DSDevice"/>.
        /// </returns>
        public DSDevice GetDeviceByCloudId(long id)
        {
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(this.connectionString))
                {
                    // Only the first match is returned if several stored devices share a cloud
                    // DeviceId.
                    var lookup = db.GetCollection<DSDevice>(collectionName) ?.Find(d => d.DeviceIdentity.DeviceId == id).ToList();
                    var device = lookup?.FirstOrDefault();
                    return device == null ? null : DecryptDSDeviceCredentials(device, this.encryption);
                }
            }
        }

        /// <summary>
        /// Updates the device with a specified model name and intrinsic id if it exists in the database; inserts otherwise.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <returns>
        /// True upon success.
        /// </returns>
        public bool UpsertDevice(DSDevice device)
        {
            // Inserts a device, holding on to any credentials that exist on the device that is being upserted.
            return this.UpsertDevice(device, true, false);
        }

        /// <summary>
        /// Updates the device with a specified model name and intrinsic id if it exists in the database; inserts otherwise.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="useExistingCredentials">
        /// A boolean indicating whether credentials on the existing device in the datastore should be used or not
        /// </param>
        /// <param name="isDeleteCredentialsRequest">
        /// A boolean indicating whether the request is for deletion of credentials
        /// </param>
        /// <returns>
        /// True upon success.
        /// </returns>
        public bool UpsertDevice(DSDevice device, bool useExistingCredentials, bool isDeleteCredentialsRequest)
        {
            // The device and its IntrinsicAttribute are read inside the merge, so callers must
            // pass both.
            Guard.ArgumentNotNull(device, "device");

            lock (LiteDBLock.DbLock)
            {
                // The WithoutLock variants assume the caller already holds LiteDBLock.DbLock. C#
                // locks are reentrant, so nested calls from the same thread do not deadlock.
                return this.UpsertDeviceWithoutLock(device, useExistingCredentials, isDeleteCredentialsRequest);
            }
        }

        /// <summary>
        /// Persists device, does not lock
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="useExistingCredentials">
        /// A boolean indicating whether credentials on the existing device in the datastore should be used or not
        /// </param>
        /// <param name="isDeleteCredentials">
        /// A boolean indicating whether the request is for deletion of credentials
        /// </param>
        /// <returns>
        /// True upon success.
        /// </returns>
        private bool UpsertDeviceWithoutLock(DSDevice device, bool useExistingCredentials, bool isDeleteCredentials)
        {
            // isDeleteReboot is false here, so a null Reboot, P9100Enabled or RFUEnabled on the
            // incoming device keeps the stored value.
            return this.UpsertDeviceWithoutLock(device, useExistingCredentials, isDeleteCredentials, false);
        }

        /// <summary>
        /// Persists device, does not lock
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="useExistingCredentials">
        /// A boolean indicating whether credentials on the existing device in the datastore should be used or not
        /// </param>
        /// <param name="isDeleteCredentials">
        /// A boolean indicating whether the request is for deletion of credentials
        /// </param>
        /// <param name="isDeleteReboot">
        /// A boolean indicating whether the request is for deletion of instant rediscovery
        /// </param>
        /// <returns>
        /// True upon success.
        /// </returns>
        private bool UpsertDeviceWithoutLock(DSDevice device, bool useExistingCredentials, bool isDeleteCredentials, bool isDeleteReboot)
        {
            try
            {
                using (var db = new LiteDatabase(this.connectionString))
                {
                    var collection = db.GetCollection<DSDevice>(collectionName);

                    if (collection == null)
                    {
                        return false;
                    }

                    var utcNow = DateTime.UtcNow;

                    // Lookup is by IntrinsicAttribute, the same key as the unique index, and not
                    // by the DeviceIdentity fields that DeviceMatch compares.
                    var existing = collection.Find(d => d.IntrinsicAttribute.ModelName == device.IntrinsicAttribute.ModelName && d.IntrinsicAttribute.IntrinsicId == device.IntrinsicAttribute.IntrinsicId)?.FirstOrDefault();

                    // Does not exist
                    if (existing == null)
                    {
                        // Both timestamps come from one utcNow, so a new record starts with
                        // InsertTime equal to UpdateTime.
                        device.InsertTime = utcNow;
                        device.UpdateTime = utcNow;
                        // Encryption rewrites the credential fields of the object it is given, so
                        // it runs on a copy and the caller's device keeps plaintext credentials.
                        var dsDevice = EncryptDSDeviceCredentials(new DSDevice(device), this.encryption);
                        collection.Insert(dsDevice);
                        // The id LiteDB assigns to the stored copy is copied back so the caller
                        // can find the record again.
                        device.Id = dsDevice.Id;
                        TraceUpsertMessage(device);
                    }

                    // Already exists
                    else
                    {
                        // InsertTime always stays as first stored. Only UpdateTime moves forward.
                        device.InsertTime = existing.InsertTime;
                        device.UpdateTime = utcNow;
                        device.Id = existing.Id;
                        // An incoming device with no cloud DeviceId keeps the stored one instead
                        // of clearing it.
                        if (!device.DeviceIdentity.DeviceId.HasValue)
                        {
                            device.DeviceIdentity.DeviceId = existing.DeviceIdentity.DeviceId;
                        }

                        // Only RemoveDeviceMonitor passes isDeleteReboot = true. Without this
                        // guard, the null Reboot it sets would be replaced by the stored monitor.
                        if (!isDeleteReboot)
                        {
                            if (existing.Reboot != null && device.Reboot == null)
                            {
                                device.Reboot = existing.Reboot;
                            }

                            // These flags are strings. Null means "not provided", so null on the
                            // incoming device never clears a stored value.
                            if (existing.P9100Enabled != null && device.P9100Enabled == null)
                            {
                                device.P9100Enabled = existing.P9100Enabled;
                            }

                            if (existing.RFUEnabled != null && device.RFUEnabled == null)
                            {
                                device.RFUEnabled = existing.RFUEnabled;
                            }
                        }

                        // A stored lost start time is kept unless the incoming device carries its
                        // own, so a null here does not clear it.
                        if (existing.LostDeviceStartTime.HasValue)
                        {
                            if (!device.LostDeviceStartTime.HasValue)
                            {
                                device.LostDeviceStartTime = existing.LostDeviceStartTime;
                            }
                        }

                        if (existing.SdaDeviceId != null && device.SdaDeviceId == null)
                        {
                            device.SdaDeviceId = existing.SdaDeviceId;
                        }

                        if (existing.SdaProtocols != null && device.SdaProtocols == null)
                        {
                            device.SdaProtocols = existing.SdaProtocols;
                        }

                        // Whitespace-only BitronicsId counts as missing on both sides, so a blank
                        // incoming value never overwrites a stored one.
                        if (!String.IsNullOrWhiteSpace(existing.BitronicsId) && String.IsNullOrWhiteSpace(device.BitronicsId))
                        {
                            device.BitronicsId = existing.BitronicsId;
                        }

                        // DecryptDSDeviceCredentials writes back into existing, so from here on
                        // the credential fields of existing are plaintext. The copies made below
                        // and the encryption at the save step rely on that.
                        var storedCloudCredentials = DecryptDSDeviceCredentials(existing, this.encryption).CloudCredentials;

                        // If disable cloud credential sync flag is true, we want to keep the cloud credentials the same (e.g., ignore cloud updates to cloud credentials)
                        if (existing.DisableCloudCredentialSync & useExistingCredentials)
                        {
                            // When sync is disabled, the stored cloud credentials win over the
                            // incoming ones, and no merge is computed.
                            device.CloudCredentials = existing.CloudCredentials;
                            device.DisableCloudCredentialSync = existing.DisableCloudCredentialSync;
                        }
                        else
                        {
                            device.CloudCredentials = UpsertCredentials(storedCloudCredentials, device.CloudCredentials, isDeleteCredentials);
                        }

                        // On a credential deletion, a null LocalCredentials or LastGoodCredentials
                        // on the incoming device stays null and drops the stored value.
                        if (!isDeleteCredentials)
                        {
                            if (existing.LocalCredentials != null && device.LocalCredentials == null)
                            {
                                device.LocalCredentials = existing.LocalCredentials;
                            }

                            if (existing.LastGoodCredentials != null && device.LastGoodCredentials == null)
                            {
                                device.LastGoodCredentials = existing.LastGoodCredentials;
                            }
                        }

                        // The update writes an encrypted copy, and the caller's device is left
                        // with plaintext credentials, as on the insert path.
                        var dsDevice = EncryptDSDeviceCredentials(new DSDevice(device), this.encryption);
                        collection.Update(dsDevice);
                        TraceUpsertMessage(device);
                    }

                    // True means the write was issued without a LiteException. It does not report
                    // whether Update found the record.
                    return true;
                }
            }
            catch (LiteException ex)
            {
                // Only LiteException is caught here. Other exceptions propagate to the caller with
                // the lock released by the lock statement.
                tracer.ErrorMsg("Exception while upserting device", ex);
                this.SplunkDbException(device, ex);
                return false;
            }
        }

        /// <summary>
        /// Report an exception to Splunk via Work Result.
        /// </summary>
        /// <param name="device">
        /// the DSDevice related to the exception. 
        /// </param>
        /// <param name="ex">
        /// the exception caught.
        /// </param>
        private void SplunkDbException(DSDevice device, Exception ex)
        {
            var customData = new Dictionary<string, string>();
            // "DDSE1" is the message code sent with every datastore failure.
            // device.ToDeviceIdentifier() is evaluated here, so the device passed in must be
            // non-null.
            var discoveryResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("DDSE1", "Device Datastore exception", device.ToDeviceIdentifier());
            discoveryResponse.Exception = ex;
            // Missing connector config values are sent as empty strings rather than omitted.
            discoveryResponse.AddCustomData("conn_id", this.configFile.GetConfigItem("ConnectorId", string.Empty));
            discoveryResponse.AddCustomData("conn_guid", this.configFile.GetConfigItem("ConnectorGuid", string.Empty));
            // CorrelationData is an empty dictionary. The identifying data travels in the
            // response's custom data instead.
            var result = new WorkResult
            {
                WorkType = WorkType.ServerLogMessageResponse.ToString(),
                CorrelationData = customData,
                Response = discoveryResponse
            };

            this.responder.PostResult(result);
        }

        /// <summary>
        /// Takes the existing credential to upsert an incoming/new credential with, or to remove credentials from an existing credential entry
        /// </summary>
        /// <param name="persisted">The device credentials already persisted in the CC</param>
        /// <param name="incoming">The device credentials that are new, and the flow will upsert or remove in the persisted device</param>
        /// <param name="isDeleteRequest">Boolean indicating that a request to delete the credentials or reset to default. This then leads to value in incoming being checked and if not populated the corresponding item in persisted being cleared</param>
        /// <returns>The device, modified to include the credential in incoming</returns>
        private static DeviceCredentials UpsertCredentials(DeviceCredentials persisted, DeviceCredentials incoming, bool isDeleteRequest)
        {
            // Merges credential slots (Admin, SnmpV1V2Read, SnmpV1V2ReadWrite, SnmpV3). The
            // returned object is persisted itself, modified in place, or a new object when nothing
            // was stored.
            if (persisted == null && incoming == null)
            {
                return null;
            }

            // A delete request with nothing stored falls through to the merge branch, so any
            // populated incoming slots are stored.
            if (isDeleteRequest && persisted != null)
            {
                // A delete request with no incoming credentials wipes all stored slots.
                if (incoming == null)
                {
                    persisted = null;
                }
                else
                {
                    // An incoming slot that is present but empty marks that slot for deletion.
                    // Because this is an else-if chain, only the first such slot in the order
                    // Admin, SnmpV1V2Read, SnmpV1V2ReadWrite, SnmpV3 is cleared per call. Example:
                    // empty Admin and empty SnmpV3 in one request clear Admin only.
                    if (incoming.Admin != null && incoming.Admin.Password == null && incoming.Admin.UserName == null)
                    {
                        persisted.Admin = null;
                    }
                    else if (incoming.SnmpV1V2Read != null && incoming.SnmpV1V2Read.Password == null)
                    {
                        persisted.SnmpV1V2Read = null;
                    }
                    else if (incoming.SnmpV1V2ReadWrite != null && incoming.SnmpV1V2ReadWrite.Password == null)
                    {
                        persisted.SnmpV1V2ReadWrite = null;
                    }
                    else if (incoming.SnmpV3 != null && SnmpV3Null(incoming.SnmpV3))
                    {
                        persisted.SnmpV3 = null;
                    }

                    // Once every slot is cleared, the whole credentials object becomes null so the
                    // device stores no empty shell.
                    if (persisted.Admin == null && persisted.SnmpV1V2Read == null && persisted.SnmpV1V2ReadWrite == null && persisted.SnmpV3 == null)
                    {
                        persisted = null;
                    }
                }
            }
            else
            {
                // Merge: each non-null incoming slot replaces the stored slot whole, and null
                // incoming slots leave stored ones untouched. Example: stored Admin and SnmpV3
                // plus incoming SnmpV1V2Read yields all three.
                if (incoming != null)
                {
                    if (persisted == null)
                    {
                        persisted = new DeviceCredentials();
                    }

                    if (incoming.Admin != null)
                    {
                        persisted.Admin = incoming.Admin;
                    }

                    if (incoming.SnmpV1V2Read != null)
                    {
                        persisted.SnmpV1V2Read = incoming.SnmpV1V2Read;
                    }

                    if (incoming.SnmpV1V2ReadWrite != null)
                    {
                        persisted.SnmpV1V2ReadWrite = incoming.SnmpV1V2ReadWrite;
                    }

                    if (incoming.SnmpV3 != null)
                    {
                        persisted.SnmpV3 = incoming.SnmpV3;
                    }
                }
            }

            return persisted;
        }

        /// <summary>
        /// Checks to see if any data is populated in the V3 credentials (for deciding if the V3 credential should not exist and needs to be nulled entirely)
        /// </summary>
        /// <param name="creds"></param>
        /// <returns></returns>
        private static bool SnmpV3Null(SnmpV3 creds)
        {
            // True only when all six V3 fields are null. Any single populated field makes the V3
            // entry count as data.
            return creds.AuthenticationPassword == null && creds.AuthenticationProtocol == null && creds.Context == null && creds.PrivacyPassword == null && creds.PrivacyProtocol == null && creds.UserName == null;
        }

        /// <summary>
        /// traces data about device that was upserted
        /// </summary>
        /// <param name="device"></param>
        private static void TraceUpsertMessage(DSDevice device)
        {
            // DeviceIdentity may be null here, and IntrinsicAttribute must not be.
            tracer.InfoMsg("Updated device with id: {0}, deviceId: {1}, model: {2}, intrinsic id: {3}", null, device.Id, device.DeviceIdentity?.DeviceId, device.IntrinsicAttribute.ModelName, device.IntrinsicAttribute.IntrinsicId);
        }

        /// <summary>
        /// Retrieves all devices from the datastore and does not lock
        /// </summary>
        /// <returns>
        /// The <see cref="IReadOnlyCollection"/>.
        /// </returns>
        private IReadOnlyCollection<DSDevice> RetrieveDevicesWithoutLock()
        {
            using (var db = new LiteDatabase(this.connectionString))
            {
                // Decrypted copies are returned for every stored device. Callers that save them
                // back go through the upsert, which re-encrypts.
                var data = db.GetCollection<DSDevice>(collectionName).FindAll();
                tracer.InfoMsg("Retrieved " + data.Count() + " devices from database.");
                // ToList materializes the results before the database is disposed. Count() above
                // and this Select each enumerate the FindAll result.
                return data.Select(dsDevice => DecryptDSDeviceCredentials(dsDevice, this.encryption)).ToList();
            }
        }

        /// <summary>
        /// Retrieves all devices from the datastore and locks
        /// </summary>
        /// <returns>
        /// The <see cref="IReadOnlyCollection"/>.
        /// </returns>
        public IReadOnlyCollection<DSDevice> RetrieveDevices()
        {
            lock (LiteDBLock.DbLock)
            {
                return this.RetrieveDevicesWithoutLock();
            }
        }

        /// <summary>
        /// Inserts a reboot monitor for a single device
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The device's identifying information
        /// </param>
        /// <param name="correlationData">
        /// The correlation data passed into a work result.
        /// </param>
        /// <param name="interval">
        /// How often the back ground process checks the device.
        /// </param>
        /// <param name="timeout">
        /// How often the back ground process checks the device.
        /// </param>
        /// <param name="monitorType">
        /// The type of monitor.
        /// </param>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        public bool InsertRebootMonitor(DeviceIdentifier deviceIdentifier, IDictionary<string, string> correlationData, TimeSpan interval, TimeSpan timeout, WorkType monitorType)
        {
            // Guard.ArgumentNotNull on TimeSpan and the enum receives boxed values types, which
            // are never null.
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");
            Guard.ArgumentNotNull(deviceIdentifier.DeviceIdentity, "deviceIdentifier.DeviceIdentity");
            Guard.ArgumentNotNull(correlationData, "correlationData");
            Guard.ArgumentNotNull(interval, "interval");
            Guard.ArgumentNotNull(timeout, "timeout");
            Guard.ArgumentNotNull(monitorType, "monitorType");

            tracer.InfoMsg("Inserting a RebootMonitor for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + ".");

            lock (LiteDBLock.DbLock)
            {
                // Reading and writing inside one lock keeps another thread from changing the
                // device between the match and the upsert.
                var data = this.RetrieveDevicesWithoutLock();
                var devices = data.Where(d => DeviceMatch(d, deviceIdentifier));

                var result = false;

                // Only the first matching device is updated, even if several match. The result
                // reports that a match was found; the upsert's own return value is not checked.
                foreach (var dsDevice in devices)
                {
                    // The interval and timeout are stored as whole milliseconds as doubles.
                    // Example: a 30-second interval is stored as 30000.
                    dsDevice.Reboot = new DeviceMonitorWork(correlationData, interval.TotalMilliseconds, timeout.TotalMilliseconds, monitorType);
                    this.UpsertDeviceWithoutLock(dsDevice, true, false);
                    result = true;
                    break;
                }

                tracer.InfoMsg("Insertion of a RebootMonitor for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + (result ? " succeeded." : " failed."));
                return result;
            }
        }

        /// <summary>
        /// Inserts the P9100Enabled value for a single device
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The device's identifying information
        /// </param>
        /// <param name="value">
        /// The value to insert for the P9100Enabled flag
        /// </param>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        public bool InsertP9100EnabledValue(DeviceIdentifier deviceIdentifier, string value)
        {
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");
            Guard.ArgumentNotNull(value, "value");

            // deviceIdentifier.DeviceIdentity is dereferenced here without its own guard, unlike
            // InsertRebootMonitor.
            tracer.InfoMsg("Inserting the P9100Enabled value for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + ".");

            lock (LiteDBLock.DbLock)
            {
                var data = this.RetrieveDevicesWithoutLock();
                if (data == null)
                {
                    return false;
                }
                // DeviceMatch compares DeviceIdentity model and serial case-insensitively, which
                // is looser than the exact IntrinsicAttribute match the upsert then uses.
                var devices = data.Where(d => DeviceMatch(d, deviceIdentifier));
                var result = false;

                foreach (var dsDevice in devices)
                {
                    dsDevice.P9100Enabled = value;
                    this.UpsertDeviceWithoutLock(dsDevice, true, false);
                    result = true;
                    break;
                }

                tracer.InfoMsg("Inserting the P9100Enabled value for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + (result ? " succeeded." : " failed."));
                return result;
            }
        }

        /// <summary>
        /// Inserts the RFU value for a single device
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The device's identifying information
        /// </param>
        /// <param name="value">
        /// The value to insert for the RFU flag
        /// </param>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        public bool InsertRFUEnabledValue(DeviceIdentifier deviceIdentifier, string value)
        {
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");
            Guard.ArgumentNotNull(value, "value");

            tracer.InfoMsg("Inserting the RFU value for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + ".");

            lock (LiteDBLock.DbLock)
            {
                var data = this.RetrieveDevicesWithoutLock();
                // A null device list is treated as empty, so the method returns false.
                var devices = data?.Where(d => DeviceMatch(d, deviceIdentifier));
                var result = false;

                foreach (var dsDevice in devices ?? Enumerable.Empty<DSDevice>())
                {
                    dsDevice.RFUEnabled = value;
                    this.UpsertDeviceWithoutLock(dsDevice, true, false);
                    result = true;
                    break;
                }

                tracer.InfoMsg("Inserting the RFU value for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + (result ? " succeeded." : " failed."));
                return result;
            }
        }

        /// <summary>
        /// Setsup a device for device monitoring after it has been lost and is not in a list of rediscoverable devices
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The device's identifying information
        /// </param>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        public bool SetupLostDevice(DeviceIdentifier deviceIdentifier)
        {
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");

            tracer.InfoMsg("Inserting the values for a lost device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + ".");

            lock (LiteDBLock.DbLock)
            {
                var data = this.RetrieveDevicesWithoutLock();
                var devices = data?.Where(d => DeviceMatch(d, deviceIdentifier));
                var result = false;

                foreach (var dsDevice in devices ?? Enumerable.Empty<DSDevice>())
                {
                    // The upsert keeps other stored fields, so only IsLost and the new start time
                    // change here.
                    dsDevice.IsLost = true;
                    dsDevice.LostDeviceStartTime = DateTime.UtcNow;
                    this.UpsertDeviceWithoutLock(dsDevice, true, false);
                    result = true;
                    break;
                }

                tracer.InfoMsg("Inserting the values for a lost device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + (result ? " succeeded." : " failed."));
                return result;
            }
        }

        /// <summary>
        /// Removes the device monitor setting
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The device's identifying information
        /// </param>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        public bool RemoveDeviceMonitor(DeviceIdentifier deviceIdentifier)
        {
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");

            tracer.InfoMsg("Removing the values for a device monitor with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + ".");

            lock (LiteDBLock.DbLock)
            {
                var data = this.RetrieveDevicesWithoutLock();
                var devices = data?.Where(d => DeviceMatch(d, deviceIdentifier));
                var result = false;

                foreach (var dsDevice in devices ?? Enumerable.Empty<DSDevice>())
                {
                    dsDevice.Reboot = null;
                    // The fourth argument makes the upsert accept the null Reboot instead of
                    // restoring the stored monitor.
                    this.UpsertDeviceWithoutLock(dsDevice, true, false, true);
                    result = true;
                    break;
                }

                tracer.InfoMsg("Inserting the values for a lost device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + (result ? " succeeded." : " failed."));
                return result;
            }
        }

        /// <summary>
        /// Removes the lost device watcher values
        /// </summary>
        /// <param name="deviceIdentifier">
        /// The device's identifying information
        /// </param>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        public bool RemoveLostDeviceWatcher(DeviceIdentifier deviceIdentifier)
        {
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");

            tracer.InfoMsg("Removing lost device values for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + ".");

            lock (LiteDBLock.DbLock)
            {
                var data = this.RetrieveDevicesWithoutLock();
                var devices = data?.Where(d => DeviceMatch(d, deviceIdentifier));
                var result = false;

                foreach (var dsDevice in devices ?? Enumerable.Empty<DSDevice>())
                {
                    // Clearing the lost state also sets both flags to the string "True", not to
                    // null, so the merge stores them as given.
                    dsDevice.P9100Enabled = "True";
                    dsDevice.RFUEnabled = "True";
                    dsDevice.LostDeviceStartTime = null;
                    dsDevice.IsLost = false;
                    this.UpsertDeviceWithoutLock(dsDevice, true, false);
                    result = true;
                    break;
                }

                tracer.InfoMsg("Removing lost device values for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + (result ? " succeeded." : " failed."));
                return result;
            }
        }

        /// <summary>
        /// Retrieves all devices stored in the connector
        /// </summary>
        /// <returns>
        /// All device information 
        /// </returns>
        public Collection<DSDevice> RetrieveAnnouncedDevices()
        {
            var announcedDeviceList = new Collection<DSDevice>();
            // The announced-device list is read before the database lock is taken.
            var sdaDevices = SdaDeviceDS.Instance.GetSdaDevices();

            lock (LiteDBLock.DbLock)
            {
                var devices = this.RetrieveDevicesWithoutLock();

                if (devices == null)
                {
                    return new Collection<DSDevice>();
                }

                foreach (var device in devices)
                {
                    // Devices with no SdaDeviceId are linked to an announced device by exact host
                    // name match. Devices with no addressing or no match are left out of the
                    // result.
                    if (string.IsNullOrWhiteSpace(device.SdaDeviceId))
                    {
                        if (device.Addressing != null)
                        {
                            var announcedDevice = sdaDevices.FirstOrDefault(dev => dev.Hostname == device.Addressing.HostName);
                            if (announcedDevice != null)
                            {
                                device.SdaDeviceId = announcedDevice.SdaDeviceId;
                                device.SdaProtocols = announcedDevice.Protocols;
                                device.BitronicsId = announcedDevice.BitronicsId;
                                // UpsertDevice takes DbLock again. This thread already holds it,
                                // so it re-enters. The device is saved with the default credential
                                // handling.
                                this.UpsertDevice(device);
                                announcedDeviceList.Add(device);
                            }
                        }

                        continue;
                    }

                    announcedDeviceList.Add(device);
                }
            }

            // Announced devices with no stored record are returned as minimal placeholders
            // (SdaDeviceId and serial number only). They are not saved to the database.
            foreach (var storedSdaDevice in sdaDevices)
            {
                var device = announcedDeviceList.FirstOrDefault(dev => dev.SdaDeviceId == storedSdaDevice.SdaDeviceId);
                if (device == null)
                {
                    announcedDeviceList.Add(new DSDevice { SdaDeviceId = storedSdaDevice.SdaDeviceId, DeviceIdentity = new DeviceIdentity { SerialNumber = storedSdaDevice.SerialNumber } });
                }
            }

            return announcedDeviceList;
        }

        /// <summary>
        /// Determines if a specified device matches the device stored in the PMDS, as in if they have the same
        /// modelname and serialnumber.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="deviceIdentifier"></param>
        /// <returns></returns>
        private static bool DeviceMatch(DSDevice d, DeviceIdentifier deviceIdentifier)
        {
            // Model and serial must both match ignoring case. A null DeviceIdentity on either side
            // throws.
            return string.Compare(d.DeviceIdentity.ModelName, deviceIdentifier.DeviceIdentity.ModelName, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(d.DeviceIdentity.SerialNumber, deviceIdentifier.DeviceIdentity.SerialNumber, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Retrieves all device credentials which exist in the datastore
        /// </summary>
        /// <returns>
        /// The <see cref="Dictionary"/>.
        /// </returns>
        public Dictionary<long, DeviceCredentials> RetrieveDevicesWithCloudCredentials()
        {
            // Only devices with at least one cloud credential slot and a cloud DeviceId are
            // included. Two such devices sharing a DeviceId make ToDictionary throw an
            // ArgumentException.
            return this.RetrieveDevices().ToList().FindAll(x => x.CloudCredentials != null && (x.CloudCredentials.Admin != null || x.CloudCredentials.SnmpV1V2Read != null || x.CloudCredentials.SnmpV1V2ReadWrite != null || x.CloudCredentials.SnmpV3 != null)).Where(device => device.DeviceIdentity.DeviceId.HasValue).ToDictionary(device => device.DeviceIdentity.DeviceId.Value, device => device.CloudCredentials);
        }

        /// <summary>
        /// Remove a single device.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        public void RemoveDevice(DSDevice device)
        {
            Guard.ArgumentNotNull(device, "device");

            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(this.connectionString))
                {
                    // Delete returns the number of removed documents. Zero converts to false and
                    // is logged as a failure without throwing.
                    if (!Convert.ToBoolean(db.GetCollection<DSDevice>(collectionName).DeleteMany(d => d.IntrinsicAttribute.ModelName == device.IntrinsicAttribute.ModelName && d.IntrinsicAttribute.IntrinsicId == device.IntrinsicAttribute.IntrinsicId)))
                    {
                        tracer.ErrorMsg("Failed to remove device with model: {0}, intrinsic id: {1}", null, device.IntrinsicAttribute.ModelName, device.IntrinsicAttribute.IntrinsicId);
                        return;
                    }

                    tracer.InfoMsg("Removed device with model: {0}, intrinsic id: {1}", null, device.IntrinsicAttribute.ModelName, device.IntrinsicAttribute.IntrinsicId);
                }
            }
        }

        /// <summary>
        /// Completely removes devices collection from database.
        /// </summary>
        /// <remarks>
        /// Internal use for testing.
        /// </remarks>
        public void DropCollection()
        {
            lock (LiteDBLock.DbLock)
            {
                using (var db = new LiteDatabase(this.connectionString))
                {
                    // Drops only the devices collection. The entropy collection stays, so
                    // credentials saved later still use the same entropy.
                    db.DropCollection(collectionName);
                }
            }
        }

        /// <summary>
        /// Retrieves entropy value from PMDS.
        /// </summary>
        /// <returns>
        /// Entropy <see cref="string"/> value.
        /// </returns>
        private DSEntropy RetrieveEntropy()
        {
            // The entropy is stored in its own collection and reused across runs, because every
            // stored credential was encrypted with an Encryption built from it.
            lock (LiteDBLock.DbLock)
            {
                try
                {
                    using (var db = new LiteDatabase(this.connectionString))
                    {
                        tracer.DebugMsg("Retrieving Entropy from database.");

                        var entropyCollection = db.GetCollection<DSEntropy>(entropyCollectionName);
                        var entropy = entropyCollection.FindAll();

                        // no entropy found, then generate new one
                        if (entropy == null || !entropy.Any())
                        {
                            // Generated only when the collection is empty, and stored
                            // Base64-encoded.
                            var newEntropy = new DSEntropy { Entropy = Convert.ToBase64String(Encryption.GenerateRandomEntropy()) };

                            entropyCollection.Insert(newEntropy);
                            tracer.InfoMsg("New Entropy added");
                            return newEntropy;
                        }

                        // If more than one entropy record exists, the first returned is used.
                        return entropy.FirstOrDefault();
                    }
                }
                catch (LiteException ex)
                {
                    // A LiteException here is only logged, and the method returns null.
                    tracer.ErrorMsg("LiteException occurred", ex);
                }
            }

            // if something went wrong return null
            return null;
        }

        /// <summary>
        /// Encrypts sensitive credentials of device
        /// </summary>
        /// <param name="dsDevice">
        /// device containing sensitive credentials to encrypt
        /// </param>
        /// <param name="encryption">
        /// encryption class to encrypt sensitive data
        /// </param>
        /// <returns>
        /// Device with encrypted credentials
        /// </returns>
        public static DSDevice EncryptDSDeviceCredentials(DSDevice dsDevice, Encryption encryption)
        {
            Guard.ArgumentNotNull(dsDevice, "dsDevice");
            Guard.ArgumentNotNull(encryption, "encryption");

            // The static lock serializes encryption and decryption across all DeviceDS instances
            // sharing the Encryption objects.
            lock (encryptionLock)
            {
                // encrypt cloud credentials
                if (dsDevice.CloudCredentials != null)
                {
                    // Each credential field is replaced in place on the device passed in, so the
                    // same object is returned and the input is changed.
                    dsDevice.CloudCredentials = CredentialStore.EncryptCredentials(dsDevice.CloudCredentials, encryption);
                }

                // encrypt device credentials
                if (dsDevice.DeviceCredentials != null)
                {
                    dsDevice.DeviceCredentials = CredentialStore.EncryptCredentials(dsDevice.DeviceCredentials, encryption);
                }

                // encrypt last good credentials
                if (dsDevice.LastGoodCredentials != null)
                {
                    dsDevice.LastGoodCredentials = CredentialStore.EncryptCredentials(dsDevice.LastGoodCredentials, encryption);
                }

                // encrypt local credentials
                if (dsDevice.LocalCredentials != null)
                {
                    dsDevice.LocalCredentials = CredentialStore.EncryptCredentials(dsDevice.LocalCredentials, encryption);
                }

                // return device that has encrypted credentials
                return dsDevice;
            }
        }

        /// <summary>
        /// Decrypts sensitive credentials of device
        /// </summary>
        /// <param name="dsDevice">
        /// device containing sensitive credentials to decrypt
        /// </param>
        /// <param name="encryption">
        /// encryption class to use to decrypt sensitive data
        /// </param>
        /// <returns>
        /// Device with decrypted credentials
        /// </returns>
        public static DSDevice DecryptDSDeviceCredentials(DSDevice dsDevice, Encryption encryption)
        {
            Guard.ArgumentNotNull(dsDevice, "dsDevice");
            Guard.ArgumentNotNull(encryption, "encryption");

            lock (encryptionLock)
            {
                // decrypt cloud credentials
                if (dsDevice.CloudCredentials != null)
                {
                    // Decrypting writes plaintext back into the object passed in, so a stored
                    // document must not be decrypted twice or saved without encrypting again.
                    dsDevice.CloudCredentials = CredentialStore.DecryptCredentials(dsDevice.CloudCredentials, encryption);
                }

                // decrypt device credentials
                if (dsDevice.DeviceCredentials != null)
                {
                    dsDevice.DeviceCredentials = CredentialStore.DecryptCredentials(dsDevice.DeviceCredentials, encryption);
                }

                // decrypt last good credentials
                if (dsDevice.LastGoodCredentials != null)
                {
                    dsDevice.LastGoodCredentials = CredentialStore.DecryptCredentials(dsDevice.LastGoodCredentials, encryption);
                }

                // decrypt local credentials
                if (dsDevice.LocalCredentials != null)
                {
                    dsDevice.LocalCredentials = CredentialStore.DecryptCredentials(dsDevice.LocalCredentials, encryption);
                }

                // return device that has decrypted credentials
                return dsDevice;
            }
        }
    }
}
