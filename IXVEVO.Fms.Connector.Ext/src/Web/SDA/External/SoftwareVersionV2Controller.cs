namespace IXVEVO.Fms.Connector.Ext.Web.SDA.External
{
    using System.IO;
    using System.Reflection;
    using System.Web.Http;
    using System.Web.Http.Description;

    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Base.Web.External;

    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.Deployment.WindowsInstaller.Linq;

    /// <summary>
    /// Reports the ProductVersion of the v2 installer that the v2 software route serves.
    /// </summary>
    public class SoftwareVersionV2Controller : BaseExternalController
    {
        /// <summary>
        /// Trace output is attributed to SoftwareVersionController's type, shared with v1.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(SoftwareVersionController));

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet]
        [Route("v2/software/version")]
        [AllowAnonymousAccess]
        public string Get()
        {
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var version = Path.Combine(path, "..", "IXVEVO Smart Device Agent", "v2", "HPSmartDeviceAgentUpgrade.msi");

            if (!File.Exists(version))
            {
                Tracer.ErrorMsg("et=SDA, msg=Unable to find upgrade msi");
                // "1.0" is returned both when the file is missing and when the property is absent.
                return "1.0";
            }

            using (var db = new QDatabase(version, DatabaseOpenMode.ReadOnly))
            {
                foreach (var property in db.Properties)
                {
                    if (property.Property == "ProductVersion")
                    {
                        return property.Value;
                    }
                }

                return "1.0";
            }
        }
    }
}
