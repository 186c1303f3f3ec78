/*
 * Listens on a TCP port for device announcements and starts a discovery for each announcing device
 * the cache does not yet hold. StartAsync subscribes to changes of the EnableDeviceAnnouncement
 * setting and runs the accept loop in StartListening, which calls Listen until Status or
 * IsListening says to stop. OnEvent, Stop and Dispose change that shared state and stop the
 * listener from other threads. Each accepted client goes to Work: the packet reader does the TLS
 * handshake and parsing, a valid unknown device leads to StartDeviceDiscovery, and a response
 * reporting validity is written back.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Discovery;
using IXVEVO.Fms.Connector.Ext.Web;

namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    public class DeviceListenerModule : IConnectorModule, IEventListener
    {
        private readonly IDiscoveryManager discovery;

        private readonly ITcpListener listener;

        private readonly IDeviceCache cache;

        private readonly IPacketReader reader;

        private readonly IConfigFile configFile;
               
        /// <summary>
        /// Cleared by OnEvent when the setting turns off; the accept loop in StartListening checks
        /// it before each accept.
        /// </summary>
        public bool IsListening { get; set; }
        private readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DeviceListenerModule", typeof(DeviceListenerModule));

        public DeviceListenerModule(IDiscoveryManager discovery, IDeviceCache cache, ITcpListener listener, IPacketReader reader, IConfigFile configFile)
        {
            Guard.ArgumentNotNull(discovery, "discovery");
            this.discovery = discovery;
            Guard.ArgumentNotNull(listener, "listener");
            this.listener = listener;
            Guard.ArgumentNotNull(cache, "cache");
            this.cache = cache;
            Guard.ArgumentNotNull(reader, "reader");
            this.reader = reader;
            Guard.ArgumentNotNull(configFile, "configFile");
            this.configFile = configFile;
            this.IsListening = false;
        }

        public ConnectorModuleStatus Status { get; set; }

        public Task StartAsync()
        {
            Status = ConnectorModuleStatus.Starting;
            EventFilter ef = EventFilter.Equals("name", "EnableDeviceAnnouncement");
            ConnectorContext.EventRouter.SubscribeEvent(this, typeof(ConfigItemChangedEvent), ef);
            // The continuation runs however the loop ends, including by fault, and marks the
            // module as not running.
            return StartListening().ContinueWith(t =>
            {
                Status = ConnectorModuleStatus.NotRunning;
                Tracer.InfoMsg("Device listener stopped");
            });
        }
        
        /// <summary>
        /// Being async void, this runs from the event router without being awaited, so the caller
        /// gets no task or exception back from it.
        /// </summary>
        public async void OnEvent(FmsEvent fmsEvent)
        {
            Guard.ArgumentNotNull(fmsEvent, "fmsEvent");
            Tracer.InfoMsg("Connector.OnEvent called");
            // An event that is not a ConfigItemChangedEvent yields null here, and a null Value is
            // not "False", so it takes the start branch; only the exact string "False" stops
            // listening.
            ConfigItemChangedEvent configEvent = fmsEvent as ConfigItemChangedEvent;
            //if config changes to false then stop listener
            if (configEvent?.Value == "False")
            {
                if (listener != null)
                {
                    // Stopping the listener makes the pending accept in Listen end with an
                    // exception, which Listen logs; the loop then sees IsListening is false and
                    // exits.
                    listener.StopListener();
                    this.IsListening = false;
                }
            }
            else
            {
                // Any other value starts the listener again and runs a fresh accept loop, which
                // this handler awaits until that loop ends.
                if (listener != null)
                {
                    //start listener
                    await this.StartListening();
                }
            }
       }

        private async Task StartListening()
        {
            // The listener must be started before any accept is attempted on it.
            listener.Start();
            this.IsListening = true;
            Tracer.InfoMsg("Device listener started listening");
            Status = ConnectorModuleStatus.Running;
            // Stop sets Stopping, Dispose sets NotRunning and OnEvent clears IsListening; each
            // ends the loop only after the current Listen call returns, since Listen waits in the
            // accept.
            while (Status != ConnectorModuleStatus.NotRunning && Status != ConnectorModuleStatus.Stopping && this.IsListening)
            {
                await Listen();
            }
        }

        public async Task Listen()
        {
            // Declared outside the try so each catch can name the client's address when it was
            // read before the failure.
            System.Net.IPAddress addressToLog = null;
            try
            {
                if (listener != null && IsListening)
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    {
                        addressToLog = reader.GetClientIP(client);
                        // The setting is read again for every connection. A client accepted while
                        // it is not exactly "True" is closed by the using without being read or
                        // answered.
                        if (configFile.GetConfigItem("EnableDeviceAnnouncement", "False").Equals("True"))
                        {
                            // Connections are handled one at a time: the loop accepts the next
                            // client only after this work finishes and the client is disposed.
                            await DoWork(client);
                        }
                    }
                }
            }
            catch (ObjectDisposedException)// object Dispose() method was called
            {
                // Listen returns normally here, and StartListening's loop condition decides
                // whether to accept again.
                Tracer.InfoMsg("No longer awaiting client");
            }
            catch (System.Security.Authentication.AuthenticationException)
            {
                // Exceptions from Work, including a failed TLS handshake in the packet reader,
                // reach these handlers through the awaited DoWork task.
                if (addressToLog != null)
                    Tracer.InfoMsg("Authentication exception on IP " + addressToLog + ": Mutual Authentication is not yet supported - ensure that Mutual Authentication is not selected on device");
                else
                    Tracer.InfoMsg("Authentication exception: Mutual Authentication is not yet supported - ensure that Mutual Authentication is not selected on device");
            }
            catch (System.IO.IOException)
            {
                // Closed connections and read timeouts in the packet reader surface as IOException
                // and land here.
                if (addressToLog != null)
                    Tracer.InfoMsg("Error communicating with IP " + addressToLog + " - client recieved may not be a valid device packet");
                else
                    Tracer.InfoMsg("A communication error occurred - may have recieved a client that is not a valid device packet");
            }
            catch (Exception e)
            {
                // Anything else, such as a FormatException from parsing the reported IP in Work,
                // is logged and the loop carries on.
                if (addressToLog != null)
                    Tracer.InfoMsg("devicelistener Exception occurred on IP " + addressToLog + " : " + e);
                else
                    Tracer.InfoMsg("devicelistener Exception occurred : " + e);
            }
        }
        
        private Task DoWork(System.Net.Sockets.TcpClient client)
        {
            // Runs the blocking TLS read and write on the thread pool instead of the accept loop's
            // thread; Listen awaits the returned task.
            return Task.Run(() => this.Work(client));
        }

        private void Work(System.Net.Sockets.TcpClient client)
        {
            System.Net.Security.SslStream sslStream;

            // The reader also hands back the TLS stream it authenticated, which is needed to write
            // the response on the same connection.
            DevicePacket devicePacket = reader.ReadPacket(client, out sslStream);

            if (devicePacket.ValidPacket)
            {
                // Uses the address the device reports in its packet, not the socket's remote
                // address. A null or malformed value makes Parse throw, so no response is written.
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(devicePacket.IpAddress);
                if (!alreadyExists(devicePacket, ip))
                {
                    this.StartDeviceDiscovery(ip);
                }
            }

            // The response carries the packet's validity, including when the device was already
            // cached and no discovery started.
            reader.WriteResponse(sslStream, devicePacket.ValidPacket);
        }
        
        private void StartDeviceDiscovery(System.Net.IPAddress ip)
        {
            DiscoverySettingsValidator.ValidateDiscoveryType(DiscoveryType.Specified);
            var discoveryRequest = discovery.InitializeLocalDiscoveryRequest();
            System.Collections.Generic.List<IPAddressRange> ranges = new System.Collections.Generic.List<IPAddressRange>();
            // A range whose start and end are the same address confines the discovery to the
            // announcing device.
            IPAddressRange range = new IPAddressRange
            {
                StartAddress = ip.ToString(),
                EndAddress = ip.ToString()
            };
            ranges.Add(range);
            discoveryRequest.Ranges = DiscoverySettingsValidator.ValidateIPRanges(ranges);

            discovery.Start(discoveryRequest);
            Tracer.InfoMsg("Discovery started on the following device ip: " + ip);
        }

        /// <summary>
        /// Returns true when a cached device has the same IP string, and a model name and serial
        /// number equal to the packet's ProductName and DeviceSerialNumber, ignoring case by the
        /// current culture. Example: cached model "ABC" with serial "x1" matches a packet with
        /// "abc" and "X1" from the same address. A cached device missing any of those fields never
        /// matches.
        /// </summary>
        private bool alreadyExists(DevicePacket packet, System.Net.IPAddress ip)
        {
            foreach (Common.Api.Proxy.CacheDevice device in cache.GetDevices())
            {
                if (device.Addressing != null && device.DeviceIdentity != null 
                    && device.Addressing.IPAddress != null && device.DeviceIdentity.ModelName != null
                    && device.DeviceIdentity.SerialNumber != null
                    && device.Addressing.IPAddress.Equals(ip.ToString()) 
                    && device.DeviceIdentity.ModelName.Equals(packet.ProductName, StringComparison.CurrentCultureIgnoreCase) 
                    && device.DeviceIdentity.SerialNumber.Equals(packet.DeviceSerialNumber, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        public void Stop()
        {
            // Discoveries are stopped first, then the listener. Setting Stopping then ends the
            // accept loop once the pending accept fails.
            Guard.ArgumentNotNull(discovery, "discovery");
            discovery.StopAllDiscoveriesForever();

            Guard.ArgumentNotNull(listener, "listener");
            listener.StopListener();

            Status = ConnectorModuleStatus.Stopping;
            Tracer.InfoMsg("Device Listener stopping");
        }

        public void Dispose()
        {
            // Set before the listener stops so the accept loop exits instead of waiting for
            // another client.
            Status = ConnectorModuleStatus.NotRunning;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (listener != null)
                listener.StopListener();
            if (discovery != null)
                discovery.Dispose();
        }

    }
}
