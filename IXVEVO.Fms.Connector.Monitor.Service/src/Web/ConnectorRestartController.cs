namespace IXVEVO.Fms.Connector.Monitor.Web
{
	using System;
	using System.Net;
	using System.Threading.Tasks;
	using System.Web.Http;
	using Common.Diagnostic;

	/// <summary>
    /// Defines the controller that handles connector restart requests.
    /// </summary>
    public class ConnectorRestartController : MonitorControllerBase
    {
        /// <summary>
        /// Defines the tracer to use to log information.
        /// </summary>
        private static readonly ITracer connectorRestartTracer = InstrumentationFactory.CreateTracer(typeof(ConnectorRestartController));

        /// <summary>
        /// Holds a reference to an IServiceControllerWrapper implementation.
        /// </summary>
        private readonly IServiceControllerWrapper jamcServiceController;

        /// <summary>
        /// Initializes a new instance of the ConnectorRestartController class.
        /// </summary>
        /// <param name="wrapper">The service controller wrapper to use to perform communication with Windows services.</param>
        public ConnectorRestartController(IServiceControllerWrapper wrapper)
        {
            // The wrapper's lifetime belongs to the container, not to this controller.
            this.jamcServiceController = wrapper;
        }

		#region Overrides
		/// <summary>
		/// Gets the tracer used by inheriting controllers.
		/// </summary>
		protected override ITracer Tracer
		{
			get
			{
				// Every instance shares one static tracer, which is created for this type.
				return ConnectorRestartController.connectorRestartTracer;
			}
		}

		/// <summary>
		/// Gets the name of the controller type.
		/// </summary>
		protected override string Name
		{
			get
			{
				return "monitor connector restart controller";
			}
		}
		#endregion

		#region Actions
		/// <summary>
		/// Restarts the connector service, after the request's delay (milliseconds) when one is given; the Connector
		/// posts no body. Answers 200 once the restart runs and 500 when it fails at once (a later failure is logged).
		/// </summary>
		/// <param name="request">The optional restart request.</param>
		/// <returns>The answer for the Connector.</returns>
		[HttpPost]
		[Route("InternalApi/ConnectorRestart")]
		public IHttpActionResult Post([FromBody] ConnectorRestartRequest request)
		{
			string correlationId = request?.CorrelationId;
			this.Tracer.InfoMsg(this.BuildMessage(correlationId, "ConnectorRestart", "Restarting the connector service."));

			// The connector waits for this answer before it is stopped, so the restart runs on its own task.
			Task restart = Task.Delay(Math.Max(request?.Delay ?? 0, 0)).ContinueWith(delay => this.jamcServiceController.RestartService());
			try
			{
				restart.Wait(TimeSpan.FromSeconds(1));
			}
			catch (AggregateException exception)
			{
				string message = this.BuildMessage(correlationId, "ConnectorRestart", "Connector restart failed: " + exception.InnerException?.Message);
				this.Tracer.ErrorMsg(message, exception.InnerException);
				return this.Content(HttpStatusCode.InternalServerError, message);
			}

			restart.ContinueWith(failed => this.Tracer.ErrorMsg(this.BuildMessage(correlationId, "ConnectorRestart", "Connector restart failed."), failed.Exception?.InnerException),
				TaskContinuationOptions.OnlyOnFaulted);
			return this.Ok();
		}
		#endregion
	}
}
