// The tray program's texts, which its code names (Properties.Resources); plain working text, no .resx of them is in
// the repository.
namespace IXVEVO.Fms.Proxy.UI.Properties
{
    /// <summary>
    /// Each property returns a fixed English literal, and nothing here looks at the current
    /// culture, so the texts are the same for every user.
    /// </summary>
    internal static class Resources
    {
        internal static string AttemptingLogOn => "Logging on to the cloud service...";

        internal static string BaloonTitle => "Cloud connector";

        internal static string BrowserNotFound => "No web browser was found to open the link.";

        internal static string CannotRetrieveCRL => "The certificate revocation list could not be retrieved.";

        internal static string Close => "Close";

        internal static string ContactEmailEmptyError => "Enter the contact's e-mail address.";

        internal static string ContactEmailInvalidError => "The e-mail address is not valid.";

        internal static string ContactFirstNameEmptyError => "Enter the contact's first name.";

        internal static string ContactLastNameEmptyError => "Enter the contact's last name.";

        internal static string Error => "Error";

        internal static string ErrorSettingObject => "The settings could not be saved.";

        /// <summary>
        /// Mask of eight asterisks; its length is fixed and does not follow the real password's
        /// length.
        /// </summary>
        internal static string HiddenPasswordString => "********";

        internal static string InfoStatement => "The contact is told about the connector's state.";

        internal static string Initializing => "Starting...";

        internal static string InputError => "Check the values you entered.";

        internal static string InvalidAddress => "The proxy address is not valid.";

        internal static string InvalidCertificate => "The cloud service's certificate is not valid.";

        internal static string InvalidProxySetting => "The web proxy settings are not valid.";

        internal static string InvalidProxySettingReset => "The web proxy settings did not work and were reset.";

        internal static string InvalidRegistrationKey => "The registration key is not valid.";

        internal static string LogOnFailed => "Logging on to the cloud service failed.";

        internal static string NetworkUnavailable => "The network is not available.";

        internal static string NoServerContactError => "The cloud service could not be reached.";

        internal static string NotRegistered => "Not registered";

        internal static string NotStarted => "The connector service is not running.";

        internal static string NotesCue => "Notes";

        internal static string NotifyNullCaption => "Cloud connector";

        /// <summary>
        /// Same wording as ServiceError, but the two are separate literals, so editing one leaves
        /// the other unchanged.
        /// </summary>
        internal static string NotifyNullError => "The connector service could not be reached.";

        internal static string Offline => "Offline";

        internal static string Online => "Online";

        internal static string PasswordNullOrEmptyError => "Enter the proxy password.";

        internal static string PortNotANumberError => "The proxy port must be a number.";

        internal static string ProxySettingsVerify => "Checking the web proxy settings...";

        internal static string Registered => "Registered";

        internal static string Registering => "Registering...";

        internal static string RegistrationKeyCue => "Registration key";

        internal static string RegistrationKeyEmptyError => "Enter the registration key.";

        internal static string ServiceError => "The connector service could not be reached.";

        internal static string TroubleshootConnector => "Troubleshoot connector";

        internal static string TroubleshootingError => "Error";

        internal static string TroubleshootingFinished => "Troubleshooting finished.";

        /// <summary>
        /// Item, State and Error head the troubleshooting window's three list columns in that
        /// order, which are 180, 120 and 230 pixels wide, so long texts get cut off.
        /// </summary>
        internal static string TroubleshootingItem => "Item";

        internal static string TroubleshootingRunning => "Troubleshooting...";

        internal static string TroubleshootingState => "State";

        internal static string UserNullOrEmptyError => "Enter the proxy user name.";
    }
}
