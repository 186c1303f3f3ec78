namespace IXVEVO.Fms.Connector.Base {
    using Common.Utility;
    using System;

    /// <summary>
    /// Provides a standardized way to query the overall state of
    /// the Connector.
    /// </summary>
    public class ConnectorStateQuery :
        IConnectorStateQuery {

        /// <summary>
        /// Content data from the Cloud Proxy.
        /// </summary>
        private readonly ICloudProxyData connectorData;

        /// <summary>
        /// Determines whether or not the Connector has been
        /// registered with the FMS.
        /// </summary>
        public bool IsRegistered {
            // Reads through to the injected Cloud Proxy data on every call, so the value follows
            // that object and is never cached here.
            get { return connectorData.IsRegistered; }
        }

        /// <summary>
        /// Store when the Connector started, restarted or began upgrading.
        /// </summary>
        public DateTime StartedRestartOrUpgradeTime {
            // The backing field is static, so every instance reports the same time; it starts at
            // type initialization and is reset only by a successful TrySet call.
            get { return startedRestartOrUpgradeTime; }
        }

        /// <summary>
        /// Keep track of if we're upgrading the Connector so that
        /// we can ignore new upgrade requests while processing an
        /// existing upgrade.
        /// </summary>
        private static bool isUpgradingConnector = false;
        /// <summary>
        /// Determines whether or not the Connector is upgrading.
        /// </summary>
        public bool IsUpgradingConnector {
            get {
                // The flag is static and shared by all instances, so the lock on the static
                // syncRoot keeps reads ordered with the check-and-set in
                // TrySetIsUpgradingConnector.
                lock (syncRoot) {
                    return isUpgradingConnector;
                }
            }
            set {
                // A direct set skips the restart and firmware checks made by
                // TrySetIsUpgradingConnector and does not update StartedRestartOrUpgradeTime.
                lock (syncRoot) {
                    isUpgradingConnector = value;
                }
            }
        }

        /// <summary>
        /// Determines whether or not the Connector is not upgrading.
        /// </summary>
        public bool IsNotUpgrading {
            get { return !IsUpgradingConnector; }
        }

        /// <summary>
        /// Keep track of if we're restarting the Connector so that
        /// we can ignore new restart/upgrade requests while processing an
        /// existing restart.
        /// </summary>
        private static bool isRestartingConnector = false;
        /// <summary>
        /// Determines whether or not the Connector is restarting.
        /// </summary>
        public bool IsRestartingConnector {
            get {
                lock (syncRoot) {
                    return isRestartingConnector;
                }
            }
            set {
                // A direct set bypasses the upgrade and firmware checks in
                // TrySetIsRestartingConnector; clearing it to false is how another restart can be
                // allowed later.
                lock (syncRoot) {
                    isRestartingConnector = value;
                }
            }
        }

        /// <summary>
        /// Synchronization primitive.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Loosely track the number of firmware upgrades in progress
        /// so we don't prematurely restart the Connector.
        /// </summary>
        private static int firmwareUpgradesInProgress = 0;
        /// <summary>
        /// Track the starting or restart time.
        /// </summary>
        private static DateTime startedRestartOrUpgradeTime = DateTime.Now;

        /// <summary>
        /// Constructor requires core systems for its logic.
        /// </summary>
        /// <param name="connectorData"></param>
        public ConnectorStateQuery(ICloudProxyData connectorData) {
            Guard.ArgumentNotNull(connectorData, "connectorData");

            this.connectorData = connectorData;
        }

        /// <summary>
        /// Attempt to set IsRestartingConnector to true;
        /// However, don't allow the action if we are upgrading
        /// and our checks turn up that we have no other
        /// blocking conditions.
        /// </summary>
        /// <returns>
        /// True if restarting the Connector can proceed,
        /// false otherwise.
        /// </returns>
        public bool TrySetIsRestartingConnector() {
            lock (syncRoot) {
                // Check and set happen under one lock, so two callers racing here cannot both get
                // true. A restart is refused while an upgrade, a firmware upgrade or another
                // restart is under way.
                if (!isUpgradingConnector &&
                    FirmwareUpgradesInProgress() == 0 &&
                    !isRestartingConnector)
                {
                    // Track the time for the restart.
                    startedRestartOrUpgradeTime = DateTime.Now;

                    isRestartingConnector = true;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Attempt to set IsUpgradingConnector to true;
        /// </summary>
        /// <returns>
        /// True if the Connector can proceed with its upgrade,
        /// false otherwise.
        /// </returns>
        public bool TrySetIsUpgradingConnector() {
            // Same rule as the restart path: only one restart or upgrade at a time, and none while
            // any firmware upgrade is counted.
            lock (syncRoot) {
                if (!isUpgradingConnector &&
                    !isRestartingConnector &&
                    FirmwareUpgradesInProgress() == 0)
                {
                    // Track the time for the upgrade.
                    startedRestartOrUpgradeTime = DateTime.Now;

                    isUpgradingConnector = true;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Retrieves the number of firmware upgrades in progress.
        /// </summary>
        /// <returns>
        /// Number of firmware upgrades in progress.
        /// </returns>
        public int FirmwareUpgradesInProgress() {
            // Read without the lock; the value may be stale, which is why the Try methods call
            // this only while already holding syncRoot.
            return firmwareUpgradesInProgress;
        }

        /// <summary>
        /// Make thread-safe call to increment the firmwareUpgradesInProgress
        /// variable.
        /// </summary>
        public void AddFirmwareUpgradeInProgress() {
            lock (syncRoot) {
                // Every increment must be matched by RemoveFirmwareUpgradeInProgress, or restarts
                // and upgrades stay blocked for good.
                firmwareUpgradesInProgress++;
            }
        }

        /// <summary>
        /// Make thread-safe call to decrement the firmwareUpgradesInProgress
        /// variable.
        /// </summary>
        public void RemoveFirmwareUpgradeInProgress() {
            lock (syncRoot) {
                // No floor at zero: an extra call drives the count negative, and the Try methods
                // then refuse because they compare with exactly 0.
                firmwareUpgradesInProgress--;
            }
        }
    }
}
