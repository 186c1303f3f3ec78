using System;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoads
{
    /// <summary>
    /// Sends version information, tagged with the same payload enum used by StringValuePayload so
    /// receivers can tell payloads apart.
    /// </summary>
    public class VersionInfoPayload
    {
        private VersionInfo versionInfo;

        /// <summary>
        /// Gets or sets the version info.
        /// </summary>
        /// <value>
        /// The Version info.
        /// </value>
        public VersionInfo VersionInfoObj
        {
            get
            {
                return versionInfo;
            }

            set
            {
                versionInfo = value;
            }
        }

        private StringValuePayloadEnum stringValuePayloadEnum;

        /// <summary>
        /// Gets or sets the connection manager payload type.
        /// </summary>
        /// <value>
        /// The string payload enum.
        /// </value>
        public StringValuePayloadEnum StringPayloadEnum
        {
            get
            {
                return stringValuePayloadEnum;
            }

            set
            {
                stringValuePayloadEnum = value;
            }
        }
    }
}
