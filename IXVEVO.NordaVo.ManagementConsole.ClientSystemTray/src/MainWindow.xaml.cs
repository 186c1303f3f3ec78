/*
 * Runs a tray WPF window that shows the state of two Windows services, registration and the
 * auto-update schedule, and lets the user register, edit proxy settings, restart services and run
 * library commands. A 30-second timer re-reads services, registry and ServerConfig.xml and updates
 * the UI through the dispatcher. Proxy settings are stored in the registry as encrypted XML and
 * read back with the same Encryption object. A command run starts an external executable, records
 * it in the shared TrayCommandStatus registry value on software-only installs, and arms a timeout
 * timer and a result poll; IsDiagnosticExecuted lets only the first of them to fire finish the
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Web.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Security;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Timer = System.Timers.Timer;
using System.Windows.Threading;
using Cassia;

#pragma warning disable CS0612
namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    /// <summary>
    /// MainWindow for IXVEVO Device Connect Management Console Utility
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The 30-second refresh timer. TimerToCheckServiceStatus attaches OnTimedEvent and starts
        /// it. Its ticks run on thread-pool threads, which is why every method it calls updates
        /// controls through the dispatcher.
        /// </summary>
        Timer atimer;
        /// <summary>
        /// Polls TrayCommandStatus for the end of a command run. TimerToCheckCommandResult replaces
        /// it with a new instance for each run, and both OnCommandResultTimedEvent and
        /// OnDiagCheckTimedEvent stop and close it when the run ends.
        /// </summary>
        Timer commandResulttimer;
        Timer postponeTimer;
        /// <summary>
        /// The tray icon is created with the window and made visible in the constructor. Clicking
        /// it is the way the code shows the hidden window again.
        /// </summary>
        System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        /// <summary>
        /// Built once in the constructor from the hashed EncodeVal setting.
        /// ApplyproxySettings_Click protects and LoadProxySettings unprotects with this same
        /// object, so the proxy tab only works once the constructor has reached the point where it
        /// is assigned.
        /// </summary>
        Encryption encryption;
        /// <summary>
        /// Static, so every MainWindow instance shares this one lock. ReadAutoupdateStatus holds it
        /// while it reads ServerConfig.xml and sets the auto-update text.
        /// </summary>
        private static object syncRootLockInstance = new object();
        /// <summary>
        /// The object behind the Status and JAMStatus bindings. Setting its Status property from
        /// CheckRegistrationStatus or RegisterButton_Click changes the registration text on the
        /// form.
        /// </summary>
        private DataContexts dataContexts = new DataContexts();
        /// <summary>
        /// This counts the 30-second status ticks while registration is applying. It is reset on
        /// each Register click and whenever the limit is reached.
        /// </summary>
        private int registrationTimerCounter;
        /// <summary>
        /// This is read from RegistrationTimerCount. It is 0 when that setting is missing.
        /// </summary>
        private int registrationTimerlimit;
        /// <summary>
        /// This holds the restart button state from before a registration disabled it.
        /// </summary>
        private bool serviceRestartEnabledBeforeRegistration;
        /// <summary>
        /// This matches a single digit or a minus sign. It is used when filtering numeric text
        /// boxes.
        /// </summary>
        Regex numEx = new Regex("[-0-9]");
        /// <summary>
        /// The folder that holds CommandLibrary.xml and the CommandResults subfolder. It is empty
        /// until the constructor sets it. LoadCommandLib, IsCommandToBeATimeout,
        /// CommandButton_Click and GetResultPath all append file names to it after a backslash.
        /// </summary>
        string commandLibPath = string.Empty;
        /// <summary>
        /// This is the time allowed in milliseconds for each service to stop and start again. It
        /// can be overridden by JAMServiceRestartTimeout.
        /// </summary>
        int restartTimeout = 30000;

        /// <summary>
        /// The parameter strings shown in paramComboBx. FillParamcombo rebuilds the list each time
        /// a command is chosen.
        /// </summary>
        private List<object> paramtrList;
        /// <summary>
        /// Holds the anonymous-typed combo item built in LoadCommandLib. Because it is dynamic, its
        /// Name, Parameters, CommandProcessingTimeOutInSeconds and FileName members are looked up
        /// at run time, so renaming them in LoadCommandLib fails only when they are read, not at
        /// build time. Name holds the library DisplayName, not the internal Name.
        /// </summary>
        private dynamic selectedCommand;
        /// <summary>
        /// The chosen item of paramComboBx, or null when the command has no parameters.
        /// CommandButton_Click sends a null or empty value as "[EMPTY]".
        /// </summary>
        private dynamic selectedParam;

        public bool IsRebootRequired { get; set; }
        /// <summary>
        /// CommandButton_Click sets this to true once a command is launched, and whichever timer
        /// handler finishes the run clears it. It is only read and written on the UI thread, inside
        /// dispatcher calls when a timer is involved.
        /// </summary>
        public bool IsDiagnosticExecuted { get; set; }
        /// <summary>
        /// Replacing the object through this setter changes only the field. The bindings made in
        /// the constructor keep the Source object they were given at that time.
        /// </summary>
        public DataContexts DataContextsObj { get { return dataContexts; } set { dataContexts = value; } }
        /// <summary>
        /// The per-run timeout timer. TimertoCheckDiagnosticExecution replaces it with a new
        /// instance on each run and takes its interval from the selected command's timeout in
        /// seconds.
        /// </summary>
        public Timer DiagExecutiontimer { get; set; }

        /// <summary>
        /// Sets up the window in a fixed order: version text, library path, stale-entry cleanup,
        /// restart button, tray icon, timers, first status reads, bindings, encryption, settings,
        /// the upgrade warning and the command list. If a step throws, the later steps do not run.
        /// The error is logged, a message box is shown, and the window stays open in its partly set
        /// up state.
        /// </summary>
        public MainWindow()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:MainWindow():Initialize Component");
                CommunicationManager communicationManager = CommunicationManager.CommunicationManagerInstance;

                InitializeComponent();
                // Fills the installed version text from the registry. Dispatcher.Invoke runs the
                // update at once here, because the constructor is already on the UI thread.
                CheckInstalledNordavoVersion();
                // The base directory and the upper-cased relative path are joined by plain
                // concatenation. Combine with a single argument adds nothing to that.
                commandLibPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory + ConfigurationManager.AppSettings["CommandLibraryPath"].ToUpper());
                bool isSWOnlyType = false;
                // The install type decides whether the shared TrayCommandStatus entry is used at
                // all. It counts as software-only only when the registry value, trimmed and
                // upper-cased, is exactly "1".
                isSWOnlyType = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? true : false;
                if (isSWOnlyType)
                {
                    // Runs before any command can start. An entry left by this same user and
                    // session, by a session that has ended, or by a command past its timeout is
                    // removed first.
                    CleanUpTrayCommandStatusRegistry();
                }

                // Environment.UserName is the account name without its domain, so the operator
                // check below compares only that part.
                string LoggedInUser = Environment.UserName;
                if (LoggedInUser != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::MainWindow:MainWindow():Initialize Component :LoggedIn User -:" + LoggedInUser);
                    // The "operator" account cannot restart services. LoadCommandLib runs later
                    // and sets this button again from the admin check.
                    if (LoggedInUser.ToLower() == "operator")
                    {
                        this.btnServiceRestart.IsEnabled = false;
                        this.btnServiceRestart.Background = new SolidColorBrush(Colors.DarkGray);
                    }
                    else
                    {
                        this.btnServiceRestart.IsEnabled = true;
                        this.btnServiceRestart.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#0096D6"));
                    }
                }
                string gifIconPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string iconGif = gifIconPath + "\\sync_icon.gif";
                // The tray icon is the icon of the running executable's own file, taken from the
                // entry assembly's location.
                notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
                notifyIcon.Visible = true;
                notifyIcon.Text = "IXVEVO Device Connect Management Console Utility";
                // A tray icon click toggles the window between hidden and shown.
                notifyIcon.Click += (s, e) =>
                {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.Show();
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        this.Hide();
                        this.WindowState = WindowState.Minimized;
                    }
                };
                //Dashboard makes application not visible
                this.WindowState = WindowState.Minimized;
                // After Minimized is set, hiding leaves the window invisible at start. The tray
                // click handler then finds Minimized and shows it.
                this.Hide();

                // All four timers exist before any method checks their Enabled property.
                // TimertoCheckDiagnosticExecution and TimerToCheckCommandResult later replace the
                // diagnostic and result timers with new instances for each command run.
                atimer = new System.Timers.Timer();
                postponeTimer = new System.Timers.Timer();
                DiagExecutiontimer = new System.Timers.Timer();
                commandResulttimer = new System.Timers.Timer();

                // Starts the 30-second refresh. Its first tick comes 30 seconds from now, so the
                // calls that follow supply the first values shown.
                TimerToCheckServiceStatus();

                //Update the autoupdate status on the UI binding textbox with fetched status from client registry
                ReadAutoupdateStatus();

                this.DataContext = dataContexts;
                // Both bindings name dataContexts as their Source directly, so they keep working
                // even if DataContext is changed later.
                Binding binding = new Binding();
                binding.Source = dataContexts;
                binding.Path = new System.Windows.PropertyPath("Status");

                Binding jambinding = new Binding();
                jambinding.Source = dataContexts;
                jambinding.Path = new System.Windows.PropertyPath("JAMStatus");

                //Update the registration status on the UI with fetched status from client registry
                CheckRegistrationStatus();
                // Asks the server for JAM registration details through CommunicationManager. An
                // exception here skips the rest of the constructor through its catch block.
                CheckJAMRegistrationDetail();
                CheckJAMVersionState();



                // From here on, the two text blocks follow the Status and JAMStatus properties of
                // dataContexts rather than text set on them directly.
                this.txtRegistrationStatus.SetBinding(TextBlock.TextProperty, binding);
                this.txtJAMRegistrationStatus.SetBinding(TextBlock.TextProperty, jambinding);
                string encryptionKey = string.Empty;
                if (ConfigurationManager.AppSettings["EncodeVal"] != null)
                {
                    encryptionKey = ConfigurationManager.AppSettings["EncodeVal"].ToString();
                    // The configured value is hashed before use as the key. Changing EncodeVal
                    // makes the stored proxy settings unreadable.
                    encryptionKey = Common.Hash(encryptionKey);
                }
                // ApplyproxySettings_Click and LoadProxySettings both use this one instance. It is
                // assigned only here, after the status checks above, so an exception before this
                // point leaves it null.
                encryption = new Encryption(encryptionKey);
                if (ConfigurationManager.AppSettings["appTitle"] != null)
                {
                    // The title is also the caption of most message boxes this window shows.
                    this.Title = ConfigurationManager.AppSettings["appTitle"].ToString();
                }

                if (ConfigurationManager.AppSettings["RegistrationTimerCount"] != null)
                {
                    // Convert.ToInt32 throws on text that is not a number, which ends up in the
                    // constructor's catch block.
                    registrationTimerlimit = Convert.ToInt32(ConfigurationManager.AppSettings["RegistrationTimerCount"].ToString());
                }

                string installationStatus = string.Empty;
                // Read on the constructor's thread, so the background thread below only compares
                // the captured value.
                installationStatus = RegistryClass.RegClassInstance.GetRegistryFieldValue("Installation_Status");

                // IsBackground lets the process exit without waiting for this thread. The thread
                // only decides whether to queue the warning; the dialog itself is shown on the UI
                // thread through the dispatcher.
                new Thread(() =>
                {
                    // The stored status is compared with the name of
                    // Installation_Status.InProgress, so the registry must hold that exact enum
                    // name.
                    if (installationStatus != null && (installationStatus == Installation_Status.InProgress.ToString()))
                    {
                        // The upgrade warning runs on a background thread. It is queued at
                        // Background priority so it does not block the constructor, and its
                        // TopMost owner keeps it in front of other windows.
                        this.Dispatcher.Invoke(() => System.Windows.Forms.MessageBox.Show(new System.Windows.Forms.Form { TopMost = true }, "NordaVo upgrade is in progress, please refrain from using the system until it is complete !", this.Title,
                   System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning), System.Windows.Threading.DispatcherPriority.Background);
                    }
                })
                { IsBackground = true }.Start();
                // Fills the command combo box and sets the proxy apply and restart buttons from
                // administrator rights. Its result is not checked. When CommandLibrary.xml is
                // missing or lists no non-internal commands, the combo stays empty and the buttons
                // keep the state set above.
                LoadCommandLib();

                // Each RestartService call gets this whole timeout, in milliseconds, for its stop
                // and start together.
                if (!string.IsNullOrEmpty(WebConfigurationManager.AppSettings["JAMServiceRestartTimeout"]))
                {
                    // A value that does not parse falls back to the 30000 ms default.
                    if (!Int32.TryParse(WebConfigurationManager.AppSettings["JAMServiceRestartTimeout"], out restartTimeout))
                    {
                        restartTimeout = 30000;
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:MainWindow():Initialize Component");
            }
            catch (Exception Ex)
            {
                // The window stays open after this message. Fields set after the failing step,
                // such as encryption or registrationTimerlimit, keep their defaults.
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                System.Windows.MessageBox.Show("Exception occurred while initializing the IXVEVO Device Connect Management Console Utility Window");
            }
        }

        /// <summary>
        /// Runs on the finalizer thread, at a time chosen by the garbage collector, and only writes
        /// a log line.
        /// </summary>
        ~MainWindow()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:" + "~MainWindow()" + "calling destructor" + "User logged-off");
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Restart requested service
        /// </summary>
        /// <param name="serviceName">Service Name of the service to be restarted</param>
        /// <param name="timeoutMilliseconds">Time out to stop and restart the service</param>
        public void RestartService(string serviceName, int timeoutMilliseconds, TextBlock txtbxName)
        {
            // Stops and starts one service, writes progress into the text block it is given, then
            // refreshes both service labels through CheckServiceStatus. Any failure is logged and
            // rethrown, for example a System.ServiceProcess.TimeoutException from WaitForStatus or
            // an InvalidOperationException for a missing service. The click handlers then show the
            // error message.
            ServiceController service = new ServiceController(serviceName);
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Start::MainWindow:RestartService(string serviceName, int timeoutMilliseconds):" + timeoutMilliseconds);
                // Environment.TickCount counts milliseconds. It is used only to measure how long
                // the stop phase took.
                int millisec1 = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                // A service that is not running is only started. Calling Stop on it would throw.
                if (service.Status.ToString() == "Running")
                {
                    // Stop only sends the request. The wait below blocks until the service reports
                    // Stopped or the timeout ends.
                    service.Stop();
                    txtbxName.Text = "Stopping Service";
                    // The layout is flushed at Background priority so that "Stopping Service" is
                    // drawn before the blocking wait.
                    Application.Current.Dispatcher.Invoke(() => UpdateLayout(), System.Windows.Threading.DispatcherPriority.Background);
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                int millisec2 = Environment.TickCount;
                // The start phase only gets what is left of the total timeout. For example, 30000
                // ms with a 12000 ms stop leaves 18000 ms to wait for Running.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));
                // Start is sent only after the stop has completed, because the wait above either
                // returns on Stopped or throws.
                service.Start();
                txtbxName.Text = "Starting Service";
                Application.Current.Dispatcher.Invoke(() => UpdateLayout(), System.Windows.Threading.DispatcherPriority.Background);
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                // The text box is refreshed from the real service state after the restart,
                // replacing the "Starting Service" text.
                CheckServiceStatus();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::MainWindow:RestartService(string serviceName, int timeoutMilliseconds)");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:RestartService(string serviceName, int timeoutMilliseconds) " + Ex.Message);
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                throw Ex;
            }
        }

        /// <summary>
        /// Changle the color of register button
        /// </summary>
        /// <param name="registered">True- Grey, False= Aqua</param>
        public void SetRegisterButtonColor(bool registered)
        {
            // Only the background changes. Callers set IsEnabled separately, as
            // CheckRegistrationStatus does.
            if (!registered)
            {
                this.RegisterButton.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#0096D6"));
            }
            else
            {
                this.RegisterButton.Background = new SolidColorBrush(Colors.DarkGray);
            }
        }

        /// <summary>
        /// Check the heart beat failure, service installation and result 
        /// to get the current status
        /// </summary>
        /// <returns></returns>
        public string GetServerStatus()
        {
            // Combines three sources: the Registered flag, the heartbeat failure count in the
            // registry, and the live state of the client service. CheckRegistrationStatus and
            // RegisterButton_Click call it to build the status text they show.
            string status = "Offline";
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:GetServerStatus()");
                bool registered = false;
                string heartbeatFailureCount = string.Empty;
                // When not registered, the status stays "Offline" without checking the heartbeat
                // or the service.
                registered = RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered") == "Y" ? true : false;
                if (registered == true)
                {
                    // The failure count is only read here; this method does not change it.
                    heartbeatFailureCount = RegistryClass.RegClassInstance.GetRegistryFieldValue("HeartbeatFailureCount");
                    heartbeatFailureCount = string.IsNullOrEmpty(heartbeatFailureCount.Trim()) ? "0" : heartbeatFailureCount.Trim();
                    // Three or more failed heartbeats mark the server Offline. For example, a
                    // count of 2 still shows Online. An empty count counts as 0.
                    status = int.Parse(heartbeatFailureCount) >= 3 ? "Offline" : "Online";
                    string serviceName = string.Empty;
                    // The same ServiceName setting names the service that CheckServiceStatus
                    // reports and that ServiceRestartButton_Click restarts.
                    if (WebConfigurationManager.AppSettings["ServiceName"] != null)
                    {
                        serviceName = WebConfigurationManager.AppSettings["ServiceName"];
                    }
                    ServiceController service = new ServiceController(serviceName);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CheckServiceStatus()");

                    try
                    {
                        // The service state can only move the status down to Offline. A Running
                        // service keeps whatever the heartbeat gave.
                        switch (service.Status)
                        {
                            case ServiceControllerStatus.Stopped:
                                status = "Offline";
                                break;
                            case ServiceControllerStatus.Paused:
                                status = "Offline";
                                break;
                            case ServiceControllerStatus.StopPending:
                                status = "Offline";
                                break;
                            case ServiceControllerStatus.StartPending:
                                status = "Offline";
                                break;
                            default:
                                break;
                        }
                    }
                    catch (InvalidOperationException InvEx)
                    {
                        NordaVoExceptionAndLogger.HandleException(InvEx, NordaVoExceptionPolicy.Reject);
                        status = "Offline";
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:GetServerStatus()");
                return status;
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                throw;
            }
        }

        /// <summary>
        /// Create new result window from Xml
        /// </summary>
        public void ShowResult()
        {
            // Each call opens a new non-modal ResultWindow for the selected command's result file.
            // Result windows opened earlier stay open.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:ShowResult()");
                ResultWindow result = new ResultWindow(GetResultPath());
                result.Show();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:ShowResult()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:ShowResult():" + ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Overridden method
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
        }


        #region PrivateMethods

        /// <summary>
        /// Decides whether the shared TrayCommandStatus entry is stale, and clears it if so. It
        /// builds the user-plus-session id of every session on the local machine through Cassia. It
        /// then checks the entry's owner field against this session and that list, and for an owner
        /// who is still logged on it asks IsCommandToBeATimeout.
        /// </summary>
        private void CleanUpTrayCommandStatusRegistry()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:CleanUpTrayCommandStatusRegistry()");
                string loginID = string.Empty;
                // Cassia's TerminalServicesManager reports the session this process runs in and,
                // further down, every session on the local server.
                ITerminalServicesManager manager = new TerminalServicesManager();
                string sessionID = manager.CurrentSession.SessionId.ToString();
                string userAcc = manager.CurrentSession.UserAccount.Value.ToString();
                // The login id is the account name with the session number appended, upper-cased.
                // For example, DOMAIN\USER1 in session 2 gives "DOMAIN\USER12". It must match the
                // way CommandButton_Click builds uniqueClientId.
                loginID = userAcc + sessionID;
                loginID = loginID.ToUpper().Trim();
                ArrayList activeSessionIdList = new ArrayList();
                // The server connection must be opened before GetSessions, and the using block
                // closes it afterwards.
                using (var server = manager.GetLocalServer())
                {
                    server.Open();
                    foreach (ITerminalServicesSession session in server.GetSessions())
                    {
                        // Sessions with no user account, such as the services session, are left
                        // out of the active list.
                        if ((NTAccount)session.UserAccount != null)
                        {
                            string userAccount = session.UserAccount.Value;
                            string sessionid = session.SessionId.ToString();
                            string activesessionid = userAccount + sessionid;
                            activesessionid = activesessionid.ToUpper().Trim();
                            // The ids are built the same way as loginID above, so Contains
                            // compares them as equal strings with the owner field.
                            activeSessionIdList.Add(activesessionid);
                        }
                    }
                }


                // The public registry value is trimmed and upper-cased before it is split, so
                // every field compared below is in upper case.
                string trayCommandStatus = RegistryClass.RegClassInstance.GetRegistryPublicFieldValue("TrayCommandStatus").Trim().ToUpper().ToString();
                if (!string.IsNullOrEmpty(trayCommandStatus))
                {
                    string[] arrCommandStatus = trayCommandStatus.Split('|');
                    // Index 2 holds the owning session id, so at least three fields are needed
                    // before it is read. Any shorter value is left untouched.
                    if (arrCommandStatus.Length > 1 && arrCommandStatus.Length > 2 && !string.IsNullOrEmpty(arrCommandStatus[2].ToString()))
                    {
                        var sessionID1 = arrCommandStatus[2].ToString().ToUpper().Trim();
                        // If the entry belongs to this same user and session, this tray instance
                        // has only just started. Nothing in it can still be waiting on the entry,
                        // so it is cleared.
                        if (sessionID1 == loginID)
                        {
                            RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", string.Empty);
                        }
                        else if (!activeSessionIdList.Contains(sessionID1))
                        {
                            RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", string.Empty);
                        }
                        else if (arrCommandStatus.Length > 3)
                        {
                            string commandName = arrCommandStatus[3].ToString().ToUpper().Trim();
                            // Index 1 is the start time in en-US form and index 3 the command
                            // name, both written by UpdateTrayCommandStatusRegistry.
                            string processStartTime = arrCommandStatus[1].ToString().Trim();
                            if (IsCommandToBeATimeout(commandName, processStartTime))
                            {
                                RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", string.Empty);
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CleanUpTrayCommandStatusRegistry()");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                System.Windows.MessageBox.Show("Exception occurred while initializing the IXVEVO Device Connect Management Console Utility window");
            }
        }
        //<summary>
        // Read the auto update config from the XML for display
        //</summary>
        private void ReadAutoupdateStatus()
        {
            // Builds the auto-update text from ServerConfig.xml. IsAutoUpdateRequired set to "N"
            // gives "Off"; any other value gives "On". "On" is followed either by a weekly day
            // list with one time, when IsChangeWindowOn is "N", or otherwise by a start and end
            // window.
            try
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:readAutoupdateStatus()");
                    // Upper-casing the relative folder does not change which folder is found,
                    // because Windows file names are case-insensitive.
                    string FilePath = ConfigurationManager.AppSettings["ConfigFilePath"].ToUpper();
                    string currentdirectory = AppDomain.CurrentDomain.BaseDirectory + FilePath;
                    // The lock serialises reads of ServerConfig.xml between the constructor and
                    // the timer thread.
                    Monitor.Enter(syncRootLockInstance);
                    // When the folder is missing, nothing is read and the text box keeps whatever
                    // it showed before.
                    if (Directory.Exists(currentdirectory))
                    {
                        currentdirectory = currentdirectory + "\\ServerConfig.xml";

                        string autoupdatestatus = string.Empty;
                        string schedule = string.Empty;
                        string startSchedule = string.Empty;
                        string endSchedule = string.Empty;
                        string startDate = string.Empty;
                        string endDate = string.Empty;
                        string startTime = string.Empty;
                        string endTime = string.Empty;

                        bool isElementPresent = false;
                        // Load throws if ServerConfig.xml is missing or malformed. The exception
                        // is logged and rethrown to the constructor or the timer handler.
                        XDocument doc = XDocument.Load(currentdirectory);
                        if (doc != null)
                        {
                            // Only the first IsAutoUpdateRequired element counts.
                            var root = doc.Descendants("IsAutoUpdateRequired").Select(item => item).FirstOrDefault();
                            if (root.Value != null)
                            {
                                if (root.Value == "N")
                                {
                                    autoupdatestatus = "Off";
                                }
                                else
                                {
                                    autoupdatestatus = "On";
                                    // With auto-update on but no IsChangeWindowOn element, only
                                    // "On" is shown and the missing element is logged.
                                    isElementPresent = doc.Descendants("IsChangeWindowOn").Any();
                                    if (isElementPresent)
                                    {
                                        var windowOn = doc.Descendants("IsChangeWindowOn").Select(item => item).FirstOrDefault();
                                        if (windowOn.Value != null)
                                        {
                                            if (windowOn.Value == "N")
                                            {
                                                // The query is lazy, so Count and the loop below
                                                // each walk the Day elements again. Every Day
                                                // element needs Id, DayName and Time attributes, or
                                                // reading Value throws.
                                                var days = doc.Descendants("Day").Select(dayElement => new
                                                {
                                                    iD = dayElement.Attribute("Id").Value,
                                                    dayName = dayElement.Attribute("DayName").Value,
                                                    time = dayElement.Attribute("Time").Value
                                                });

                                                if (days.Count() > 0)
                                                {
                                                    var DaysOfUpdate = new List<string>();
                                                    foreach (var day in days)
                                                    {
                                                        DaysOfUpdate.Add(day.dayName);
                                                        // Only the last Day's time is kept, so the listed
                                                        // days are shown with one shared time.
                                                        startTime = day.time;
                                                    }

                                                    // For example, Day elements for Monday and Friday
                                                    // give "Monday, Friday", and the time is added
                                                    // below.
                                                    schedule = String.Join(", ", DaysOfUpdate);
                                                }


                                                // "HH:mm" is turned into "HHmm" and shown in 12-hour
                                                // form. For example, "14:30" becomes "1430" and then
                                                // "02:30 PM".
                                                if (!string.IsNullOrEmpty(startTime))
                                                {
                                                    startTime = Regex.Replace(startTime, ":", string.Empty);

                                                    // ParseExact with "HHmm" needs exactly four digits
                                                    // once the colon is removed. A time such as "9:05"
                                                    // becomes "905" and throws, so times must be stored
                                                    // with two-digit hours.
                                                    DateTime time = DateTime.ParseExact(startTime, "HHmm", CultureInfo.CurrentCulture);
                                                    // No culture is passed to ToString, so the AM or PM
                                                    // text comes from the current culture.
                                                    string convertedtime = time.ToString("hh:mm tt");
                                                    schedule = schedule + " " + convertedtime;
                                                }

                                            }
                                            else
                                            {

                                                // Each StartSchedule and EndSchedule element needs
                                                // Date, Month, Year and Time attributes. Reading a
                                                // missing one throws.
                                                var startschedule = doc.Descendants("StartSchedule").Select(days => new
                                                {
                                                    date = days.Attribute("Date").Value,
                                                    month = days.Attribute("Month").Value,
                                                    year = days.Attribute("Year").Value,
                                                    time = days.Attribute("Time").Value
                                                });
                                                if (startschedule.Count() > 0)
                                                {
                                                    foreach (var day in startschedule)
                                                    {
                                                        // Dates are built in Month/Date/Year order from the
                                                        // attributes. If there are several elements, the
                                                        // last one wins.
                                                        startDate = day.month + "/" + day.date + "/" + day.year;
                                                        startTime = day.time;
                                                    }
                                                }
                                                if (!string.IsNullOrEmpty(startTime))
                                                {
                                                    startTime = Regex.Replace(startTime, ":", string.Empty);

                                                    DateTime starttime = DateTime.ParseExact(startTime, "HHmm", CultureInfo.CurrentCulture);
                                                    string convertedstarttime = starttime.ToString("hh:mm tt");

                                                    // The start side is the month/date/year text
                                                    // followed by the 12-hour time. A missing time
                                                    // leaves the whole start side empty, even when a
                                                    // date was read.
                                                    startSchedule = startDate + " " + convertedstarttime;
                                                }


                                                var endschedule = doc.Descendants("EndSchedule").Select(days => new
                                                {
                                                    date = days.Attribute("Date").Value,
                                                    month = days.Attribute("Month").Value,
                                                    year = days.Attribute("Year").Value,
                                                    time = days.Attribute("Time").Value
                                                });
                                                if (endschedule.Count() > 0)
                                                {
                                                    foreach (var day in endschedule)
                                                    {
                                                        endDate = day.month + "/" + day.date + "/" + day.year;
                                                        endTime = day.time;
                                                    }
                                                }
                                                if (!string.IsNullOrEmpty(endTime))
                                                {
                                                    endTime = Regex.Replace(endTime, ":", string.Empty);

                                                    DateTime endtime = DateTime.ParseExact(endTime, "HHmm", CultureInfo.CurrentCulture);
                                                    string convertedendtime = endtime.ToString("hh:mm tt");

                                                    // In the same way, a missing end time leaves the end
                                                    // side empty, even when an end date was read.
                                                    endSchedule = endDate + " " + convertedendtime;
                                                }

                                                // A change window is shown as "start - end". Either
                                                // side may be empty if its time is missing.
                                                schedule = startSchedule + " - " + endSchedule;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Error::MainWindow:readAutoupdateStatus()" + "Root element IsChangeWindowOn is missing");
                                    }
                                }
                            }
                        }

                        // This can run on the timer thread, so the text box is set through the
                        // dispatcher.
                        this.Dispatcher.Invoke(() =>
                        {
                            // For example, "On" with the schedule "Monday, Friday 02:30 PM" shows
                            // as "On; Monday, Friday 02:30 PM". With no schedule, only "On" or
                            // "Off" is shown.
                            if (!string.IsNullOrEmpty(schedule))

                                txtAutoupdateStatus.Text = autoupdatestatus + "; " + schedule;

                            else
                                txtAutoupdateStatus.Text = autoupdatestatus;
                        });
                    }
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:readAutoupdateStatus()");
                }
                catch (Exception Ex)
                {
                    NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                    throw;
                }
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Refreshes the installed version and then only the data behind the tab just selected. It
        /// runs on the UI thread, so the window waits for the service and server queries it
        /// triggers to return.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)");
                TabControl tabctrl = sender as TabControl;
                var tabItem = tabctrl.SelectedItem;
                CheckInstalledNordavoVersion();
                // Registration, Status and ProxySetting are tab items of this window. Any other
                // tab only refreshes the version.
                if (Registration.IsSelected == true)
                {
                    CheckServiceStatus();
                    CheckRegistrationStatus();
                    CheckJAMRegistrationDetail();
                }
                else if (Status.IsSelected == true)
                {
                    CheckServiceStatus();
                    CheckRegistrationStatus();
                    CheckJAMVersionState();
                }
                else if (ProxySetting.IsSelected == true)
                {
                    // The proxy form is reloaded from the registry each time its tab is opened, so
                    // unsaved edits are replaced by the stored values.
                    LoadProxySettings();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)");

            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Reject);
            }

        }

        /// <summary>
        /// Called once from the constructor. The check below only matters if this is called again
        /// while the timer is running.
        /// </summary>
        private void TimerToCheckServiceStatus()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:TimerToCheckServiceStatus()");
                // The handler is removed before it is added again when the timer is already
                // running. This avoids a double status refresh on each tick.
                if (atimer.Enabled == true)
                {
                    atimer.Elapsed -= OnTimedEvent;
                    atimer.Stop();
                    atimer.Enabled = false;
                    atimer.Close();
                }
                atimer.Elapsed += OnTimedEvent;
                // The status, auto-update and registration views refresh every 30 seconds.
                atimer.Interval = 30000;
                atimer.Enabled = true;
                atimer.Start();
                // KeepAlive keeps the timer reachable from this point.
                System.GC.KeepAlive(atimer);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:TimerToCheckServiceStatus()");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:TimerToCheckServiceStatus():" + Ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs every 30 seconds on a thread-pool thread. The four refresh calls run in this order
        /// and marshal their own UI work. If one throws, the rest of this tick is skipped and the
        /// error is logged, but the timer keeps running.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                CheckServiceStatus();
                CheckJAMVersionState();
                ReadAutoupdateStatus();
                CheckRegistrationStatus();
                this.Dispatcher.Invoke(() =>
                {
                    // All three conditions mark a registration that is still in progress.
                    // "Applying.." must match the text set in RegisterButton_Click exactly.
                    if (btnServiceRestart.IsEnabled == false && ProxySetting.IsEnabled == false && RegisterButton.Content.ToString().Trim() == "Applying..")
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "MainWindow::OnTimedEvent(object source, ElapsedEventArgs e):" + registrationTimerCounter.ToString());
                        // The counter counts 30-second ticks while "Applying.." is shown. With a
                        // limit of 10, the controls come back after 11 ticks, about 5.5 minutes.
                        // If the setting is absent the limit is 0, so they come back on the first
                        // tick.
                        if (registrationTimerCounter >= registrationTimerlimit)
                        {
                            // The counter is reset so that the next registration starts from zero.
                            // SetClientRegistrationStatus restores the "Apply" text and the two
                            // text boxes. The Register button itself is enabled again by
                            // CheckRegistrationStatus on a later tick, once its text is no longer
                            // "Applying.." and the registry still shows no registration and no
                            // key.
                            registrationTimerCounter = 0;
                            ProxySetting.IsEnabled = true;
                            Command.IsEnabled = true;
                            Status.IsEnabled = true;
                            // The restart button goes back to the state saved by
                            // RegisterButton_Click, so a user for whom it was disabled does not
                            // gain it here.
                            btnServiceRestart.IsEnabled = serviceRestartEnabledBeforeRegistration;
                            SetClientRegistrationStatus("Apply", true);
                        }
                        else
                        {
                            registrationTimerCounter = registrationTimerCounter + 1;
                        }
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "MainWindow::OnTimedEvent(object source, ElapsedEventArgs e): buttons enabled" + registrationTimerCounter.ToString());
                    }
                });

            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow::OnTimedEvent(object source, ElapsedEventArgs e) : " + Ex.Message);
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
            }
        }

        /// <summary>
        /// Arms the per-run timeout. The timer fires once the selected command's
        /// CommandProcessingTimeOutInSeconds has passed. OnDiagCheckTimedEvent then ends the run,
        /// unless the result poll has already done so.
        /// </summary>
        private void TimertoCheckDiagnosticExecution()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:TimertoCheckDiagnosticExecution():");
                if (DiagExecutiontimer.Enabled == true)
                {
                    // The handler is detached while the timer is running, so re-arming it does not
                    // attach the handler twice.
                    DiagExecutiontimer.Elapsed -= OnDiagCheckTimedEvent;
                    DiagExecutiontimer.Stop();
                    DiagExecutiontimer.Enabled = false;
                    DiagExecutiontimer.Close();
                }
                // A new timer is created on every run. The old one is closed only if it was still
                // enabled.
                DiagExecutiontimer = new System.Timers.Timer();
                // AutoReset keeps its default of true, so the timer would fire again every
                // interval. OnDiagCheckTimedEvent stops it the first time it fires.
                DiagExecutiontimer.Elapsed += OnDiagCheckTimedEvent;
                // With no command selected, the new timer is never started and no timeout applies.
                if (selectedCommand != null)
                {
                    // The timeout is a string attribute from CommandLibrary.xml. A value that is
                    // not a whole number makes Convert.ToInt32 throw. That exception reaches
                    // CommandButton_Click's catch after the process has already started.
                    int timeout = Convert.ToInt32(selectedCommand.CommandProcessingTimeOutInSeconds);
                    // The library value is in seconds and the timer needs milliseconds. For
                    // example, 120 becomes 120000 ms.
                    DiagExecutiontimer.Interval = timeout * 1000;
                    DiagExecutiontimer.Enabled = true;
                    DiagExecutiontimer.Start();
                    System.GC.KeepAlive(DiagExecutiontimer);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:TimertoCheckDiagnosticExecution():");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:TimertoCheckDiagnosticExecution():" + Ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Fires when the command's timeout has passed. It stops both timers on the timer thread.
        /// Then, on the UI thread, it resets the execute controls, clears a still-running
        /// TrayCommandStatus entry on software-only installs, and tells the user the command timed
        /// out.
        /// </summary>
        private void OnDiagCheckTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin:MainWindow::OnDiagCheckTimedEvent(object source, ElapsedEventArgs e):");
                // A timeout stops both the timeout timer and the result poll, so neither fires
                // again for this run.
                if (DiagExecutiontimer.Enabled == true)
                {
                    DiagExecutiontimer.Elapsed -= OnDiagCheckTimedEvent;
                    DiagExecutiontimer.Stop();
                    DiagExecutiontimer.Enabled = false;
                    DiagExecutiontimer.Close();
                }
                if (commandResulttimer.Enabled == true)
                {
                    commandResulttimer.Elapsed -= OnCommandResultTimedEvent;
                    commandResulttimer.Stop();
                    commandResulttimer.Enabled = false;
                    commandResulttimer.Close();
                }


                this.Dispatcher.Invoke(() =>
                {
                    // When the result poll has already finished the run, the flag is false and
                    // this firing does nothing more.
                    if (IsDiagnosticExecuted == true)
                    {
                        IsDiagnosticExecuted = false;
                        this.pnldiagnostics.IsEnabled = true;
                        this.btnCommandExecute.Content = "Execute";
                        this.circularBar.Visibility = Visibility.Hidden;
                        bool isSWOnlyType = false;
                        // The install type is read again here rather than kept from the start of
                        // the run.
                        isSWOnlyType = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? true : false;
                        string traycommandStatus = RegistryClass.RegClassInstance.GetRegistryPublicFieldValue("TrayCommandStatus").Trim().ToUpper().ToString();
                        if (isSWOnlyType == true)
                        {
                            if (!string.IsNullOrEmpty(traycommandStatus))
                            {
                                string[] arrCommandStatus = traycommandStatus.Split('|');
                                // The entry is cleared only if it still shows "1" (running). A "0"
                                // already written by the executor is kept.
                                if (arrCommandStatus.Length > 1 && arrCommandStatus[0].Trim() == "1")
                                {
                                    RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", string.Empty);
                                }
                            }
                        }
                        // The message box is modal and owned by the application's main window.
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Command Process Timed out.", this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
                    }
                });
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End:MainWindow::OnDiagCheckTimedEvent(object source, ElapsedEventArgs e):");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow::OnDiagCheckTimedEvent(object source, ElapsedEventArgs e) : " + Ex.Message);
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
            }
        }

        /// <summary>
        /// Arms the poll that watches TrayCommandStatus for the finished flag. It is only called on
        /// software-only installs, right after the timeout timer is armed.
        /// </summary>
        private void TimerToCheckCommandResult()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:TimerToCheckCommandResult()");

                if (commandResulttimer.Enabled == true)
                {
                    commandResulttimer.Elapsed -= OnCommandResultTimedEvent;
                    commandResulttimer.Stop();
                    commandResulttimer.Enabled = false;
                    commandResulttimer.Close();
                }
                commandResulttimer = new System.Timers.Timer();
                commandResulttimer.Elapsed += OnCommandResultTimedEvent;
                // The CommandResultTimer setting is the poll interval, in milliseconds.
                if (ConfigurationManager.AppSettings["CommandResultTimer"].ToString() != null)
                {
                    // For example, a setting of 5000 checks the registry every five seconds until
                    // the run ends. A value that is not a number makes Convert.ToInt32 throw, and
                    // the exception is rethrown to CommandButton_Click.
                    int commandResulttimeinterval = Convert.ToInt32(ConfigurationManager.AppSettings["CommandResultTimer"].ToString());
                    commandResulttimer.Interval = commandResulttimeinterval;
                    commandResulttimer.Enabled = true;
                    commandResulttimer.Start();
                    System.GC.KeepAlive(commandResulttimer);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:TimerToCheckCommandResult()");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:TimerToCheckCommandResult():" + Ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Each tick reads the shared entry on the UI thread. When its flag is "0" the run is
        /// finished: the execute controls are reset, both timers are stopped and closed, and the
        /// result window opens.
        /// </summary>
        private void OnCommandResultTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // Timer callbacks run on a pool thread, so all UI and flag access goes through the
                // dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    // After a timeout or a finished run the flag is false, so a tick that was
                    // already queued does nothing.
                    if (IsDiagnosticExecuted == true)
                    {
                        string traycommandStatus = RegistryClass.RegClassInstance.GetRegistryPublicFieldValue("TrayCommandStatus").Trim().ToUpper().ToString();
                        // An empty entry, such as one cleared by CleanUpTrayCommandStatusRegistry,
                        // is skipped. Polling then goes on until the timeout timer ends the run.
                        if (traycommandStatus != string.Empty)
                        {
                            string[] arrCommandStatus = traycommandStatus.Split('|');
                            // A flag of "0" means the executor has finished. Both timers are
                            // stopped before the result is shown, so the handler cannot fire a
                            // second time.
                            if (arrCommandStatus.Length > 1 && arrCommandStatus[0].Trim() == "0")
                            {
                                IsDiagnosticExecuted = false;
                                this.pnldiagnostics.IsEnabled = true;
                                this.btnCommandExecute.Content = "Execute";
                                this.circularBar.Visibility = Visibility.Hidden;
                                DiagExecutiontimer.Elapsed -= OnDiagCheckTimedEvent;
                                DiagExecutiontimer.Stop();
                                DiagExecutiontimer.Enabled = false;
                                DiagExecutiontimer.Close();
                                commandResulttimer.Elapsed -= OnCommandResultTimedEvent;
                                commandResulttimer.Stop();
                                commandResulttimer.Enabled = false;
                                commandResulttimer.Close();
                                // ShowResult runs inside this dispatcher call, so the result
                                // window opens on the UI thread.
                                ShowResult();
                            }
                        }

                    }
                });
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow::OnCommandResultTimedEvent(object source, ElapsedEventArgs e) : " + Ex.Message);
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
            }
        }

        /// <summary>
        /// Reads the client service and the JAM service separately, so a missing one does not hide
        /// the state of the other. It is called from the constructor, tab changes, RestartService
        /// and every 30-second tick. It also refreshes the version text and the installation popup.
        /// </summary>
        private void CheckServiceStatus()
        {

            /*Services that needs to be monitored : 
            AUC Server service and JAM service*/
            {
                string status = string.Empty;
                string jstatus = string.Empty;
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:CheckServiceStatus()");
                    CheckInstalledNordavoVersion();
                    string serviceName = string.Empty;
                    string jserviceName = string.Empty;
                    if (WebConfigurationManager.AppSettings["ServiceName"] != null)
                    {
                        serviceName = WebConfigurationManager.AppSettings["ServiceName"];
                    }
                    if (WebConfigurationManager.AppSettings["JAMServiceName"] != null)
                    {
                        jserviceName = WebConfigurationManager.AppSettings["JAMServiceName"];
                    }
                    // Reading Status in the try blocks below is where a missing service shows up,
                    // as an InvalidOperationException.
                    ServiceController service = new ServiceController(serviceName);
                    ServiceController jservice = new ServiceController(jserviceName);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CheckServiceStatus()");

                    try
                    {
                        switch (service.Status)
                        {
                            case ServiceControllerStatus.Running:
                                status = "Running";
                                break;
                            case ServiceControllerStatus.Stopped:
                                status = "Stopped";
                                break;
                            case ServiceControllerStatus.Paused:
                                status = "Paused";
                                break;
                            case ServiceControllerStatus.StopPending:
                                status = "Stopping";
                                break;
                            case ServiceControllerStatus.StartPending:
                                status = "Starting";
                                break;
                            default:
                                status = "Status Changing";
                                break;
                        }
                    }
                    catch (InvalidOperationException InvEx)
                    {
                        NordaVoExceptionAndLogger.HandleException(InvEx, NordaVoExceptionPolicy.Reject);
                        // "Client service not found" is compared word for word in
                        // ServiceRestartButton_Click, which skips the restart when it sees this
                        // text.
                        status = "Client service not found";
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    try
                    {
                        switch (jservice.Status)
                        {
                            case ServiceControllerStatus.Running:
                                jstatus = "Running";
                                break;
                            case ServiceControllerStatus.Stopped:
                                jstatus = "Stopped";
                                break;
                            case ServiceControllerStatus.Paused:
                                jstatus = "Paused";
                                break;
                            case ServiceControllerStatus.StopPending:
                                jstatus = "Stopping";
                                break;
                            case ServiceControllerStatus.StartPending:
                                jstatus = "Starting";
                                break;
                            default:
                                jstatus = "Status Changing";
                                break;
                        }
                    }
                    catch (InvalidOperationException InvEx)
                    {
                        NordaVoExceptionAndLogger.HandleException(InvEx, NordaVoExceptionPolicy.Reject);
                        // "JAM service not found" is compared word for word in the same way in
                        // JAMServiceRestartButton_Click.
                        jstatus = "JAM service not found";
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    // The labels set here are read back by RegisterButton_Click, which needs both
                    // to say "Running", and by the restart handlers. CheckInstallationStatus runs
                    // in the same dispatcher call, so it also runs on the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        TxtServiceStatus.Text = status;
                        TxtJAMServiceStatus.Text = jstatus;
                        CheckInstallationStatus();

                    });
                }
                catch (Exception Ex)
                {
                    NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                    throw;
                }
            }
        }

        /// <summary>
        /// Check for Installation status, if in progress then show the pop-up notification.
        /// </summary>
        private void CheckInstallationStatus()
        {
            // Keeps the "Setup is In-Progress" balloon in step with the Installation_Status
            // registry value. Errors are logged and not passed on, so a popup problem does not
            // stop the status refresh that called it.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:CheckInstallationStatus()");
                string installationStatus = RegistryClass.RegClassInstance.GetRegistryFieldValue("Installation_Status");
                // The value must equal the InProgress enum name exactly. Any other value goes to
                // the close branch.
                if (installationStatus == Installation_Status.InProgress.ToString())
                {

                    // The in-progress balloon is shown when none exists yet and the user has not
                    // dismissed it. It is also shown again when this same balloon is closed but
                    // was not closed by the user.
                    if ((PopupUtil.PopupUtilInstance.GetBalloonObject == null && PopupUtil.PopupUtilInstance.IsUserClosed == false) ||
                       ((PopupUtil.PopupUtilInstance.IsPopupOpen == false) && (PopupUtil.PopupUtilInstance.GetBalloonObject != null) && (PopupUtil.PopupUtilInstance.GetBalloonObject.GetMessage == "Setup is In-Progress") && (PopupUtil.PopupUtilInstance.IsUserClosed == false)))
                    {
                        PopupUtil.PopupUtilInstance.ShowNotification("Setup is In-Progress", NotificationType.Information, true, false, true);
                    }
                }
                else if ((PopupUtil.PopupUtilInstance.IsPopupOpen == true) && (PopupUtil.PopupUtilInstance.GetBalloonObject != null) && (PopupUtil.PopupUtilInstance.GetBalloonObject.GetMessage == "Setup is In-Progress"))
                {
                    PopupUtil.PopupUtilInstance.CloseNotification();
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CheckInstallationStatus()");

            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
            }
        }

        private void CheckInstalledNordavoVersion()
        {
            try
            {
                // Called from the constructor, from tab changes and from each CheckServiceStatus,
                // so the version shown follows registry changes within one refresh. An empty
                // registry value leaves the previous text in place.
                this.Dispatcher.Invoke(() =>
                {
                    if ((RegistryClass.RegClassInstance.GetRegistryFieldValue("NordaVoVersion").ToString()) != string.Empty)
                        this.txtinstalledNordaVoVersion.Text = RegistryClass.RegClassInstance.GetRegistryFieldValue("NordaVoVersion").ToString();

                });
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Reject);
                throw;
            }
        }

        /// <summary>
        /// Checks the proxy form, saves it to the registry as encrypted XML, tells the JAM server
        /// when JAM is registered, and then restarts the services. A failed check shows a message
        /// and returns before anything is saved.
        /// </summary>
        private void ApplyproxySettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::MainWindow:ApplyproxySettings_Click(object sender, RoutedEventArgs e)");
                string useDefault = string.Empty;
                string address = string.Empty;
                string port = string.Empty;
                string useCredential = string.Empty;
                string userName = string.Empty;
                string password = string.Empty;


                // "Y" means the default proxy setting, chosen by the radio buttons.
                useDefault = (bool)rdbDefaultSetting.IsChecked ? "Y" : "N";
                // Address and port are required only for a user-defined proxy.
                if ((bool)RdbUserDefinedSetting.IsChecked)
                {
                    if (string.IsNullOrEmpty(this.txtUserdefinedProxyAddress.Text) || string.IsNullOrWhiteSpace(txtUserdefinedProxyAddress.Text))
                    {
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Please enter Address information", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                        return;
                    }
                    else if (string.IsNullOrEmpty(this.txtUserdefinedProxyPort.Text) || string.IsNullOrWhiteSpace(txtUserdefinedProxyPort.Text))
                    {
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Please enter the Port Number", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                        return;
                    }
                }

                // Address and port are stored only for a user-defined proxy. Otherwise they are
                // written as empty.
                address = (bool)RdbUserDefinedSetting.IsChecked ? this.txtUserdefinedProxyAddress.Text.Trim() : string.Empty;
                port = (bool)RdbUserDefinedSetting.IsChecked ? this.txtUserdefinedProxyPort.Text.Trim() : string.Empty;
                useCredential = (bool)ChckbxProxyCredential.IsChecked ? "Y" : "N";

                // User name and password are required only when the credential box is ticked. The
                // user name is trimmed before the check; the password is not.
                if (useCredential == "Y")
                {
                    if (string.IsNullOrEmpty(this.txtUserName.Text.Trim()) || string.IsNullOrWhiteSpace(txtUserName.Text.Trim()))
                    {
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Please enter User Name", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                        return;
                    }
                    else if (string.IsNullOrEmpty(this.txtPassword.Password) || string.IsNullOrWhiteSpace(txtPassword.Password))
                    {
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Please enter Password", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                        return;
                    }
                }

                userName = (bool)ChckbxProxyCredential.IsChecked ? this.txtUserName.Text.Trim() : string.Empty;
                // The password is kept exactly as typed, including any leading or trailing spaces,
                // while the user name is trimmed.
                password = (bool)ChckbxProxyCredential.IsChecked ? this.txtPassword.Password : string.Empty;

                if (!string.IsNullOrEmpty(password))
                {
                    // The password is encrypted on its own. The whole XML is then encrypted again,
                    // so reading back needs two Unprotect steps.
                    password = encryption.Protect(password);
                }

                XDocument doc = new XDocument();
                doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                // The element names PROXY, USEDEFAULT, ADDRESS, PORT, USECRED, USER and PWD are
                // the ones LoadProxySettings looks up, so the two methods must change together.
                XElement firstchild = new XElement("PROXY");
                firstchild.Add(
                    new XElement("USEDEFAULT", useDefault),
                    new XElement("ADDRESS", address),
                    new XElement("PORT", port),
                    new XElement("USECRED", useCredential),
                    new XElement("USER", userName),
                    new XElement("PWD", password)
                    );
                doc.Add(firstchild);
                string proxy = string.Empty;
                // XDocument.ToString leaves out the XML declaration and puts each element on its
                // own indented line.
                proxy = doc.ToString();
                // All proxy settings are kept in the registry value "Proxy" as one encrypted XML
                // block.
                proxy = encryption.Protect(proxy);
                // The block is stored with EditFieldValue, not the public-field variant used for
                // TrayCommandStatus, and LoadProxySettings reads it back with
                // GetRegistryFieldValue.
                RegistryClass.RegClassInstance.EditFieldValue("Proxy", proxy);

                // Success is reported before the JAM update and the restart. If the JAM update
                // then throws, the catch below shows the error message as well.
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Proxy settings updated successfully.", this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);

                // The JAM server is told about the new proxy only when JAM is registered.
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered").Trim().ToUpper() == "Y")
                {
                    CommunicationManager.CommunicationManagerInstance.UpdateJAMProxyDetailsToServer();
                }
                // The services are restarted so that they pick up the new proxy settings.
                ServiceRestartButton_Click(sender, e);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::MainWindow:ApplyproxySettings_Click(object sender, RoutedEventArgs e)");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:ApplyproxySettings_Click(object sender, RoutedEventArgs e): " + ex.Message);
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error occurred while applying proxy settings. Please try again.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Reject);

            }
        }

        /// <summary>
        /// Shows the client's registration state. Registered with a key locks the form, shows the
        /// instance ID and disables Register. Unregistered with no key opens the form again, unless
        /// a registration is being applied. Its UI work goes through the dispatcher because the
        /// 30-second tick also calls it.
        /// </summary>
        private void CheckRegistrationStatus()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:CheckRegistrationStatus()");
                this.Dispatcher.Invoke(() =>
                {
                    // Both the "Y" flag and a stored key are needed to show the registered state.
                    // A mixed state leaves the form as it is.
                    if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim().ToUpper() == "Y" && RegistryClass.RegClassInstance.GetRegistryFieldValue("RegistrationKey") != string.Empty)
                    {
                        this.txtCustomerID.IsEnabled = false;
                        this.txtRegistrationkey.IsEnabled = false;
                        // The Status property is bound to txtRegistrationStatus, so setting it
                        // updates that text.
                        dataContexts.Status = "Registered; Status : " + GetServerStatus();
                        // Key, customer ID and instance ID are copied from the registry on every
                        // refresh, replacing anything typed in those boxes.
                        this.txtRegistrationkey.Text = RegistryClass.RegClassInstance.GetRegistryFieldValue("RegistrationKey").ToString();
                        this.txtCustomerID.Text = RegistryClass.RegClassInstance.GetRegistryFieldValue("CustomerID").ToString();
                        RegisterButton.Content = "Apply";
                        txtInstanceID.Visibility = Visibility.Visible;
                        lblInstanceID.Visibility = Visibility.Visible;
                        this.txtInstanceID.Text = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstanceID").ToString();
                        // Once registered, Register is disabled and shown grey, and the customer
                        // ID and key come from the registry rather than the form.
                        RegisterButton.IsEnabled = false;
                        SetRegisterButtonColor(true);
                    }
                    else if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim().ToUpper() != "Y" && RegistryClass.RegClassInstance.GetRegistryFieldValue("RegistrationKey") == string.Empty)
                    {
                        // The form is not reset while a registration is being applied. The
                        // 30-second tick would otherwise cancel the "Applying.." state.
                        if (RegisterButton.Content.ToString() != "Applying..")
                        {
                            pnlRegistration.IsEnabled = true;
                            this.txtCustomerID.IsEnabled = true;
                            this.txtRegistrationkey.IsEnabled = true;
                            dataContexts.Status = "Not Registered; Status : " + GetServerStatus();
                            RegisterButton.Content = "Apply";
                            RegisterButton.IsEnabled = true;
                            SetRegisterButtonColor(false);
                        }
                        // The instance ID is hidden whenever there is no registration and no
                        // stored key, even while "Applying.." is shown.
                        txtInstanceID.Visibility = Visibility.Hidden;
                        lblInstanceID.Visibility = Visibility.Hidden;
                    }
                });
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CheckRegistrationStatus()");
            }
            catch (Exception Ex)
            {
                // Errors, including those from GetServerStatus, go to the caller. In the timer
                // handler they are logged and that tick ends.
                throw Ex;
            }
        }

        /// <summary>
        /// Restarts the executer service, if one is configured, and then the client service, one
        /// after the other on the UI thread. ApplyproxySettings_Click also calls this after saving
        /// the proxy, passing on its own sender and event arguments.
        /// </summary>
        private void ServiceRestartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:ServiceRestartButton_Click(object sender, RoutedEventArgs e)");
                // Restarting is skipped when the last status check found no client service.
                if (TxtServiceStatus.Text != "Client service not found")
                {
                    // A missing or empty ExecuterServiceName skips that service, and only the
                    // client service is restarted.
                    if (!string.IsNullOrEmpty(WebConfigurationManager.AppSettings["ExecuterServiceName"]))
                    {
                        // The executer service is restarted first, then the client service, each
                        // with the full timeout.
                        RestartService(WebConfigurationManager.AppSettings["ExecuterServiceName"], restartTimeout, TxtServiceStatus);
                    }
                    if (!string.IsNullOrEmpty(WebConfigurationManager.AppSettings["ServiceName"]))
                    {
                        RestartService(WebConfigurationManager.AppSettings["ServiceName"], restartTimeout, TxtServiceStatus);
                    }

                }
                else
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Client Service not found.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:ServiceRestartButton_Click(object sender, RoutedEventArgs e)");
            }
            catch (Exception Ex)
            {
                // A failure in the first restart skips the second. The message shown does not say
                // which service failed.
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error while restarting the service.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
            }
        }

        /// <summary>
        /// Restarts only the JAM service, with the same timeout and the same blocking
        /// RestartService as the client restart.
        /// </summary>
        private void JAMServiceRestartButton_Click(object sender, EventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:JAMServiceRestartButton_Click(object sender, RoutedEventArgs e)");
                if (TxtJAMServiceStatus.Text != "JAM service not found")
                {
                    if (!string.IsNullOrEmpty(WebConfigurationManager.AppSettings["JAMServiceName"]))
                    {
                        RestartService(WebConfigurationManager.AppSettings["JAMServiceName"], restartTimeout, TxtJAMServiceStatus);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "JAMC service not found.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:JAMServiceRestartButton_Click(object sender, RoutedEventArgs e)");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error while restarting the service.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
            }
        }

        /// <summary>
        /// Checks the customer ID, the registration key and both service labels, in that order. It
        /// then sends the registration to the server and puts the form into the "Applying.." state.
        /// The controls it disables come back from OnTimedEvent after RegistrationTimerCount ticks
        /// while the button still reads "Applying..", or at once if the call throws.
        /// </summary>
        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Collecting the values of the register form to send it to the server 
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:RegisterButton_Click(object sender, RoutedEventArgs e)");
                string customerId = this.txtCustomerID.Text.Trim();
                string registrationkey = this.txtRegistrationkey.Text.Trim();
                // The JAM key and notes go to the server in the same call as the client
                // registration.
                string jamregkey = this.txtJAMRegistrationkey.Text.Trim();
                string country = string.Empty;
                string street = string.Empty;
                string city = string.Empty;
                string postalCode = string.Empty;
                string notes = this.txtJAMNotes.Text.Trim();
                // Resetting the counter gives each attempt the full RegistrationTimerCount wait.
                registrationTimerCounter = 0;

                if (string.IsNullOrEmpty(customerId))
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Please enter Customer ID.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                }
                else if (!string.IsNullOrEmpty(registrationkey))
                {
                    // The check reads the text written by CheckServiceStatus, so both labels must
                    // read "Running" for registration to go ahead.
                    if (this.TxtServiceStatus.Text.Trim().ToUpper() == "RUNNING" && this.TxtJAMServiceStatus.Text.Trim().ToUpper() == "RUNNING")
                    {
                        // "Applying.." is the marker that OnTimedEvent and CheckRegistrationStatus
                        // look for. SetClientRegistrationStatus also locks the customer ID and key
                        // boxes here.
                        SetClientRegistrationStatus("Applying..", false);
                        // The server receives the registration key and the customer id joined by
                        // '|'. The address fields are always sent empty from here.
                        CommunicationManager.CommunicationManagerInstance.SendRegistrationKeyToServer(registrationkey + "|" + customerId, jamregkey, country, street, city, postalCode, notes);
                        // The status text is set through the binding source, with the server state
                        // added as in the other status texts.
                        dataContexts.Status = "Processing..; Status:" + GetServerStatus();
                        // The proxy, command and status areas stay disabled until OnTimedEvent or
                        // one of the catch blocks below enables them again.
                        ProxySetting.IsEnabled = false;
                        Command.IsEnabled = false;
                        Status.IsEnabled = false;

                        serviceRestartEnabledBeforeRegistration = btnServiceRestart.IsEnabled;
                        btnServiceRestart.IsEnabled = false;
                        RegisterButton.IsEnabled = false;
                    }
                    else if (this.TxtServiceStatus.Text.Trim().ToUpper() != "RUNNING")
                    {
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "AUC Service is not running, Please start the Service and try again.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                    }
                    else if (this.TxtJAMServiceStatus.Text.Trim().ToUpper() != "RUNNING")
                    {
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "JAMC Service is not running, Please start the Service and try again.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Please enter Registeration Key", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:RegisterButton_Click(object sender, RoutedEventArgs e)");
            }
            catch (EndpointNotFoundException)
            {
                SetClientRegistrationStatus("Apply", true);
                ProxySetting.IsEnabled = true;
                Command.IsEnabled = true;
                Status.IsEnabled = true;
                btnServiceRestart.IsEnabled = true;
                RegisterButton.IsEnabled = true;
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error Occured while registering", this.Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                ProxySetting.IsEnabled = true;
                Command.IsEnabled = true;
                Status.IsEnabled = true;
                btnServiceRestart.IsEnabled = true;
                RegisterButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Asks the server for the JAM registration details; the result is handled inside
        /// CommunicationManager. Errors are logged and rethrown, either to the constructor's catch
        /// or to the tab handler, which logs them.
        /// </summary>
        private void CheckJAMRegistrationDetail()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:CheckJAMRegistrationDetail()");
                CommunicationManager.CommunicationManagerInstance.GetJAMRegistrtationDetailfromServer();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CheckJAMRegistrationDetail()");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:CheckJAMRegistrationDetail()");
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                throw;
            }
        }

        /// <summary>
        /// Asks the server for the JAM state through CommunicationManager. It then brings the
        /// JAMRegistered registry flag and the troubleshoot button into line with the text the
        /// JAMStatus binding shows. The server call is inside the dispatcher call, so it runs on
        /// the UI thread, and a timer tick waits for it.
        /// </summary>
        private void CheckJAMVersionState()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:CheckJAMVersionState()");
                this.Dispatcher.Invoke(() =>
                {
                    CommunicationManager.CommunicationManagerInstance.GetJAMVersionStatefromServer();
                    string regJAMRegistered = RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered");
                    // This text comes from the JAMStatus binding, which the server query above
                    // fills. "NOT REGISTERED" and "OK" are the two values that change the
                    // registry.
                    if (txtJAMRegistrationStatus.Text.ToUpper() == "NOT REGISTERED")
                    {
                        RegistryClass.RegClassInstance.EditFieldValue("JAMRegistered", "N"); // marking the registration status as N if null
                        txtJAMRegistrationkey.Text = string.Empty;
                        txtJAMNotes.Text = string.Empty;
                    }
                    else if (txtJAMRegistrationStatus.Text.ToUpper() == "OK")
                    {
                        RegistryClass.RegClassInstance.EditFieldValue("JAMRegistered", "Y"); // marking the registration status as Y if there is eregistration details
                        // A status of "OK" also clears the stored JAMC registration key.
                        RegistryClass.RegClassInstance.EditFieldValue("JAMCRegistrationKey", string.Empty);
                    }

                    // The registry value was read before the edits above, so the troubleshoot
                    // button follows the previous state until the next refresh.
                    if (regJAMRegistered.ToString().ToUpper() == "Y")
                    {
                        this.btnJAMTroubleshoot.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#0096D6"));
                        this.btnJAMTroubleshoot.IsEnabled = true;
                    }
                    else
                    {
                        this.btnJAMTroubleshoot.IsEnabled = false;
                        this.btnJAMTroubleshoot.Background = new SolidColorBrush(Colors.DarkGray);
                        // Without a JAM registration, the key and notes boxes are emptied on each
                        // call, so text typed there is cleared by the next refresh.
                        txtJAMRegistrationkey.Text = string.Empty;
                        txtJAMNotes.Text = string.Empty;
                    }
                });
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CheckJAMVersionState()");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::MainWindow:CheckJAMVersionState()");
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                throw;
            }
        }

        /// <summary>
        /// Starts the selected command in an external process. It first asks CanExecuteCommand,
        /// then maps the display name to the library Name and launches the client interface
        /// executable hidden. It records the run in TrayCommandStatus, arms the timers, and locks
        /// the command panel until a timer handler ends the run.
        /// </summary>
        private void CommandButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:DiagnosticButton_Click(object sender, RoutedEventArgs e)");
                string fullPath = string.Empty;
                string uniqueClientId = string.Empty;
                if (CanExecuteCommand())
                {
                    // ClientInterfacePath is relative to the application's base directory, like
                    // the command library path.
                    if (WebConfigurationManager.AppSettings["ClientInterfacePath"] != string.Empty)
                    {
                        fullPath = WebConfigurationManager.AppSettings["ClientInterfacePath"].ToString();
                        fullPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory + fullPath);
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        // Name on selectedCommand is the display name. It is trimmed and
                        // upper-cased to match the upper-cased DisplayName attributes below.
                        string commandDisplayName = (string)selectedCommand.Name;
                        commandDisplayName = string.IsNullOrEmpty(commandDisplayName) ? string.Empty : commandDisplayName.Trim().ToUpper();
                        if (commandDisplayName != string.Empty)
                        {
                            string selectedCommandName = string.Empty;
                            string commandTimerDefination = commandLibPath + "\\CommandLibrary.xml";
                            if (!string.IsNullOrEmpty(commandTimerDefination.Trim()) && File.Exists(commandTimerDefination))
                            {
                                var DefinationXml = XDocument.Load(commandTimerDefination);
                                if (DefinationXml != null)
                                {
                                    // The combo box shows the DisplayName, but the executor needs
                                    // the internal Name, so the library is read again to map one
                                    // to the other.
                                    var command = DefinationXml.Descendants("Command").Where(o => o.Attribute("DisplayName").Value.ToUpper().Trim() == commandDisplayName.Trim()).Select(commandElement => commandElement).FirstOrDefault();
                                    // A display name that is not in the library leaves command
                                    // null, and reading its attribute throws. The click then ends
                                    // in the catch below, before any process starts.
                                    selectedCommandName = command.Attribute("Name").Value.Trim();
                                }
                            }
                            // "[EMPTY]" is the token passed when there is no parameter. The "ALL"
                            // choice is sent the same way.
                            string selectedparametrString = string.IsNullOrEmpty(selectedParam) ? "[EMPTY]" : selectedParam.Trim();
                            // "ALL" is compared after Trim but without upper-casing, so only that
                            // exact spelling is mapped.
                            if (selectedparametrString == "ALL")
                            {
                                selectedparametrString = "[EMPTY]";
                            }
                            ITerminalServicesManager manager = new TerminalServicesManager();
                            // The id built here is not upper-cased.
                            // UpdateTrayCommandStatusRegistry upper-cases it before storing, which
                            // matches the upper-case comparison in
                            // CleanUpTrayCommandStatusRegistry.
                            int id = manager.CurrentSession.SessionId;
                            string sessionID = id.ToString();
                            string userAcc = manager.CurrentSession.UserAccount.Value.ToString();
                            uniqueClientId = userAcc + sessionID;
                            // The arguments are -EC, the library Name, the quoted parameter, the
                            // SYSTEMTRAY invoke type and the quoted user-plus-session id, for
                            // example -EC NAME "[EMPTY]" SYSTEMTRAY "DOMAIN\USER12".
                            // UseShellExecute keeps its .NET Framework default of true, so the
                            // bare file name is looked up in WorkingDirectory.
                            Process process = Process.Start(new ProcessStartInfo
                            {
                                FileName = Path.GetFileName(fullPath),
                                WorkingDirectory = Path.GetDirectoryName(fullPath),
                                Arguments = "-EC " + selectedCommandName + " \"" + selectedparametrString + "\"" + " " + CommandInvokeType.SYSTEMTRAY + " \"" + uniqueClientId + "\"",
                                WindowStyle = ProcessWindowStyle.Hidden
                            });
                            // The in-progress entry is written right after the process starts, so
                            // other sessions see the command as busy.
                            UpdateTrayCommandStatusRegistry(true, CommandInvokeType.SYSTEMTRAY.ToString(), uniqueClientId, selectedCommandName);
                        }
                    });
                    // The timeout timer runs from the selected command's
                    // CommandProcessingTimeOutInSeconds.
                    TimertoCheckDiagnosticExecution();
                    bool isSWOnlyType = false;
                    isSWOnlyType = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? true : false;
                    if (isSWOnlyType == true)
                    {
                        // Polling for the result is done only on software-only installs, because
                        // only there is the shared status written.
                        TimerToCheckCommandResult();
                    }
                    // Both timer handlers act only while this flag is true, and whichever fires
                    // first clears it. This keeps the result window and the timeout message from
                    // both appearing.
                    IsDiagnosticExecuted = true;
                    // The panel stays disabled and shows "Executing.." until
                    // OnCommandResultTimedEvent or OnDiagCheckTimedEvent sets it back.
                    this.pnldiagnostics.IsEnabled = false;
                    this.btnCommandExecute.Content = "Executing..";
                    this.circularBar.Visibility = Visibility.Visible;
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:DiagnosticButton_Click(object sender, RoutedEventArgs e)");
                }
            }
            catch (Exception Ex)
            {
                // On failure the error is only logged. If it happens before the flag is set, the
                // panel stays enabled and IsDiagnosticExecuted keeps its previous value.
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);

            }
        }

        /// <summary>
        /// Updating the TrayCommandStatus in the regitry when the tray application Executes the Command
        /// So that Management Console can check this reg-public-key status
        /// </summary>
        /// <param name="isInProgress">Current State of the Command in Progress or not</param>
        private void UpdateTrayCommandStatusRegistry(bool isInProgress, string commandInvokeType, string sessionId, string commandName)
        {
            // Only runs started from the tray, and only on software-only installs, touch the
            // shared entry.
            if (commandInvokeType.ToUpper().Trim() == CommandInvokeType.SYSTEMTRAY.ToString())
            {
                bool isSWOnlyType = false;
                // Upper-casing here keeps the stored owner id comparable with the upper-cased ids
                // built in CleanUpTrayCommandStatusRegistry.
                sessionId = string.IsNullOrEmpty(sessionId) ? string.Empty : sessionId.ToUpper().Trim();
                isSWOnlyType = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? true : false;
                if (isSWOnlyType == true)
                {
                    string registryKeyStatus = string.Empty;

                    // The start time is written with the en-US culture so that every reader parses
                    // it the same way, whatever the user's regional settings are.
                    string processStartTime = DateTime.Now.ToString(new CultureInfo("en-US")).ToString();
                    commandName = string.IsNullOrEmpty(commandName) ? string.Empty : commandName.ToUpper().Trim();
                    // The status value has the form flag|startTime|sessionId|commandName. The flag
                    // is "1" while the command runs and "0" once it is done. For example:
                    // "1|<en-US timestamp>|DOMAIN\USER1|COMMANDNAME". The readers in
                    // CleanUpTrayCommandStatusRegistry, CanExecuteCommand and both timer handlers
                    // pick fields by these positions, so the order must not change.
                    registryKeyStatus = (isInProgress ? "1" : "0") + "|" + processStartTime + "|" + sessionId + "|" + commandName;

                    // An in-progress entry always replaces whatever was stored, even an entry from
                    // another session.
                    if (isInProgress)
                    {
                        RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", registryKeyStatus);
                    }
                    else
                    {
                        // A finished state is written only over an existing entry, so an entry
                        // already cleared by cleanup or a timeout is not created again.
                        string trayCommandStatus = RegistryClass.RegClassInstance.GetRegistryPublicFieldValue("TrayCommandStatus").Trim().ToUpper().ToString();
                        if (!string.IsNullOrEmpty(trayCommandStatus))
                        {
                            RegistryClass.RegClassInstance.EditPublicFieldValue("TrayCommandStatus", registryKeyStatus);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To check the command execution status,if command is already executing then display the message else execute the command
        /// </summary>
        private bool CanExecuteCommand()
        {
            // Decides whether a new command may start. On software-only installs it first clears
            // stale entries. It then allows the run when the shared entry is empty, has no
            // separator, shows "0", or shows "1" for longer than the selected command's timeout. A
            // "1" within the timeout gives a warning and false, and any other flag value gives
            // false with no message. Other installs always allow the run.
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::CanExecuteCommand()");
            bool isCommandExecutable = false;
            try
            {
                string installationTypeValue = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").Trim().ToUpper().ToString();
                if (installationTypeValue != string.Empty && installationTypeValue == "1")
                {
                    // Stale entries are removed first, so a crashed or logged-off user does not
                    // block everyone else.
                    CleanUpTrayCommandStatusRegistry();
                    // This is read after the cleanup, so an entry just cleared counts as empty and
                    // the command may run.
                    string trayCommandStatus = RegistryClass.RegClassInstance.GetRegistryPublicFieldValue("TrayCommandStatus").Trim().ToUpper().ToString();
                    if (trayCommandStatus != string.Empty)
                    {
                        string[] arrCommandStatus = trayCommandStatus.Split('|');
                        // A value with no '|' separator cannot be parsed, so execution is allowed.
                        if (arrCommandStatus.Length > 1)
                        {
                            // A "0" entry means the last run has finished, so the next one may
                            // start at once.
                            if (arrCommandStatus[0].Trim() == "0")
                            {
                                isCommandExecutable = true;
                            }
                            else if (arrCommandStatus[0].Trim() == "1")
                            {
                                // Index 1 is the start time written by
                                // UpdateTrayCommandStatusRegistry in en-US format.
                                DateTime processStartTime = Convert.ToDateTime(arrCommandStatus[1].ToString(), new CultureInfo("en-US"));
                                // The current time is formatted and parsed the same way as the
                                // stored one, which drops its fractional seconds before the
                                // subtraction.
                                DateTime CurrentTime = Convert.ToDateTime(DateTime.Now.ToString(new CultureInfo("en-US")).ToString(), new CultureInfo("en-US"));
                                double diffInSeconds = (CurrentTime - processStartTime).TotalSeconds;

                                // The running command is released once its age reaches the
                                // selected command's timeout. For example, 90 seconds elapsed
                                // against a timeout of 60 lets a new command run.
                                if (diffInSeconds >= Convert.ToDouble(selectedCommand.CommandProcessingTimeOutInSeconds))
                                {
                                    isCommandExecutable = true;
                                }
                                else
                                {
                                    isCommandExecutable = false;
                                    // The warning is a Windows Forms message box with no owner
                                    // window.
                                    System.Windows.Forms.MessageBox.Show("Command is being executed by other user, Please try after sometime", "Warning", System.Windows.Forms.MessageBoxButtons.OK);
                                }
                            }
                        }
                        else
                        {
                            isCommandExecutable = true;
                        }
                    }
                    else
                    {
                        isCommandExecutable = true;
                    }
                }
                else
                {
                    // On a non software-only install the shared status is not used, so commands
                    // always run.
                    isCommandExecutable = true;
                }
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
            }
            // If anything throws, this returns false and the click does nothing.
            return isCommandExecutable;
        }

        /// <summary>
        /// Looks up the command by Name in CommandLibrary.xml and compares the seconds since its
        /// stored en-US start time with the command's CommandProcessingTimeOutInSeconds.
        /// CleanUpTrayCommandStatusRegistry uses the answer to clear entries of users who are still
        /// logged on.
        /// </summary>
        private bool IsCommandToBeATimeout(string comandName, string processStartTime)
        {

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:IsitTimeout(string ComandName, string processStartTime)");
            bool IsitTimeout = false;
            try
            {
                // The library is read from disk on every call.
                string commandTimerDefination = commandLibPath + "\\CommandLibrary.xml";
                if (!string.IsNullOrEmpty(commandTimerDefination.Trim()) && File.Exists(commandTimerDefination))
                {
                    var DefinationXml = XDocument.Load(commandTimerDefination);
                    if (DefinationXml != null)
                    {
                        double timeout = 0;
                        // The command is looked up by its internal Name, compared as upper case,
                        // so library names must be stored in upper case to match.
                        var command = DefinationXml.Descendants("Command").Where(f => (string)f.Attribute("Name").Value == comandName.ToUpper().Trim()).Select(commandElement => commandElement).FirstOrDefault();
                        if (command != null)
                        {
                            timeout = Convert.ToDouble(command.Attribute("CommandProcessingTimeOutInSeconds").Value);
                            // The start time string must parse in en-US form, which is how
                            // UpdateTrayCommandStatusRegistry writes it.
                            DateTime processStartedTime = Convert.ToDateTime(processStartTime, new CultureInfo("en-US"));
                            // The current time is sent through the same en-US string as the stored
                            // start time. Both values then carry whole-second precision and parse
                            // by the same rules.
                            DateTime CurrentTime = Convert.ToDateTime(DateTime.Now.ToString(new CultureInfo("en-US")).ToString(), new CultureInfo("en-US"));
                            double delta = (CurrentTime - processStartedTime).TotalSeconds;
                            // Worked example: a timeout of 60 with a start 75 seconds ago gives
                            // delta 75 >= 60, so the command counts as timed out.
                            if(delta >= timeout )
                            {
                                IsitTimeout = true;
                            }
                            else
                            {
                                IsitTimeout = false;
                            }
                        }
                        else
                        {
                            // A command that is not in the library is treated as timed out, so its
                            // stale entry gets cleared.
                            IsitTimeout = true;
                        }
                    }
                    else
                    {
                        IsitTimeout = true;
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:IsitTimeout(string ComandName, string processStartTime)");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);

            }
            // This returns false if the library file is missing or any step throws, so the entry
            // is then kept.
            return IsitTimeout;
        }

        /// <summary>
        /// Opens the result file of the command now selected in the combo box, whether or not it
        /// was run in this session. Errors are only logged.
        /// </summary>
        private void ViewDiagnosticButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowResult();
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);

            }
        }

        /// <summary>
        /// Reads CommandLibrary.xml and keeps the client commands that are not internal. For users
        /// without administrator rights it also drops admin-only commands, then binds the result to
        /// the command combo box. The same administrator check enables or disables the proxy apply
        /// and service restart buttons.
        /// </summary>
        private bool LoadCommandLib()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:LoadCommandLib()");
                string CommandLibraryFullPath = commandLibPath + "\\CommandLibrary.xml";
                if (!string.IsNullOrEmpty(CommandLibraryFullPath.Trim()) && File.Exists(CommandLibraryFullPath))
                {
                    XDocument Document = XDocument.Load(CommandLibraryFullPath);
                    if (Document != null)
                    {

                        // Every Command element must have IsInternalCommand. The kept ones also
                        // need isClientCommand, isAdminOnlyCommand, DisplayName, Parameters,
                        // CommandProcessingTimeOutInSeconds and FileName. A missing attribute
                        // throws, and the exception is rethrown to the constructor.
                        var commands = (from command in Document.Descendants("Command") where (string)command.Attribute("IsInternalCommand").Value == "0" select command).ToList();

                        if (commands != null && commands.Count > 0)
                        {
                            WindowsIdentity identity = WindowsIdentity.GetCurrent();
                            WindowsPrincipal principal = new WindowsPrincipal(identity);
                            // IsInRole checks the current Windows token against the built-in
                            // Administrators role.
                            bool hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);

                            // IsInRole can return false for an administrator whose token is
                            // limited by UAC, so membership of the local Administrators group is
                            // also checked.
                            if (!hasAdministrativeRight)//for the users who are non-admins
                            {
                                // A Machine context looks the group up in the local account store,
                                // so only the local Administrators group is checked.
                                using (var context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Machine, null))
                                {
                                    // UserPrincipal.Current is the account this process runs
                                    // under.
                                    System.DirectoryServices.AccountManagement.UserPrincipal currenUser = System.DirectoryServices.AccountManagement.UserPrincipal.Current;
                                    System.DirectoryServices.AccountManagement.GroupPrincipal group = System.DirectoryServices.AccountManagement.GroupPrincipal.FindByIdentity(context, "Administrators");
                                    if (currenUser.IsMemberOf(group))
                                    {
                                        hasAdministrativeRight = true;
                                    }
                                }
                            }
                            // Administrators see every client command. Other users only see those
                            // with isAdminOnlyCommand="0". Internal commands have already been
                            // left out above.
                            var listCommandNames = hasAdministrativeRight ? commands.Where(b => b.Attribute("isClientCommand").Value == "1").Select(a => new { Name = a.Attribute("DisplayName").Value, Parameters = a.Attribute("Parameters").Value, CommandProcessingTimeOutInSeconds = a.Attribute("CommandProcessingTimeOutInSeconds").Value, FileName = a.Attribute("FileName").Value }) :
                            commands.Where(f => f.Attribute("isAdminOnlyCommand").Value == "0" && f.Attribute("isClientCommand").Value == "1").Select(a => new { Name = a.Attribute("DisplayName").Value, Parameters = a.Attribute("Parameters").Value, CommandProcessingTimeOutInSeconds = a.Attribute("CommandProcessingTimeOutInSeconds").Value, FileName = a.Attribute("FileName").Value });

                            // Proxy changes and service restarts are allowed only for
                            // administrators.
                            if (hasAdministrativeRight == true)
                            {
                                // The proxy apply button is set only here. When the library lists
                                // no client commands, it keeps the state it has in XAML.
                                this.ApplyproxySettings.IsEnabled = true;
                                this.ApplyproxySettings.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#0096D6"));
                                this.btnServiceRestart.IsEnabled = true;
                                this.btnServiceRestart.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#0096D6"));

                            }
                            else
                            {
                                this.ApplyproxySettings.IsEnabled = false;
                                this.ApplyproxySettings.Background = new SolidColorBrush(Colors.DarkGray);
                                this.btnServiceRestart.IsEnabled = false;
                                this.btnServiceRestart.Background = new SolidColorBrush(Colors.DarkGray);
                            }

                            // The anonymous items have the members Name, Parameters,
                            // CommandProcessingTimeOutInSeconds and FileName, which the dynamic
                            // selectedCommand reads by name elsewhere in this window.
                            commandComboBx.ItemsSource = listCommandNames;
                            // DisplayMemberPath shows the Name member, which holds the library
                            // DisplayName.
                            commandComboBx.DisplayMemberPath = "Name";
                            // Selecting index 0 fires SelectionChanged, which sets selectedCommand
                            // and fills the parameter list.
                            commandComboBx.SelectedIndex = 0;
                        }

                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:LoadCommandLib()");
            }
            catch
            {
                throw;
            }
            return true;
        }


        /// <summary>
        /// Sets the Register button text and locks or unlocks the customer ID and registration key
        /// boxes. The text must be exactly "Applying.." or "Apply", because OnTimedEvent and
        /// CheckRegistrationStatus compare the button content with those strings.
        /// </summary>
        private void SetClientRegistrationStatus(string contentText, bool enabled)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:SetRegistrationStatus(string contentText, bool enabled)");
                this.RegisterButton.Content = contentText;
                this.txtCustomerID.IsEnabled = enabled;
                this.txtRegistrationkey.IsEnabled = enabled;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:SetRegistrationStatus(string contentText, bool enabled)");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                throw;
            }
        }

        private void Subscribe()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Executer:Subscribe()");
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Executer:Subscribe()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Executer:Subscribe():Exception occurred while subscribing Executer");
                throw;
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Center screen
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:Window_Loaded(object sender, RoutedEventArgs e)");
                // The window is centred on the primary screen, which may not be the screen the
                // tray icon is on.
                this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
                this.Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:Window_Loaded(object sender, RoutedEventArgs e)");
            }
            catch (Exception Ex)
            {
                NordaVoExceptionAndLogger.HandleException(Ex, NordaVoExceptionPolicy.Reject);
                throw;
            }
        }

        private void CheckSchedule()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:CheckSchedule()");

                if (WebConfigurationManager.AppSettings["HeartBeat"] != null)
                {
                    string heartBeat = WebConfigurationManager.AppSettings["HeartBeat"];
                }

                if (WebConfigurationManager.AppSettings["TaskScheduler"] != null)
                {
                    string TaskScheduler = WebConfigurationManager.AppSettings["TaskScheduler"].ToString();
                    string[] TaskSchedulerArray = TaskScheduler.Split('-');
                    long frequency = Convert.ToInt64(TaskSchedulerArray[0].ToString());
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:CheckSchedule()");
            }
            catch
            {
                throw;
            }
        }
        private void MinimizeAppButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Minimized must be set after Hide, because the tray click handler only shows the
                // window again when it finds this state.
                this.Hide();
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }
        private void BrowserButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:BrowserButton_Click(object sender, RoutedEventArgs e)");
                // The dialog is created here, and GetNetworkFolders sets its start folder before
                // it is shown.
                GetNetworkFolders(new FolderBrowserDialog());
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:BrowserButton_Click(object sender, RoutedEventArgs e)");
            }
            catch
            {
                throw;
            }
        }

        private string GetNetworkFolders(FolderBrowserDialog folderBrowserDialog)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:GetNetworkFolders(FolderBrowserDialog oFolderBrowserDialog)");
                Type t = folderBrowserDialog.GetType();
                // The private field rootFolder is set by reflection so the dialog opens at the
                // shell's network location (constant 18). This depends on that private field's
                // name.
                FieldInfo fi = t.GetField("rootFolder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                //ShellSpecialFolderConstants.ssfNethood=18,//Network
                fi.SetValue(folderBrowserDialog, 18);

                // ShowDialog is modal. The method returns the chosen path on OK and an empty
                // string when the dialog is cancelled.
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:GetNetworkFolders(FolderBrowserDialog oFolderBrowserDialog)");
                    return folderBrowserDialog.SelectedPath.ToString();
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:GetNetworkFolders(FolderBrowserDialog oFolderBrowserDialog)");
                return string.Empty;
            }
            catch
            {
                throw;
            }
        }

        private void Number_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Start::MainWindow:Number_PreviewTextInput(object sender, TextCompositionEventArgs e)");
                // First throws if e.Text is empty; the exception is logged and rethrown. The regex
                // test below looks at all of e.Text, so input of several characters passes when
                // any of them is a digit or minus sign, for example "a1".
                char result = e.Text.ToCharArray().First();
                // A keystroke is rejected only when it is not a digit, not a control character and
                // not a digit or minus sign. For example, "-" passes and "a" is blocked.
                e.Handled = (!char.IsNumber(result)) && !char.IsControl(result) && !numEx.IsMatch(e.Text);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:Number_PreviewTextInput(object sender, TextCompositionEventArgs e)");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Reject);
                throw;
            }
        }

        private void ImgMinimize_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hovering makes the minimize image fully opaque. Leaving sets it back to half
            // opacity.
            imgMinimize.Opacity = 1;
        }

        private void ImgMinimize_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            imgMinimize.Opacity = 0.5;
        }

        private void ChckbxProxyCredential_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking the credential box only enables the fields; it does not bring back earlier
            // values.
            this.txtUserName.IsEnabled = true;
            this.txtPassword.IsEnabled = true;

        }
        private void ChckbxProxyCredential_UnChecked(object sender, RoutedEventArgs e)
        {
            // Unticking clears the user name and password, so saving afterwards stores empty
            // credentials with USECRED set to "N".
            this.txtUserName.Text = string.Empty;
            this.txtPassword.Password = string.Empty;
            this.txtUserName.IsEnabled = false;
            this.txtPassword.IsEnabled = false;
        }

        /// <summary>
        /// Runs the configured JAM shortcut script through cscript, the console host of Windows
        /// Script Host, in a hidden window. Nothing happens when JAMShortcutPath is missing or
        /// empty.
        /// </summary>
        private void JAMTroubleshootButton_Click(object sender, RoutedEventArgs e)
        {
            string jamTroubleShootShortCutPath = string.Empty;

            if (ConfigurationManager.AppSettings["JAMShortcutPath"] != null)
            {
                jamTroubleShootShortCutPath = ConfigurationManager.AppSettings["JAMShortcutPath"].ToString();
                if (!string.IsNullOrEmpty(jamTroubleShootShortCutPath))
                {
                    Process process = new Process();
                    process.StartInfo.FileName = @"cscript";
                    // The setting becomes the whole argument string without quotes, so a path with
                    // spaces must carry its own quotes in the setting.
                    process.StartInfo.Arguments = jamTroubleShootShortCutPath;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();
                    // The wait blocks the UI thread until the script exits.
                    process.WaitForExit();
                    process.Close();
                }
            }
        }
        private void RdbDefaultSetting_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before the controls defined later
            // are assigned, hence the null checks.
            if (txtUserdefinedProxyAddress != null)
            {
                txtUserdefinedProxyAddress.Text = string.Empty;
                txtUserdefinedProxyAddress.IsEnabled = false;
                this.ChckbxProxyCredential.IsEnabled = true;
            }
            if (txtUserdefinedProxyPort != null)
            {
                txtUserdefinedProxyPort.Text = string.Empty;
                txtUserdefinedProxyPort.IsEnabled = false;
                this.ChckbxProxyCredential.IsEnabled = true;
            }
            if (this.userProxyStkPnl != null)
            {
                this.userProxyStkPnl.IsEnabled = true;
            }
            if (this.usrDefaultPnl != null)
            {
                this.usrDefaultPnl.IsEnabled = true;
            }
        }

        /// <summary>
        /// Unlike the default-setting handler, this keeps any address and port already typed and
        /// only enables the fields.
        /// </summary>
        private void RdbUserDefinedSetting_Checked(object sender, RoutedEventArgs e)
        {
            this.txtUserdefinedProxyAddress.IsEnabled = true;
            this.txtUserdefinedProxyPort.IsEnabled = true;
            this.ChckbxProxyCredential.IsEnabled = true;
            if (this.userProxyStkPnl != null)
            {
                this.userProxyStkPnl.IsEnabled = true;
            }
            if (this.usrDefaultPnl != null)
            {
                this.usrDefaultPnl.IsEnabled = true;
            }
        }

        /// <summary>
        /// Fills the proxy tab from the registry. The outer block is decrypted and parsed as XML,
        /// the password inside is decrypted again, and then the radio buttons, address, port and
        /// credential fields are set. Any failure after the registry read is only logged, which can
        /// leave the form partly filled.
        /// </summary>
        private void LoadProxySettings()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:LoadProxySettings");
                string proxyText = string.Empty;
                try
                {
                    // A registry read error shows a warning but carries on. The form is then
                    // filled with the defaults: the default proxy and no credentials.
                    proxyText = RegistryClass.RegClassInstance.GetRegistryFieldValue("Proxy");
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Error fetching proxy information.", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Error::MainWindow:LoadProxySettings:" + ex.Message);
                }
                if (!string.IsNullOrEmpty(proxyText))
                {
                    // This is the outer decryption. The password inside is decrypted separately
                    // further down.
                    proxyText = encryption.Unprotect(proxyText);
                    // The line breaks that XDocument.ToString adds are removed before parsing.
                    proxyText = proxyText.Replace("\r\n", string.Empty);
                }
                string useDefault = string.Empty;
                string address = string.Empty;
                string port = string.Empty;
                string useCredential = string.Empty;
                string userName = string.Empty;
                string encyPassword = string.Empty;
                //Read proxy text
                if (!string.IsNullOrEmpty(proxyText))
                {
                    // Parse throws on text that is not well-formed XML, and that ends in the outer
                    // catch.
                    XDocument doc = XDocument.Parse(proxyText.Trim());
                    var useDefaultCollection = from usedefault in doc.Descendants("USEDEFAULT") select usedefault.Value.ToString();
                    var addressCollection = from addresss in doc.Descendants("ADDRESS") select addresss.Value.ToString();
                    var portCollection = from ports in doc.Descendants("PORT") select ports.Value.ToString();
                    var useCredentialCollection = from usecredential in doc.Descendants("USECRED") select usecredential.Value.ToString();
                    var userNameCollection = from username in doc.Descendants("USER") select username.Value.ToString();
                    var passwordCollection = from password in doc.Descendants("PWD") select password.Value.ToString();
                    // A missing element defaults to "N" for the flags and to empty for the text
                    // fields.
                    useDefault = useDefaultCollection.Count() > 0 ? useDefaultCollection.First().ToString() : "N";
                    address = addressCollection.Count() > 0 ? addressCollection.First().ToString() : string.Empty;
                    port = portCollection.Count() > 0 ? portCollection.First().ToString() : string.Empty;
                    useCredential = useCredentialCollection.Count() > 0 ? useCredentialCollection.First().ToString() : "N";
                    userName = userNameCollection.Count() > 0 ? userNameCollection.First().ToString() : string.Empty;
                    encyPassword = passwordCollection.Count() > 0 ? passwordCollection.First().ToString() : string.Empty;
                }

                if (!string.IsNullOrEmpty(encyPassword))
                {
                    // Only the password was protected on its own when saving, so only it needs
                    // this second step.
                    encyPassword = encryption.Unprotect(encyPassword);
                }
                //Set textboxes and radio buttons
                if (useDefault == "Y" || useDefault == string.Empty)
                {
                    // Setting IsChecked raises a radio button's Checked handler when the value
                    // changes, so RdbDefaultSetting_Checked or RdbUserDefinedSetting_Checked also
                    // runs here. The lines that follow then set the final state explicitly.
                    this.rdbDefaultSetting.IsChecked = true;
                    this.RdbUserDefinedSetting.IsChecked = false;
                    this.ChckbxProxyCredential.IsEnabled = true;
                    this.txtUserdefinedProxyAddress.Text = string.Empty;
                    this.txtUserdefinedProxyPort.Text = string.Empty;
                    this.txtUserdefinedProxyAddress.IsEnabled = false;
                    this.txtUserdefinedProxyPort.IsEnabled = false;
                    if (this.userProxyStkPnl != null)
                    {
                        this.userProxyStkPnl.IsEnabled = true;
                    }
                    if (this.usrDefaultPnl != null)
                    {
                        this.usrDefaultPnl.IsEnabled = false;
                    }
                }
                else
                {
                    this.rdbDefaultSetting.IsChecked = false;
                    this.RdbUserDefinedSetting.IsChecked = true;
                    this.ChckbxProxyCredential.IsEnabled = true;
                    this.txtUserdefinedProxyAddress.Text = address;
                    this.txtUserdefinedProxyPort.Text = port;
                    this.txtUserdefinedProxyAddress.IsEnabled = true;
                    this.txtUserdefinedProxyPort.IsEnabled = true;
                    if (this.userProxyStkPnl != null)
                    {
                        this.userProxyStkPnl.IsEnabled = true;
                    }
                    if (this.usrDefaultPnl != null)
                    {
                        this.usrDefaultPnl.IsEnabled = true;
                    }


                }

                if (useCredential == "Y")
                {
                    // Setting IsChecked also raises the credential box's Checked or Unchecked
                    // handler, which enables or clears the fields before the values below are set.
                    this.ChckbxProxyCredential.IsChecked = true;
                    this.txtUserName.Text = userName;
                    // The password box gets the decrypted password, so it is shown masked rather
                    // than in its stored form.
                    this.txtPassword.Password = encyPassword;
                    this.txtUserName.IsEnabled = true;
                    this.txtPassword.IsEnabled = true;
                }
                else
                {
                    this.ChckbxProxyCredential.IsChecked = false;
                    this.txtUserName.Text = string.Empty;
                    this.txtPassword.Password = string.Empty;
                    this.txtUserName.IsEnabled = false;
                    this.txtPassword.IsEnabled = false;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:LoadProxySettings");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Error::MainWindow:LoadProxySettings:" + ex.Message);
            }
        }

        /// <summary>
        /// Drags the window by its header
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must be called while the left mouse button is down, which this handler
            // ensures. It returns once the button is released.
            this.DragMove();
        }

        /// <summary>
        /// selecment changed event of command combox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandComboBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:commandComboBx_SelectionChanged");
                ComboBox commandcmb = sender as ComboBox;
                // SelectedItem is one of the anonymous items bound in LoadCommandLib.
                selectedCommand = commandcmb.SelectedItem;
                FillParamcombo();
                // Marking the event handled stops this routed SelectionChanged from bubbling to
                // SelectionChanged handlers on parent elements.
                e.Handled = true;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:commandComboBx_SelectionChanged");
            }
            catch (Exception exCommandSelectionChanged)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::MainWindow:commandComboBx_SelectionChanged, " + exCommandSelectionChanged.Message);
                System.Windows.MessageBox.Show("Exception while selecting command.");
            }
        }

        /// <summary>
        /// Fills the param combobox to display all the params for a given command from the command library
        /// </summary>
        private void FillParamcombo()
        {
            try
            {
                // Parameters is the raw, comma-separated attribute text of the selected command.
                string paramString = selectedCommand.Parameters;
                if (paramString != null && paramString != string.Empty)
                {
                    this.paramComboBx.IsEnabled = true;
                    // Parameters are comma-separated in the library, and the first one is selected
                    // by default.
                    string[] paramsList = paramString.Split(new char[] { ',' });
                    // For example, "ALL,A,B" gives three items with "ALL" selected, which
                    // CommandButton_Click sends as "[EMPTY]". The items are not trimmed here, but
                    // CommandButton_Click trims the chosen one.
                    paramtrList = new List<object>(paramsList);
                    paramComboBx.ItemsSource = paramtrList;
                    paramComboBx.SelectedIndex = 0;
                }
                else
                {
                    // If an item was selected, clearing it raises ParamComboBx_SelectionChanged,
                    // which sets selectedParam to null. The earlier items stay in ItemsSource but
                    // cannot be picked while the box is disabled.
                    this.paramComboBx.SelectedItem = null;
                    this.paramComboBx.IsEnabled = false;
                }
            }
            catch (Exception exParamComboFilling)
            {
                // Errors, such as a selected item with no Parameters member, are logged and shown
                // with the same text as a command selection error.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::MainWindow:FillParamcombo, " + exParamComboFilling.Message);
                System.Windows.MessageBox.Show("Exception while selecting command.");
            }
        }

        /// <summary>
        /// Returns the path for the result file for the selected command.
        /// </summary>
        /// <returns></returns>
        private string GetResultPath()
        {
            // Maps the selected command's FileName to its result file under CommandResults. The
            // result is empty when no command is selected or it has no FileName.
            string resultPath = string.Empty;
            try
            {
                if (selectedCommand != null && !string.IsNullOrEmpty(selectedCommand.Name))
                {
                    string reqFileName = selectedCommand.FileName;
                    // Replace is case-sensitive, so only a lower-case ".exe" is changed to
                    // "_Result.xml".
                    if (!string.IsNullOrEmpty(reqFileName))
                    {
                        // The result file is named after the executable. For example, "Tool.exe"
                        // gives "Tool_Result.xml" under CommandResults.
                        reqFileName = reqFileName.Replace(".exe", "_Result.xml");
                        resultPath = commandLibPath + "\\CommandResults\\" + reqFileName;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultPath;
        }

        private void ParamComboBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::MainWindow:paramComboBx_SelectionChanged");
            ComboBox param = sender as ComboBox;
            // The item is stored as dynamic, and CommandButton_Click later uses it as a string.
            this.selectedParam = param.SelectedItem;
            e.Handled = true;
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::MainWindow:paramComboBx_SelectionChanged");
        }

        #endregion PrivateMethods

    }
}
