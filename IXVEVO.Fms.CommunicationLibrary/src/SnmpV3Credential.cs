/*
 * Holds one SNMPv3 user's settings, validated once at construction and read-only afterwards. The
 * constructor requires a user name and classifies the two passphrases into one of three security
 * levels: none, authentication only, or authentication with privacy. The passphrases kept are set
 * to match that level, and each one kept must be at least MinPassphraseLength characters. Both
 * algorithms and the context are stored as given, whatever level is chosen.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary {

    public class SnmpV3Credential {
        
        /// <summary>
        /// Applied to every passphrase that is kept; a passphrase set to null is not checked.
        /// </summary>
        public const int MinPassphraseLength = 8;
        private readonly SnmpV3AuthenticationAlgorithm itsAuthenticationAlgorithm;
        /// <summary>
        /// Not readonly because the Create helpers called from the constructor assign it, and C#
        /// allows readonly fields to be set only in the constructor body itself.
        /// </summary>
        private string itsAuthenticationPassphrase;
        private readonly string itsContext;
        private readonly SnmpV3PrivacyAlgorithm itsPrivacyAlgorithm;
        private string itsPrivacyPassphrase;
        private readonly string itsUserName;

        #region Constructors

        /// <summary>
        /// The three tests are mutually exclusive. For example, auth "abcdefgh" with privacy
        /// "12345678" gives auth and privacy; the same auth with privacy null gives auth only; both
        /// null gives neither. Privacy "   " with a valid auth matches none of them and throws
        /// SnmpException, as do auth null with privacy set and auth "" with privacy null.
        /// </summary>
        public SnmpV3Credential(
            string userName,
            SnmpV3AuthenticationAlgorithm authenticationAlgorithm,
            SnmpV3PrivacyAlgorithm privacyAlgorithm,
            string authenticationPassphrase,
            string privacyPassphrase,
            string context) {
            // The user name is mandatory; context may be null.
            Guard.ArgumentNotNullOrWhiteSpace(userName, "userName");

            itsUserName = userName;
            itsContext = context;

            itsAuthenticationAlgorithm = authenticationAlgorithm;
            itsPrivacyAlgorithm = privacyAlgorithm;

            if (IsAuthenticationPrivacy(authenticationPassphrase, privacyPassphrase)) {
                CreateAuthenticationPrivacy(authenticationPassphrase, privacyPassphrase);
            }
            else if (IsAuthenticationNoPrivacy(authenticationPassphrase, privacyPassphrase)) {
                CreateAuthenticationNoPrivacy(authenticationPassphrase);
            }
            else if (IsNoAuthenticationNoPrivacy(authenticationPassphrase, privacyPassphrase)) {
                CreateNoAuthenticationNoPrivate();
            }
            else {
                throw new SnmpException("Unsupported SNMPv3 credential configuration.  Must be 'No Authentication, No Privacy', 'Authentication, No Privacy', or 'Authentication, Privacy'.");
            }
        }

        #endregion

        #region Public Properties

        public SnmpV3AuthenticationAlgorithm AuthenticationAlgorithm {
            get { return itsAuthenticationAlgorithm; }
        }

        public string AuthenticationPassphrase {
            get { return itsAuthenticationPassphrase; }
        }

        public string Context {
            get { return itsContext; }
        }

        public SnmpV3PrivacyAlgorithm PrivacyAlgorithm {
            get { return itsPrivacyAlgorithm; }
        }

        public string PrivacyPassphrase {
            get { return itsPrivacyPassphrase; }
        }

        public string UserName {
            get { return itsUserName; }
        }

        #endregion


        /// <summary>
        /// Called only after the value passed IsNotNullOrWhiteSpace, so it is not null. Length
        /// counts raw characters, so "  abc   " (8 long) passes, even though only 3 of its
        /// characters are not spaces.
        /// </summary>
        private static void CheckPassphraseLength(string passphrase) {
            if (passphrase.Length < MinPassphraseLength) {
                throw new ArgumentOutOfRangeException("passphrase", "SNMP version 3 passphrases must be at least " + MinPassphraseLength + " characters long.");
            }
        }

        private void CreateAuthenticationPrivacy(string authenticationPassphrase, string privacyPassphrase) {
            CheckPassphraseLength(authenticationPassphrase);
            CheckPassphraseLength(privacyPassphrase);

            itsAuthenticationPassphrase = authenticationPassphrase;
            itsPrivacyPassphrase = privacyPassphrase;
        }

        private void CreateAuthenticationNoPrivacy(string authenticationPassphrase) {
            CheckPassphraseLength(authenticationPassphrase);

            itsAuthenticationPassphrase = authenticationPassphrase;
            itsPrivacyPassphrase = null;
        }

        private void CreateNoAuthenticationNoPrivate() {
            itsAuthenticationPassphrase = null;
            itsPrivacyPassphrase = null;
        }

        private static bool IsAuthenticationPrivacy(string authenticationPassphrase, string privacyPassphrase) {
            return IsNotNullOrWhiteSpace(authenticationPassphrase) && IsNotNullOrWhiteSpace(privacyPassphrase);
        }

        private static bool IsAuthenticationNoPrivacy(string authenticationPassphrase, string privacyPassphrase) {
            return IsNotNullOrWhiteSpace(authenticationPassphrase) && privacyPassphrase == null;
        }

        private static bool IsNoAuthenticationNoPrivacy(string authenticationPassphrase, string privacyPassphrase) {
            return authenticationPassphrase == null && privacyPassphrase == null;
        }

        /// <summary>
        /// Trimming and then testing for empty gives the same result as string.IsNullOrWhiteSpace.
        /// </summary>
        private static bool IsNotNullOrWhiteSpace(string value) {
            return value != null && !string.IsNullOrEmpty(value.Trim());
        }
    }
}
