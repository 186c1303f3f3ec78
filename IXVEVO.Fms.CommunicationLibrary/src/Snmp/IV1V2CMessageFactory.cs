namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// Creates version 1 and version 2c requests and responses, either empty or built from the
    /// received bytes.
    /// </summary>
    public interface IV1V2CMessageFactory
    {
        /// <summary>
        /// Creates the request.
        /// </summary>
        /// <param name="requestMessage">The request message.</param>
        /// <returns>Request.</returns>
        V1V2CRequestMessage CreateRequest(byte[] requestMessage);

        /// <summary>
        /// Creates response.
        /// </summary>
        /// <param name="responseMessage">The response message.</param>
        /// <returns>Response.</returns>
        V1V2CResponseMessage CreateResponse(byte[] responseMessage);

        /// <summary>
        /// Creates a version 1 request.
        /// </summary>
        /// <returns>Request</returns>
        V1V2CRequestMessage CreateV1Request();

        /// <summary>
        /// Creates response of version 1.
        /// </summary>
        /// <returns>Response.</returns>
        V1V2CResponseMessage CreateV1Response();

        /// <summary>
        /// Creates a version 2c request.
        /// </summary>
        /// <returns>Request.</returns>
        V1V2CRequestMessage CreateV2CRequest();

        /// <summary>
        /// Creates response of version 2C.
        /// </summary>
        /// <returns>Response.</returns>
        V1V2CResponseMessage CreateV2CResponse();
    }
}
