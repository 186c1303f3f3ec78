namespace IXVEVO.Fms.Proxy.UI
{
    using IXVEVO.Fms.Proxy.Common;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.Security;
    using System.ServiceModel;
    using System;



    /// <summary>
    /// This class is provided to constantly reconnect to the server in the event that
    /// communication has had a fail state and needs to be reestablished. 
    /// </summary>
    public class ConnectionFactory : IConnectionFactory
    {
        /// <summary>
        /// Creates the channel factory.
        /// </summary>
        /// <param name="callback">
        /// The client's callback implementation used by the ICloudConnector server.
        /// </param> 
        /// <returns>
        /// The connected service channel if subscribing to the server succeeded; null otherwise.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public ICloudConnector Create(ICloudConnectorCallback callback)
        {
            // Stays null unless Subscribe succeeds. Callers treat null as "not connected" and call
            // Create again later.
            ICloudConnector hello = null;
            // create a channel factory for the Proxy to Client callback calls
            // Create a TCP proxy service client for JAC.
            string serverAddress = "net.tcp://localhost:12348/CloudConnector";
            // The binding, endpoint and timeout are built inline and must match what the local
            // service listens on, or Subscribe fails and null is returned.
            var binding = new NetTcpBinding();
            binding.TransactionFlow = false;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            // The last assignment wins for Security.Mode, so the transport settings above apply
            // only if this line changes.
            binding.Security.Mode = SecurityMode.None;
            // A slow service call can block the caller for up to five minutes before a
            // TimeoutException lets the retry logic reconnect.
            binding.SendTimeout = TimeSpan.FromMinutes(5);
            var endpoint = new EndpointAddress(serverAddress);

            // Every failure to subscribe collapses to null, so callers never see why the
            // connection failed. The channel is made inside the try: Mono's WCF connects when it
            // makes the channel, where .NET connects on the first call.
            try
            {
                // This is the proxied interface used to call the Cloud Connector service.
                hello = DuplexChannelFactory<ICloudConnector>.CreateChannel(callback, binding, endpoint);
                // A service that answers but refuses the subscription is treated like one that
                // cannot be reached.
                if (!hello.Subscribe())
                {
                    hello = null;
                }
            }
            catch (EndpointNotFoundException)
            {
                hello = null;
            }
            catch (TimeoutException)
            {
                hello = null;
            }
            catch (CommunicationException)
            {
                hello = null;
            }
            catch (Exception)
            {
                hello = null;
            }

            return hello;
        }
    }
}
