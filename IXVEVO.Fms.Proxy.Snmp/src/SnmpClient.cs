using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.Common.Logging;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Proxy.Snmp
{
  /// <summary>
  /// The UDP client is made and disposed inside each request, so nothing disposable is kept as a
  /// field.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  public class SnmpClient : ISnmp
  {
    /// <summary>
    /// Timeout in milliseconds for the first attempt; later attempts scale it up through
    /// CalculateUdpTimeout.
    /// </summary>
    internal const int DEFAULT_TIMEOUT = 500;
    internal const int DEFAULT_RETRIES = 3;
    /// <summary>
    /// Ping timeout in milliseconds.
    /// </summary>
    internal const int DEFAULT_PING_TIMEOUT = 5000;

    internal ICloudProxyAuditLogger log;
    internal IUdpClientFactory udpClientFactory;
    internal IIcmp icmpClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpClient"/> class.
    /// </summary>
    public SnmpClient()
        : this(new CloudProxyAuditLogger(), new UdpClientFactory(), new IcmpClient())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpClient"/> class.
    /// </summary>
    /// <param name="log">The log.</param>
    /// <param name="udpClientFactory">The UDP clent factory.</param>
    /// <param name="icmpClient">The icmp client.</param>
    public SnmpClient(ICloudProxyAuditLogger log, IUdpClientFactory udpClientFactory, IIcmp icmpClient)
    {
      Guard.ArgumentNotNull(log, "log");
      Guard.ArgumentNotNull(udpClientFactory, "udpClientFactory");
      Guard.ArgumentNotNull(icmpClient, "icmpClient");

      this.log = log;
      this.udpClientFactory = udpClientFactory;
      this.icmpClient = icmpClient;

      this.Metrics = new PerformanceMetrics();
      this.Timeout = DEFAULT_TIMEOUT;
      this.Retries = SnmpClient.DEFAULT_RETRIES;
      this.PingTimeout = DEFAULT_PING_TIMEOUT;
    }

    /// <summary>
    /// Gets or sets the timeout.
    /// </summary>
    /// <value>The timeout.</value>
    public int Timeout { get; set; }

    /// <summary>
    /// Gets or sets the retries.
    /// </summary>
    /// <value>The retries.</value>
    public int Retries { get; set; }

    /// <summary>
    /// Gets or sets the ping timeout.
    /// </summary>
    /// <value>The ping timeout.</value>
    public int PingTimeout { get; set; }

    /// <summary>
    /// Gets <see cref="SnmpClient"/> performance metrics.
    /// </summary>
    public IPerformanceMetrics Metrics { get; private set; }

    /// <summary>
    /// Executes a SNMP transaction by sending the supplied datagram to the host.
    /// </summary>
    /// <param name="host">The IP address of the host.</param>
    /// <param name="data">The raw data to send to the host.</param>
    /// <returns>The raw response data.</returns>
    public byte[] Request(string host, byte[] data)
    {
      // Assume no response.
      byte[] result = null;

      Guard.ArgumentNotNullOrWhiteSpace(host, "host");
      Guard.ArgumentNotNull(data, "data");

      log.LogInfo("Snmp", "Attempting SNMP communication with host=" + host + " timeout=" + Timeout + " retries=" + Retries);

      // When the factory or the client it returns is null, no traffic is sent and null is
      // returned.
      if (udpClientFactory != null)
      {
        using (IUdpClient udpClient = udpClientFactory.CreateUdpClient())
        {
          if (udpClient != null)
          {
            bool pingExecuted = false;
            // The ping runs after the attempt before the last one, e.g. Retries 3 pings after
            // attempt 2 and Retries 2 after attempt 1. With Retries 1 the loop never reaches a
            // ping.
            int pingAfter = Retries <= 2 ? 1 : Retries - 1;

            // Connect to the host's SNMP port.
            udpClient.Connect(host, 161);


            // Reset the connect metric.
            Metrics.Attempts = 0;

            // Initialize retries
            for (int retry = 1; retry <= Retries; retry++)
            {
              // Send datagram.
              int datagramBytes = udpClient.Send(data, data.Length);
              // A short send is treated as a socket failure, not retried.
              if (datagramBytes != data.Length)
              {
                log.LogError("Snmp", "Error sending full packet.");
                throw new SocketException();
              }

              // Remote host for the response.
              var sender = new IPEndPoint(IPAddress.Any, 0);

              // The framework udpClient exponentially increase the timeout wait period. 
              // since we use the same socket, we need to calculate the timeout period.  

              udpClient.Timeout = CalculateUdpTimeout(this.Timeout, retry);

              try
              {

                Metrics.Attempts += 1;
                Metrics.ResponseTimer.Start();

                // Get the Response.
                result = udpClient.Receive(sender);
                if (result != null)
                {
                  // A null receive does not stop the loop; the datagram is sent again.
                  break;
                }
              }
              catch (SocketException se)
              {

                // If this is the last retry and we couldn't actually send,
                // the host is probably unreachable.
                log.LogInfo("Snmp", "Exception SocketErrorCode=" + se.SocketErrorCode);

                Metrics.ResponseTimer.Stop();

                // Execute a ping to test the route to the device if not already done and send retries are just about up.
                if (se.SocketErrorCode == SocketError.TimedOut && retry < Retries)
                {
                  
                  log.LogInfo("Snmp", "SocketError.Timeout for host=" + host + " retry=" + retry);

                  if (retry == pingAfter)
                  {
                    log.LogInfo("Snmp", "SocketError.Timeout executing ping to test route to device at host=" + host);

                    Metrics.PingTimer.Start();
                    pingExecuted = icmpClient.Ping(host, this.PingTimeout);
                    Metrics.PingReply = pingExecuted;
                    Metrics.PingTimer.Stop();
                  }

                  continue;
                }

                // A credential level exception is thrown if the host replied to the ping and we had a timeout,
                // because the target is likely a device.
                if (pingExecuted && se.SocketErrorCode == SocketError.TimedOut && retry == Retries)
                {
                  log.LogInfo("Snmp", "SocketError.Timeout ping successful and retries exhausted concluding SNMP credential error host=" + host);
                  throw new SnmpCredentialException();
                }

                // Anything else, including a last-attempt timeout with no ping reply, goes up to
                // the caller.
                throw;
              }
              finally
              {
                Metrics.ResponseTimer.Stop();
              }
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Calculates the UDP timeout value.
    /// </summary>
    /// <param name="timeout">The requested timeout value.</param>
    /// <param name="attempt">The attempt number.</param>
    /// <returns>The timeout.</returns>
    internal static int CalculateUdpTimeout(int timeout, int attempt)
    {
      if (attempt <= 1)
      {
        return timeout;
      }

      if (attempt == 2)
      {
        return timeout * 2;
      }

      if (attempt >= 3)
      {
        return timeout * 4;
      }

      return timeout;
    }
  }
}
