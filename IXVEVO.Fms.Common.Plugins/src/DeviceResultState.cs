using IXVEVO.Fms.Common.Utility;
using Diagnostic = IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Encapsulates state information (status & reason pair), but in the context of a device and/or it's configuration items.
    /// Envelopes state with details.
    /// 
    /// Ex:   
    ///		Successful device collection = (Status, Reason) = (success, occurred)
    /// </summary>
    public class DeviceResultState
    {
        #region Constructors



        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or Sets the Status of a device that is identical to ALL it's configuration items.
        /// </summary>
        public DeviceResultStatus Status { get; set; }

        /// <summary>
        /// Gets or Sets the Reason of a device that is identical to ALL it's configuration items.
        /// </summary>
        public DeviceResultReason Reason { get; set; }

        /// <summary>
        /// Gets the Details.
        /// </summary>
        public StateDetailsDictionary Details { get; } = new StateDetailsDictionary();

        #endregion Public Properties

    }
}
