using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{

    /// <summary>
    /// Polls the stored schedules once per interval and starts those that are due, but only after
    /// the connector reports Connected and while no upgrade is running.
    /// </summary>
    public class DiscoveryScheduleModule : IConnectorModule, IDisposable, IEventListener
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryScheduleModule));
        private readonly IDiscoveryScheduleManager scheduleManager;
        private readonly IScheduledDiscoveryDS scheduledDiscoveryDS;
        private readonly ICloudProxyData cpData;
        private readonly IConnectorStateQuery connectorState;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Set by the Connected event and never reset, so a later disconnect does not pause
        /// polling.
        /// </summary>
        private bool connectorStatusIsOk = false;

        public DiscoveryScheduleModule(IDiscoveryScheduleManager scheduleManager, IScheduledDiscoveryDS scheduledDiscoveryDS,
            ICloudProxyData cpData, IConnectorStateQuery connectorState)
        {            
            Guard.ArgumentNotNull(scheduleManager, "scheduleManager");
            this.scheduleManager = scheduleManager;
            Guard.ArgumentNotNull(scheduledDiscoveryDS, "scheduledDiscoveryDS");
            this.scheduledDiscoveryDS = scheduledDiscoveryDS;
            Guard.ArgumentNotNull(cpData, "cpData");
            this.cpData = cpData;
            Guard.ArgumentNotNull(connectorState, "connectorState");
            this.connectorState = connectorState;

            Status = ConnectorModuleStatus.Stopped;
        }

        /// <summary>
        /// status of discovery polling task
        /// </summary>
        public ConnectorModuleStatus Status { get; internal set; }
        public Task StartAsync()
        {
            Status = ConnectorModuleStatus.Starting;
            Tracer.InfoMsg("ConnectorModuleStatus=starting interval={0}",null, interval.ToString());

            // We want to monitor the ConncetorStatus so we only run discoveries when we have a
            // device list.  This makes sure we don't autodiscover too early.
            ConnectorContext.EventRouter.SubscribeEvent(this, typeof(ConnectorStatusChangedEvent),
                EventFilter.Equals(
                    "Status", ConnectorStatus.Connected.ToString()));

            // Runs before polling so a default or reset daily auto discovery is due on the first
            // permitted poll.
            CreateDefaultAutoDiscoveryIfNecessary();
            cancellationTokenSource = new CancellationTokenSource();
            // The continuation marks the module Stopped however the polling task ends, including
            // by cancellation or an exception.
            return StartDiscoverySchedulePollingAsync()
                .ContinueWith(t =>
                {
                    Status = ConnectorModuleStatus.Stopped;
                    Tracer.InfoMsg("DiscoveryScheduleModule Stopped.");
                });
        }

        /// <summary>
        /// Creates a default auto discovery if necessary
        /// </summary>
        private void CreateDefaultAutoDiscoveryIfNecessary()
        {
            // In device-list URI mode no auto discovery is created or brought forward, and the
            // default flag is cleared.
            if (cpData.IsDeviceListUriMode)
            {
                cpData.EnableDefaultAutoDiscovery = false;
                return;
            }

            // Look for any daily autodiscovery and set its NextRun time to now
            ScheduledDiscovery daily =  scheduledDiscoveryDS.RetrieveDiscoveries().FirstOrDefault(
                d => ((d.Settings.DiscoveryType == DiscoveryType.Auto) 
                      && (d.Settings.Recurrence == DiscoveryRecurrence.Daily)));
            if (daily != null)
            {
                // A new info object replaces the stored one, so LastRun, DeviceFound and
                // ElapsedTime of that schedule are cleared as well.
                DiscoveryScheduleInfo updatedInfo = new DiscoveryScheduleInfo() { NextRun = DateTime.Now };
                scheduledDiscoveryDS.UpdateInfo(daily.ScheduleId, updatedInfo);
                Tracer.InfoMsg("Found daily autodiscovery and set nextRun schedule info");
            }

            if (!cpData.EnableDefaultAutoDiscovery)
            {
                return;
            }
            
            try
            {
                // Any existing schedule, of any type, stops the default from being created.
                bool hasExistingDiscovery = scheduledDiscoveryDS.RetrieveDiscoveries().Any();
                if (hasExistingDiscovery)
                {
                    // There was already a daily autodiscovery.  Don't do anything.
                    Tracer.InfoMsg("Did not create default auto discovery because there were exising discoveries.");
                }
                else
                {
                    // No existing discovery, so create a default.
                    DeviceDiscoverySettings settings = new DeviceDiscoverySettings()
                    {
                        DiscoveryType = DiscoveryType.Auto,
                        Recurrence = DiscoveryRecurrence.Daily
                    };
                    scheduledDiscoveryDS.Create(settings);
                    Tracer.InfoMsg("Created default auto disocvery.");
                }
            }
            catch (Exception err)
            {
                Tracer.ErrorMsg("Error trying create default auto discovery", err);
            }

            // Turn off the "enable default discovery" configuration. We want to ensure that a
            // user who deletes all discoveries once won't get a new auto discovery again.
            cpData.EnableDefaultAutoDiscovery = false;
        }

        /// <summary>
        /// no async here, immediatelly return
        /// </summary>
        public void Stop()
        {
            Tracer.InfoMsg("Stopping DiscoveryScheduleModule.");
            try
            {
                // The polling loop checks Status and exits after its current delay once it sees
                // Stopping.
                Status = ConnectorModuleStatus.Stopping;
                
                // Stop monitoring connector status
                ConnectorContext.EventRouter.UnsubscribeEvent(this, typeof(ConnectorStatusChangedEvent));
                
                // Exit polling task
                if (cancellationTokenSource != null)
                {
                    // Cancelling makes the pending Task.Delay throw, which ends the polling task
                    // without waiting for the full interval.
                    cancellationTokenSource.Cancel();
                }
            }
            catch (Exception err)
            {
                Tracer.WarningMsg("DiscoveryScheduleModule experienced an error. We may not stop correctly.",
                    err);
            }
        }

        /// <summary>
        /// Any ConnectorStatusChangedEvent sets the flag; the Connected filter is applied by the
        /// subscription.
        /// </summary>
        public void OnEvent(FmsEvent fmsEvent)
        {
            Guard.ArgumentNotNull(fmsEvent, "fmsEvent");
            if (fmsEvent.GetType() == typeof(ConnectorStatusChangedEvent))
            {
                // We've established a successful connection with the cloud, 
                // so now we can run schedules against the cloud if we need.
                this.connectorStatusIsOk = true;
            }
        }

        /// <summary>
        /// Look for and start any needed scheduled discoveries
        /// It handles looping and pausing as necessary while it does its job.
        /// </summary>
        private async Task StartDiscoverySchedulePollingAsync()
        {
            Tracer.InfoMsg("Discovery Schedule Poller delay={0}", null, interval);
            while ((Status != ConnectorModuleStatus.Stopped) &&
                   (Status != ConnectorModuleStatus.Stopping))
            {
                // Hold the lock on our updating devices while looking at schedules.
                // We want to handle concurrency here in case device updates are already taking place.
                // We don't want to start scheduled discoveries if we've queued large updates.
                try
                {
                    // Only run schedules if the connector status is fine.  This way we can be sure that
                    // we're connected to the cloud services and accurately find local capable devices.
                    // IsUpgradingConnector is checked to avoid running discovery operation during an upgrade.
                    if (connectorStatusIsOk && connectorState.IsNotUpgrading)
                    {
                        GatedMoveState(ConnectorModuleStatus.Running);
                        // The same lock the discovery callback takes, so stored counts are not
                        // written while schedules are read and started.
                        lock (DiscoveryScheduleManager.DbUpdateLock)
                        {
                            foreach (ScheduledDiscovery schedule in scheduleManager.GetSchedules())
                            {
                                // A null NextRun compares false, so schedules with no next run are
                                // always skipped.
                                if (schedule.Info.NextRun <= DateTime.Now)
                                {
                                    Tracer.DebugMsg("Starting Scheduled Discovery: {0}, LastRun: {1}, NextRun: {2}",
                                        null, schedule.ScheduleId, schedule.Info.LastRun, schedule.Info.NextRun);
                                    scheduleManager.StartScheduledDiscoveryAndUpdate(schedule);
                                }
                                else
                                {
                                    Tracer.DebugMsg("Skipping Scheduled Discovery: {0}, LastRun: {1}, NextRun: {2}",
                                        null, schedule.ScheduleId, schedule.Info.LastRun, schedule.Info.NextRun);
                                }
                            }
                        }
                    }
                    else
                    {
                        Tracer.InfoMsg("Temporarily skipping scheduled discoveries.  ConnectorStatusIsOk={0}, IsUpgradingConnector={1}", 
                            null, connectorStatusIsOk, connectorState.IsUpgradingConnector);
                    }
                }
                catch (Exception err)
                {
                    // The error is logged and the loop polls again after the delay below.
                    Tracer.WarningMsg("Caught exception in StartDiscoverySchedulePollingAsync: ",err);
                }
                finally
                {
                    //always set it back to Started due to possible exception
                    GatedMoveState(ConnectorModuleStatus.Started);

                    //sleep for a while
                    await CreateDelayTask(interval);
                }
            }
            Status = ConnectorModuleStatus.Stopped;
            Tracer.InfoMsg("ConnectorModuleStatus=stopped");
        }

        internal void GatedMoveState(ConnectorModuleStatus connectorModuleStatus)
        {
            lock (critical)
            {
                // Stopped is reachable directly from Stopping; other moves out of Stopping are
                // ignored.
                if (Status == ConnectorModuleStatus.Stopping && connectorModuleStatus == ConnectorModuleStatus.Stopped)
                {
                    Status = connectorModuleStatus;
                }

                if (Status == ConnectorModuleStatus.Starting)
                {
                    if (connectorModuleStatus == ConnectorModuleStatus.Running ||
                        connectorModuleStatus == ConnectorModuleStatus.Started ||
                        connectorModuleStatus == ConnectorModuleStatus.Stopping ||
                        connectorModuleStatus == ConnectorModuleStatus.Stopped)
                    {
                        Status = connectorModuleStatus;
                    }
                }

                // Once Stopped, no move is accepted, so the poller cannot bring a stopped module
                // back to Running.
                if (Status == ConnectorModuleStatus.Running || Status == ConnectorModuleStatus.Started)
                {
                    if (connectorModuleStatus == ConnectorModuleStatus.Stopping ||
                        connectorModuleStatus == ConnectorModuleStatus.Stopped ||
                        connectorModuleStatus == ConnectorModuleStatus.Running ||
                        connectorModuleStatus == ConnectorModuleStatus.Started
                        )
                    {
                        Status = connectorModuleStatus;
                    }
                }
            }
        }
        private readonly object critical = new object();

        /// <summary>
        /// Delay between polls; a due schedule can start up to this long after its NextRun.
        /// </summary>
        internal TimeSpan interval = TimeSpan.FromMinutes(1);

        private Task CreateDelayTask(TimeSpan delay)
        {
            return CreateDelayTask(delay, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Virtual so tests can supply a delay that completes at once.
        /// </summary>
        protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
        {
            return Task.Delay(delay, token);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            // Nulling the source makes a later delay call throw, so Dispose should follow Stop.
            if (this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = null;
            }
        }

    }
}
