/*
 * Shows and edits a connector's registration key, first contact, notes and web proxy settings,
 * with every value read from and written back to the IConnector given to the constructor. The
 * constructor fills the controls once and subscribes to the connector's StatusChanged event. Each
 * status event is queued to the thread pool, where the connector's configuration is read again,
 * and is then marshalled onto the UI thread to refresh the status text and controls. Apply
 * validates all fields, writes the proxy settings and then the configuration, and, when the
 * connector was Online or Running beforehand, checks the diagnosis results and restores the
 * earlier proxy through FallBack if they are not good. The link labels open a configured or
 * built-in address in a browser located through the registry, and the troubleshooting button
 * gathers every group of diagnosis results into a separate form.
 */
namespace IXVEVO.Fms.Proxy.UI
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Proxy.Common;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Defines the <see cref="JetAdminCloudConnectorForm" />
    /// </summary>
    public partial class JetAdminCloudConnectorForm : Form
    {
        /// <summary>
        /// Defines the privacyStatementLink
        /// </summary>
        private const string privacyStatementLink = @"http://www.vendor.example/go/privacy";

        /// <summary>
        /// Defines the personalDataRightsNoticeLink
        /// </summary>
        private const string personalDataRightsNoticeLink = @"http://welcome.vendor.example/country/privacy/privacynotice/index.html";

        /// <summary>
        /// Defines the troubleShootingForm
        /// </summary>
        private TroubleshootingForm troubleShootingForm;

        /// <summary>
        /// Defines the connectorCom
        /// </summary>
        private IConnector connectorCom;

        /// <summary>
        /// Defines the wrapper
        /// </summary>
        private IMessageBoxWrapper wrapper;

        /// <summary>
        /// Defines the savedStatus
        /// </summary>
        private ConnectorStatus savedStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="JetAdminCloudConnectorForm"/> class.
        /// </summary>
        /// <param name="connector">Connector</param>
        /// <param name="wrapper">MessageBox Wrapper</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", Justification = "Breaking Build")]
        public JetAdminCloudConnectorForm(IConnector connector, IMessageBoxWrapper wrapper)
        {
            // Both dependencies are stored before the designer controls are built. The connector
            // is tested for null only afterwards, but wrapper is used without a test, so callers
            // must always supply one.
            connectorCom = connector;
            this.wrapper = wrapper;
            InitializeComponent();
            // These texts and cues come from the resource class and are set after
            // InitializeComponent, so they replace whatever ApplyResources gave the same controls.
            this.troubleshootConnectorButton.Text = Properties.Resources.TroubleshootConnector;
            this.InfoStatement.Text = Properties.Resources.InfoStatement;
            // The SetCueText extension calls give the notes and registration boxes their cue text
            // from resources.
            this.notesTextBox.SetCueText(Properties.Resources.NotesCue);
            this.registrationTextBox.SetCueText(Properties.Resources.RegistrationKeyCue);
            // Without a connector the form reports the error, disables itself and closes. The
            // return keeps the rest of the constructor from touching connectorCom, so in this case
            // no event handler is attached and no field is filled.
            if (connectorCom == null)
            {
                this.wrapper.Show(
                    Properties.Resources.NotifyNullError,
                    Properties.Resources.NotifyNullCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1,
                    (MessageBoxOptions)0);
                this.Enabled = false;
                this.Close();
                return;
            }

            // Attaches the two-argument overload. That overload only queues work to the thread
            // pool, so the connector may raise the event on any thread.
            this.connectorCom.StatusChanged += new EventHandler<StatusChangedEventArgs>(this.StatusChanged);
            // The status is read once here and drives three separate decisions: status colour and
            // Apply, the registration box, and the status text.
            ConnectorStatus status = this.connectorCom.Status;

            // If the connector is not started or offline then show the status as red and disable the button
            if (status == ConnectorStatus.NotStarted || status == ConnectorStatus.Offline || status == ConnectorStatus.ServiceDown)
            {
                // Only NotStarted, Offline and ServiceDown give red text and a disabled Apply.
                // Every other value, including error states such as BadRegistrationKey, gives
                // black text and an enabled Apply, so the user can correct the settings.
                this.statusText.ForeColor = Color.Red;
                this.applyButton.Enabled = false;
            }
            else
            {
                this.statusText.ForeColor = Color.Black;
                this.applyButton.Enabled = true;
            }

            // The registration key cannot be edited while the connector is Registered,
            // Registering, Online or Running. In any other state, for example NotRegistered or
            // RegistrationFailed, it stays editable.
            if (status == ConnectorStatus.Registered || status == ConnectorStatus.Registering || status == ConnectorStatus.Online || status == ConnectorStatus.Running)
            {
                this.registrationTextBox.Enabled = false;
            }
            else
            {
                this.registrationTextBox.Enabled = true;
            }

            // LocalizeStatus folds related statuses into one resource text, for example Starting
            // is shown as the Initializing text.
            this.statusText.Text = LocalizeStatus(status);
            // Both values are handed to SetConnectorUIData, which accepts null for either of them.
            CloudProxyIdentification config = this.connectorCom.Configuration;
            WebProxyInformation webProxy = this.connectorCom.WebProxyInformation;

            this.SetConnectorUIData(config, webProxy);
        }

        /// <summary>
        /// The SetConnectorUIData
        /// </summary>
        /// <param name="config">The config<see cref="CloudProxyIdentification"/></param>
        /// <param name="webProxy">The webProxy <see cref="WebProxyInformation"/></param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Windows.Forms.Control.set_Text(System.String)")]
        private void SetConnectorUIData(CloudProxyIdentification config, WebProxyInformation webProxy)
        {
            // A null configuration leaves every control at its designer state. The proxy settings
            // are then not loaded either, even when webProxy is not null.
            if (config == null)
            {
                return;
            }

            // The key is copied even when CloudProxyInformation is null, so a configuration
            // without contact data still fills this box.
            this.registrationTextBox.Text = config.RegistrationKey;
            if (config.CloudProxyInformation != null)
            {
                // Only the first contact is shown.
                if (config.CloudProxyInformation.ContactInfo != null && config.CloudProxyInformation.ContactInfo.Length > 0)
                {
                    // Only the first contact is shown. If the configuration has no contacts, the
                    // boxes are not cleared, so values from an earlier call stay visible.
                    this.contactFirstNameTextBox.Text = config.CloudProxyInformation.ContactInfo[0].FirstName;
                    this.contactLastNameTextBox.Text = config.CloudProxyInformation.ContactInfo[0].LastName;
                    this.contactEmailTextBox.Text = config.CloudProxyInformation.ContactInfo[0].EmailAddress;

                    // Only the first phone number is shown.
                    if (config.CloudProxyInformation.ContactInfo[0].PhoneNumbers != null && config.CloudProxyInformation.ContactInfo[0].PhoneNumbers.Length > 0)
                    {
                        this.contactPhoneTextBox.Text = config.CloudProxyInformation.ContactInfo[0].PhoneNumbers[0].Number;
                    }
                }

                // The version is appended only when the label does not already contain it. A label
                // "Version" and a version "2.1" become "Version 2.1", and a later call from
                // StatusChanged finds "2.1" and leaves the label alone.
                if (this.CloudConnectorVersion.Text != null && config.CloudProxyInformation.CloudProxyVersion != null && !this.CloudConnectorVersion.Text.Contains(config.CloudProxyInformation.CloudProxyVersion))
                {
                    this.CloudConnectorVersion.Text = this.CloudConnectorVersion.Text + " " + config.CloudProxyInformation.CloudProxyVersion;
                }

                // Notes are overwritten whenever CloudProxyInformation exists, even with null.
                this.notesTextBox.Text = config.CloudProxyInformation.InstallInfo;
            }

            if (webProxy != null)
            {
                // UseDefault and every unknown selection end the same way: default radio checked,
                // address and port boxes disabled and left as they are. Only UseUserDefined fills
                // the boxes.
                switch (webProxy.WebProxySelection)
                {
                    case WebProxySelection.UseDefault:
                        // Checking this radio unchecks its sibling in the same group box. That
                        // raises the user-defined radio's CheckedChanged handler, which disables
                        // the same boxes again.
                        this.useDefaultProxySettingRadioButton.Checked = true;
                        this.userDefinedProxyAddressTextBox.Enabled = false;
                        this.userDefinedProxyPortTextBox.Enabled = false;
                        break;
                    case WebProxySelection.UseUserDefined:
                        this.userDefinedProxySettingRadioButton.Checked = true;
                        this.userDefinedProxyAddressTextBox.Text = webProxy.UserDefinedServer;
                        // The port is an int, formatted with the invariant culture, so 8080 is
                        // shown as "8080".
                        this.userDefinedProxyPortTextBox.Text = webProxy.UserDefinedPort.ToString(CultureInfo.InvariantCulture);
                        this.userDefinedProxyAddressTextBox.Enabled = true;
                        this.userDefinedProxyPortTextBox.Enabled = true;
                        break;
                    default:
                        this.useDefaultProxySettingRadioButton.Checked = true;
                        this.userDefinedProxyAddressTextBox.Enabled = false;
                        this.userDefinedProxyPortTextBox.Enabled = false;
                        break;
                }

                // Enabled is set here as well as in the checkbox handler. CheckedChanged fires
                // only when Checked really changes, so if the box already had this value the
                // handler would not run.
                if (webProxy.UseCredentials)
                {
                    this.useProxyCredsCheckBox.Checked = true;
                    this.useProxyCredsUserTextBox.Enabled = true;
                    this.useProxyCredsPasswordTextBox.Enabled = true;
                }
                else
                {
                    this.useProxyCredsCheckBox.Checked = false;
                    this.useProxyCredsUserTextBox.Enabled = false;
                    this.useProxyCredsPasswordTextBox.Enabled = false;
                }

                // For stored credentials, both boxes receive the HiddenPasswordString placeholder
                // instead of the real values. applyButton_Click compares the text against this
                // same placeholder, and on a match it leaves the stored username or password
                // unchanged.
                if (webProxy.IsUserStored)
                {
                    this.useProxyCredsUserTextBox.Text = Properties.Resources.HiddenPasswordString;
                    this.useProxyCredsPasswordTextBox.Text = Properties.Resources.HiddenPasswordString;
                }
            }
            else
            {
                // Without proxy information the default radio is checked and credentials are
                // unchecked. The enabled state of the address and port boxes is left as the
                // designer or an earlier call set it.
                this.useDefaultProxySettingRadioButton.Checked = true;
                this.useProxyCredsCheckBox.Checked = false;
            }
        }

        /// <summary>
        /// The StatusChanged
        /// </summary>
        /// <param name="status">The status<see cref="ConnectorStatus"/></param>
        /// <param name="config">The config<see cref="CloudProxyIdentification"/></param>
        /// <param name="webProxy">The webProxy<see cref="WebProxyInformation"/></param>
        private void StatusChanged(ConnectorStatus status, CloudProxyIdentification config, WebProxyInformation webProxy)
        {
            // Runs on the UI thread when reached through StatusChangedThread. The catch absorbs
            // InvalidOperationException raised by touching controls while the form is closing.
            try
            {
                // Each event replaces the status text, whatever the status is.
                string newStatusMsg = LocalizeStatus(status);
                this.statusText.Text = newStatusMsg;

                // Applies the same registration lock rule as the constructor.
                if (status == ConnectorStatus.Registered || status == ConnectorStatus.Registering || status == ConnectorStatus.Online || status == ConnectorStatus.Running)
                {
                    this.registrationTextBox.Enabled = false;
                }
                else
                {
                    this.registrationTextBox.Enabled = true;
                }

                // Only a Registered status reloads the fields from the configuration read on the
                // pool thread. Other statuses leave the user's unsaved edits in place.
                if (status == ConnectorStatus.Registered)
                {
                    this.SetConnectorUIData(config, webProxy);
                }

                // This differs from the constructor. Offline and ServiceDown are painted black
                // here, and NotStarted only recolours the text red, so Apply keeps whatever
                // enabled state it already had.
                if (status != ConnectorStatus.NotStarted)
                {
                    this.statusText.ForeColor = Color.Black;
                    this.applyButton.Enabled = true;
                }
                else
                {
                    this.statusText.ForeColor = Color.Red;
                }
            }
            catch (InvalidOperationException)
            {
                /*do nothing..seems to occur when closing connector UI*/
            }
        }

        /// <summary>
        /// The StatusChangedThread
        /// </summary>
        /// <param name="connectorStatus">The connectorStatus<see cref="object"/></param>
        private void StatusChangedThread(object connectorStatus)
        {
            // A null state or a state that is not a boxed ConnectorStatus is dropped without a
            // message, so only the queueing in the event handler supplies valid input.
            if (connectorStatus == null)
            {
                return;
            }

            if (!(connectorStatus is ConnectorStatus))
            {
                return;
            }

            ConnectorStatus newStatus = (ConnectorStatus)connectorStatus;

            // The configuration and proxy settings are read on the pool thread before marshalling,
            // so the connector is queried off the UI thread and the results are passed as
            // arguments.
            CloudProxyIdentification config = this.connectorCom.Configuration;
            WebProxyInformation webProxy = this.connectorCom.WebProxyInformation;

            // Invoke is synchronous: the pool thread waits until the UI thread has run
            // StatusChanged. Invoke throws InvalidOperationException when the window handle is
            // gone, and that exception is absorbed here.
            try
            {
                // If we need to switch to the UI thread do so
                if (this.InvokeRequired)
                {
                    // The explicit Action type picks the three-argument StatusChanged overload
                    // rather than the event handler with the same name.
                    this.Invoke(new Action<ConnectorStatus, CloudProxyIdentification, WebProxyInformation>(this.StatusChanged), newStatus, config, webProxy);
                }
                else
                {
                    this.StatusChanged(newStatus, config, webProxy);
                }
            }
            catch (InvalidOperationException)
            {
                /*do nothing..seems to occur when closing connector UI*/
            }
        }

        /// <summary>
        /// Func to Update Status
        /// </summary>
        /// <param name="sender">Status of Connector</param>
        /// <param name="args">arguments</param>
        private void StatusChanged(object sender, StatusChangedEventArgs args)
        {
            // A null args object is ignored, so no work item is queued for it.
            if (args == null)
            {
                return;
            }

            try
            {
                // The handler only queues work and returns. The status travels as the work item's
                // state object, boxed, and StatusChangedThread unboxes it.
                WaitCallback callback = new WaitCallback(this.StatusChangedThread);
                ThreadPool.QueueUserWorkItem(callback, args.Status);
            }
            catch (NotSupportedException)
            {
                // Don't do anything; If the threadpool throws then we lost this status change
            }
            catch (ArgumentNullException)
            {
                // Shouldn't happen since we are comparing to null
            }
        }

        /// <summary>
        /// Function to Localize Status
        /// </summary>
        /// <param name="status">Status to localize</param>
        /// <returns>Localized Status</returns>
        private static string LocalizeStatus(ConnectorStatus status)
        {
            // Statuses are mapped to resource texts in pairs. For example, XmppReconnecting shows
            // the Offline text and XmppLoginFail shows the LogOnFailed text. Any value not listed
            // falls to the Error text.
            ConnectorStatus statusValue = status;

            switch (statusValue)
            {
                case ConnectorStatus.NotRegistered:
                case ConnectorStatus.Unregistered:
                    return Properties.Resources.NotRegistered;
                case ConnectorStatus.NotStarted:
                case ConnectorStatus.ServiceDown:
                    return Properties.Resources.NotStarted;
                case ConnectorStatus.Offline:
                case ConnectorStatus.XmppReconnecting:
                    return Properties.Resources.Offline;
                case ConnectorStatus.Online:
                case ConnectorStatus.Running:
                    return Properties.Resources.Online;
                case ConnectorStatus.Registered:
                    return Properties.Resources.Registered;
                case ConnectorStatus.Registering:
                    return Properties.Resources.Registering;
                case ConnectorStatus.Initializing:
                case ConnectorStatus.Starting:
                    return Properties.Resources.Initializing;
                case ConnectorStatus.BadRegistrationKey:
                case ConnectorStatus.RegistrationFailed:
                    return Properties.Resources.InvalidRegistrationKey;
                case ConnectorStatus.BadServiceConfiguration:
                case ConnectorStatus.InvalidCertificate:
                    return Properties.Resources.InvalidCertificate;
                case ConnectorStatus.UnableToDownloadCRL:
                    return Properties.Resources.CannotRetrieveCRL;
                case ConnectorStatus.VerifyingProxySettings:
                    return Properties.Resources.ProxySettingsVerify;
                case ConnectorStatus.AttemptingLogOn:
                case ConnectorStatus.XmppLoggingIn:
                    return Properties.Resources.AttemptingLogOn;
                case ConnectorStatus.FailedLogOn:
                case ConnectorStatus.XmppLoginFail:
                    return Properties.Resources.LogOnFailed;
                // Covers every status this switch does not name, so new enum values show the
                // generic Error text.
                default:
                    return Properties.Resources.Error;
            }
        }

        /// <summary>
        /// Function to Validate User Input and Setting to connectorCom
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Windows.Forms.MessageBox.Show(System.String)")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void applyButton_Click(object sender, EventArgs e)
        {
            // Configuration and proxy settings are read before validation, and a field-by-field
            // copy of the proxy settings is taken before any form value is written into webProxy.
            // The copy is what FallBack restores.
            CloudProxyIdentification config = this.connectorCom.Configuration;
            WebProxyInformation webProxy = this.connectorCom.WebProxyInformation;
            WebProxyInformation savedWebProxy = webProxy == null ? null : WebProxyInformationCopy(webProxy);
            // The status from before the change is kept in a field. Both the online check below
            // and FallBack test it for Online or Running.
            this.savedStatus = this.connectorCom.Status;

            // If either object is missing, the service error is shown and nothing is written to
            // the connector.
            if (config == null || webProxy == null)
            {
                this.wrapper.Show(Properties.Resources.ServiceError);
                return;
            }

            // ValidateChildren raises the Validating events of the child controls. A false result
            // stops the apply before the field checks run.
            if (!this.ValidateChildren())
            {
                return;
            }

            // The compound &= on bool always evaluates its right side, so every validator runs and
            // every invalid field gets its error icon at once. A short-circuit && would stop at
            // the first failure and leave later fields unmarked.
            bool isValid = true;

            isValid &= this.ValidateRegistrationKey();
            isValid &= this.ValidateContactFirstName();
            isValid &= this.ValidateContactLastName();
            isValid &= this.ValidateContactEmail();
            isValid &= this.ValidateUserDefinedProxyAddress();
            isValid &= this.ValidateUserDefinedProxyPort();
            isValid &= this.ValidateUseHTTPCredentialsUserAndPassword();

            if (!isValid)
            {
                return;
            }

            // The untrimmed text is stored, although the validator trimmed it only to test for
            // emptiness.
            config.RegistrationKey = this.registrationTextBox.Text;
            if (config.CloudProxyInformation == null)
            {
                config.CloudProxyInformation = new CloudProxyInformation();
            }

            // The contact list is replaced by one new contact with one phone number. Any further
            // contacts or phone numbers in the configuration are dropped, and the contact's
            // Version is always set to the fixed string below.
            Contact[] contacts = new Contact[1];
            contacts[0] = new Contact();
            contacts[0].FirstName = this.contactFirstNameTextBox.Text;
            contacts[0].LastName = this.contactLastNameTextBox.Text;
            contacts[0].EmailAddress = this.contactEmailTextBox.Text;
            contacts[0].Version = "0.0.1";
            PhoneNumber[] phoneNumbers = new PhoneNumber[1];
            phoneNumbers[0] = new PhoneNumber();
            phoneNumbers[0].Number = this.contactPhoneTextBox.Text;
            contacts[0].PhoneNumbers = phoneNumbers;
            config.CloudProxyInformation.ContactInfo = contacts;

            config.CloudProxyInformation.InstallInfo = this.notesTextBox.Text;

            // Setting up the values of the Proxy server
            if (this.useDefaultProxySettingRadioButton.Checked)
            {
                // Choosing the default keeps the server and port already held in webProxy. Only
                // the selection changes.
                webProxy.WebProxySelection = WebProxySelection.UseDefault;
            }
            else if (this.userDefinedProxySettingRadioButton.Checked)
            {
                webProxy.WebProxySelection = WebProxySelection.UseUserDefined;
                webProxy.UserDefinedServer = this.userDefinedProxyAddressTextBox.Text;
                int userDefinedPort;
                // TryParse failure keeps the previous port. Because ValidateUserDefinedProxyPort
                // has already rejected non-numeric or out-of-range text for this choice, the
                // failure path only matters if that validator changes.
                bool success = int.TryParse(this.userDefinedProxyPortTextBox.Text, out userDefinedPort);
                if (success)
                {
                    webProxy.UserDefinedPort = userDefinedPort;
                }
            }

            // Setting up the credentials
            if (this.useProxyCredsCheckBox.Checked)
            {
                // UseCredentials follows the checkbox, but the username and password below are
                // copied whether or not it is checked.
                webProxy.UseCredentials = true;
            }
            else
            {
                webProxy.UseCredentials = false;
            }

            /* If the user or password are not the stored password identifier, then update the fields with new values*/
            if (this.useProxyCredsUserTextBox.Text != Properties.Resources.HiddenPasswordString)
            {
                // The comparison is exact, so editing even one character of the placeholder sends
                // the edited text as the new value.
                webProxy.UserName = this.useProxyCredsUserTextBox.Text;
            }

            if (this.useProxyCredsPasswordTextBox.Text != Properties.Resources.HiddenPasswordString)
            {
                webProxy.Password = this.useProxyCredsPasswordTextBox.Text;
            }

            try
            {
                // Apply stays disabled during the connector calls. The finally block re-enables it
                // on every path, including the early return after FallBack.
                this.applyButton.Enabled = false;
                // The proxy is written before the configuration. If the check below fails, the
                // configuration is never written, and FallBack restores only the proxy.
                this.connectorCom.WebProxyInformation = webProxy;

                // Only verify the proxy settings if the connector was online when the settings were applied.
                if ((this.savedStatus == ConnectorStatus.Online || this.savedStatus == ConnectorStatus.Running) && !this.CheckProxySettings())
                {
                    this.FallBack(savedWebProxy);
                    return;
                }

                // Written only after the proxy was accepted or the check was skipped.
                this.connectorCom.Configuration = config;

                // If the credentials are stored, hide them.
                if (this.connectorCom.WebProxyInformation.IsUserStored)
                {
                    this.useProxyCredsUserTextBox.Text = Properties.Resources.HiddenPasswordString;
                    this.useProxyCredsPasswordTextBox.Text = Properties.Resources.HiddenPasswordString;
                }
            }
            catch (ArgumentException)
            {
                // Argument errors from the connector show the input error message. The written
                // proxy settings are not rolled back.
                this.wrapper.Show(Properties.Resources.InputError);
            }
            catch (FaultException<InvalidProxyFault> fe)
            {
                // A typed proxy fault shows a message chosen by its status but does not restore
                // the earlier proxy. This catch has to come before the plain FaultException catch,
                // which would otherwise take these faults too.
                switch (fe.Detail.Status)
                {
                    case InvalidProxyFaultStatus.ServiceUnavailable:
                        this.wrapper.Show(Properties.Resources.NoServerContactError);
                        break;
                    case InvalidProxyFaultStatus.DNSFailure:
                        this.wrapper.Show(Properties.Resources.NetworkUnavailable);
                        break;
                    case InvalidProxyFaultStatus.InvalidProxy:
                        this.wrapper.Show(Properties.Resources.InvalidProxySetting);
                        break;
                    default:
                        this.wrapper.Show(Properties.Resources.ServiceError);
                        break;
                }
            }
            catch (FaultException)
            {
                // Any other service fault restores the earlier proxy. FallBack does this only when
                // the connector was Online or Running; otherwise nothing is shown.
                this.FallBack(savedWebProxy);
            }
            catch (TimeoutException)
            {
                this.wrapper.Show(Properties.Resources.ServiceError);
            }
            catch (Exception)
            {
                // Every remaining exception type ends here with a generic message.
                this.wrapper.Show(Properties.Resources.ErrorSettingObject);
            }
            finally
            {
                this.applyButton.Enabled = true;
            }
        }

        /// <summary>
        /// Checks to see if the recent call to update proxy settings worked.
        /// </summary>
        /// <returns>Whether both the proxy and the connection diagnosis results contain a good result.</returns>
        private bool CheckProxySettings()
        {
            // The result is true only when both groups contain at least one Good entry. For
            // example, a Good proxy result with no Good FMS result returns false, and so does the
            // reverse.
            bool result = false;
            bool foundFmsResults = false;

            IList<ConnectionDiagnosisResult> results = this.connectorCom.ProxyDiagnosisResults;
            // The first Good entry ends the scan; other states such as errors in the same list do
            // not matter.
            foreach (ConnectionDiagnosisResult cdr in results)
            {
                if (cdr.State == ConnectionDiagnosisResultState.Good)
                {
                    result = true;
                    break;
                }
            }

            results = this.connectorCom.FmsConnectionDiagnosisResults;
            foreach (ConnectionDiagnosisResult cdr in results)
            {
                if (cdr.State == ConnectionDiagnosisResultState.Good)
                {
                    foundFmsResults = true;
                    break;
                }
            }

            // Reached with foundFmsResults false only when no FMS entry was Good, which makes the
            // overall answer false whatever the proxy result was.
            if (foundFmsResults)
            {
                return result;
            }

            return false;
        }

        /// <summary>
        /// The FallBack
        /// </summary>
        /// <param name="savedWebProxy">The savedWebProxy <see cref="WebProxyInformation"/></param>
        private void FallBack(WebProxyInformation savedWebProxy)
        {
            // Does nothing unless the connector was Online or Running before the apply. Otherwise
            // it writes the saved copy back to the connector and mirrors that copy in the
            // controls.
            if (this.savedStatus == ConnectorStatus.Online || this.savedStatus == ConnectorStatus.Running)
            {
                this.connectorCom.WebProxyInformation = savedWebProxy;
                // UseDefault clears and disables the address and port boxes. Every other selection
                // refills them from the saved copy and enables them.
                if (savedWebProxy.WebProxySelection == WebProxySelection.UseDefault)
                {
                    this.useDefaultProxySettingRadioButton.Checked = true;
                    this.userDefinedProxySettingRadioButton.Checked = false;
                    this.userDefinedProxyPortTextBox.Text = string.Empty;
                    this.userDefinedProxyAddressTextBox.Text = string.Empty;
                    this.userDefinedProxyPortTextBox.Enabled = false;
                    this.userDefinedProxyAddressTextBox.Enabled = false;
                }
                else
                {
                    this.useDefaultProxySettingRadioButton.Checked = false;
                    this.userDefinedProxySettingRadioButton.Checked = true;
                    this.userDefinedProxyPortTextBox.Text = savedWebProxy.UserDefinedPort.ToString(CultureInfo.InvariantCulture);
                    this.userDefinedProxyAddressTextBox.Text = savedWebProxy.UserDefinedServer;
                    this.userDefinedProxyPortTextBox.Enabled = true;
                    this.userDefinedProxyAddressTextBox.Enabled = true;
                }

                // The connector is asked again here, after the saved copy was written back, so the
                // checkbox follows what the connector now reports.
                if (this.connectorCom.WebProxyInformation.UseCredentials)
                {
                    this.useProxyCredsCheckBox.Checked = true;
                    // Placeholders are shown only when both the saved username and password are
                    // non-empty. Otherwise the boxes keep whatever the user typed.
                    if (!string.IsNullOrEmpty(savedWebProxy.UserName) && !string.IsNullOrEmpty(savedWebProxy.Password))
                    {
                        this.useProxyCredsUserTextBox.Text = Properties.Resources.HiddenPasswordString;
                        this.useProxyCredsPasswordTextBox.Text = Properties.Resources.HiddenPasswordString;
                    }
                }
                else
                {
                    // Without credentials both boxes are emptied, so the rejected values are not
                    // offered again.
                    this.useProxyCredsCheckBox.Checked = false;
                    this.useProxyCredsUserTextBox.Text = string.Empty;
                    this.useProxyCredsPasswordTextBox.Text = string.Empty;
                }

                // The message is shown only after the connector and the controls have both been
                // restored.
                this.wrapper.Show(Properties.Resources.InvalidProxySettingReset);
            }
        }

        /// <summary>
        /// The PrivacyStatement_Clicked
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="LinkLabelLinkClickedEventArgs"/></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void PrivacyStatement_Clicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The configured address is preferred. Any exception while reading the connector is
            // swallowed and leaves the empty string, which makes LaunchLinkInBrowser use the
            // built-in address.
            string configLink = string.Empty;
            try
            {
                if (this.connectorCom != null &&
                    this.connectorCom.Configuration != null &&
                    this.connectorCom.Configuration.CloudProxyInformation != null)
                {
                    configLink = this.connectorCom.Configuration.CloudProxyInformation.PrivacyStatement;
                }
            }
            catch
            {
            }

            this.LaunchLinkInBrowser(configLink, privacyStatementLink);
        }

        /// <summary>
        /// The PersonalDataRightsNotice_Clicked
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="LinkLabelLinkClickedEventArgs"/></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void PersonalDataRightsNotice_Clicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Same pattern as the privacy link: a configured notice address if it can be read,
            // otherwise an empty string and the built-in address.
            string configLink = string.Empty;
            try
            {
                if (this.connectorCom != null &&
                    this.connectorCom.Configuration != null &&
                    this.connectorCom.Configuration.CloudProxyInformation != null)
                {
                    configLink = this.connectorCom.Configuration.CloudProxyInformation.PersonalDataRightsNotice;
                }
            }
            catch
            {
            }

            this.LaunchLinkInBrowser(configLink, personalDataRightsNoticeLink);
        }

        /// <summary>
        /// The Launches the link in a browser.
        /// </summary>
        /// <param name="configLink">The configuration link<see cref="string"/> from the connector which will be used before the default link.</param>
        /// <param name="defaultLink">The default link<see cref="string"/> which will be used when not one is found in the configuration.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "IXVEVO.Fms.Proxy.UI.TextBoxExtensions+SafeNativeMethods.SendMessage(System.IntPtr,System.Int32,System.Int32,System.String)")]
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        private void LaunchLinkInBrowser(string configLink, string defaultLink)
        {
            // Without a default address nothing is opened and no message is shown, even if a
            // configured address exists.
            if (string.IsNullOrEmpty(defaultLink))
            {
                return;
            }

            string browserFilePath = null;
            try
            {
                // The default value of this command key holds a quoted executable path. The text
                // is split on double quotes and element 1 is taken, so a value such as
                // "\"C:\\b\\browser.exe\" \"%1\"" gives C:\b\browser.exe. A missing key, a null
                // value or a value without quotes throws inside the try and leaves the path null.
                string registryPath = @"http\shell\open\command";
                Microsoft.Win32.RegistryKey userInfo = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(registryPath, false);
                browserFilePath = ((string)userInfo.GetValue(null, null)).Split('"')[1];
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(browserFilePath))
            {
                try
                {
                    // This second lookup runs only when the first gave nothing. The App Paths
                    // default value is used as is, without quote splitting.
                    string registryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE";
                    Microsoft.Win32.RegistryKey userInfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath, false);
                    browserFilePath = (string)userInfo.GetValue(null, null);
                }
                catch
                {
                }
            }

            // The path must name an existing file. A path that was found but does not exist leads
            // to the same not-found message as no path at all.
            if (!string.IsNullOrEmpty(browserFilePath) && File.Exists(browserFilePath))
            {
                if (string.IsNullOrEmpty(configLink))
                {
                    // With no configured address the built-in one is opened directly, outside any
                    // try block.
                    Process.Start(browserFilePath, defaultLink);
                }
                else
                {
                    try
                    {
                        // The configured address passes through GetSafeLink first. If starting the
                        // browser throws, the built-in address is tried once more, and an
                        // exception from that second start is not caught here.
                        Process.Start(browserFilePath, GetSafeLink(configLink, defaultLink));
                    }
                    catch
                    {
                        Process.Start(browserFilePath, defaultLink);
                    }
                }
            }
            else
            {
                this.wrapper.Show(Properties.Resources.BrowserNotFound);
            }
        }

        /// <summary>
        /// Returns the link as an escaped web address, or the fallback link if it is not a web address.
        /// </summary>
        /// <param name="link">The link<see cref="string"/></param>
        /// <param name="fallbackLink">The fallback link<see cref="string"/></param>
        /// <returns>The link to open</returns>
        private static string GetSafeLink(string link, string fallbackLink)
        {
            Uri uri;
            if (Uri.TryCreate(link, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri.AbsoluteUri;
            }

            return fallbackLink;
        }

        /// <summary>
        /// Checks the validity of the registration key and sets up an error message if necessary
        /// </summary>
        /// <returns>A bool that returns true if the field is valid </returns>
        private bool ValidateRegistrationKey()
        {
            // Whitespace-only text counts as empty. SetError with an empty string removes the
            // error icon, so a valid field clears an error left by an earlier apply.
            if (string.IsNullOrEmpty(this.registrationTextBox.Text.Trim()))
            {
                this.errorProvider.SetError(this.registrationTextBox, Properties.Resources.RegistrationKeyEmptyError);
                return false;
            }

            this.errorProvider.SetError(this.registrationTextBox, string.Empty);
            return true;
        }

        /// <summary>
        /// Checks the validity of the contact first name and sets up an error message if necessary
        /// </summary>
        /// <returns>A bool that returns true if the field is valid </returns>
        private bool ValidateContactFirstName()
        {
            // Same rule as the registration key: trimmed text must be non-empty, otherwise the
            // icon is set and false is returned.
            if (string.IsNullOrEmpty(this.contactFirstNameTextBox.Text.Trim()))
            {
                this.errorProvider.SetError(this.contactFirstNameTextBox, Properties.Resources.ContactFirstNameEmptyError);
                return false;
            }

            this.errorProvider.SetError(this.contactFirstNameTextBox, string.Empty);
            return true;
        }

        /// <summary>
        /// Checks the validity of the contact last name and sets up an error message if necessary
        /// </summary>
        /// <returns>A bool that returns true if the field is valid </returns>
        private bool ValidateContactLastName()
        {
            // Same trim-and-empty rule as the first name, with its own error text.
            if (string.IsNullOrEmpty(this.contactLastNameTextBox.Text.Trim()))
            {
                this.errorProvider.SetError(this.contactLastNameTextBox, Properties.Resources.ContactLastNameEmptyError);
                return false;
            }

            this.errorProvider.SetError(this.contactLastNameTextBox, string.Empty);
            return true;
        }

        /// <summary>
        /// Checks the validity of the contact email and sets up an error message if necessary
        /// </summary>
        /// <returns>A bool that returns true if the field is valid </returns>
        private bool ValidateContactEmail()
        {
            // The trimmed email is written back into the box, so the value stored by
            // applyButton_Click has no surrounding whitespace.
            this.contactEmailTextBox.Text = this.contactEmailTextBox.Text.Trim();
            if (string.IsNullOrEmpty(this.contactEmailTextBox.Text))
            {
                this.errorProvider.SetError(this.contactEmailTextBox, Properties.Resources.ContactEmailEmptyError);
                return false;
            }

            // Format is tested only after emptiness, so each failure gets its own message.
            if (!IsValidEmail(this.contactEmailTextBox.Text))
            {
                this.errorProvider.SetError(this.contactEmailTextBox, Properties.Resources.ContactEmailInvalidError);
                return false;
            }

            this.errorProvider.SetError(this.contactEmailTextBox, string.Empty);
            return true;
        }

        /// <summary>
        /// Checks the validity of the proxy address and sets up an error message if necessary
        /// </summary>
        /// <returns>A bool that returns true if the field is valid </returns>
        public bool ValidateUserDefinedProxyAddress()
        {
            // The address is validated only when the user-defined radio is checked. Otherwise any
            // earlier error is cleared and the field passes whatever it contains.
            if (this.userDefinedProxySettingRadioButton.Checked)
            {
                // Public, so it can also be called outside the apply path; it uses IsValidHostName
                // directly on the untrimmed text.
                bool result = IsValidHostName(this.userDefinedProxyAddressTextBox.Text);
                if (result)
                {
                    this.errorProvider.SetError(this.userDefinedProxyAddressTextBox, string.Empty);
                    return true;
                }

                this.errorProvider.SetError(this.userDefinedProxyAddressTextBox, Properties.Resources.InvalidAddress);
                return false;
            }

            this.errorProvider.SetError(this.userDefinedProxyAddressTextBox, string.Empty);
            return true;
        }

        /// <summary>
        /// Checks the validity of the proxy port and sets up an error message if necessary
        /// </summary>
        /// <returns>A bool that returns true if the field is valid </returns>
        private bool ValidateUserDefinedProxyPort()
        {
            // Only checked for the user-defined choice. int.TryParse accepts leading and trailing
            // whitespace by default, so " 8080 " passes here and parses the same way in
            // applyButton_Click.
            if (this.userDefinedProxySettingRadioButton.Checked)
            {
                if (string.IsNullOrEmpty(this.userDefinedProxyPortTextBox.Text.Trim()) ||
                    !CheckPortNumber(this.userDefinedProxyPortTextBox.Text))
                {
                    this.errorProvider.SetError(this.userDefinedProxyPortTextBox, Properties.Resources.PortNotANumberError);
                    return false;
                }

                this.errorProvider.SetError(this.userDefinedProxyPortTextBox, string.Empty);
                return true;
            }

            this.errorProvider.SetError(this.userDefinedProxyPortTextBox, string.Empty);
            return true;
        }

        /// <summary>
        /// Checks the validity of the username/password of proxy and sets up an error message if necessary
        /// </summary>
        /// <returns>A bool that returns true if the fields are valid </returns>
        private bool ValidateUseHTTPCredentialsUserAndPassword()
        {
            // Both boxes are tested independently, so a missing username and a missing password
            // are marked together. The stored-credentials placeholder counts as non-empty text and
            // passes.
            bool isValid = true;
            if (this.useProxyCredsCheckBox.Checked)
            {
                if (string.IsNullOrEmpty(this.useProxyCredsUserTextBox.Text.Trim()))
                {
                    this.errorProvider.SetError(this.useProxyCredsUserTextBox, Properties.Resources.UserNullOrEmptyError);
                    isValid = false;
                }
                else
                {
                    this.errorProvider.SetError(this.useProxyCredsUserTextBox, string.Empty);
                    isValid &= true;
                }

                if (string.IsNullOrEmpty(this.useProxyCredsPasswordTextBox.Text.Trim()))
                {
                    this.errorProvider.SetError(this.useProxyCredsPasswordTextBox, Properties.Resources.PasswordNullOrEmptyError);
                    isValid = false;
                }
                else
                {
                    this.errorProvider.SetError(this.useProxyCredsPasswordTextBox, string.Empty);
                    isValid &= true;
                }

                return isValid;
            }

            // With credentials unchecked, both errors are cleared and the boxes pass whatever they
            // contain.
            this.errorProvider.SetError(this.useProxyCredsUserTextBox, string.Empty);
            this.errorProvider.SetError(this.useProxyCredsPasswordTextBox, string.Empty);

            return isValid;
        }

        /// <summary>
        /// Check the portvalue
        /// </summary>
        /// <param name="textPort">Port number as string</param>
        /// <returns>is port valid</returns>
        private static bool CheckPortNumber(string textPort)
        {
            // The accepted range is 1 to 65535 inclusive: "80" passes, while "0", "65536" and text
            // beyond int range fail. The default integer style also accepts a leading sign, so
            // "+80" passes.
            const int MaxPortNumber = 65535;
            const int MinPortNumber = 1;
            int port = -1;
            if (int.TryParse(textPort, out port))
            {
                if (port >= MinPortNumber && port <= MaxPortNumber)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if this is a valid hostname
        /// </summary>
        /// <param name="hostName">The hostname<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public static bool IsValidHostName(string hostName)
        {
            string pattern = @"^[a-zA-Z0-9][a-zA-Z0-9\-\.]*$";
            return Regex.IsMatch(hostName, pattern);
        }

        /// <summary>
        /// Check the emailValue
        /// </summary>
        /// <param name="emailAddress">Email as string</param>
        /// <returns>Whether is valid </returns>
        private static bool IsValidEmail(string emailAddress)
        {
            string regPattern =
                @"^(?(\"")(\""[^\""]+?\""@)|(([0-9A-Za-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9A-Za-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9A-Za-z][-\w]*[0-9A-Za-z]*\.)+[A-Za-z0-9]{2,17}))$";
            return Regex.IsMatch(emailAddress, regPattern);
        }

        /// <summary>
        /// The troubleshootConnectorButton_Click
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void troubleshootConnectorButton_Click(object sender, EventArgs e)
        {
            // Each click creates and shows a new troubleshooting form and stores it in the field,
            // replacing the earlier reference.
            Cursor.Current = Cursors.WaitCursor;
            this.troubleShootingForm = new TroubleshootingForm();

            // Start troubleshooting
            this.troubleShootingForm.Show();
            this.troubleShootingForm.WindowState = FormWindowState.Normal;

            // Update dialog with results
            List<ConnectionDiagnosisResult> results = new List<ConnectionDiagnosisResult>();
            List<ConnectionDiagnosisResult> partialResults = null;
            // Every cast below requires the connector to return a List of results or null. Another
            // IList implementation would throw InvalidCastException, which nothing here catches.
            partialResults = (List<ConnectionDiagnosisResult>)this.connectorCom.ServiceDiagnosisResults;

            // Each non-null group is added to the combined list and also sent to the form on its
            // own. The fixed order below is the order the form receives the groups.
            if (partialResults != null)
            {
                results.AddRange(partialResults);
                this.troubleShootingForm.UpdateDiagnosisResults(partialResults);
            }

            // Configuration file results follow the service results.
            partialResults = (List<ConnectionDiagnosisResult>)this.connectorCom.ConfigFileDiagnosisResults;
            if (partialResults != null)
            {
                results.AddRange(partialResults);
                this.troubleShootingForm.UpdateDiagnosisResults(partialResults);
            }

            // Proxy and FMS results are the same two groups that CheckProxySettings inspects
            // during an apply.
            partialResults = (List<ConnectionDiagnosisResult>)this.connectorCom.ProxyDiagnosisResults;
            if (partialResults != null)
            {
                results.AddRange(partialResults);
                this.troubleShootingForm.UpdateDiagnosisResults(partialResults);
            }

            partialResults = (List<ConnectionDiagnosisResult>)this.connectorCom.FmsConnectionDiagnosisResults;
            if (partialResults != null)
            {
                results.AddRange(partialResults);
                this.troubleShootingForm.UpdateDiagnosisResults(partialResults);
            }

            // Registration, XMPP and Verisign results complete the set, each skipped when null.
            partialResults = (List<ConnectionDiagnosisResult>)this.connectorCom.RegistrationDiagnosisResults;
            if (partialResults != null)
            {
                results.AddRange(partialResults);
                this.troubleShootingForm.UpdateDiagnosisResults(partialResults);
            }

            partialResults = (List<ConnectionDiagnosisResult>)this.connectorCom.XmppDiagnosisResults;
            if (partialResults != null)
            {
                results.AddRange(partialResults);
                this.troubleShootingForm.UpdateDiagnosisResults(partialResults);
            }

            partialResults = (List<ConnectionDiagnosisResult>)this.connectorCom.VerisignDiagnosisResults;
            if (partialResults != null)
            {
                results.AddRange(partialResults);
                this.troubleShootingForm.UpdateDiagnosisResults(partialResults);
            }

            // Finish diagnosis
            this.troubleShootingForm.DiagnosticsFinished();

            // Log Diagnostic results to the Connector UI's logging mechanism
            this.connectorCom.PutProxyDiagnosticsResults(results);

            // Restore mouse cursor
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Defines the WebProxyInformationCopy
        /// </summary>
        /// <param name="wpi"></param>
        /// <returns></returns>
        private static WebProxyInformation WebProxyInformationCopy(WebProxyInformation wpi)
        {
            // Copies exactly these eight properties into a new object. Strings are shared, and any
            // other member of WebProxyInformation keeps its default, so FallBack restores only
            // these values.
            return  new WebProxyInformation
            {
                 AutoConfigServer = wpi.AutoConfigServer,
                 IsUserStored = wpi.IsUserStored,
                 Password = wpi.Password,
                 UseCredentials = wpi.UseCredentials,
                 UserDefinedPort = wpi.UserDefinedPort,
                 UserDefinedServer = wpi.UserDefinedServer,
                 UserName = wpi.UserName,
                 WebProxySelection = wpi.WebProxySelection,
            };
        }

        /// <summary>
        /// The useProxyCredsCheckBox_CheckedChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void useProxyCredsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only the enabled state changes; the text stays, so applyButton_Click still copies
            // whatever the boxes hold when credentials are unchecked.
            if (this.useProxyCredsCheckBox.Checked)
            {
                this.useProxyCredsUserTextBox.Enabled = true;
                this.useProxyCredsPasswordTextBox.Enabled = true;
            }
            else
            {
                this.useProxyCredsUserTextBox.Enabled = false;
                this.useProxyCredsPasswordTextBox.Enabled = false;
            }
        }

        /// <summary>
        /// The userDefinedProxySettingRadioButton_CheckedChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void userDefinedProxySettingRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Only this radio has a handler. Because both radios sit in the same group box,
            // checking the default radio unchecks this one and fires this handler, which then
            // disables the address and port boxes.
            if (this.userDefinedProxySettingRadioButton.Checked)
            {
                this.userDefinedProxyPortTextBox.Enabled = true;
                this.userDefinedProxyAddressTextBox.Enabled = true;
            }
            else
            {
                this.userDefinedProxyPortTextBox.Enabled = false;
                this.userDefinedProxyAddressTextBox.Enabled = false;
            }
        }
    }
}
