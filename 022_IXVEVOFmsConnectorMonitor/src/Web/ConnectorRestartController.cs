namespace IXVEVO.Fms.Connector.Monitor.Web
{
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
	}
}
