/*
 * Bridges core discovery events to the caller: it subscribes to the discovery instance's event
 * router, turns each resolved device node into a PrinterIdentificationTicket, and hands tickets to
 * the nodes-resolved delegate in batches of the slicing size. Two collections are kept under a
 * lock on the agent: _tickets holds the current unsent batch and _ticketsCopy holds every ticket
 * of the run, used for proxy duplicate filtering and for the final count. On the completion event
 * it unsubscribes, flushes the partial batch, releases the request slot, maps the result and fires
 * the completion delegate with the total.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;
using IXVEVO.Imaging.Wjp.Discovery.Client;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Internal use only, for encapsulating signaling event to user
    /// </summary>
    internal partial class DiscoveryAgent : IEventListener
    {
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryAgent));

        private delegate void NodesResolved(PrinterIdentificationTicketCollection ticket);
        private delegate void DiscoveryCompleted(Guid discoveryId, DiscoveryResult result, int totalCount);
        private List<IEventSubscription> _eventDiscoveryList;
        private IndyDiscovery _discovery;
        /// <summary>
        /// Current batch; it is replaced with a new collection each time it is sent, so the
        /// instance given to the callback is not touched again here.
        /// </summary>
        private PrinterIdentificationTicketCollection _tickets;
        /// <summary>
        /// Every ticket added during the run; its count is the total reported on completion.
        /// </summary>
        private PrinterIdentificationTicketCollection _ticketsCopy;
        private NodesResolved _nodesResolvedDelegate;
        private DiscoveryCompleted _discoveryCompletedDelegate;
        private IDiscoveryObject _callBackObject;
        /// <summary>
        /// Batch size: a batch is sent as soon as _tickets holds exactly this many tickets.
        /// </summary>
        private int _notificationSlicingValue;

        public IndyDiscovery DiscoveryInstance
        {
            get { return _discovery; }
        }

        public DiscoveryAgent(IDiscoveryObject clientCallBackObject, int notificationSlicingCount)
        {
            _callBackObject = clientCallBackObject;
            _notificationSlicingValue = notificationSlicingCount;
            Initialize();
        }

        #region IEventListener Members

        public void OnEvent(Event evt)
        {
            if (evt is EventDiscoveryComplete)
            {
                // Both branches lock the same object, so completion handling cannot interleave
                // with a device being added between the final flush and the reset.
                lock (this)
                {
                    _tracer.Debug("OnEvent() - EventDiscoveryComplete - start cleanup");

                    //Unsubscribe to dispatcher events.
                    StopListeningToEvents();

                    // fire any remaining events
                    if (_tickets.Count > 0)
                    {
                        // Leftover tickets short of a full batch are sent here; for example 7
                        // devices with a slicing of 5 give one batch of 5 during the run and this
                        // batch of 2.
                        ThreadUtil.FireAndForget(_nodesResolvedDelegate, new object[] { (PrinterIdentificationTicketCollection)_tickets });
                        _tickets = new PrinterIdentificationTicketCollection();
                    }

                    // pass the complete notification to the consumer
                    EventDiscoveryComplete completeEvt = ((EventDiscoveryComplete)evt);

                    // allow more discoveries to be performed
                    MultipleRequestsThreadSafe.OnComplete(completeEvt.GuidDiscovery);

                    // Maps the core result onto this library's result; any value other than
                    // Failure or Stopped is reported as Complete.
                    DiscoveryResult result = DiscoveryResult.Complete;
                    switch (completeEvt.Result)
                    {
                        case IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryResult.Failure:
                            result = DiscoveryResult.Failure;
                            break;
                        case IXVEVO.Imaging.Wjp.Discovery.Client.DiscoveryResult.Stopped:
                            result = DiscoveryResult.Stopped;
                            break;
                        default:
                            result = DiscoveryResult.Complete;
                            break;
                    }
                   _tracer.Debug("OnEvent() - EventDiscoveryComplete - fire callback - GUID : " + completeEvt.GuidDiscovery + ", result : " + result);
                    // The total is boxed into the argument array here, so resetting _ticketsCopy
                    // afterwards does not change the count the callback receives.
                    ThreadUtil.FireAndForget(_discoveryCompletedDelegate, new object[] { completeEvt.GuidDiscovery, result, _ticketsCopy.Count });

                    // clear the ticket
                    if (_ticketsCopy.Count > 0)
                    {
                        _ticketsCopy = new PrinterIdentificationTicketCollection();
                    }
                }
            }
            else if (evt is EventDiscoveryDeviceResolved)
            {
                lock (this)
                {
                    EventDiscoveryDeviceResolved node = (EventDiscoveryDeviceResolved)evt;
                    bool add = true;
                    // Duplicate filtering applies only when model, serial number and device type
                    // are all present; otherwise the node is always added.
                    if (node.ResolvedDeviceNode != null 
                        && node.ResolvedDeviceNode.DeviceModel != null 
                        && node.ResolvedDeviceNode.SerialNum != null 
                        && node.ResolvedDeviceNode.DeviceType != null)
                    {
                        foreach (PrinterIdentificationTicket previous in _ticketsCopy)
                        {
                            // A node is dropped only if its device type contains "PROXY" and a
                            // ticket with the same model and serial was already added in this run;
                            // a repeat that is not a proxy is still added.
                            if ((previous.ModelName == node.ResolvedDeviceNode.DeviceModel)
                                && (previous.SerialNumber == node.ResolvedDeviceNode.SerialNum)
                                && (node.ResolvedDeviceNode.DeviceType.Contains("PROXY")))
                            {
                                add = false;
                                break;
                            }
                        }
                    }

                    if (add)
                    {
                        // Two separate tickets are built, so the batch and the running list never
                        // share ticket instances.
                        _tickets.Add(PopulateTicket(node.ResolvedDeviceNode));
                        _ticketsCopy.Add(PopulateTicket(node.ResolvedDeviceNode));
                    }

                    // Checked even when the node was dropped; with a slicing of 1 each added
                    // device is sent on its own, and for any slicing of 1 or more the batch is
                    // reset on reaching it, so it never grows past it.
                    if (_tickets.Count == _notificationSlicingValue)
                    {
                        _tracer.Debug("OnEvent() - EventDiscoveryDeviceResolved - fire callback");
                        ThreadUtil.FireAndForget(_nodesResolvedDelegate, new object[] { (PrinterIdentificationTicketCollection)_tickets });
                        _tickets = new PrinterIdentificationTicketCollection();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Fires only the completion callback, without unsubscribing or releasing the request slot;
        /// callers that use it perform those steps themselves.
        /// </summary>
        public void SendDiscoveryComplete(Guid id, DiscoveryResult result, int totalCount)
        {
            _tracer.Debug("SendDiscoveryComplete() - EventDiscoveryComplete - fire callback - GUID : " + id + ", result : " + result);
            ThreadUtil.FireAndForget(_discoveryCompletedDelegate, new object[] { id, result, totalCount });            
        }

        /// <summary>
        /// Both event types must be subscribed for OnEvent to receive devices and completion;
        /// StopListeningToEvents removes the same pair.
        /// </summary>
        public void StartListeningToEvents()
        {
            _tracer.Debug("StartListeningToEvents() - subscribe to core events");

            // subscribe core events
            _discovery.EventRouter.SubscribeEvent(this, typeof(EventDiscoveryComplete));
            _discovery.EventRouter.SubscribeEvent(this, typeof(EventDiscoveryDeviceResolved));
        }

        public void StopListeningToEvents()
        {
            _tracer.Debug("StopListeningToEvents() - unsubscribe to core events");

            // unsubscribe core events
            _discovery.EventRouter.UnsubscribeEvent(this, typeof(EventDiscoveryComplete));
            _discovery.EventRouter.UnsubscribeEvent(this, typeof(EventDiscoveryDeviceResolved));
        }

        /// <summary>
        /// Copies the device node's fields into a new ticket one to one, except that the IPv4
        /// address is turned into a string and Mcid is derived from BitronicsId; SysUpTime is only
        /// traced, not copied.
        /// </summary>
        private PrinterIdentificationTicket PopulateTicket(DeviceNode node)
        {
            PrinterIdentificationTicket ticket = new PrinterIdentificationTicket();
            ticket.IPv4Address = node.AddressIpv4.ToString();
            ticket.MacAddress = node.AddressMac;
            ticket.DiscoveryID = node.GuidDiscovery;
            ticket.HostName = node.Hostname;
            ticket.SerialNumber = node.SerialNum;
            ticket.ModelName = node.DeviceModel;
            ticket.BitronicsId = node.BitronicsId;
            ticket.DeviceClass = node.DeviceClass;
            ticket.DeviceType = node.DeviceType;
            ticket.DeviceManufacturer = node.DeviceManufacturer;
            ticket.GdStatusId = node.GdStatusId;
            ticket.IpPrintPort = node.IpPrintPort;
            ticket.NicModel = node.NicModel;
            ticket.NicVersion = node.NicVersion;
            ticket.NicManufacturer = node.NicManufacturer;
            ticket.NumberOfPorts = node.NumPorts;
            ticket.PrinterFirmwareVersion = node.PrinterFirmwareVersion;
            ticket.Port = node.Port;
            ticket.ResourceMibId = node.ResMibId;
            ticket.Mcid = ParseMcid(node.BitronicsId);
            ticket.ModelNumber = node.ModellNum;
            ticket.SnmpPort = node.SnmpPort;
            ticket.SnmpState = node.SnmpState;
            ticket.StandardPrinterId = node.StandardPrinterId;
            ticket.StandardPrinterMib = node.StdPrinterMib;
            ticket.SystemDescription = node.SysDesc;
            ticket.SytemName = node.SysName;
            ticket.DownloadImageState = node.DownloadImageState;
            ticket.ResolvedOids = node.ResolvedOids;
            _tracer.Debug("PopulateTicket - SystemUpTime is {0}", node.SysUpTime);
            return ticket;
        }

        /// <summary>
        /// Each pattern takes the text after its tag up to the nearest following semicolon, or an
        /// empty string if the tag or semicolon is absent. Example: "MCL:2;MCT:5;" gives level "2",
        /// type "5" and an empty version, returning "MCType:5|MCLevel:2|MCVersion". A null or empty
        /// input returns null.
        /// </summary>
        private static string ParseMcid(string bitronicsId)
        {
            if (string.IsNullOrEmpty(bitronicsId))
            {
                return null;
            }

            string mcLevel = Regex.Match(bitronicsId, @"(?<=MCL:).*?(?=;)").Value;
            string mcType = Regex.Match(bitronicsId, @"(?<=MCT:).*?(?=;)").Value;
            string mcVersion = Regex.Match(bitronicsId, @"(?<=MCV:).*?(?=;)").Value;

            return "MCType:" + mcType + "|MCLevel:" + mcLevel + "|MCVersion" + mcVersion;
        }
    }
}
