/*
 * Tracks registration, restart and upgrade flags plus a count of firmware upgrades in progress,
 * which the add and remove calls adjust.
 */
using System;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IConnectorStateQuery
    {
        bool IsRegistered { get; }

        bool IsUpgradingConnector { get; set; }

        bool IsNotUpgrading { get; }

        bool IsRestartingConnector { get; set; }

        DateTime StartedRestartOrUpgradeTime { get; }

        bool TrySetIsUpgradingConnector();

        bool TrySetIsRestartingConnector();

        int FirmwareUpgradesInProgress();

        void AddFirmwareUpgradeInProgress();

        void RemoveFirmwareUpgradeInProgress();
    }
}
