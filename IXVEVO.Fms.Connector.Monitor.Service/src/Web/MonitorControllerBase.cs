namespace IXVEVO.Fms.Connector.Monitor.Web
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Web.Http;
	using Common.Diagnostic;

	/// <summary>
	/// This class defines the base controller.
	/// </summary>
	public abstract class MonitorControllerBase : ApiController
	{
		#region Protected read-only properties
		/// <summary>
		/// Gets the logger to use for the derived type.
		/// </summary>
		protected abstract ITracer Tracer { get; }

		/// <summary>
		/// Gets the name string for the controller.
		/// </summary>
		protected abstract string Name { get; }
		#endregion

		#region Nested types

		/// <summary>
		/// Defines the various conditions from data validation checks.
		/// </summary>
		protected class ValidationResult
		{
			/// <summary>
			/// Initializes a new instance of the ValidationResult class.
			/// </summary>
			/// <param name="valid">Whether the condition specifying validation is valid.</param>
			/// <param name="message">The message corresponding to the validation condition.</param>
			public ValidationResult(bool valid, [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "String empty is allowed and the tracing logic does not check for empty strings.")]string message)
			{
				this.IsValid = valid;
				this.Message = message;
			}

			/// <summary>
			/// Gets a value indicating whether the data is valid for use.
			/// </summary>
			public bool IsValid { get; }

			/// <summary>
			/// Gets the message describing the overall validity condition.
			/// </summary>
			public string Message { get; }
		}
		#endregion

		/// <summary>
		/// Builds a logging message.
		/// </summary>
		/// <param name="correlationId">CorrelationId of current request.</param>
		/// <param name="request">Message describing the request.</param>
		/// <param name="message">Message to write.</param>
		/// <returns>Formatted message.</returns>
		protected string BuildMessage([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "String empty is allowed and the tracing logic does not check for empty strings.")]string correlationId, string request, string message)
		{
			// The key=value, comma-separated layout matches the Settings trace lines, so logs from
			// both can be searched the same way.
			return "source=" + this.Name + ", correlationId=" + correlationId + ", request=" + request + ", message=" + message;
		}

		#region Protected methods
		/// <summary>
		/// Validates if correlation data is usable.
		/// </summary>
		/// <param name="requestData">Correlated data of request.</param>
		/// <returns>True if data is valid for the configuration request condition in which it is being used, false for any other condition.</returns>
		protected ValidationResult ValidateRequestData(CorrelatedData requestData)
		{
			// Prohibit over-posting or the use of misconstructed requests by simply checking
			// that the request is not missing.
			if (requestData == null)
			{
				string errorMessage = "source=" + this.Name + ", message=Request missing correlation data.";
				this.Tracer.ErrorMsg(errorMessage);
				return new ValidationResult(false, errorMessage);
			}

			// Check that the request carries a valid correlation ID.
			if (requestData.CorrelationId == null || !TryParseCorrelationId(requestData.CorrelationId))
			{
				// An empty or missing ID is logged as "" so that the log line still shows a value.
				string errorMessage = "source=" + this.Name + ", message=Request contained an invalid correlationId=" + (string.IsNullOrEmpty(requestData.CorrelationId) ? "\"\"" : requestData.CorrelationId);
				this.Tracer.ErrorMsg(errorMessage);
				return new ValidationResult(false, errorMessage);
			}

			return new ValidationResult(true, "The request data is valid.");
		}

        /// <summary>
        /// Validates and parses a given correlation ID value.
        /// </summary>
        /// <param name="correlationId">A correlation ID.</param>
        /// <returns>True if the correlation ID is valid, otherwise false.</returns>
        private static bool TryParseCorrelationId(string correlationId)
        {
            Guid parsed;
            // Any format accepted by Guid.TryParse is allowed, such as with braces, with hyphens,
            // or as 32 hex digits.
            return Guid.TryParse(correlationId, out parsed);
        }
        #endregion
    }
}
