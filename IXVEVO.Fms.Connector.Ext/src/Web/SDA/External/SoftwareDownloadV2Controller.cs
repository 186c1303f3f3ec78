namespace IXVEVO.Fms.Connector.Ext.Web.SDA.External
{
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Web.Http;
    using System.Web.Http.Description;

    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Base.Web.External;

    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.Deployment.WindowsInstaller.Linq;

    /// <summary>
    /// Serves the v2 SDA upgrade installer anonymously from the "v2" subfolder.
    /// </summary>
    public class SoftwareDownloadV2Controller : BaseExternalController
    {
        /// <summary>
        /// Trace output is attributed to SoftwareDownloadController's type, so v1 and v2 entries
        /// share one logger name.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(SoftwareDownloadController));

        [ApiExplorerSettings(IgnoreApi = true)]
        [HttpGet]
        [Route("v2/software")]
        [AllowAnonymousAccess]
        public HttpResponseMessage Get()
        {
            FileStream fileStream = null;
            try
            {
                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var version = Path.Combine(path, "..", "IXVEVO Smart Device Agent", "v2", "HPSmartDeviceAgentUpgrade.msi");

                if (!File.Exists(version))
                {
                    Tracer.ErrorMsg("et=SDA, msg=Unable to find upgrade msi");
                    // A missing installer is reported as 204, not 404.
                    return new HttpResponseMessage(HttpStatusCode.NoContent);
                }

                fileStream = new FileStream(version, FileMode.Open, FileAccess.Read);
                var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(fileStream) };

                // Nulling the variable stops the finally block from closing the stream the
                // response still has to send. If anything before this line throws, the finally
                // closes it.
                fileStream = null; // responsibility implicitly passed to response
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "HPSmartDeviceAgentUpgrade.msi" };
                return response;
            }
            catch (System.Exception e)
            {
                Tracer.ErrorMsg("et=SDA, src=SoftwareDownload, msg=Caught exception", e);
                // Any failure while opening the file is reported as 400.
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }
            finally
            {
                fileStream?.Dispose();
            }
        }
    }
}
