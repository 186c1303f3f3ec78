/*
 * Periodically writes device results to a file through the result manager while the connector is
 * registered and not upgrading, then sleeps for a configured number of minutes and repeats until
 * stopped. StartAsync creates the cancellation source and starts the polling loop. Stop sets the
 * Stopping status and cancels that source, which cuts the current sleep short and ends the loop.
 * GatedMoveState changes the status under a lock, so the loop cannot move the module back into
 * Writing or Sleeping once stopping has begun. The sleep interval is read from the config file
 * once, checked, and cached for the life of the instance.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceComm;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    public class DeviceListResultsUriModule : IConnectorModule, IDisposable
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DeviceListResultsUriModule", typeof(DeviceListResultsUriModule));
        private readonly object critical = new object();
        private readonly IConnectorStateQuery connectorState;
        private readonly IDeviceResultManager deviceResultManager;
        private readonly IConfigFile configFile;

        /// <summary>
        /// Created by StartAsync and cancelled by Stop; its token is what ends the pending delay.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// The raw interval text is cached after the first config read, so later edits to the
        /// config value are not seen by this instance.
        /// </summary>
        private string resultsInterval;

        private const string DefaultInterval = "60";

        public DeviceListResultsUriModule(IDeviceResultManager deviceResultManager, IConfigFile configFile, IConnectorStateQuery connectorState)
        {
            Guard.ArgumentNotNull(deviceResultManager, "deviceResultManager");
            this.deviceResultManager = deviceResultManager;

            Guard.ArgumentNotNull(configFile, "configFile");
            this.configFile = configFile;
            
            Guard.ArgumentNotNull(connectorState, "connectorState");
            this.connectorState = connectorState;
            Status = ConnectorModuleStatus.Stopped;
        }

        public ConnectorModuleStatus Status { get; internal set; }

        /// <summary>
        /// The async polling method runs synchronously up to its first await, so the first write
        /// attempt happens on the caller's thread before this returns. The returned task is the
        /// continuation, which completes only when polling ends.
        /// </summary>
        public Task StartAsync()
        {
            this.Status = ConnectorModuleStatus.Starting;

            cancellationTokenSource = new CancellationTokenSource();

            // The continuation has no options, so it runs whether the polling task finished,
            // faulted or was cancelled, and it leaves the module Stopped in every case.
            return StartDeviceListResultsUriPollingAsync()
                .ContinueWith(t =>
                {
                    // We end up here when task is cancelled
                    Status = ConnectorModuleStatus.Stopped;
                    Tracer.InfoMsg("DeviceListResultsUriModule Stopped.");
                });
        }

        public void Stop()
        {
            Tracer.InfoMsg("Stopping DeviceListResultsUriModule.");

            try
            {
                // Set directly, not through GatedMoveState. Once the status is Stopping, the gate
                // accepts only Stopped, so the loop's later request for Sleeping is ignored and
                // the while condition ends the loop.
                this.Status = ConnectorModuleStatus.Stopping;

                if (cancellationTokenSource != null)
                {
                    // Cancelling makes a pending or later Task.Delay complete as cancelled.
                    // Awaiting it in the loop's finally block then throws, so the method exits and
                    // the continuation in StartAsync sets Stopped.
                    cancellationTokenSource.Cancel();
                }
            }
            catch (Exception e)
            {
                Tracer.WarningMsg("DeviceListResultsUriModule experienced an error. We may not stop correctly.", e);
            }
        }

        private async Task StartDeviceListResultsUriPollingAsync()
        {
            // Checked only between iterations. A stop requested during a write takes effect after
            // the write, when the delay is awaited with the already-cancelled token.
            while ((Status != ConnectorModuleStatus.Stopped) && (Status != ConnectorModuleStatus.Stopping))
            {
                try
                {
                    // When the connector is unregistered or upgrading, nothing is written, but the
                    // loop still sleeps the full interval before checking again.
                    bool moduleCanWorkRegisteredAndNotUpgrading = connectorState.IsRegistered && connectorState.IsNotUpgrading;
                    if (moduleCanWorkRegisteredAndNotUpgrading)
                    {
                        GatedMoveState(ConnectorModuleStatus.Writing);

                        Tracer.InfoMsg("DeviceResultsUriInterval = {0} mins", null, GetDeviceResultsUriInterval());

                        deviceResultManager.WriteResultsToFileFromConfigFile();

                        Tracer.DebugMsg("Successfully wrote results to DeviceResultsUri");
                    }
                }
                catch (DeviceResultManagerException)
                {
                    // Only a fixed message is logged for this exception type; any other exception
                    // is logged with its details below.
                    Tracer.ErrorMsg("Failed to write results to DeviceResultsUri");
                }
                catch (Exception e)
                {
                    // Logging Exception and continuing to sleep. A failure to process results is not 
                    // fatal from a polling perspective as new results will continue to arrive. So,
                    // log and continue.
                    Tracer.ErrorMsg("Caught exception in StartDeviceListResultsUriPollingAsync: ", e);
                }
                finally
                {
                    // Runs after a write, a skipped write or a failure alike, so every iteration
                    // ends with a sleep. If Stop has already set Stopping, this call changes
                    // nothing.
                    this.GatedMoveState(ConnectorModuleStatus.Sleeping);

                    TimeSpan delay = TimeSpan.FromMinutes(GetDeviceResultsUriInterval());

                    await CreateDelayTask(delay);
                }
            }

            Status = ConnectorModuleStatus.Stopped;
            Tracer.InfoMsg("StartDeviceListResultsUriPollingAsync - ConnectorModuleStatus=stopped");
        }

        /// <summary>
        /// On the first call, reads DeviceResultsUriInterval with "60" as the default. If the text
        /// fails to parse, such as "abc", or lies outside 1 to 10080 minutes, such as "0" or
        /// "20000", it is replaced by "60" both in the cache and in the config file. Later calls
        /// just parse the cached text; for example, "15" becomes a 15-minute delay.
        /// </summary>
        private double GetDeviceResultsUriInterval()
        {
            if (resultsInterval == null)
            {
                resultsInterval = configFile.GetConfigItem("DeviceResultsUriInterval", DefaultInterval, true);

                double resultsIntervalDouble;
                bool resetIntervalBecauseCorrupt = false;

                // Do not allow alphabetical or negative or zero number. Allow only number up to 1 week
                if (!double.TryParse(resultsInterval, out resultsIntervalDouble))
                {
                    Tracer.ErrorMsg("GetDeviceResultsUriInterval() failed to parse DeviceResultsUriInterval {0}. Writing default value {1}.", null, resultsInterval, DefaultInterval);
                    resetIntervalBecauseCorrupt = true;
                }
                else if (resultsIntervalDouble < 1 || resultsIntervalDouble > (24 * 60 * 7)) // 24 hrs * 60 mins * 7 days
                {
                    Tracer.ErrorMsg("GetDeviceResultsUriInterval() DeviceResultsUriInterval {0} outside the boundary of zero and 7 days (10080 minutes). Writing default value {1}.", null, resultsInterval, DefaultInterval);
                    resetIntervalBecauseCorrupt = true;
                }

                if (resetIntervalBecauseCorrupt)
                {
                    resultsInterval = DefaultInterval;
                    configFile.SetConfigItem("DeviceResultsUriInterval", DefaultInterval);
                }
            }
            return double.Parse(resultsInterval, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Allowed moves are Starting to Writing, Sleeping, Stopping or Stopped; Writing or
        /// Sleeping to any of those four; Stopping only to Stopped; and none from Stopped. Any
        /// other request is silently ignored; for example, asking for Sleeping while Stopping
        /// leaves the status as Stopping.
        /// </summary>
        internal void GatedMoveState(ConnectorModuleStatus connectorModuleStatus)
        {
            lock (critical)
            {
                // We start stopping which transitions control to us
                if ((Status == ConnectorModuleStatus.Stopping) && (connectorModuleStatus == ConnectorModuleStatus.Stopped))
                {
                    Status = connectorModuleStatus;
                }

                // We're starting so let us set this one from time to time
                if (Status == ConnectorModuleStatus.Starting)
                {
                    if ((connectorModuleStatus == ConnectorModuleStatus.Writing) ||
                        (connectorModuleStatus == ConnectorModuleStatus.Sleeping) ||
                        (connectorModuleStatus == ConnectorModuleStatus.Stopping) ||
                        (connectorModuleStatus == ConnectorModuleStatus.Stopped))
                    {
                        Status = connectorModuleStatus;
                    }
                }

                // Someone else has stopping control, here we stay until we finish
                if ((Status == ConnectorModuleStatus.Writing) || (Status == ConnectorModuleStatus.Sleeping))
                {
                    if ((connectorModuleStatus == ConnectorModuleStatus.Stopping) ||
                        (connectorModuleStatus == ConnectorModuleStatus.Stopped) ||
                        (connectorModuleStatus == ConnectorModuleStatus.Writing) ||
                        (connectorModuleStatus == ConnectorModuleStatus.Sleeping))
                    {
                        Status = connectorModuleStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the source created by StartAsync, so this is called only after StartAsync and while
        /// the field is still set.
        /// </summary>
        private Task CreateDelayTask(TimeSpan delay)
        {
            return this.CreateDelayTask(delay, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Virtual so that a derived class can substitute the wait. The returned task must honor
        /// the token for Stop to end the loop promptly.
        /// </summary>
        protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
        {
            Tracer.InfoMsg("StartDeviceListResultsUriPollingAsync - Calling Task.Delay to delay running of task after delay of " + delay.TotalMinutes + " minutes");
            return Task.Delay(delay, token);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes and clears the cancellation source only on the Dispose path; clearing the field
        /// makes repeated Dispose calls do nothing further.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            if (this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = null;
            }
        }
    }
}
