using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace IXVEVO.Fms.Proxy.Discovery.DiscoveryMock
{

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class PrinterIdentificationConfigurationDeviceListDevice
    {

        private string bitronicsIdField;

        private string deviceClassField;

        private string deviceManufacturerField;

        private string deviceTypeField;

        private string discoveryIDField;

        private int downloadImageStateField;

        private bool downloadImageStateFieldSpecified;

        private string gdStatusIdField;

        private string hostnameField;

        private int ipPrintPortField;

        private bool ipPrintPortFieldSpecified;

        private string iPAddressField;

        private string mACAddressField;

        private string modelNameField;

        private string modelNumberField;

        private string nicManufacturerField;

        private string nicModelField;

        private string nicVersionField;

        private int numberOfPortsField;

        private bool numberOfPortsFieldSpecified;

        private int portField;

        private bool portFieldSpecified;

        private string printerFirmwareVersionField;

        private string resourceMibIdField;

        private string serialNumberField;

        private int snmpPortField;

        private bool snmpPortFieldSpecified;

        private int snmpStateField;

        private bool snmpStateFieldSpecified;

        private string standardPrinterIdField;

        private bool standardPrinterMibField;

        private bool standardPrinterMibFieldSpecified;

        private string systemDescriptionField;

        private string systemNameField;

        private PrinterIdentificationConfigurationDeviceListDeviceCredentials credentialsField;

        private PrinterIdentificationConfigurationDeviceListDeviceOidValue[] oidValueField;

        /// <remarks/>
        public string BitronicsId
        {
            get
            {
                return this.bitronicsIdField;
            }
            set
            {
                this.bitronicsIdField = value;
            }
        }

        /// <remarks/>
        public string DeviceClass
        {
            get
            {
                return this.deviceClassField;
            }
            set
            {
                this.deviceClassField = value;
            }
        }

        /// <remarks/>
        public string DeviceManufacturer
        {
            get
            {
                return this.deviceManufacturerField;
            }
            set
            {
                this.deviceManufacturerField = value;
            }
        }

        /// <remarks/>
        public string DeviceType
        {
            get
            {
                return this.deviceTypeField;
            }
            set
            {
                this.deviceTypeField = value;
            }
        }

        /// <remarks/>
        public string DiscoveryID
        {
            get
            {
                return this.discoveryIDField;
            }
            set
            {
                this.discoveryIDField = value;
            }
        }

        /// <remarks/>
        public int DownloadImageState
        {
            get
            {
                return this.downloadImageStateField;
            }
            set
            {
                this.downloadImageStateField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool DownloadImageStateSpecified
        {
            get
            {
                return this.downloadImageStateFieldSpecified;
            }
            set
            {
                this.downloadImageStateFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string GdStatusId
        {
            get
            {
                return this.gdStatusIdField;
            }
            set
            {
                this.gdStatusIdField = value;
            }
        }

        /// <remarks/>
        public string Hostname
        {
            get
            {
                return this.hostnameField;
            }
            set
            {
                this.hostnameField = value;
            }
        }

        /// <remarks/>
        public int IpPrintPort
        {
            get
            {
                return this.ipPrintPortField;
            }
            set
            {
                this.ipPrintPortField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool IpPrintPortSpecified
        {
            get
            {
                return this.ipPrintPortFieldSpecified;
            }
            set
            {
                this.ipPrintPortFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute(DataType = "token")]
        public string IPAddress
        {
            get
            {
                return this.iPAddressField;
            }
            set
            {
                this.iPAddressField = value;
            }
        }

        /// <remarks/>
        public string MACAddress
        {
            get
            {
                return this.mACAddressField;
            }
            set
            {
                this.mACAddressField = value;
            }
        }

        /// <remarks/>
        public string ModelName
        {
            get
            {
                return this.modelNameField;
            }
            set
            {
                this.modelNameField = value;
            }
        }

        /// <remarks/>
        public string ModelNumber
        {
            get
            {
                return this.modelNumberField;
            }
            set
            {
                this.modelNumberField = value;
            }
        }

        /// <remarks/>
        public string NicManufacturer
        {
            get
            {
                return this.nicManufacturerField;
            }
            set
            {
                this.nicManufacturerField = value;
            }
        }

        /// <remarks/>
        public string NicModel
        {
            get
            {
                return this.nicModelField;
            }
            set
            {
                this.nicModelField = value;
            }
        }

        /// <remarks/>
        public string NicVersion
        {
            get
            {
                return this.nicVersionField;
            }
            set
            {
                this.nicVersionField = value;
            }
        }

        /// <remarks/>
        public int NumberOfPorts
        {
            get
            {
                return this.numberOfPortsField;
            }
            set
            {
                this.numberOfPortsField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool NumberOfPortsSpecified
        {
            get
            {
                return this.numberOfPortsFieldSpecified;
            }
            set
            {
                this.numberOfPortsFieldSpecified = value;
            }
        }

        /// <remarks/>
        public int Port
        {
            get
            {
                return this.portField;
            }
            set
            {
                this.portField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool PortSpecified
        {
            get
            {
                return this.portFieldSpecified;
            }
            set
            {
                this.portFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string PrinterFirmwareVersion
        {
            get
            {
                return this.printerFirmwareVersionField;
            }
            set
            {
                this.printerFirmwareVersionField = value;
            }
        }

        /// <remarks/>
        public string ResourceMibId
        {
            get
            {
                return this.resourceMibIdField;
            }
            set
            {
                this.resourceMibIdField = value;
            }
        }

        /// <remarks/>
        public string SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }

        /// <remarks/>
        public int SnmpPort
        {
            get
            {
                return this.snmpPortField;
            }
            set
            {
                this.snmpPortField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SnmpPortSpecified
        {
            get
            {
                return this.snmpPortFieldSpecified;
            }
            set
            {
                this.snmpPortFieldSpecified = value;
            }
        }

        /// <remarks/>
        public int SnmpState
        {
            get
            {
                return this.snmpStateField;
            }
            set
            {
                this.snmpStateField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SnmpStateSpecified
        {
            get
            {
                return this.snmpStateFieldSpecified;
            }
            set
            {
                this.snmpStateFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string StandardPrinterId
        {
            get
            {
                return this.standardPrinterIdField;
            }
            set
            {
                this.standardPrinterIdField = value;
            }
        }

        /// <remarks/>
        public bool StandardPrinterMib
        {
            get
            {
                return this.standardPrinterMibField;
            }
            set
            {
                this.standardPrinterMibField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool StandardPrinterMibSpecified
        {
            get
            {
                return this.standardPrinterMibFieldSpecified;
            }
            set
            {
                this.standardPrinterMibFieldSpecified = value;
            }
        }

        /// <remarks/>
        public string SystemDescription
        {
            get
            {
                return this.systemDescriptionField;
            }
            set
            {
                this.systemDescriptionField = value;
            }
        }

        /// <remarks/>
        public string SystemName
        {
            get
            {
                return this.systemNameField;
            }
            set
            {
                this.systemNameField = value;
            }
        }

        /// <remarks/>
        public PrinterIdentificationConfigurationDeviceListDeviceCredentials Credentials
        {
            get
            {
                return this.credentialsField;
            }
            set
            {
                this.credentialsField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("OidValue")]
        public PrinterIdentificationConfigurationDeviceListDeviceOidValue[] OidValue
        {
            get
            {
                return this.oidValueField;
            }
            set
            {
                this.oidValueField = value;
            }
        }

    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class PrinterIdentificationConfigurationDeviceListDeviceCredentials
    {

        private string getCommunityNameField;

        private PrinterIdentificationConfigurationDeviceListDeviceCredentialsNTCredentials nTCredentialsField;

        /// <remarks/>
        public string GetCommunityName
        {
            get
            {
                return this.getCommunityNameField;
            }
            set
            {
                this.getCommunityNameField = value;
            }
        }

        /// <remarks/>
        public PrinterIdentificationConfigurationDeviceListDeviceCredentialsNTCredentials NTCredentials
        {
            get
            {
                return this.nTCredentialsField;
            }
            set
            {
                this.nTCredentialsField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class PrinterIdentificationConfigurationDeviceListDeviceCredentialsNTCredentials
    {

        private string domainField;

        private string usernameField;

        private string passwordField;

        /// <remarks/>
        public string Domain
        {
            get
            {
                return this.domainField;
            }
            set
            {
                this.domainField = value;
            }
        }

        /// <remarks/>
        public string Username
        {
            get
            {
                return this.usernameField;
            }
            set
            {
                this.usernameField = value;
            }
        }

        /// <remarks/>
        public string Password
        {
            get
            {
                return this.passwordField;
            }
            set
            {
                this.passwordField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class PrinterIdentificationConfigurationDeviceListDeviceOidValue
    {

        private string keyField;

        private string valueField;

        /// <remarks/>
        public string key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }

        /// <remarks/>
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }


}
