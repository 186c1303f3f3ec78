/*
 * Starts as a Windows service (run by mono-service elsewhere) and, on start, reads the shared
 * CommunicationManager instance inside a log-and-rethrow guard. The constructor first makes sure
 * the domain's base directory ends with a path separator. The parameterless SetProxyType reads the
 * configured proxy and drives the bitsadmin tool for the network service account. It always resets
 * to NO_PROXY before applying MANUAL_PROXY or AUTODETECT, and uses IsManualProxySetInBits to
 * decide whether an existing BITS setting should be left alone.
 */
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

using System.ServiceProcess;
using System.ServiceModel;

using IXVEVO.NordaVo.ManagementConsole.Client.Common;

namespace IXVEVO.NordaVo.MC.ExecuterService
{
        public partial class Service1 : ServiceBase
        {
            #region Constructors             
            public Service1()
            {
                // Runs first, so ServiceName is set to "Service1" and the components container
                // exists before the base directory is adjusted.
                InitializeComponent();
                // mono-service gives the service's domain its working directory as base, without the closing separator
                // that the command library path (base directory + folder) expects, as Windows gives it: close it.
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // For example, a base of "/opt/svc" becomes "/opt/svc/", while a base that already
                // ends with the separator is left untouched.
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    // ApplicationBase is changed on the domain's live setup object, read through
                    // the non-public instance property SetupInformationNoCopy, so later reads of
                    // BaseDirectory see the closed path.
                    var setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    ((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ApplicationBase = baseDirectory + Path.DirectorySeparatorChar;
                }
            }
            #endregion

            #region Methods
            protected override void OnStart(string[] args)
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Begin::ExecuterService:OnStart(string[] args)");
                    // The instance is only read and not used again here; reading this property is
                    // the only start-up step besides the two log lines.
                    CommunicationManager communicationManagerInstance = CommunicationManager.CommunicationManagerInstance;
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "End::ExecuterService:OnStart(string[] args)");
                }
                catch (Exception ex)
                {

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.EXCEPTION, "Exception::ExecuterService:OnStart():Exception occurred while starting the NordaVoClientService");
                    // Any failure while reading the instance is logged twice, first with the
                    // message above and then by the LOG_AND_RETHROW policy.
                    NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LOG_AND_RETHROW);
                }
            }

            protected override void OnStop()
            {

            }

            /// <summary>
            /// This method detects if IE proxy settings are set to manual proxy and then tries to set them
            /// for bits admin service to use
            /// </summary>
            private void SetProxyType()
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Service1:SetProxyType()::");
                    // A null result leaves BITS unchanged, and only the Begin and End entries are
                    // logged.
                    ProxyInfo proxyInfo = Utility.UtilityInstance.ProxySetting();
                    if (proxyInfo != null)
                    {
                        //false indicates - manual proxy settings
                        if (!proxyInfo.UseDefault)
                        {
                            // UseDefault false means the proxy was set by hand. BITS is reset to
                            // NO_PROXY first, then set to MANUAL_PROXY with the configured address
                            // and port. Each call waits for bitsadmin to exit, so the reset always
                            // finishes before the new setting is applied.
                            SetProxyType("NOPROXY");
                            SetProxyType("MANUALPROXY");
                        }
                        else if (!IsManualProxySetInBits())
                        {
                            // When the default proxy is in use and BITS does not already report
                            // its own manual, script or no-proxy setting, BITS is reset and
                            // switched to AUTODETECT. If BITS does report such a setting, it is
                            // kept.
                            SetProxyType("NOPROXY");
                            SetProxyType("AUTODETECT");
                        }
                    }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Service1:SetProxyType()::");
                }
                catch (Exception ex)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.EXCEPTION, "Exception::Service1:SetProxyTypeError in setting Proxy Type::" + ex.Message);
                    NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LOG_AND_RETHROW);
                }
            }


            private void SetProxyType(string proxyType)
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Service1:SetProxyType(string proxyType)::Proxy Type:" + proxyType);
                    // The proxy settings are read again here, and only the MANUALPROXY branch uses
                    // them.
                    ProxyInfo proxyInfo = Utility.UtilityInstance.ProxySetting();
                    string strArgument = string.Empty;
                    string strFilename = string.Empty;
                    // A null or empty type starts no process, so only the Begin and End entries
                    // are logged.
                    if (proxyType != null && proxyType != string.Empty)
                    {
                        //FileName                         
                        strFilename = "bitsadmin";
                        // The comparison ignores case and surrounding spaces, so " manualProxy "
                        // matches. Any other value leaves strArgument empty.
                        if (proxyType.ToString().ToUpper().Trim() == "MANUALPROXY")
                        {
                            // With address "host" and port "8080", this gives " /util /setieproxy
                            // networkservice MANUAL_PROXY host:8080 NULL". Stripping keeps each
                            // value a single argument.
                            strArgument = " /util /setieproxy networkservice MANUAL_PROXY " + StripArgumentSeparators(proxyInfo.ProxyAddress) + ":" + StripArgumentSeparators(proxyInfo.ProxyPort) + " NULL";
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Message::Service1:SetProxyType(string proxyType)::Proxy Type:" + proxyType);

                        }
                        else if (proxyType.ToString().ToUpper().Trim() == "NOPROXY")
                        {
                            strArgument = " /util /setieproxy networkservice NO_PROXY";
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Message::Service1:SetProxyType(string proxyType)::Proxy Type:" + proxyType);
                        }
                        else if (proxyType.ToString().ToUpper().Trim() == "AUTODETECT")
                        {
                            strArgument = " /util /setieproxy networkservice AUTODETECT";
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Message::Service1:SetProxyType(string proxyType)::Proxy Type:" + proxyType);
                        }

                        Process currentProcces = new Process();
                        // With shell execution off, bitsadmin is started directly as an executable
                        // found by name.
                        currentProcces.StartInfo.UseShellExecute = false;
                        currentProcces.StartInfo.RedirectStandardOutput = false;
                        currentProcces.StartInfo.FileName = strFilename;
                        currentProcces.StartInfo.Arguments = strArgument;
                        currentProcces.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        currentProcces.StartInfo.CreateNoWindow = true;
                        currentProcces.Start();
                        // This blocks until bitsadmin exits. The exit code is not read, so an
                        // exception reaches the catch block only when the process cannot be
                        // started or the wait fails.
                        currentProcces.WaitForExit();
                        currentProcces.Close();
                    }
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Service1:SetProxyType(string proxyType)::Proxy Type:" + proxyType);
                }
                catch (Exception ex)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.EXCEPTION, "Exception::Service1:SetProxyType(string proxyType)Error in setting Proxy Type::" + proxyType + ex.Message);
                    NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LOG_AND_RETHROW);
                }
            }

            /// <summary>
            /// Removes characters that would split a value into further command line arguments
            /// </summary>
            private static string StripArgumentSeparators(string value)
            {
                // Null and empty values are returned unchanged, so a null address still produces
                // ":port" in the argument string.
                if (string.IsNullOrEmpty(value))
                {
                    return value;
                }
                // Removes every whitespace character and double quote, so "\" my host \"" becomes
                // "myhost".
                return new string(value.Where(ch => !char.IsWhiteSpace(ch) && ch != '"').ToArray());
            }


            private bool IsManualProxySetInBits()
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Begin::Service1:IsManualProxySetInBits()");
                    string strFilename = "bitsadmin";
                    string strArgument = " /util /getieproxy networkservice";
                    Process currentProcces = new Process();
                    currentProcces.StartInfo.UseShellExecute = false;
                    // Output is redirected so the current BITS proxy setting can be inspected.
                    currentProcces.StartInfo.RedirectStandardOutput = true;
                    currentProcces.StartInfo.FileName = strFilename;
                    currentProcces.StartInfo.Arguments = strArgument;
                    currentProcces.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    currentProcces.StartInfo.CreateNoWindow = true;
                    currentProcces.Start();

                    StreamReader strmReader = currentProcces.StandardOutput;
                    // The output is read to the end before waiting for exit, so a full output pipe
                    // cannot leave both processes waiting on each other.
                    string strOutput = strmReader.ReadToEnd();

                    currentProcces.WaitForExit();
                    currentProcces.Close();

                    if (!string.IsNullOrEmpty(strOutput))
                    {
                        // Lowercasing lets the checks below match however bitsadmin capitalises
                        // its report.
                        strOutput = strOutput.ToLower();
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Service1::IsManualProxySetInBits():output :" + strOutput);
                        // True only when the output names manual_proxy, autoscript or no_proxy and
                        // none of the combined pairs below. For example, "no_proxy" alone gives
                        // true, while "autodetect manual_proxy" gives false.
                        if (strOutput.Contains("manual_proxy") || strOutput.Contains("autoscript") || strOutput.Contains("no_proxy"))
                        {
                            if (!strOutput.Contains("autodetect manual_proxy")
                            && !strOutput.Contains("autodetect autoscript") && !strOutput.Contains("manual_proxy autoscript") && !strOutput.Contains("autoscript manual_proxy"))
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Service1::IsManualProxySetInBits():output : true");
                                return true;
                            }
                        }
                    }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "End::Service1::IsManualProxySetInBits()");
                    // Empty output, or output that matches none of the patterns, counts as no
                    // manual setting.
                    return false;
                }
                catch
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Exception::Service1::IsManualProxySetInBits()");
                    // The bare throw rethrows the original exception with its stack trace kept.
                    throw;
                }
            }


            #endregion

            #region Delegate
            /// <summary>
            /// Declares a delegate type that takes no arguments and returns nothing.
            /// </summary>
            private delegate void SetAutoProxy();
            #endregion
        }
}
