/*
 * Defines the stored form of a device. DSDevice extends CacheDevice with a row id, timestamps,
 * several credential sets, lost-device state and identifiers for the printer model. Its copy
 * constructors pass every credential set through CopyCredentials, which builds new credential
 * objects, so a copy and its source do not share them. Other members are assigned directly, so
 * reference-typed ones such as IntrinsicAttribute end up shared. DeviceIntrinsicAttribute pairs a
 * model name with an intrinsic id, and SdaDevice holds the same model identifiers alongside a
 * hostname and serial number.
 */
namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Connector.Ext.DeviceComm;

    public class DSDevice : CacheDevice
    {
        /// <summary>
        /// Leaves every member this class adds at its default value.
        /// </summary>
        public DSDevice()
        {
        }

        /// <summary>
        /// Builds a DSDevice from a plain CacheDevice; every member that only DSDevice has keeps
        /// its default.
        /// </summary>
        public DSDevice(CacheDevice device)
            : base(device)
        {
            if (device != null)
            {
                // Overwrites the credentials set by the base constructor with a freshly built
                // copy, so editing the credential objects of either device does not change the
                // other's. When device is null this step is skipped and the result is whatever the
                // base constructor made.
                base.DeviceCredentials = CopyCredentials(device.DeviceCredentials);
            }
        }

        /// <summary>
        /// Copy constructor that duplicates the members DSDevice adds on top of what base(dsDevice)
        /// copies.
        /// </summary>
        public DSDevice(DSDevice dsDevice)
            : base(dsDevice)
        {
            if (dsDevice != null)
            { 
                // All four credential sets go through CopyCredentials. DeviceCredentials is copied
                // again after the base constructor, for the same reason as in the CacheDevice
                // constructor.
                this.CloudCredentials = CopyCredentials(dsDevice.CloudCredentials);
                base.DeviceCredentials = CopyCredentials(dsDevice.DeviceCredentials);
                this.Id = dsDevice.Id;
                // DeviceIntrinsicAttribute is a class, so this copies the reference and both
                // devices share one instance.
                this.IntrinsicAttribute = dsDevice.IntrinsicAttribute;
                this.LocalCredentials = CopyCredentials(dsDevice.LocalCredentials);
                this.LastGoodCredentials = CopyCredentials(dsDevice.LastGoodCredentials);
                this.InsertTime = dsDevice.InsertTime;
                this.UpdateTime = dsDevice.UpdateTime;
                this.DisableCloudCredentialSync = dsDevice.DisableCloudCredentialSync;
                this.Reboot = dsDevice.Reboot;
                this.P9100Enabled = dsDevice.P9100Enabled;
                this.RFUEnabled = dsDevice.RFUEnabled;
                this.LostDeviceStartTime = dsDevice.LostDeviceStartTime;
                this.IsLost = dsDevice.IsLost;
                this.BitronicsId = dsDevice.BitronicsId;
                this.SdaDeviceId = dsDevice.SdaDeviceId;
                this.SdaProtocols = dsDevice.SdaProtocols;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DSDevice" /> class.
        /// </summary>
        /// <param name="identifier">
        /// Identifier of a device with credentials
        /// </param>
        /// <param name="discoveredDevice">
        /// The device to store in data source
        /// </param>
        public DSDevice(DeviceIdentifier identifier, DiscoveredDevice discoveredDevice)
            : base(identifier, discoveredDevice)
        {
        }

        public DeviceCredentials CloudCredentials { get; set; }

        /// <summary>
        /// Gets or sets id of a row
        /// </summary>
        /// <value>
        /// id of a row
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets intrinsic attribute
        /// </summary>
        /// <value>
        /// DeviceIntrinsicAttribute
        /// </value>
        public DeviceIntrinsicAttribute IntrinsicAttribute { get; set; }

        /// <summary>
        /// One of four credential sets on a device; each is copied separately by the copy
        /// constructor through CopyCredentials.
        /// </summary>
        public DeviceCredentials LocalCredentials { get; set; }

        public DeviceCredentials LastGoodCredentials { get; set; }

        public DeviceMonitorWork Reboot { get; set; }

        public DateTime? InsertTime { get; set; }

        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// Held as a string rather than a bool, and nothing in this class parses it; RFUEnabled is
        /// the same.
        /// </summary>
        public string P9100Enabled { get; set; }

        public string RFUEnabled { get; set; }

        /// <summary>
        /// Nullable, so a device with no recorded start of being lost stores null instead of a
        /// default date.
        /// </summary>
        public DateTime? LostDeviceStartTime { get; set; }

        public bool IsLost { get; set; }

        public bool DisableCloudCredentialSync { get; set; }

        /// <summary>
        /// Gets or sets the lp module supplied sdaDeviceId of the printer model 
        /// </summary>
        public string SdaDeviceId { get; set; }

        /// <summary>
        /// Gets or sets the lp module supplied bitronics Id of the printer model 
        /// </summary>
        public string BitronicsId { get; set; }

        /// <summary>
        /// Gets or sets the lp module supplied Protocols available on the printer model 
        /// </summary>
        public string SdaProtocols { get; set; }

        /// <summary>
        /// Create deep copy of device credentials
        /// </summary>
        /// <param name="deviceCredentials">
        /// Device credentials to copy
        /// </param>
        /// <returns>
        /// Deep copy of input DeviceCredentials
        /// </returns>
        public static DeviceCredentials CopyCredentials(DeviceCredentials deviceCredentials)
        {
            // A null input yields null, not an empty DeviceCredentials.
            if (deviceCredentials == null)
            {
                return null;
            }

            // A sub-object is created only when the source has one. A missing Admin or SNMP
            // section therefore stays null in the copy instead of becoming an empty section.
            DeviceCredentials copy = new DeviceCredentials();
            if (deviceCredentials.Admin != null)
            {
                copy.Admin = new AdminCredentials();
                // Null fields are skipped and keep the new object's own default. For example, an
                // Admin with UserName "ops" and a null Password gives a new AdminCredentials with
                // UserName "ops" and Password as AdminCredentials initializes it.
                if (deviceCredentials.Admin.UserName != null)
                {
                    copy.Admin.UserName = deviceCredentials.Admin.UserName;
                }

                if (deviceCredentials.Admin.Password != null)
                {
                    copy.Admin.Password = deviceCredentials.Admin.Password;
                }
            }

            if (deviceCredentials.SnmpV1V2Read != null)
            {
                copy.SnmpV1V2Read = new SnmpV1V2Read();
                if (deviceCredentials.SnmpV1V2Read.Password != null)
                {
                    copy.SnmpV1V2Read.Password = deviceCredentials.SnmpV1V2Read.Password;
                }
            }

            if (deviceCredentials.SnmpV1V2ReadWrite != null)
            {
                copy.SnmpV1V2ReadWrite = new SnmpV1V2ReadWrite();
                if (deviceCredentials.SnmpV1V2ReadWrite.Password != null)
                {
                    copy.SnmpV1V2ReadWrite.Password = deviceCredentials.SnmpV1V2ReadWrite.Password;
                }
            }

            // SNMPv3 has six separate fields, and each is copied under the same null check.
            if (deviceCredentials.SnmpV3 != null)
            {
                copy.SnmpV3 = new SnmpV3();
                if (deviceCredentials.SnmpV3.AuthenticationPassword != null)
                {
                    copy.SnmpV3.AuthenticationPassword = deviceCredentials.SnmpV3.AuthenticationPassword;
                }

                if (deviceCredentials.SnmpV3.AuthenticationProtocol != null)
                {
                    copy.SnmpV3.AuthenticationProtocol = deviceCredentials.SnmpV3.AuthenticationProtocol;
                }

                if (deviceCredentials.SnmpV3.Context != null)
                {
                    copy.SnmpV3.Context = deviceCredentials.SnmpV3.Context;
                }

                if (deviceCredentials.SnmpV3.PrivacyPassword != null)
                {
                    copy.SnmpV3.PrivacyPassword = deviceCredentials.SnmpV3.PrivacyPassword;
                }

                if (deviceCredentials.SnmpV3.PrivacyProtocol != null)
                {
                    copy.SnmpV3.PrivacyProtocol = deviceCredentials.SnmpV3.PrivacyProtocol;
                }

                if (deviceCredentials.SnmpV3.UserName != null)
                {
                    copy.SnmpV3.UserName = deviceCredentials.SnmpV3.UserName;
                }
            }

            // The container objects are new, but the field values inside them are assigned, not
            // cloned.
            return copy;
        }
    }
    
    /// <summary>
    /// Plain pair of a model name and an intrinsic id; the two-argument constructor only assigns
    /// both.
    /// </summary>
    public class DeviceIntrinsicAttribute
    {
        public DeviceIntrinsicAttribute()
        {
        }

        public DeviceIntrinsicAttribute(string modelName, string intrinsicId)
        {
            this.ModelName = modelName;
            this.IntrinsicId = intrinsicId;
        }

        public string ModelName { get; set; }

        public string IntrinsicId { get; set; }
    }
    
    /// <summary>
    /// Plain data holder with no behavior. Its BitronicsId, SdaDeviceId and Protocols match by name
    /// DSDevice's BitronicsId, SdaDeviceId and SdaProtocols.
    /// </summary>
    public class SdaDevice
    {
        public string BitronicsId { get; set; }

        public string Hostname { get; set; }

        public string Protocols { get; set; }

        public string SdaDeviceId { get; set; }

        public string SerialNumber { get; set; }
    }
}
