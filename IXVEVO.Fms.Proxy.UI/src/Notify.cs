/*
 * Runs a hidden form whose tray icon reports the connector's status in balloon tips and opens one
 * configuration window on demand. Status reaches OnStatusChanged in two ways: the connector's
 * StatusChanged event and a thread that polls every five seconds. OnStatusChanged stores the
 * status and maps it to a message and icon. Closing this form closes any open configuration window
 * and hides the tray icon, which ends the polling loop. Closing a disabled configuration window
 * closes this form as well.
 */
#define CODE_ANALYSIS
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Proxy.UI
{
    public class Notify : Form
    {
        /// <summary>
        /// Display time passed to every balloon, 15000 ms, that is 15 seconds.
        /// </summary>
        private const int baloonTimeoutMs = 15000;
        /// <summary>
        /// Null whenever no configuration window is open; configForm_FormClosing clears it so the
        /// next OpenForm builds a fresh one.
        /// </summary>
        private JetAdminCloudConnectorForm configForm;
        private IConnector connectorCom;
        private Thread bgStatusCheckThread;
        /// <summary>
        /// The constructor overwrites this default, so it only holds until construction runs.
        /// </summary>
        private ConnectorStatus status = ConnectorStatus.ConnectorStopped;


        /// <summary>
        /// Same as the two-argument constructor with startConfig false, so the configuration window
        /// stays closed at start.
        /// </summary>
        public Notify(ConnectorCom connectorCom) : this(connectorCom, false)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public Notify(ConnectorCom connectorCom, bool startConfig)
            : base()
        {
            InitializeComponent();

            this.connectorCom = connectorCom;
            if (connectorCom != null)
            {
                // Subscribe before reading Status, so a change between the two steps still raises
                // a balloon.
                connectorCom.StatusChanged += OnStatusChanged;
                this.status = connectorCom.Status;
            }
            else
            {
                this.status = ConnectorStatus.ConnectorStopped;
            }

            // The designer also starts the form minimized, so only the tray icon is visible to the
            // user.
            ShowInTaskbar = false;
            if (startConfig)
            {
                // The window opens before the polling thread starts.
                OpenForm();
            }

            // Start off a background thread to periodically check on service status
            if (bgStatusCheckThread == null)
            {
                // Thread is a foreground thread, so the process can only end once StatusCheck
                // returns, which happens when the icon is hidden at close.
                bgStatusCheckThread = new Thread(StatusCheck);
                bgStatusCheckThread.Name = "CloudProxyStatusCheck";
                bgStatusCheckThread.Start();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Cannot allow a status check to crash the tray app.")]
        public void StatusCheck()
        {
            try
            { 
                // Notify_FormClosing hides the icon, so the loop exits within one five-second
                // sleep after the form closes.
                while (notifyIcon1.Visible) 
                { 
                    // Any exception here ends the loop for good and is swallowed by the empty
                    // catch below. This includes reading Status when the constructor received a
                    // null connector.
                    ConnectorStatus status = connectorCom.Status; 
                    // Compared against the field that OnStatusChanged updates, so each change
                    // raises one balloon, not one every five seconds.
                    if (status != this.status) 
                    {
                        // Sender is null for polled changes, and the timestamp is the poll time,
                        // not the time the change happened.
                        OnStatusChanged(null, new StatusChangedEventArgs(status, DateTime.Now));
                    }

                    Thread.Sleep(5000);
                }
            }
            catch (Exception)
            {
            }
        }

        public void OnStatusChanged(object sender, StatusChangedEventArgs args)
        {
            // Null args re-read the connector, so callers can force a refresh without a status
            // value.
            if (args != null)
            {
                this.status = args.Status;
            }
            else
            {
                this.status = connectorCom.Status; 
            }

            // Pairs of status values share one message and icon, for example both Online and
            // Running show the Online text. Any value not listed falls to the default and shows
            // the generic Error text.
            switch (status)
            {
                case ConnectorStatus.ConnectorNotRegistered:
                case ConnectorStatus.Unregistered:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.NotRegistered, ToolTipIcon.Warning);
                    break;
                case ConnectorStatus.ConnectorRegistered:
                case ConnectorStatus.Registered:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.Registered, ToolTipIcon.Info);
                    break;
                case ConnectorStatus.ConnectorRegistering:
                case ConnectorStatus.Registering:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.Registering, ToolTipIcon.Info);
                    break;
                case ConnectorStatus.ConnectorStopped:
                case ConnectorStatus.ServiceDown:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.NotStarted, ToolTipIcon.Error);
                    break;
                case ConnectorStatus.ProxyInitialising:
                case ConnectorStatus.Starting:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.Initializing, ToolTipIcon.Info);
                    break;
                case ConnectorStatus.Online:
                case ConnectorStatus.Running:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.Online, ToolTipIcon.Info);
                    break;
                case ConnectorStatus.Offline:
                case ConnectorStatus.XmppReconnecting:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.Offline, ToolTipIcon.Warning);
                    break;
                case ConnectorStatus.InvalidRegistrationKey:
                case ConnectorStatus.RegistrationFailed:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.InvalidRegistrationKey, ToolTipIcon.Error);
                    break;
                case ConnectorStatus.CertificateInvalid:
                case ConnectorStatus.InvalidCertificate:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.InvalidCertificate, ToolTipIcon.Error);
                    break;
                case ConnectorStatus.CRLRetrievalFailed:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.CannotRetrieveCRL, ToolTipIcon.Error);
                    break;
                case ConnectorStatus.AttemptingLogon:
                case ConnectorStatus.XmppLoggingIn:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.AttemptingLogOn, ToolTipIcon.Info);
                    break;
                case ConnectorStatus.LogonError:
                case ConnectorStatus.XmppLoginFail:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.LogOnFailed, ToolTipIcon.Error);
                    break;
                default:
                    notifyIcon1.ShowBalloonTip(baloonTimeoutMs, Properties.Resources.BaloonTitle, Properties.Resources.Error, ToolTipIcon.Error);
                    break;
            }
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Triggers Notify_FormClosing, which also closes the configuration window.
            Close();
        }

        private void configureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenForm();
        }

        private void Notify_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (configForm != null)
            {
                configForm.Close();
            }

            // Clears the condition the polling loop tests, so the background thread finishes.
            notifyIcon1.Visible = false;
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OpenForm();
        }

        internal void OpenForm()
        {
            if (configForm == null)
            {
                // Built lazily, so repeated double-clicks or menu clicks reuse one window instead
                // of opening several.
                configForm = new JetAdminCloudConnectorForm(connectorCom, new MessageBoxWrapper());
                configForm.FormClosing += configForm_FormClosing;
            }

            // Restoring the window state after Show brings back a window the user had minimized.
            configForm.Show();
            configForm.WindowState = FormWindowState.Normal;
        }

        private void configForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A configuration window that closes while disabled takes this form down with it. This
            // form is disabled first, so if closing this form runs this handler again, the check
            // fails and Close is not called twice.
            if (configForm != null && !configForm.Enabled && this.Enabled)
            {
                this.Enabled = false;
                Close();
            }
            // Always cleared, even when the app is exiting, so OpenForm never reuses a closed
            // window.
            configForm = null;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip notifyContextMenu;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem configureToolStripMenuItem;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tray icon and its menu, so disposing it removes the icon from
            // the notification area.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Notify));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.configureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.notifyContextMenu;
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // notifyContextMenu
            // 
            this.notifyContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configureToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.notifyContextMenu.Name = "notifyContextMenu";
            resources.ApplyResources(this.notifyContextMenu, "notifyContextMenu");
            // 
            // configureToolStripMenuItem
            // 
            this.configureToolStripMenuItem.Name = "configureToolStripMenuItem";
            resources.ApplyResources(this.configureToolStripMenuItem, "configureToolStripMenuItem");
            this.configureToolStripMenuItem.Click += new System.EventHandler(this.configureToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // Notify
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Notify";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Notify_FormClosing);
            this.notifyContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
