namespace IXVEVO.Fms.Connector.Monitor.Web
{
    using System;
    using System.Net;
    using System.Web.Http;
    using Common.Diagnostic;
    using Upgrade;

    /// <summary>
    /// Schedules the Connector's upgrade as a Task Scheduler task and cleans a corrupted task away.
    /// </summary>
    [RoutePrefix("InternalApi/ScheduledTask")]
    public class ScheduledTaskController : MonitorControllerBase
    {
        private static readonly ITracer ScheduledTaskTracer = InstrumentationFactory.CreateTracer(typeof(ScheduledTaskController));

        private readonly IUpgradeScheduler itsUpgradeScheduler;

        public ScheduledTaskController(IUpgradeScheduler upgradeScheduler)
        {
            this.itsUpgradeScheduler = upgradeScheduler;
        }

        protected override ITracer Tracer => ScheduledTaskTracer;

        protected override string Name => "ScheduledTaskController";

        /// <summary>
        /// Schedules the installer of the request. Answers 200 when the task is registered, 400 for a bad request and
        /// 409 when the task could not be created, on which the Connector cleans the task scheduler and tries again.
        /// </summary>
        /// <param name="request">The installer, its arguments and the delay.</param>
        /// <returns>The answer for the Connector.</returns>
        [HttpPost]
        [Route("ConnectorUpgrade")]
        public IHttpActionResult ConnectorUpgrade([FromBody] ScheduledUpgradeRequest request)
        {
            ValidationResult requestValidation = this.ValidateRequestData(request);
            if (!requestValidation.IsValid)
            {
                return this.Content(HttpStatusCode.BadRequest, requestValidation.Message);
            }

            this.Tracer.InfoMsg(this.BuildMessage(request.CorrelationId, "ConnectorUpgrade", "Scheduling the connector upgrade with installer=" + request.InstallerLocation));
            if (this.itsUpgradeScheduler.SchedulerUpgrade(request))
            {
                return this.Ok();
            }

            string message = this.BuildMessage(request.CorrelationId, "ConnectorUpgrade", "The connector upgrade task could not be created.");
            this.Tracer.ErrorMsg(message);
            return this.Content(HttpStatusCode.Conflict, message);
        }

        /// <summary>
        /// Removes the Connector upgrade task from the task scheduler's registry cache. Answers 200 with no content
        /// when done, else 200 with the cleaner's result.
        /// </summary>
        /// <returns>The answer for the Connector.</returns>
        [HttpPost]
        [Route("CleanTaskScheduler/ConnectorUpgrade")]
        public IHttpActionResult CleanConnectorUpgrade()
        {
            CleanTaskSchedulerResponse response = this.itsUpgradeScheduler.CleanScheduler();
            if (response?.Result == null)
            {
                return this.Ok();
            }

            this.Tracer.ErrorMsg(this.BuildMessage(string.Empty, "CleanTaskScheduler", response.Result));
            return this.Ok(response);
        }
    }
}
