namespace IXVEVO.Fms.Connector.Ext.Web
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Description;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.Base.Web;

    public class FileReaderData
    {
        public bool Success { get; set; }
        public IEnumerable<string> Lines { get; set; }
    }

    [RoutePrefix("api/fileReader")]
    public class FileReaderController : BaseInternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(FileReaderController));

        //// POST api/fileReader
        //// Reads file contents from host for later diagnostic collection
        ////    - File contents are returned one entry per line
        ////    
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("")]
        [AllowAnonymousAccess]
        public async Task<FileReaderData> Post()
        {
            // The body is split on line breaks; terminators are dropped and an empty body yields
            // an empty list with Success true.
            List<string> lines = new List<string>();

            using (var reader = new StreamReader(await this.Request.Content.ReadAsStreamAsync()))
            {
                try
                {
                    while (!reader.EndOfStream)
                    {
                        lines.Add(reader.ReadLine());
                    }
                }
                catch (OutOfMemoryException e)
                {
                    //// This shouldn't happen since files are so small - but just in case we can send what we do have
                    Tracer.CriticalMsg("Out of memory exception occurred in FileReaderController: " + e.Message);
                    // On memory exhaustion the lines read so far are returned, still marked
                    // successful, so the caller cannot tell the list is partial.
                    return new FileReaderData() { Success = true, Lines = lines };
                }
            }

            return new FileReaderData() { Success = true, Lines = lines };
        }
    }
}
