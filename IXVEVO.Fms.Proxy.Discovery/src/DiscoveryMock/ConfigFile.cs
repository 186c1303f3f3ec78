/*
 * Reads a printer identification configuration from an XML file once, when the object is
 * constructed, and exposes its values through IConfigFile. The constructor loads the file and
 * deserializes its XML text into one object, which a readonly field then holds for the object's
 * whole life. If the file is missing or the XML is malformed, the error is logged and rethrown.
 * The properties only read that object, converting the two delay values from seconds into
 * TimeSpan.
 */
using System.Xml;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Proxy.Common.Logging;
using IXVEVO.Fms.Proxy.Discovery.DiscoveryMock;
using System;

namespace IXVEVO.Fms.Proxy.Discovery.DiscoveryMock
{
    public class ConfigFile : IConfigFile
    {
        private readonly PrinterIdentificationConfiguration piCfg;

        public ConfigFile(string fileName)
        {
            var xdoc = new XmlDocument();
            try
            {
                xdoc.Load(fileName);
                piCfg = xdoc.OuterXml.XmlDeserialize<PrinterIdentificationConfiguration>();
            }
            catch (System.IO.FileNotFoundException ex)
            {
                var logger = new CloudProxyAuditLogger();
                logger.LogError(GetType().FullName, ex.Message, ex);
                // The bare throw keeps the original stack trace, so construction fails; any other
                // exception type passes through without being logged.
                throw;
            }
            catch (XmlException ex)
            {
                var logger = new CloudProxyAuditLogger();
                logger.LogError(GetType().FullName, ex.Message, ex);
                throw;
            }
        }

        #region Implementation of IConfigFile

        public int NumberOfDevices
        {
            get { return piCfg.NumberOfDevices; }
        }

        public TimeSpan TimeBetweenDevices
        {
            get
            {
                // Timeout is read as seconds, so a value of 5 gives a 5-second TimeSpan.
                var seconds = piCfg.Timeout;
                return TimeSpan.FromSeconds(seconds);
            }
        }

        public TimeSpan StartupDelay
        {
            get
            {
                var seconds = piCfg.StartUpDelay;
                return TimeSpan.FromSeconds(seconds);
            }
        }

        public int WorkerThreadCount
        {
            get { return piCfg.WorkerThreadCount; }
        }

        public int NotificationSlice
        {
            get { return piCfg.NotificationSlice; }
        }

        public PrinterIdentificationConfigurationDeviceList DeviceList
        {
            get { return piCfg.DeviceList; }

        }
        #endregion
    }
}
