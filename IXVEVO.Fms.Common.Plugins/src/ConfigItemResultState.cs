/*
 * Ranks pairs of configuration item status and reason with a fixed severity table, and picks the
 * worst one from a set of results. GetMostSevere looks up each state's (Status, Reason) pair in
 * the static severityMap and keeps the highest-ranked state. It then returns a fresh state that
 * holds only that pair. Pairs missing from the table are logged through the shared tracer and
 * skipped. GetReasonForNoneUsingResultCode supplies a default reason for a bare status, and for
 * Success and NotSupported the resulting pair is one the table ranks.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Fms.Common.Utility;
using Diagnostic = IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Encapsulates state information (collectionResult and reason pair), but in the context of a configuration item
    /// </summary>
    public class ConfigItemResultState
    {
        /// <summary>
        /// Static tracer shared by both static methods below; it receives the warning for unranked
        /// pairs and the error for unmapped statuses.
        /// </summary>
        private static Diagnostic.ITracer tracer = global::IXVEVO.Fms.Common.Diagnostic.InstrumentationFactory.CreateTracer(typeof(ConfigItemResultState));

        #region private

        /// <summary>
        /// Severity rank for each exact (status, reason) pair: a larger number means more severe,
        /// and every value is above zero. Tuple keys compare by their components, so a newly
        /// created Tuple finds the matching entry. A lookup needs both parts to match: (Failed,
        /// TimedOut) ranks 100, but (NotSupported, TimedOut) is absent.
        /// AdminPasswordVerificationFailed and SnmpV1V2ReadOnlyMode both rank 130, so neither
        /// outranks the other. Nothing in this class changes the table after it is built.
        /// </summary>
        private static Dictionary<Tuple<ConfigItemResultStatus, ConfigItemResultReason>, int> severityMap =
            new Dictionary<Tuple<ConfigItemResultStatus, ConfigItemResultReason>, int>
            {
                {Tuple.Create(ConfigItemResultStatus.Pending,      ConfigItemResultReason.Pending),                      (10)},

                //"In process" Device & Config Items 
                {Tuple.Create(ConfigItemResultStatus.InProgress,     ConfigItemResultReason.InProgress),                   (20)},

                //successful scenario for device & config items 
                {Tuple.Create(ConfigItemResultStatus.Success,        ConfigItemResultReason.Applied),                      (30)},


                //device not supporting the requested config item
                //severity=low
                {Tuple.Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.DeviceNotSupported),                             (40)},

                //device doesn't  support one or more requested items                 
                //severity=medium
                {Tuple.Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.NotSupported),                             (50)},
                {Tuple.Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.ConsumableDataNotSupported),                       (60)},
                {Tuple.Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.UsageDataNotSupported),                            (70)},
                {Tuple.Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.NotSupportedByModel),                    (80)},
                {Tuple.Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.NotSupportedByFirmware),                       (90)},


                //"general" Error scnario for "device" or one or more "config items" (credentials not required) 
                //severity=high
                {Tuple.Create(ConfigItemResultStatus.Failed,    ConfigItemResultReason.TimedOut),                                        (100)},
                {Tuple.Create(ConfigItemResultStatus.NotSupported, ConfigItemResultReason.UnsupportedNetworkModel),      (110)},
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.NotImplemented),                      (120)},
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV1V2Disabled),                      (122)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpReadVerificationFailed),            (124)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpReadWriteVerificationFailed),       (126)},
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV3VerificationFailed),              (129)},
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.AdminPasswordVerificationFailed),       (130)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV1V2ReadOnlyMode),                  (130)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV1V2ReadCredentialsNeeded),        (140)},                         
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV1V2WriteCredentialsNeeded),        (150)},                
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV1V2CredentialsNeeded),             (160)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.SnmpV3CredentialsNeeded),               (170)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.HttpCredentialsNeeded),                      (180)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.NetworkError),                           (181)},
                {Tuple.Create(ConfigItemResultStatus.Failed, ConfigItemResultReason.ProtocolError),                          (182)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.CredentialsNeeded),                          (190)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.NotAuthorized),                              (200)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.NotEntitled),                                (210)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.DeviceIdentityMismatch),                     (220)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.SetVerificationError),                       (230)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.CommunicationError),                         (240)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.DeviceError),                                (250)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.InvalidValue),                               (260)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.InternalError),                              (270)},
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.CartridgeInBadState),                        (280)}, 
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.UsedCartridgeInstalled),                     (290)},                        
                {Tuple.Create(ConfigItemResultStatus.Failed,             ConfigItemResultReason.NonHPCartridgeInstalled),                    (300)}, 
    
                //"user cancel" scenario for "device"
                //severity=veryhigh
                {Tuple.Create(ConfigItemResultStatus.Canceled,       ConfigItemResultReason.UserCanceled),                               (310)},
             
                //Cartridge Usage Threshold scenario for "config item" 
                {Tuple.Create(ConfigItemResultStatus.Failed,         ConfigItemResultReason.NonHPCartridgeUsageExceedsLimit),            (320)},
             
                { Tuple.Create(ConfigItemResultStatus.Failed,        ConfigItemResultReason.DiscoveryBlobAbsent),                       (330) }

            };

        #endregion private

        #region Constructors

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or Sets the Status.
        /// </summary>
        public ConfigItemResultStatus Status { get; set; }

        /// <summary>
        /// Gets or Sets the Reason.
        /// </summary>
        public ConfigItemResultReason Reason { get; set; }

        /// <summary>
        /// Gets or Sets the Diagnostic.
        /// </summary>
        public ConfigItemResultDiagnostic Diagnostic { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Gets the most severe ConfigItemResultState.
        /// </summary>
        /// <param name="ciResultStates">the ConfigItemResultStates list.</param>
        /// <returns>ConfigItemResultState.</returns>
        public static ConfigItemResultState GetMostSevere(IEnumerable<ConfigItemResultState> ciResultStates)
        {
            // The argument check runs before any enumeration; after it, the loop below enumerates
            // the sequence once.
            Guard.ArgumentListNotNullOrEmpty(ciResultStates, nameof(ciResultStates));

            ConfigItemResultState returnMostSevere = null;
            // Starts at zero, below every table value, so the first ranked state encountered is
            // always taken.
            int mostSevere = 0;

            foreach( ConfigItemResultState state in ciResultStates)
            {
                // Each element must be non-null, since its Status and Reason are read here to
                // build the lookup key.
                if( severityMap.TryGetValue(Tuple.Create(state.Status, state.Reason), out int value) )
                {
                    // The strict comparison keeps the earlier state on ties. Example: (Success,
                    // Applied)=30, then (Failed, TimedOut)=100, then (NotSupported,
                    // NotSupportedByModel)=80 ends with mostSevere at 100 and the TimedOut state
                    // selected.
                    if( value > mostSevere)
                    {
                        mostSevere = value;
                        returnMostSevere = state;
                    }
                }
                else
                {
                    // Pairs not in the table, such as (Failed, Applied), are only logged and never
                    // affect the result; if every pair is unranked, the method returns null.
                    tracer.WarningMsg("InternalError: unexpected severity key - status[" + state.Status + "], reason[" + state.Reason + "]");
                }
            }

            if(returnMostSevere != null)
            {
                // Returns a new object rather than the input element and copies only Status and
                // Reason. The caller's Diagnostic is therefore not carried over, and changes to
                // the result do not touch the input.
                return new ConfigItemResultState()
                {
                    Status = returnMostSevere.Status,
                    Reason = returnMostSevere.Reason
                }; 
            }

            // Reached only when no state had a ranked pair, so this returns null.
            return returnMostSevere;
        }

        #endregion Public Methods

        #region Static Methods 

        /// <summary>
        /// Chooses a default reason for a status that came without one. Success gives Applied and
        /// NotSupported gives NotSupported, pairs that GetMostSevere ranks at 30 and 50.
        /// </summary>
        public static ConfigItemResultReason GetReasonForNoneUsingResultCode(ConfigItemResultStatus resultStatus)
        {
            switch(resultStatus)
            {
                case ConfigItemResultStatus.Success:
                    return ConfigItemResultReason.Applied;
                case ConfigItemResultStatus.NotSupported:
                    return ConfigItemResultReason.NotSupported;
                // Every other status, including Failed, Pending and Canceled, is logged as an
                // error and mapped to InternalError. Of the pairs formed this way, only (Failed,
                // InternalError) is ranked (270); for example, GetMostSevere would skip (Pending,
                // InternalError) with a warning.
                default:
                    tracer.ErrorMsg($"Encountered unhandled {nameof(ConfigItemResultStatus)}. {resultStatus} is not mapped in {nameof(ConfigItemResultStatus)}.");
                    return ConfigItemResultReason.InternalError;
            }
        }

        #endregion Static Methods
    }
}
