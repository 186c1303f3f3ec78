namespace IXVEVO.Fms.Connector.Ext.Web.SDA.External
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web.Http;
    using System.Web.Http.Description;

    using IXVEVO.Fms.CommunicationLibrary.Snmp;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Base.SDA;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Base.Web.External;
    using IXVEVO.Fms.Connector.Ext.Persist;
    using IXVEVO.Fms.Connector.Ext.Web.SDA.Models;

    using Newtonsoft.Json;

    /// <summary>
    /// Accepts anonymous device announcements over USB. Each new serial number is registered in the
    /// SDA cache and the device store, and the caller gets back an acknowledgement carrying the SDA
    /// device id.
    /// </summary>
    public class DeviceAnnouncementController : BaseExternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceAnnouncementController));

        private readonly IConfigFile configFile;

        private readonly IDeviceDS deviceStore;

        private readonly IWebAppConfig webApiConfig;

        private string internalPort = string.Empty;

        public DeviceAnnouncementController(IDeviceDS deviceStore, IWebAppConfig webApiConfig, IConfigFile configFile)
        {
            Guard.ArgumentNotNull(deviceStore, nameof(deviceStore));
            this.configFile = configFile;
            this.deviceStore = deviceStore;
            this.webApiConfig = webApiConfig;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpPost]
        [Route("usb/deviceAnnouncement")]
        [AllowAnonymousAccess]
        public HttpResponseMessage Post(DeviceAnnouncement announcement)
        {
            Guard.ArgumentNotNull(announcement, nameof(announcement));
            // A model, a protocol list and at least one serial number source are required; without
            // them the response is 400.
            if (string.IsNullOrWhiteSpace(announcement.Model)
                || (string.IsNullOrWhiteSpace(announcement.SerialNumber)
                    && string.IsNullOrWhiteSpace(announcement.SerialNumberSnmp)) || announcement.SupportedProtocols == null)
            {
                Tracer.InfoMsg($"et=SDA, src=DeviceAnnouncement, msg=Invalid Announcement Data, mdl={announcement.Model}, sn={announcement.SerialNumber}");
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Announcements are off unless the entry exists and differs from "False", compared
            // case-insensitively. When off, the reply is 200 with Connect=false rather than an
            // error.
            if (this.configFile.GetConfigItem("EnableDeviceAnnouncement", "False").Equals("False", StringComparison.OrdinalIgnoreCase))
            {
                Tracer.WarningMsg($"et=SDA, src=DeviceAnnouncement, msg=Unable to announce device due to Accept DA being disable on JAM, mdl={announcement.Model}, sn={announcement.SerialNumber}");
                return CreateReturnMessage(HttpStatusCode.OK, false, string.Empty);
            }

            // A plain serial number takes precedence. The SNMP-encoded one is decoded only when
            // the plain one is blank, and a decoding failure yields an empty value and 400.
            var serialNumber = GetSerialNumber(announcement);
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                Tracer.InfoMsg($"et=SDA, src=DeviceAnnouncement, msg=Invalid Serial Number, mdl={announcement.Model}, sn={serialNumber}");
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Repeating an announcement for a known serial number returns the existing id with
            // 200, so no second entry is created. The match is exact and case-sensitive.
            var dsDevice = this.deviceStore.RetrieveAnnouncedDevices().FirstOrDefault(value => value.DeviceIdentity.SerialNumber == serialNumber);
            if (dsDevice != null)
            {
                Tracer.DebugMsg($"et=SDA, src=DeviceAnnouncement, msg=Device previously announced, mdl={announcement.Model}, sn={serialNumber}, sdaId={dsDevice.SdaDeviceId}");
                return CreateReturnMessage(HttpStatusCode.OK, true, dsDevice.SdaDeviceId);
            }

            var sdaDeviceId = WorkStreamManager.GenerateSdaDeviceId();

            // The host name combines the announcing host, the internal port and the SDA id, for
            // example "usb.host1.8080.<id>". The protocols are joined and upper-cased, so
            // ["http","snmp"] becomes "HTTP,SNMP".
            var device = new DSDevice
            {
                Addressing = new Addressing() { HostName = $"usb.{announcement.HostName}.{this.GetInternalPort()}.{sdaDeviceId}", UseHostName = true },
                DeviceIdentity = new DeviceIdentity() { ModelName = announcement.Model, SerialNumber = serialNumber },
                IntrinsicAttribute = new DeviceIntrinsicAttribute(announcement.Model, serialNumber),
                BitronicsId = announcement.ManagementContractId,
                Manufacturer = announcement.Manufacturer,
                SdaDeviceId = sdaDeviceId,
                SdaProtocols = string.Join(",", announcement.SupportedProtocols).ToUpperInvariant()
            };

            // The SDA cache insert runs first. If it fails, the response is 400 and nothing is
            // written to the device store.
            if (!SdaDeviceDS.Instance.InsertSdaDevice(new SdaDevice { Hostname = device.Addressing.HostName, Protocols = device.SdaProtocols, SdaDeviceId = sdaDeviceId, BitronicsId = announcement.ManagementContractId, SerialNumber = serialNumber }))
            {
                Tracer.InfoMsg($"et=SDA, src=DeviceAnnouncement, msg=Unable to store device in SDA Cache, mdl={announcement.Model}, sn={serialNumber}, sdaId={sdaDeviceId}");
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            this.deviceStore.UpsertDevice(device);

            Tracer.DebugMsg($"et=SDA, src=DeviceAnnouncement, msg=SDA Device Announced, mdl={announcement.Model}, sn={serialNumber}, sdaId={sdaDeviceId}");
            // 201 marks a newly announced device, whereas a repeat announcement gets 200.
            return CreateReturnMessage(HttpStatusCode.Created, true, sdaDeviceId);
        }

        /// <summary>
        /// The body is a JSON-serialized DeviceAcknowledgement encoded as UTF-8.
        /// </summary>
        private static HttpResponseMessage CreateReturnMessage(HttpStatusCode status, bool connect, string deviceId)
        {
            return new HttpResponseMessage(status)
            {
                Content =
                    new StringContent(
                    JsonConvert.SerializeObject(new DeviceAcknowledgement { Connect = connect, DeviceId = deviceId }),
                    Encoding.UTF8,
                    "application/json")
            };
        }

        /// <summary>
        /// SerialNumberSnmp is base64 of an SNMP v1/v2c response. Any base64 or parse error yields
        /// an empty string.
        /// </summary>
        private static string GetSerialNumber(DeviceAnnouncement announcement)
        {
            if (!string.IsNullOrWhiteSpace(announcement.SerialNumber))
            {
                return announcement.SerialNumber;
            }

            V1V2CResponseMessage message;
            try
            {
                message = new SnmpV1V2MessageClient().MessageFactory.CreateResponse(Convert.FromBase64String(announcement.SerialNumberSnmp));
            }
            catch (Exception)
            {
                return string.Empty;
            }

            var serialNumber = message.Variables.FirstOrDefault();
            // The first variable's value is treated as bytes, and the first two characters of its
            // UTF-8 text are removed, so the text must be at least two characters long.
            return serialNumber?.Value != null ? Encoding.UTF8.GetString((byte[])serialNumber.Value).Remove(0, 2) : string.Empty;
        }

        /// <summary>
        /// The port is cached per controller instance after the first match. When no base URL
        /// matches, it stays empty and is searched again on the next call.
        /// </summary>
        private string GetInternalPort()
        {
            if (!string.IsNullOrWhiteSpace(this.internalPort))
            {
                return this.internalPort;
            }

            Regex rgx = new Regex(".*:");
            foreach (var urlString in this.webApiConfig.BaseUrls)
            {
                if (rgx.IsMatch(urlString))
                {
                    var result = urlString.Substring(rgx.Match(urlString).Length);
                    this.internalPort = result;
                    return result;
                }
            }

            return this.internalPort;
        }
    }
}
