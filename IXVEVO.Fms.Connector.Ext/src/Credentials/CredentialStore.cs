/*
 * Stores and reads credentials for devices and for the two reserved document ids -1 and -2, which
 * live in the credentials data store rather than on a device record. Records for -1 and -2 are
 * encrypted on write and decrypted on read with one Encryption built from entropy kept in that
 * same store. Per-device credentials are read from and written to DSDevice fields as given,
 * without passing through the encrypt or decrypt helpers. An all-null credential set passed to
 * StoreCredentials means delete, and lookups that find nothing return null rather than an empty
 * result.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.Persist;

#endregion //Using Directives

namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    public class CredentialStore : ICredentialStore
    {
        #region Private Fields

        private readonly IDeviceDS deviceDS;

        private readonly ICredentialsDS credentialsDS;

        /// <summary>
        /// Static but reassigned by every constructor call, so all instances share whichever tracer
        /// was created last.
        /// </summary>
        private static ITracer tracer;

        /// <summary>
        /// Built once per instance from the stored entropy; every Protect and Unprotect call in
        /// this class goes through it.
        /// </summary>
        private readonly Encryption encryption;

        #endregion //Private Fields

        #region Constructor

        public CredentialStore(ICredentialsDS credentialsDS, IDeviceDS deviceDS)
        {
            Guard.ArgumentNotNull(credentialsDS, "credsDS");
            Guard.ArgumentNotNull(deviceDS, "deviceDS");

            tracer = InstrumentationFactory.CreateTracer(typeof(CredentialStore));

            this.credentialsDS = credentialsDS;
            this.deviceDS = deviceDS;

            // Entropy is read during construction, so the credentials store must already hold it;
            // a null result makes the Guard throw and no instance is created.
            var dsEntropy = credentialsDS.RetrieveEntropy();
            Guard.ArgumentNotNull(dsEntropy, "dsEntropy");
            encryption = new Encryption(dsEntropy.Entropy);
        }

        #endregion //Constructor

        #region ICredentialStore Members

        /// <summary>
        ///     Gets the Jam credentials, decrypted.
        /// </summary>
        /// <returns>Returns a dictionary with the Jam credentials.</returns>
        public Dictionary<long, DeviceCredentials> GetJamCredentials()
        {
            // Each stored record is decrypted into a new DeviceCredentials and keyed by its
            // DeviceDocumentId; Dictionary.Add throws ArgumentException if two records share an
            // id.
            var deviceDsCredentials = credentialsDS.RetrieveJamCredentials();

            var jamCredentials = new Dictionary<long, DeviceCredentials>(deviceDsCredentials.Count);

            foreach (var deviceDsCredential in deviceDsCredentials)
            {
                var creds = DecryptCredentials(
                    new DeviceCredentials(deviceDsCredential),
                    encryption);
                jamCredentials.Add(deviceDsCredential.DeviceDocumentId, creds);
            }

            return jamCredentials;
        }

        /// <summary>
        /// Ids -1 and -2 are handled in the credentials store, and any other id clears fields on
        /// the matching DSDevice and upserts it. Returns false when no device is found for the id.
        /// </summary>
        public bool DeleteCredentials(
            int deviceDocumentId,
            DSCredentialsType credentialType,
            DeviceCredentialsRequest request)
        {
            // Jam Credentials
            if (deviceDocumentId == -1)
            {
                // For -1 the passed credentialType is ignored and the Local record is deleted.
                return credentialsDS.DeleteCredentials(deviceDocumentId, DSCredentialsType.Local);
            }

            if (deviceDocumentId == -2)
            {
                Guard.ArgumentNotNull(request, "request");
                // For -2 nothing is deleted; the request's credentials are written back as the
                // Cloud record, with the update flag set to true.
                var deviceDsCredentials = new DeviceDSCredentials(
                    -2,
                    request.Credentials,
                    DSCredentialsType.Cloud.ToString());
                return credentialsDS.UpdateCredentials(deviceDsCredentials, true);
            }

            // Device Specific Credentials
            var dsDevice = deviceDS.GetDevice(deviceDocumentId);

            // We were not able to find the corresponding dsDevice for the credentials.
            if (dsDevice == null)
            {
                tracer.WarningMsg(
                    "DeleteCredentials() for deviceDocumentId={0} returned Null dsDevice",
                    null,
                    deviceDocumentId);
                return false;
            }

            // Cloud clears only the cloud set; any other type clears the device, last-good and
            // local sets and leaves the cloud set in place.
            if (credentialType == DSCredentialsType.Cloud)
            {
                dsDevice.CloudCredentials = null;
            }
            else if (string.IsNullOrWhiteSpace(credentialType.ToString()))
            {
                dsDevice.CloudCredentials = null;
                dsDevice.DeviceCredentials = null;
                dsDevice.LastGoodCredentials = null;
                dsDevice.LocalCredentials = null;
            }
            else
            {
                dsDevice.DeviceCredentials = null;
                dsDevice.LastGoodCredentials = null;
                dsDevice.LocalCredentials = null;
            }

            // Same three-argument upsert that StoreCredentials uses when it clears a field.
            return deviceDS.UpsertDevice(dsDevice, true, true);
        }

        /// <summary>
        /// For -1 and -2 every record from the store is decrypted; for a device the non-null sets
        /// come back in the order cloud, last-good, device, local. A missing store result, an
        /// unknown device or no sets at all all give null.
        /// </summary>
        public IReadOnlyCollection<DeviceCredentials> GetCredentials(int deviceDocumentId)
        {
            var deviceCredentials = new List<DeviceCredentials>();

            if (deviceDocumentId == -1
                || deviceDocumentId == -2)
            {
                var dsCredentials = credentialsDS.RetrieveCredentials(deviceDocumentId);

                if (dsCredentials == null)
                {
                    return null;
                }

                deviceCredentials.AddRange(dsCredentials.Select(
                    dsCredential => DecryptCredentials(
                        new DeviceCredentials(dsCredential),
                        encryption)));
            }
            else
            {
                var dsDevice = deviceDS.GetDevice(deviceDocumentId);
                if (dsDevice == null)
                {
                    // Unknown device, probably not using device credentials.
                    return null;
                }

                if (dsDevice.CloudCredentials != null)
                {
                    deviceCredentials.Add(dsDevice.CloudCredentials);
                }

                if (dsDevice.LastGoodCredentials != null)
                {
                    deviceCredentials.Add(dsDevice.LastGoodCredentials);
                }

                if (dsDevice.DeviceCredentials != null)
                {
                    deviceCredentials.Add(dsDevice.DeviceCredentials);
                }

                if (dsDevice.LocalCredentials != null)
                {
                    deviceCredentials.Add(dsDevice.LocalCredentials);
                }
            }

            // Callers must test for null, since an empty list is never returned.
            if (deviceCredentials.Count == 0)
            {
                tracer.WarningMsg(
                    "RetrieveCredentials() No credentials for deviceDocumentId={0}",
                    null,
                    deviceDocumentId);
                return null;
            }

            return deviceCredentials;
        }

        /// <summary>
        /// For -1 and -2 returns the single decrypted record of that type or null. For a device it
        /// returns the matching DSDevice field as held; types without a case, such as
        /// DeviceCredentials, give null.
        /// </summary>
        public DeviceCredentials GetCredentials(
            int deviceDocumentId,
            DSCredentialsType credentialType)
        {
            Guard.ArgumentNotNull(credentialType, "credentialType");

            if (deviceDocumentId == -1
                || deviceDocumentId == -2)
            {
                var dsCredentials =
                    credentialsDS.RetrieveCredentials(deviceDocumentId, credentialType);
                if (dsCredentials != null)
                {
                    return DecryptCredentials(
                        new DeviceCredentials(dsCredentials),
                        encryption);
                }
                return null;
            }

            var dsDevice = deviceDS.GetDevice(deviceDocumentId);
            if (dsDevice == null)
            {
                tracer.ErrorMsg("dsDevice was null");
                return null;
            }

            tracer.DebugMsg(
                "GetCredentials for credential type={0} device={1}",
                null,
                credentialType,
                deviceDocumentId);

            switch (credentialType)
            {
                case DSCredentialsType.LastGood:
                    return dsDevice.LastGoodCredentials;
                case DSCredentialsType.Local:
                    return dsDevice.LocalCredentials;
                case DSCredentialsType.Cloud:
                    return dsDevice.CloudCredentials;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Routes -1 and -2 to the credentials store and any other id to the device record, with an
        /// all-null set meaning delete in both paths.
        /// </summary>
        public bool StoreCredentials(
            int deviceDocumentId,
            DeviceCredentials deviceCredentials,
            DSCredentialsType credentialType)
        {
            Guard.ArgumentNotNull(deviceCredentials, "deviceCredentials");
            Guard.ArgumentNotNull(credentialType, "credentialType");

            // Empty only when all four groups are null; a set carrying just an SnmpV3 entry is
            // stored, not deleted.
            var deleteSingleDeviceCred = (deviceCredentials.Admin == null) &&
                                      (deviceCredentials.SnmpV1V2Read == null) &&
                                      (deviceCredentials.SnmpV1V2ReadWrite == null) &&
                                      (deviceCredentials.SnmpV3 == null);

            // Jam Credentials
            if (deviceDocumentId == -1
                || deviceDocumentId == -2)
            {
                if (!deleteSingleDeviceCred)
                {
                    var deviceDsCredentials = new DeviceDSCredentials(
                        deviceDocumentId,
                        EncryptCredentials(deviceCredentials, encryption),
                        credentialType.ToString());
                    // Passwords are encrypted before the write, and the update flag is false here,
                    // unlike the -2 path in DeleteCredentials.
                    return credentialsDS.UpdateCredentials(deviceDsCredentials, false);
                }

                // An empty set deletes the targeted set of the given type.
                return credentialsDS.DeleteCredentials(deviceDocumentId, credentialType);
            }

            var dsDevice = deviceDS.GetDevice(deviceDocumentId);
            if (dsDevice == null)
            {
                tracer.ErrorMsg("dsDevice was null");
                return false;
            }

            // Turning an empty set into null makes the switch below clear the field for the given
            // type, for example LocalCredentials when storing an empty Local set.
            if (deleteSingleDeviceCred)
            {
                deviceCredentials = null;
            }

            switch (credentialType)
            {
                case DSCredentialsType.LastGood:
                    dsDevice.LastGoodCredentials = deviceCredentials;
                    break;
                case DSCredentialsType.Local:
                    dsDevice.LocalCredentials = deviceCredentials;
                    break;
                case DSCredentialsType.Cloud:
                    dsDevice.CloudCredentials = deviceCredentials;
                    break;
            }
            // A stored set uses the one-argument upsert; a cleared field uses the overload with
            // both flags true.
            if (!deleteSingleDeviceCred)
            {
                return deviceDS.UpsertDevice(dsDevice);
            }

            return deviceDS.UpsertDevice(dsDevice, true, true);
        }

        #endregion ICredentialStore Members

        #region Support functions

        /// <summary>
        ///     Encrypts credentials.
        /// </summary>
        /// <param name="deviceCredentials">The credentials that need to be encrypted.</param>
        /// <param name="encryption">The encryption used to protect the passwords.</param>
        /// <returns>Returns the encrypted copy of the original credentials.</returns>
        public static DeviceCredentials EncryptCredentials(
            DeviceCredentials deviceCredentials,
            Encryption encryption)
        {
            // Works on the object returned by DSDevice.CopyCredentials and reads each plaintext
            // password from the argument; null groups or null passwords are skipped through the
            // null-conditional checks.
            Guard.ArgumentNotNull(deviceCredentials, "deviceCredentials");
            Guard.ArgumentNotNull(encryption, "encryption");

            var encryptedCredentials =
                DSDevice.CopyCredentials(deviceCredentials);

            // Encrypt all passwords

            if (deviceCredentials.Admin?.Password != null)
            {
                encryptedCredentials.Admin.Password =
                    encryption.Protect(deviceCredentials.Admin.Password);
            }

            if (deviceCredentials.SnmpV1V2Read?.Password != null)
            {
                encryptedCredentials.SnmpV1V2Read.Password =
                    encryption.Protect(deviceCredentials.SnmpV1V2Read.Password);
            }

            if (deviceCredentials.SnmpV1V2ReadWrite?.Password != null)
            {
                encryptedCredentials.SnmpV1V2ReadWrite.Password =
                    encryption.Protect(deviceCredentials.SnmpV1V2ReadWrite.Password);
            }

            // SnmpV3 is dereferenced directly below, so a missing SnmpV3 group has to end the
            // method here.
            if (deviceCredentials.SnmpV3 == null)
            {
                return encryptedCredentials;
            }

            if (deviceCredentials.SnmpV3.AuthenticationPassword != null)
            {
                encryptedCredentials.SnmpV3.AuthenticationPassword =
                    encryption.Protect(deviceCredentials.SnmpV3.AuthenticationPassword);
            }

            if (deviceCredentials.SnmpV3.PrivacyPassword != null)
            {
                encryptedCredentials.SnmpV3.PrivacyPassword =
                    encryption.Protect(deviceCredentials.SnmpV3.PrivacyPassword);
            }

            return encryptedCredentials;
        }

        /// <summary>
        ///     Decrypts credentials.
        /// </summary>
        /// <param name="deviceCredentials">The credentials that need to be decrypted.</param>
        /// <param name="encryption">The encryption used to unprotect the passwords.</param>
        /// <returns>Returns the de-crypted copy of the original credentials.</returns>
        public static DeviceCredentials DecryptCredentials(
            DeviceCredentials deviceCredentials,
            Encryption encryption)
        {
            // Mirrors EncryptCredentials, running Unprotect on each non-null password of the copy
            // returned by DSDevice.CopyCredentials.
            Guard.ArgumentNotNull(deviceCredentials, "deviceCredentials");
            Guard.ArgumentNotNull(encryption, "encryption");

            var credentials =
                DSDevice.CopyCredentials(deviceCredentials);

            // Decrypt all passwords

            if (deviceCredentials.Admin?.Password != null)
            {
                credentials.Admin.Password =
                    encryption.Unprotect(deviceCredentials.Admin.Password);
            }

            if (deviceCredentials.SnmpV1V2Read?.Password != null)
            {
                credentials.SnmpV1V2Read.Password =
                    encryption.Unprotect(deviceCredentials.SnmpV1V2Read.Password);
            }

            if (deviceCredentials.SnmpV1V2ReadWrite?.Password != null)
            {
                credentials.SnmpV1V2ReadWrite.Password =
                    encryption.Unprotect(deviceCredentials.SnmpV1V2ReadWrite.Password);
            }

            // Same early return as in EncryptCredentials, since the SnmpV3 passwords below are
            // read without null-conditional access.
            if (deviceCredentials.SnmpV3 == null)
            {
                return credentials;
            }

            if (deviceCredentials.SnmpV3.AuthenticationPassword != null)
            {
                credentials.SnmpV3.AuthenticationPassword =
                    encryption.Unprotect(deviceCredentials.SnmpV3.AuthenticationPassword);
            }

            if (deviceCredentials.SnmpV3.PrivacyPassword != null)
            {
                credentials.SnmpV3.PrivacyPassword =
                    encryption.Unprotect(deviceCredentials.SnmpV3.PrivacyPassword);
            }

            return credentials;
        }

        #endregion //Support functions
    }
}
