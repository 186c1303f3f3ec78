using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Security;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Diagnostics;
#if WINDOWS_POWERSHELL
using System.Management.Automation.Runspaces;
using System.Management.Automation;
#endif
using System.Text;
using System.Xml.Linq;
using System.Management;
using System.Security.Cryptography;
using System.ServiceProcess;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Holds the one shared Encryption instance, which is built from configuration when the single
    /// Utility instance is first created.
    /// </summary>
    public class Utility
    {
        private readonly Encryption encryption;
        private static object syncRoot = new object();
        private static Utility utility = null;
        /// <summary>
        /// The key comes from the EncodeVal app setting and is hashed before Encryption gets it.
        /// When the setting is absent, hashing is skipped and the key stays string.Empty.
        /// </summary>
        private Utility()
        {

            string _key = string.Empty;

            if (ConfigurationManager.AppSettings["EncodeVal"] != null)
            {
                _key = ConfigurationManager.AppSettings["EncodeVal"].ToString();
                _key = Security.Common.Hash(_key);
            }

            encryption = new Encryption(_key);
        }
        /// <summary>
        /// Uitlity File's public instance 
        /// </summary>
        public static Utility UtilityInstance
        {
            // Double-checked creation. The outer check avoids taking the lock once the instance
            // exists. The inner check stops two threads that both passed the outer check from each
            // building an instance.
            get
            {
                if (utility == null)
                {
                    lock (syncRoot)
                    {
                        if (utility == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Creating Utility Instance");
                            utility = new Utility();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Created Utility Instance");
                        }
                    }
                }

                return utility;
            }
        }
#if WINDOWS_POWERSHELL
        // Needs Windows PowerShell's System.Management.Automation, which no registry serves for .NET Framework;
        // nothing calls this method, so it is built only where WINDOWS_POWERSHELL is defined.
        /// <summary>
        /// This function runs power shell script with specified parameters
        /// </summary>
        /// <param name="scriptFile"> Name of the power shell script file </param>
        /// <param name="scriptParameters"> Parameters to that power shell script file </param>
        /// <returns></returns>
        public string RunPowerShellScript(string scriptFile, string scriptParameters)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::string RunPowerShellScript(string scriptFile, string scriptParameters)");
                string psOutput = null;
                RunspaceConfiguration runspaceConfiguration = RunspaceConfiguration.Create();
                using (Runspace runspace = RunspaceFactory.CreateRunspace(runspaceConfiguration))
                {
                runspace.Open();
                using (RunspaceInvoke scriptInvoker = new System.Management.Automation.RunspaceInvoke(runspace))
                using (Pipeline pipeline = runspace.CreatePipeline())
                {

                string script = scriptFile;
                Command scriptCmd = new Command(script);
                Collection<CommandParameter> commandParams = new Collection<CommandParameter>();
                // Each comma-separated piece becomes an unnamed, positional argument, in order. A
                // value that itself contains a comma is split into two arguments. An empty string
                // yields one empty-string argument, and a null string throws, which is logged and
                // rethrown.
                foreach (string s in scriptParameters.Split(',')) 
                {
                    CommandParameter commandParm = new CommandParameter(null, s);
                    commandParams.Add(commandParm);
                    scriptCmd.Parameters.Add(commandParm);
                }
                pipeline.Commands.Add(scriptCmd);

                // Invoke throws on terminating script errors. Each output object is written on its
                // own line, and a script with no output returns an empty string.
                Collection<PSObject> PSOutput = pipeline.Invoke();
                StringBuilder stringBuilder = new StringBuilder();
                if (PSOutput != null)
                {
                    foreach (PSObject outputItem in PSOutput)
                    {
                        stringBuilder.AppendLine(outputItem.ToString());
                    }
                }
                psOutput = stringBuilder.ToString();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility::string RunPowerShellScript(string scriptFile, string scriptParameters)");
                return psOutput;
                }
                }
            }
            catch (Exception)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::Utility::string RunPowerShellScript(string scriptFile, string scriptParameters):Exception occurred while running power shell script");
                throw;
            }

        }
#endif

        /// <summary>
        /// This function gets the logged in users
        /// </summary>
        /// <returns></returns>
        public List<string> GetLoggedOnUsers()
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::List<string> GetLoggedOnUsers()");

            // LogonType 2 selects interactive logon sessions in Win32_LogonSession.
            string query = "SELECT * FROM Win32_LogonSession WHERE LogonType = " + 2;
            var searcher = new ManagementObjectSearcher(query);

            List<string> loggedInUsers = new List<string>();

            foreach (ManagementBaseObject envVar in searcher.Get())
            {
                foreach (ManagementObject account in ((ManagementObject)envVar).GetRelated("Win32_Account"))
                {
                    string user = account["Domain"] + "\\" + account["Name"];
                    loggedInUsers.Add(user);
                }
            }

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility::List<string> GetLoggedOnUsers()");
            return loggedInUsers.Distinct().ToList();


        }

        /// <summary>
        /// This function checks whether it has loggedin user or not
        /// </summary>
        /// <returns></returns>
        public bool IsUserLoggedIn()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::isUserLoggedIn()");
                var isUserLoggedIn = false;

                // Cassia enumerates the local terminal sessions. Sessions with no user account are
                // skipped, and the loop stops at the first session that has one.
                var manager = new Cassia.TerminalServicesManager();

                using (var server = manager.GetLocalServer())
                {
                    server.Open();
                    foreach (var session in server.GetSessions())
                    {
                        if (session.UserAccount != null)
                        {
                            isUserLoggedIn = true;
                            break;
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility::isUserLoggedIn()" + isUserLoggedIn);
                return isUserLoggedIn;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// This function returns the user's count
        /// </summary>
        /// <returns></returns>
        public int UserLoggedInCount()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::UserLoggedInCount()");
                var userLoggedInCount = 0;

                var manager = new Cassia.TerminalServicesManager();

                using (var server = manager.GetLocalServer())
                {
                    server.Open();
                    // Every session with a user account is counted, so one user signed into two
                    // sessions counts as 2.
                    foreach (var session in server.GetSessions())
                    {
                        if (session.UserAccount != null)
                        {
                            userLoggedInCount++;
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility::UserLoggedInCount()" + userLoggedInCount);
                return userLoggedInCount;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// This function restarts the given service
        /// </summary>
        /// <param name="serviceName"></param>
        public void RestartService(string serviceName)
        {
            ServiceController service = new ServiceController(serviceName);
            // 1000 * 100 = 100,000 ms, so the method waits up to 100 seconds for the service to
            // reach Stopped.
            int millisec = 1000*100;
            TimeSpan timeout1 = TimeSpan.FromMilliseconds(millisec);

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Start::Utility::RestartService()");
                // Start runs only after Stopped is reached. Stop on a service that is already
                // stopped throws, and so does a timeout in WaitForStatus. In both cases Start is
                // skipped, and the error is logged, notified and rethrown.
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout1);
                service.Start();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::Utility::RestartService()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Error::Utility::RestartService()");
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Notifying);
                throw ex;
            }
        }

        /// <summary>
        /// This function start the given service
        /// </summary>
        /// <param name="serviceName"></param>
        public void StartService(string serviceName)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Start::Utility::StartService()");
                // Returns once the start request is sent, without waiting for the Running state.
                service.Start();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::Utility::StartService()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Error::Utility::StartService()");
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Notifying);
                throw ex;
            }
        }

        /// <summary>
        /// This function stop the given service
        /// </summary>
        /// <param name="serviceName"></param>
        public void StopService(string serviceName)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Start::Utility::StopService()");
                // Returns once the stop request is sent, without waiting for the Stopped state.
                service.Stop();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::Utility::StopService()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Error::Utility::StopService()");
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.Notifying);
                throw ex;
            }
        }


        /// <summary>
        /// This function gets the agent's proxy settings from the registry
        /// </summary>
        public ProxyInfo ProxySetting()
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::ProxySetting()");
            
            ProxyInfo _proxySetting = new ProxyInfo();
            string proxyValue = string.Empty;
            try
            {
                // Any failure reading the registry is logged and leaves proxyValue empty, so a
                // default ProxyInfo is returned. A null return also lands here, because the Length
                // check throws.
                proxyValue = RegistryClass.RegClassInstance.GetRegistryFieldValue("Proxy");
                if(proxyValue.Length > 0)
                {
                    proxyValue = proxyValue.Trim();
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:AddProxyCredentials():" + ex.Message);
            }
            if (!string.IsNullOrEmpty(proxyValue))
            {
                if(!string.IsNullOrEmpty(proxyValue))
                {
                    // The registry value is encrypted XML. It is decrypted and CRLFs are removed
                    // before parsing. Decryption or parse errors are outside the try block and
                    // reach the caller.
                    proxyValue = GetData(proxyValue);
                    proxyValue = proxyValue.Replace("\r\n", string.Empty);
                }


                XDocument xDoc = XDocument.Parse(proxyValue.Trim());

                // Only the first occurrence of each element is used. A missing USEDEFAULT or
                // USECRED counts as "N". A missing ADDRESS, PORT, USER or PWD becomes an empty
                // string.
                var useDefault = from a in xDoc.Descendants("USEDEFAULT") select a.Value.ToString();

                var proxyAddress = from b in xDoc.Descendants("ADDRESS") select b.Value.ToString();

                var proxyPort = from c in xDoc.Descendants("PORT") select c.Value.ToString();

                var useCred = from d in xDoc.Descendants("USECRED") select d.Value.ToString();

                var userName = from e in xDoc.Descendants("USER") select e.Value.ToString();

                var password = from f in xDoc.Descendants("PWD") select f.Value.ToString();
                        

                string useDefaultProxy = string.Empty;
                string useProxyCred = string.Empty;

                useDefaultProxy = useDefault.Count() > 0 ? useDefault.First().ToString() : "N";
                // Only an exact, case-sensitive "Y" enables the flag. "y" or "Yes" gives false.
                _proxySetting.UseDefault = useDefaultProxy == "Y" ? true : false;
                _proxySetting.ProxyAddress = proxyAddress.Count() > 0 ? proxyAddress.First().ToString() : string.Empty;
                _proxySetting.ProxyPort = proxyPort.Count() > 0 ? proxyPort.First().ToString() : string.Empty;
                useProxyCred = useCred.Count() > 0 ? useCred.First().ToString() : "N";
                _proxySetting.UseProxyCred = useProxyCred == "Y" ? true : false;
                _proxySetting.UserName = userName.Count() > 0 ? userName.First().ToString() : string.Empty;
                _proxySetting.Password = password.Count() > 0 ? password.First().ToString() : string.Empty;

                // The password is encrypted a second time inside the already decrypted XML, so it
                // needs its own GetData pass.
                if(!string.IsNullOrEmpty(_proxySetting.Password))
                {
                    _proxySetting.Password = GetData(_proxySetting.Password);
                }
            }

           
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility::ProxySetting()");   
            return _proxySetting;
        }

        /// <summary>
        /// This function gets the data decrypted
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string GetData(string input)
        {

            string data = string.Empty;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility:GetData()");
                // Returns an empty string when there is no Encryption instance. Unprotect errors
                // go to the caller.
                if (encryption != null)
                {
                    data = encryption.Unprotect(input);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility:GetData()");
            }
            catch (Exception)
            {
                throw;
            }
            return data;
        }

        /// <summary>
        /// This function gets the data Encrypted
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string SetData(string input)
        {

            string data = string.Empty;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility:GetData()");
                if (encryption != null)
                {
                    // Output is meant to be read back by GetData with the same configured key.
                    data = encryption.Protect(input);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility:GetData()");
            }
            catch (Exception)
            {
                throw;
            }
            return data;
        }

        /// <summary>
        /// This function gets checksum of a file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public string GetChecksum(string file)
        {
            try
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::GetChecksum()");
                string checkSum = string.Empty;
                using (FileStream stream = System.IO.File.OpenRead(file))
                {
                    // SHA-512 produces 64 bytes. BitConverter renders them as "AB-CD-...", and
                    // removing the dashes leaves 128 uppercase hex characters.
                    SHA512 sha = SHA512.Create();
                    byte[] checksum = sha.ComputeHash(stream);
                    checkSum = BitConverter.ToString(checksum).Replace("-", String.Empty);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility::GetChecksum()");
                return checkSum;
            }
            catch(Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Utility:GetChecksum():Exception occurred while doing checksum of the file."+ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// This function check the signature of the file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool ValidateSignature(string filePath)
        {
            bool isValidFile = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::ValidateSignature()");
                if (!String.IsNullOrEmpty(filePath))
                {
                    // A missing UtilityPath setting makes ToUpper throw, which is logged and
                    // rethrown. The result is read as a folder under the application base
                    // directory.
                    string utilitypath = ConfigurationManager.AppSettings["UtilityPath"].ToUpper();

                    if (!String.IsNullOrEmpty(utilitypath))
                    {
                        string query = AppDomain.CurrentDomain.BaseDirectory + utilitypath + "//signtool.exe";
                        // Embedded quotes are stripped and the whole path is wrapped in quotes, so
                        // a path with spaces reaches signtool as one argument.
                        filePath = string.Format("\"{0}\"", filePath.Replace("\"", string.Empty));
                        // /pa verifies against the default Authenticode policy.
                        string arguments = "verify /pa " + filePath;
                        string output = String.Empty;
                        int exitCode;
                        using (Process process = new System.Diagnostics.Process())
                        {
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.RedirectStandardOutput = true;
                            process.StartInfo.FileName = query;
                            process.StartInfo.Arguments = arguments;
                            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            process.StartInfo.CreateNoWindow = true;
                            process.Start();

                            StreamReader myOutput = process.StandardOutput;

                            // Standard output is read to the end before WaitForExit, so a full
                            // output pipe cannot leave both processes waiting. The file is valid
                            // when the tool exits with 0 and its output contains "success",
                            // matched case-insensitively.
                            output = myOutput.ReadToEnd();
                            process.WaitForExit();
                            exitCode = process.ExitCode;
                            process.Close();
                        }
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Utility:ValidateSignature():output :" + output);
                        if (exitCode == 0 && !string.IsNullOrEmpty(output) && output.ToLower().Contains("success"))
                        {
                            isValidFile = true;
                        }
                    }
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility:ValidateSignature()");
                return isValidFile;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Exception::InterpreterUtility:ValidateSignature()");
                throw;
            }

        }

        /// <summary>
        /// This function copies the file to folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public void CopyFile(string source, string destination)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::Utility::CopyFile()");
                // A missing source is not an error, and the method just returns.
                if (System.IO.File.Exists(source))
                {
                    // File.Copy without an overwrite flag throws when the target exists, so any
                    // existing destination is deleted first.
                    if (System.IO.File.Exists(destination))
                    {
                        System.IO.File.Delete(destination);
                    }

                    System.IO.File.Copy(source, destination);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::Utility::CopyFile()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Utility:CopyFile():Exception occurred while copying file." + ex.Message);
                throw;
            }
        }
    }
}
