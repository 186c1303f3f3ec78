using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.HttpClient;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.Common
{
    /// <summary>
    /// Converts a deserialized HTTP result into a telemetry status code, an HTTP status, an error
    /// message and application error details. A null result leaves every property at its default,
    /// so StatusCode is the enum's default value.
    /// </summary>
    public class TelemetryResponse<T>
        where T : class, new()
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(TelemetryResponse<T>));

        /// <summary>
        /// Application error code that the service sends with a 401 to signal a missing telemetry
        /// licence.
        /// </summary>
        private const int TelemetryApplicationErrorCode = 112358;

        public T Response { get; set; }

        public TelemetryStatusCode StatusCode { get; set; }

        public HttpStatusCode HttpStatusCode { get; set; }

        public string ErrorMessage { get; set; }

        public List<TelemetryApplicationErrorV1> ApplicationErrorDetails { get; set; }

        public TelemetryResponse(DeserializedHttpResult<T> result)
        {
            if (result == null)
            {
                return;
            }

            // Response is set only on success, so callers must check StatusCode before reading it.
            this.Response = result.WasSuccessful ? result.Result : default(T);
            // A success that carries no raw HTTP result is taken to be 200 OK.
            if (result.HttpResult == null && result.WasSuccessful)
            {
                this.HttpStatusCode = HttpStatusCode.OK;
                this.StatusCode = ConvertToStatusCode(this.HttpStatusCode);
            }
            else
            {
                HttpStatusCode result1;
                // Parsing the status through its string form covers a missing HttpResult; a code
                // not named in HttpStatusCode also fails to parse and falls back below.
                if (!Enum.TryParse(result.HttpResult?.StatusCode.ToString(), true, out result1))
                {
                    Tracer.DebugMsg(
                        "Unidentified http status code" + result.HttpResult?.StatusCode);
                    // On failure, the fallback is the enum's default value, which maps to Unknown.
                    result1 = result.WasSuccessful ? HttpStatusCode.OK : default(HttpStatusCode);
                }

                this.HttpStatusCode = result1;
                this.StatusCode = ConvertToStatusCode(this.HttpStatusCode);
                this.UpdateErrorMessage(result);
                // Runs after the status is set from the transport, so an HTTP status in the error
                // body can override it.
                this.UpdateErrorDataIfApplicable(result.WasSuccessful, result.HttpResult);
            }
        }

        public TelemetryResponse()
        {
        }

        private void UpdateErrorMessage(DeserializedHttpResult<T> result)
        {
            if (!result.WasSuccessful)
            {
                this.ErrorMessage = result.DeserializationException?.Message;
            }
        }

        /// <summary>
        /// Any code not listed, such as 429 or 502, maps to Unknown rather than Failure.
        /// </summary>
        private static TelemetryStatusCode ConvertToStatusCode(HttpStatusCode httpStatusCode)
        {
            TelemetryStatusCode telemetryStatusCode = TelemetryStatusCode.Unknown;
            switch (httpStatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.NoContent:
                    telemetryStatusCode = TelemetryStatusCode.Success;
                    break;
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.NotFound:
                case HttpStatusCode.MethodNotAllowed:
                case HttpStatusCode.NotAcceptable:
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.Conflict:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.ServiceUnavailable:
                    telemetryStatusCode = TelemetryStatusCode.Failure;
                    break;
                case HttpStatusCode.Unauthorized:
                    telemetryStatusCode = TelemetryStatusCode.Unauthorized;
                    break;
                case HttpStatusCode.Forbidden:
                    telemetryStatusCode = TelemetryStatusCode.Forbidden;
                    break;
            }
            return telemetryStatusCode;
        }

        private void CheckIfNoTelemetryLicenseAndUpdate(List<TelemetryApplicationErrorV1> applicationErrors)
        {
            // The licence check applies only to 401 responses. The first matching error wins, and
            // its message replaces the deserialization message.
            if (this.HttpStatusCode != HttpStatusCode.Unauthorized || applicationErrors == null) return;
            foreach (var tel in applicationErrors)
            {
                if (tel != null && tel.ApplicationErrorCode == TelemetryApplicationErrorCode)
                {
                    Tracer.DebugMsg("No telemetry license present");
                    this.StatusCode = TelemetryStatusCode.NoTelemetryLicense;
                    this.ErrorMessage = tel.Message;
                    break;
                }
            }
        }

        /// <summary>
        /// Only failed responses with a body that can be parsed are examined; an empty body is
        /// treated as successful parsing with null data and is skipped.
        /// </summary>
        private void UpdateErrorDataIfApplicable(bool isSuccessful, HttpResult httpResult)
        {
            TelemetryResponseErrorPayloadV1 dataAsObject;
            if (isSuccessful ||
                httpResult == null ||
                !this.TryJsonDeserializeObject(httpResult.ResponseString, out dataAsObject) || dataAsObject == null) return;
            HttpStatusCode httpStatusCode;
            // If the body's numeric status is not a defined HttpStatusCode, the transport status
            // is kept.
            if (Enum.TryParse(
                dataAsObject.HttpStatusCode.ToString(CultureInfo.InvariantCulture),
                true,
                out httpStatusCode) && Enum.IsDefined(typeof(HttpStatusCode), httpStatusCode))
            {
                this.HttpStatusCode = httpStatusCode;
                this.StatusCode = ConvertToStatusCode(this.HttpStatusCode);
            }
            this.ApplicationErrorDetails = dataAsObject.Errors;
            this.CheckIfNoTelemetryLicenseAndUpdate(dataAsObject.Errors);
        }

        private bool TryJsonDeserializeObject<T1>(string content, out T1 data)
            where T1 : class, new()
        {
            bool deserializationSuccessful = true;
            data = default(T1);
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    // Any JsonException is caught, including JsonReaderException raised by
                    // malformed text.
                    data = JsonConvert.DeserializeObject<T1>(content);
                }
            }
            catch (JsonException ex)
            {
                // On a serialization failure, the raw body becomes the error message, replacing
                // any message set earlier.
                this.ErrorMessage = content;
                Tracer.ErrorMsg("Json serilization exception occured : " + ex.Message);
                deserializationSuccessful = false;
            }
            return deserializationSuccessful;
        }
    }
}
