using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Configuration Item Early Access Program.
    /// </summary>
    public class ConfigItemResultDiagnostic
    {
        #region Constructors

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or Sets EapResultCode.
        /// </summary>
        public string EapResultCode { get; set; }

        /// <summary>
        /// Gets or Sets EapResultReason.
        /// </summary>
        public string EapResultReason { get; set; }

        #endregion Public Properties

    }
}
