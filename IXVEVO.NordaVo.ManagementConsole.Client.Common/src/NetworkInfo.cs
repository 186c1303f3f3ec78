/*
 * Gathers this machine's network settings into a new NetworkInfo: host and domain names, an IPv4
 * address and its subnet mask, a default gateway, up to three DNS servers, proxy details and the
 * local time zone. NetworkConfiguration runs the whole sequence, calling the private helpers in
 * turn and copying their results into the new object. The instance it is called on only supplies
 * the Encryption built in the constructor, which GetData uses to decrypt the proxy value read from
 * the registry. Helpers log begin and end messages and rethrow after logging. A failed registry
 * read of the proxy value is the exception: it is logged and skipped.
 */
#region Using Directives

using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Linq;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Security;

#endregion

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    public class NetworkInfo
    {
        //the Encryption class used to Unprotect the encrypted proxy tag
        private Encryption encryption;
        
        /// <summary>
        /// Builds the Encryption from a hash of the EncodeVal app setting when that setting exists.
        /// Without it, the Encryption receives an empty string instead of a hash.
        /// </summary>
        public NetworkInfo()
        {
            var hashedEncodeVal = string.Empty;
            if (ConfigurationManager.AppSettings["EncodeVal"] != null)
            {
                var encodeVal = ConfigurationManager.AppSettings["EncodeVal"].ToString();
                hashedEncodeVal = Security.Common.Hash(encodeVal);
            }
            encryption = new Encryption(hashedEncodeVal);
        }
        /// <summary>
        /// These properties only hold values. NetworkConfiguration fills them on the object it
        /// returns, and any it does not reach stay null, such as the proxy fields when the registry
        /// holds no proxy value.
        /// </summary>
        public int InstanceID { get; set; }
        public string Hostname { get; set; }
        public string ApplianceIP { get; set; }
        public string FullyQualifiedDomainName { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string SearchDomains { get; set; }
        public string PrimaryDNSIP { get; set; }
        public string SecondaryDNSIP { get; set; }
        public string TertiaryDNSIP { get; set; }
        public string WebProxyName { get; set; }
        public string WebProxyPort { get; set; }
        public string WebProxyUserName { get; set; }
        public string WebProxyPassword { get; set; }
        public string UseProxyCred { get; set; }
        public string DomainUser { get; set; }
        public string ProxyType { get; set; }
        public string MACAddress { get; set; }
        public string SID { get; set; }
        public string Timezone { get; set; }

        /// <summary>
        /// Returns a new NetworkInfo instead of filling this one, so callers must use the return
        /// value. The steps run in order. An exception from any step except the proxy registry read
        /// is logged and rethrown, so no partly filled object escapes.
        /// </summary>
        public NetworkInfo NetworkConfiguration()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::NetworkInfo:NetworkConfiguration()");
                var networkInfo = new NetworkInfo();
                IPAddress ipAddress = null;
                IPAddress subnetMask = null;

                // The local computer's DNS domain. It becomes SearchDomains and is reused below to
                // build the fully qualified name.
                var domainname = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                
                // An empty registry value gives InstanceID 0. A non-numeric value makes
                // Convert.ToInt32 throw FormatException, which the outer catch logs and rethrows.
                var instanceId = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstanceID").Trim();
                if ((instanceId != null) && (instanceId != string.Empty))
                {
                    networkInfo.InstanceID = Convert.ToInt32(instanceId);
                }
                else
                {
                    networkInfo.InstanceID = 0;
                }
                
                if (domainname != string.Empty)
                    networkInfo.SearchDomains = domainname.Trim();
                else
                    networkInfo.SearchDomains = string.Empty;
                
                var hostName = Dns.GetHostName();
                if (hostName != string.Empty)
                    networkInfo.Hostname = hostName;
                else
                    networkInfo.Hostname = string.Empty;
                
                // Appends the domain only when the host name does not already contain it. For
                // example, host ws01 and domain corp.local give ws01.corp.local. With an empty
                // domain, Contains returns true, so FullyQualifiedDomainName stays null, just as
                // it does when the host name already includes the domain.
                if (!hostName.Contains(domainname))
                    networkInfo.FullyQualifiedDomainName = hostName + "." + domainname;

                // When no network is available, ipAddress stays null. Below, that yields a null
                // ApplianceIP and an empty SubnetMask.
                if (!NetworkInterface.GetIsNetworkAvailable())
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "::NetworkInfo:NetworkConfiguration()Network is not available.");
                else
                {
                    // Takes the first IPv4 address the resolver lists for this host and skips IPv6
                    // entries. On a machine with several IPv4 addresses, the resolver's order
                    // decides which one is used.
                    var hostinfo = Dns.GetHostEntry(Dns.GetHostName());
                    foreach (var ipAdd in hostinfo.AddressList)
                    {
                        if (ipAdd.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddress = ipAdd;
                            break;
                        }
                    }
                }
                if (ipAddress != null)
                    networkInfo.ApplianceIP = ipAddress.ToString().Trim();
                else
                    networkInfo.ApplianceIP = null;
                
                //call function GetSubnetMask to get Subnet Mask for ipAddress
                subnetMask = GetSubnetMask(ipAddress);
                // GetSubnetMask returns its own argument when no adapter matches, so comparing
                // against ipAddress detects the not-found case. A null ipAddress comes back as
                // null and also gives an empty mask.
                if (subnetMask != null && subnetMask != ipAddress)
                    networkInfo.SubnetMask = subnetMask.ToString().Trim();
                else
                    networkInfo.SubnetMask = string.Empty;
                
                //call the Function DisplayGatewayAddresses to get the 
                //default Gatway.
                var gatwayIP = DisplayGatewayAddresses();
                // When no adapter reports a gateway, DefaultGateway stays null rather than empty.
                if (gatwayIP != null)
                    networkInfo.DefaultGateway = gatwayIP.ToString().Trim();
                
                //call the function GetDNSAddress to get the DNS Addresses
                //for one primary, secondary and tertiary DNS
                var DNSAddresses = GetDnsAdress();
                // Up to three DNS entries are mapped. With four or more, the first three are
                // taken.
                if (DNSAddresses.Count > 0)
                {
                    // Resetting to empty means slots beyond the number of servers read as empty
                    // strings. For example, two servers leave TertiaryDNSIP empty. An empty list
                    // skips this block, so all three stay null.
                    networkInfo.PrimaryDNSIP = string.Empty;
                    networkInfo.SecondaryDNSIP = string.Empty;
                    networkInfo.TertiaryDNSIP = string.Empty;
                    if (DNSAddresses.Count == 1)
                    {
                        if (DNSAddresses[0] != null)
                            networkInfo.PrimaryDNSIP = DNSAddresses[0];
                    }
                    else if (DNSAddresses.Count == 2)
                    {
                        if (DNSAddresses[0] != null)
                            networkInfo.PrimaryDNSIP = DNSAddresses[0];
                        if (DNSAddresses[1] != null)
                            networkInfo.SecondaryDNSIP = DNSAddresses[1];
                    }
                    else if (DNSAddresses.Count >= 3)
                    {
                        if (DNSAddresses[0] != null)
                            networkInfo.PrimaryDNSIP = DNSAddresses[0];
                        if (DNSAddresses[1] != null)
                            networkInfo.SecondaryDNSIP = DNSAddresses[1];
                        if (DNSAddresses[2] != null)
                            networkInfo.TertiaryDNSIP = DNSAddresses[2];
                    }
                }

                //Get the Proxy Tag from Registry
                //Decrypt it and for each element call a function to get each value 
                //assign to the class and return class to the calling function
                var proxyString = string.Empty;
                // A failed registry read is logged and swallowed. proxyString then stays empty,
                // and every proxy field is skipped.
                try
                {
                    proxyString = RegistryClass.RegClassInstance.GetRegistryFieldValue("Proxy");
                }
                catch (Exception ex)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NetworkInfo:AddProxyCredentials():" + ex.Message);
                }

                if (!string.IsNullOrEmpty(proxyString))
                {
                    if (!string.IsNullOrEmpty(proxyString))
                    {
                        // Decrypts the stored value and strips CRLF pairs before parsing it as
                        // XML. Malformed XML makes XDocument.Parse throw, and the outer handler
                        // catches it.
                        proxyString = GetData(proxyString);
                        proxyString = proxyString.Replace("\r\n", string.Empty);
                    }
                    var port = string.Empty;
                    var address = string.Empty;
                    var user = string.Empty;
                    var useCred = string.Empty;
                    var xmlData = XDocument.Parse(proxyString.Trim());
                    // Each query matches elements by name at any depth in the document, and only
                    // the first match of each is used.
                    var useDefault = from useDef in xmlData.Descendants("USEDEFAULT") select useDef.Value.ToString();
                    var addresses = from add in xmlData.Descendants("ADDRESS") select add.Value.ToString();
                    var ports = from prt in xmlData.Descendants("PORT") select prt.Value.ToString();
                    var useCreds = from useCr in xmlData.Descendants("USECRED") select useCr.Value.ToString();
                    var users = from usr in xmlData.Descendants("USER") select usr.Value.ToString();
                    if (useDefault.Count() > 0)
                    {
                        var useDefaultStr = useDefault.First().ToString();
                    }
                    address = addresses.Count() > 0 ? addresses.First().ToString() : string.Empty;
                    port = ports.Count() > 0 ? ports.First().ToString() : string.Empty;
                    // A missing USECRED element is treated as N, which maps to No below. The
                    // comparison upper-cases first, so y and Y both give Yes.
                    useCred = useCreds.Count() > 0 ? useCreds.First().ToString() : "N";
                    user = users.Count() > 0 ? users.First().ToString() : string.Empty;
                    // An empty or missing ADDRESS is shown as Default, while the port is copied as
                    // read, which may be empty.
                    if (address == string.Empty)
                        networkInfo.WebProxyName = "Default";
                    else
                        networkInfo.WebProxyName = address;
                    networkInfo.WebProxyPort = port;
                    if (useCred.ToUpper() == "Y")
                        networkInfo.UseProxyCred = "Yes";
                    else
                        networkInfo.UseProxyCred = "No";
                    // Starts an external process, so this cost is paid only when a proxy value is
                    // stored.
                    networkInfo.ProxyType = GetProxyType();
                    // A user written as DOMAIN\name counts as a domain user. A .\name user, which
                    // names a local account, or a bare name without a backslash, gives No.
                    if (user.Contains("\\") && (!user.Contains(".\\")))
                        networkInfo.DomainUser = "Yes";
                    else
                        networkInfo.DomainUser = "No";
                }
                // The time zone is read whether or not a proxy value was found.
                networkInfo.Timezone = TimeZone();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:NetworkConfiguration()");
                return networkInfo;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NetworkInfo:NetworkConfiguration()" + ex.Message);
                throw;
            }
        }

        ///<summary>
        ///Function Name: GetData
        ///Input Values : Encrypted string
        ///Returntype   : Decrypted String
        ///</summary>
        private string GetData(string input)
        {
            // Returns an empty string when there is no Encryption, and otherwise returns the
            // Unprotect result. Any exception passes to the caller unchanged.
            string data = string.Empty;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::NetworkInfo:GetData()");

                if(encryption!=null)
                    data = encryption.Unprotect(input);
                
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:GetData()");

            }
            catch (Exception)
            {
                throw;
            }
            return data;
        }

        /// <summary>
        /// Scans every adapter's IPv4 unicast addresses for one equal to address and returns its
        /// IPv4Mask. When none matches, or address is null, it returns address itself, which the
        /// caller treats as the not-found signal.
        /// </summary>
        private IPAddress GetSubnetMask(IPAddress address)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::NetworkInfo:GetSubnetMask(IPAddress address)");

                foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (var unicastIpAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastIpAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (address != null && address.Equals(unicastIpAddressInformation.Address))
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:GetSubnetMask(IPAddress address)");
                                return unicastIpAddressInformation.IPv4Mask;
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "End::NetworkInfo:GetSubnetMask(IPAddress address) ::Can't find subnetmask for IP address" + address);
                return address;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NetworkInfo:GetSubnetMask(IPAddress address)" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Walks all adapters without checking their status and overwrites gr with each gateway it
        /// sees. The result is the last gateway of the last adapter that has any, or null when none
        /// has one. Each such adapter's description is also written to the console.
        /// </summary>
        private IPAddress DisplayGatewayAddresses()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::NetworkInfo:DisplayGatewayAddresses()");
                IPAddress gr = null;
                var networkAdapters = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var adapter in networkAdapters)
                {
                    var adapterProperties = adapter.GetIPProperties();
                    var gateways = adapterProperties.GatewayAddresses;
                    if (gateways.Count > 0)
                    {
                        Console.WriteLine(adapter.Description);
                        foreach (var gateway in gateways)
                        {
                            gr = gateway.Address;
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:DisplayGatewayAddresses()");
                return gr;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NetworkInfo:DisplayGatewayAddresses()" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Collects the DNS servers of the first adapter whose status is Up, in that adapter's
        /// order, and returns at once, ignoring later adapters. An up adapter with no DNS servers
        /// gives an empty list. No up adapter at all leads to InvalidOperationException.
        /// </summary>
        private List<string> GetDnsAdress()
        {

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::NetworkInfo:GetDnsAdress()");
                var nics = NetworkInterface.GetAllNetworkInterfaces();
                var strNics = new List<string>();
                foreach (var adapter in nics)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        var properties = adapter.GetIPProperties();
                        var dnsAdd = properties.DnsAddresses;
                        foreach (var dns in dnsAdd)
                        {
                            strNics.Add(dns.ToString());
                        }
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:GetDnsAdress()");
                        return strNics;
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:GetDnsAdress()");
                throw new InvalidOperationException("Unable to find DNS Address");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NetworkInfo:DisplayGatewayAddresses()" + ex.Message);
                throw;
            }
        }

        ///<summary>
        ///This function gets the Proxy Type
        ///using the shell command.
        ///</summary>
        private string GetProxyType()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::NetworkInfo:GetProxyType()");
                string result = string.Empty;
                // Asks bitsadmin for the proxy usage of the NetworkService account. The text of
                // its output is parsed below.
                string cmd = "bitsadmin";
                string arg = " /util /getieproxy networkservice";
                
                var myProcess = new Process();
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.FileName = cmd;
                myProcess.StartInfo.Arguments = arg;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.Start();
                var myStreamReader = myProcess.StandardOutput;
                // Reading all output before WaitForExit keeps the child process from blocking on a
                // full output pipe.
                var myString = myStreamReader.ReadToEnd();
                myProcess.WaitForExit();
                myProcess.Close();
                result = myString;
                if (!string.IsNullOrEmpty(result))
                {
                    // Splits on the literal Proxy usage: marker and keeps the text after its first
                    // occurrence. It then drops CRLF pairs, trims leading spaces and keeps the
                    // first space-separated token. Output with no marker gives an empty result,
                    // and empty output is returned unchanged.
                    string[] arr1 = Regex.Split(result, "Proxy usage:");
                    if (arr1.Length > 1)
                    {
                        if (!string.IsNullOrEmpty(arr1[1]))
                        {
                            result = arr1[1].Replace("\r\n", string.Empty);
                            string[] arr2 = Regex.Split(result.TrimStart(), " ");
                            if (!string.IsNullOrEmpty(arr2[0]))
                                result = arr2[0].Trim();
                            else
                                result = string.Empty;
                        }
                    }
                    else
                        result = string.Empty;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:GetProxyType()");
                return result;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NetworkInfo:GetProxyType()" + ex.Message);
                throw;
            }

        }

        ///<summary>
        ///This function gets the TimeZone
        /// from .Net TimeZoneInfo Class
        ///output: string
        ///</summary>
        private string TimeZone()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::NetworkInfo:TimeZone()");
                // Looks the local zone up again by its Id and returns its DisplayName. If
                // FindSystemTimeZoneById cannot find the Id, the exception is logged and rethrown.
                var mTimeZone = TimeZoneInfo.Local;
                TimeZoneInfo tzinfo = null;
                if (mTimeZone != null)
                {
                    var strZoneId = mTimeZone.Id;
                    tzinfo = TimeZoneInfo.FindSystemTimeZoneById(strZoneId);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "End::NetworkInfo:TimeZone()");
                return tzinfo.DisplayName;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NetworkInfo:TimeZone()" + ex.Message);
                throw ex;
            }
        }
    }
}
