namespace IXVEVO.Fms.Proxy.Discovery.DiscoveryMock
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class PrinterIdentificationConfiguration
    {
        private int timeoutField;

        private int startUpDelayField;

        private int numberOfDevicesField;

        private int workerThreadCountField;

        private bool workerThreadCountFieldSpecified;

        private int notificationSliceField;

        private bool notificationSliceFieldSpecified;

        private PrinterIdentificationConfigurationDeviceList deviceListField;

        public int Timeout
        {
            get
            {
                return this.timeoutField;
            }

            set
            {
                this.timeoutField = value;
            }
        }

        public int StartUpDelay
        {
            get
            {
                return this.startUpDelayField;
            }

            set
            {
                this.startUpDelayField = value;
            }
        }

        public int NumberOfDevices
        {
            get
            {
                return this.numberOfDevicesField;
            }

            set
            {
                this.numberOfDevicesField = value;
            }
        }

        public int WorkerThreadCount
        {
            get
            {
                return this.workerThreadCountField;
            }

            set
            {
                this.workerThreadCountField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool WorkerThreadCountSpecified
        {
            get
            {
                return this.workerThreadCountFieldSpecified;
            }

            set
            {
                this.workerThreadCountFieldSpecified = value;
            }
        }

        public int NotificationSlice
        {
            get
            {
                return this.notificationSliceField;
            }

            set
            {
                this.notificationSliceField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool NotificationSliceSpecified
        {
            get
            {
                return this.notificationSliceFieldSpecified;
            }

            set
            {
                this.notificationSliceFieldSpecified = value;
            }
        }

        public PrinterIdentificationConfigurationDeviceList DeviceList
        {
            get
            {
                return this.deviceListField;
            }

            set
            {
                this.deviceListField = value;
            }
        }
    }
}
