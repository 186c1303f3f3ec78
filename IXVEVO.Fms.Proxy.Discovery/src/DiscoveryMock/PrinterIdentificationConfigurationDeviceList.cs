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
    public class PrinterIdentificationConfigurationDeviceList
    {
        private PrinterIdentificationConfigurationDeviceListDevice[] deviceField;

        [XmlElementAttribute("Device")]
        public PrinterIdentificationConfigurationDeviceListDevice[] Device
        {
            get
            {
                return this.deviceField;
            }

            set
            {
                this.deviceField = value;
            }
        }
    }
}
