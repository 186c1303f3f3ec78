using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Proxy.Common;
using Xunit;

namespace IXVEVO.Fms.Proxy.UI.Tests
{
    /// <summary>
    /// The tray program's configuration form, run on an Xvfb display of its own, with a connector that answers as a
    /// running Proxy does and message boxes that are recorded.
    /// </summary>
    public sealed class ConfigurationFormTests : IClassFixture<ConfigurationFormTests.Display>, IDisposable
    {
        private readonly RunningConnector connector = new RunningConnector();
        private readonly RecordedMessages messages = new RecordedMessages();
        private readonly JetAdminCloudConnectorForm form;

        /// <summary>
        /// The display is requested so the fixture sets DISPLAY before any form is created, even
        /// though the constructor does not use it.
        /// </summary>
        public ConfigurationFormTests(Display display)
        {
            this.form = new JetAdminCloudConnectorForm(this.connector, this.messages);
            this.form.Show();
        }

        public void Dispose()
        {
            // This copies the list first, because closing a form changes OpenForms. Closing every
            // form, the troubleshooting window too, lets the next test's Single() find exactly
            // one.
            foreach (var open in Application.OpenForms.Cast<Form>().ToList())
            {
                open.Close();
            }
        }

        [Fact]
        public void AppliesTheRegistrationKeyContactAndWebProxyItHolds()
        {
            this.Fill("registrationTextBox", "key-1");
            this.Fill("contactFirstNameTextBox", "Ada");
            this.Fill("contactLastNameTextBox", "Lovelace");
            this.Fill("contactEmailTextBox", "ada@example.com");
            this.Control<RadioButton>("userDefinedProxySettingRadioButton").Checked = true;
            this.Fill("userDefinedProxyAddressTextBox", "proxy.example.com");
            this.Fill("userDefinedProxyPortTextBox", "8080");

            this.Control<Button>("applyButton").PerformClick();

            // No message box means the apply passed validation.
            Assert.Empty(this.messages.Shown);
            Assert.Equal("key-1", this.connector.Configuration.RegistrationKey);
            Assert.Equal("ada@example.com", this.connector.Configuration.CloudProxyInformation.ContactInfo[0].EmailAddress);
            Assert.Equal(WebProxySelection.UseUserDefined, this.connector.WebProxyInformation.WebProxySelection);
            // The port text arrives parsed as a number.
            Assert.Equal(8080, this.connector.WebProxyInformation.UserDefinedPort);
        }

        [Fact]
        public void RefusesAnEmptyRegistrationKeyAMalformedEmailAndAPortThatIsNoNumber()
        {
            // Whitespace-only input counts as an empty key.
            this.Fill("registrationTextBox", "  ");
            this.Fill("contactFirstNameTextBox", "Ada");
            this.Fill("contactLastNameTextBox", "Lovelace");
            this.Fill("contactEmailTextBox", "ada-at-example");
            this.Control<RadioButton>("userDefinedProxySettingRadioButton").Checked = true;
            this.Fill("userDefinedProxyAddressTextBox", "proxy.example.com");
            this.Fill("userDefinedProxyPortTextBox", "eighty");

            this.Control<Button>("applyButton").PerformClick();

            // The setter was never reached, so a refused apply stores nothing.
            Assert.Equal(0, this.connector.ConfigurationSets);
            // The error provider is a private field reached by reflection, so renaming it breaks
            // this test.
            var errors = (ErrorProvider)typeof(JetAdminCloudConnectorForm).GetField("errorProvider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(this.form);
            Assert.NotEqual(string.Empty, errors.GetError(this.Control<TextBox>("registrationTextBox")));
            Assert.NotEqual(string.Empty, errors.GetError(this.Control<TextBox>("contactEmailTextBox")));
            Assert.NotEqual(string.Empty, errors.GetError(this.Control<TextBox>("userDefinedProxyPortTextBox")));
            // A valid field keeps an empty error, which shows the errors are set per field.
            Assert.Equal(string.Empty, errors.GetError(this.Control<TextBox>("contactFirstNameTextBox")));
        }

        [Fact]
        public void ListsEachDiagnosisGroupInTheTroubleshootingWindowAndSendsThemAll()
        {
            this.Control<Button>("troubleshootConnectorButton").PerformClick();

            var window = Application.OpenForms.OfType<TroubleshootingForm>().Single();
            var rows = window.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
            // Order matters: one row per diagnosis group, in this sequence.
            Assert.Equal(new[] { "Service", "ConfigFile", "WebProxyPing", "FmsConnectionCheck", "Registration", "Xmpp", "Verisign" }, rows);
            // Each of the 7 groups yields one result, and all of them are sent.
            Assert.Equal(7, this.connector.SentResults.Count);
        }

        [Fact]
        public void PrivacyLinkWithoutABrowserTellsSo()
        {
            var link = this.Control<LinkLabel>("PrivacyStatement");
            // OnLinkClicked is protected, so it is invoked by reflection to run the handler
            // without a real click. A label with no links gets a fresh Link.
            typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links.Count > 0 ? link.Links[0] : new LinkLabel.Link()) });

            // Exactly one message must be shown.
            Assert.Contains("browser", Assert.Single(this.messages.Shown));
        }

        private T Control<T>(string name) where T : Control
        {
            // This searches child controls recursively. Single() throws if the name is missing or
            // used twice.
            return (T)this.form.Controls.Find(name, true).Single();
        }

        private void Fill(string name, string text)
        {
            this.Control<TextBox>(name).Text = text;
        }

        /// <summary>A Proxy that runs, holds a configuration and web proxy and answers each diagnosis group with one good result.</summary>
        private sealed class RunningConnector : IConnector
        {
            /// <summary>
            /// It starts with an empty CloudProxyInformation rather than null.
            /// </summary>
            private CloudProxyIdentification configuration = new CloudProxyIdentification { CloudProxyInformation = new CloudProxyInformation() };

            public event EventHandler<StatusChangedEventArgs> StatusChanged;

            public ConnectorStatus Status => ConnectorStatus.Running;

            public int ConfigurationSets { get; private set; }

            public List<ConnectionDiagnosisResult> SentResults { get; } = new List<ConnectionDiagnosisResult>();

            public CloudProxyIdentification Configuration
            {
                get => this.configuration;
                set
                {
                    // Every set is counted, so a refused apply shows as 0.
                    this.ConfigurationSets++;
                    this.configuration = value;
                }
            }

            public WebProxyInformation WebProxyInformation { get; set; } = new WebProxyInformation();

            /// <summary>
            /// Each read builds a new one-item list.
            /// </summary>
            public IList<ConnectionDiagnosisResult> ServiceDiagnosisResults => Good(ConnectionDiagnosisItem.Service);

            public IList<ConnectionDiagnosisResult> ConfigFileDiagnosisResults => Good(ConnectionDiagnosisItem.ConfigFile);

            public IList<ConnectionDiagnosisResult> ProxyDiagnosisResults => Good(ConnectionDiagnosisItem.WebProxyPing);

            public IList<ConnectionDiagnosisResult> FmsConnectionDiagnosisResults => Good(ConnectionDiagnosisItem.FmsConnectionCheck);

            public IList<ConnectionDiagnosisResult> RegistrationDiagnosisResults => Good(ConnectionDiagnosisItem.Registration);

            public IList<ConnectionDiagnosisResult> XmppDiagnosisResults => Good(ConnectionDiagnosisItem.Xmpp);

            public IList<ConnectionDiagnosisResult> VerisignDiagnosisResults => Good(ConnectionDiagnosisItem.Verisign);

            public void PutProxyDiagnosticsResults(IList<ConnectionDiagnosisResult> results)
            {
                this.SentResults.AddRange(results);
            }

            private static List<ConnectionDiagnosisResult> Good(ConnectionDiagnosisItem item)
            {
                return new List<ConnectionDiagnosisResult> { new ConnectionDiagnosisResult { Item = item, State = ConnectionDiagnosisResultState.Success } };
            }
        }

        private sealed class RecordedMessages : IMessageBoxWrapper
        {
            public List<string> Shown { get; } = new List<string>();

            public DialogResult Show(string text)
            {
                this.Shown.Add(text);
                return DialogResult.OK;
            }

            /// <summary>
            /// Both overloads record only the text and always answer OK.
            /// </summary>
            public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
            {
                this.Shown.Add(text);
                return DialogResult.OK;
            }
        }

        /// <summary>An Xvfb display for the forms, on the first free display number from 90.</summary>
        public sealed class Display : IDisposable
        {
            private readonly Process xvfb;

            public Display()
            {
                // Picks the first display from 90 to 139 with no lock file. First() throws if all
                // are taken.
                var number = Enumerable.Range(90, 50).First(n => !File.Exists("/tmp/.X" + n + "-lock"));
                // No TCP listener, so only the local socket serves the display.
                this.xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + number + " -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false });
                // Waits up to 10 s for the socket and then goes on either way.
                for (var wait = 0; wait < 100 && !File.Exists("/tmp/.X11-unix/X" + number); wait++)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // Only this process sees DISPLAY, and forms created afterwards use it.
                Environment.SetEnvironmentVariable("DISPLAY", ":" + number);
            }

            public void Dispose()
            {
                // SIGTERM lets Xvfb remove its lock file and socket.
                Process.Start("kill", "-TERM " + this.xvfb.Id).WaitForExit();
                // Waits up to 5 s for Xvfb to exit after the signal.
                this.xvfb.WaitForExit(5000);
                this.xvfb.Dispose();
            }
        }
    }
}
