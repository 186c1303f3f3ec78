/*
 * Reads appliance and proxy settings from two key=value properties files. Each getter passes a
 * fixed key and one of two CachedFile instances to GetPropertyValue, so a file is read again only
 * after it changes. The parameterless constructor uses fixed paths, and the other constructor
 * accepts any two paths.
 */
using System.Text.RegularExpressions;

namespace IXVEVO.Fms.Proxy
{
    public class RMApplianceInfo
    {
        private const string APPLIANCE_CONFIG = "/home/appliance/install/appliance.properties";
        private const string EXCLIENT_CONFIG = "/home/appliance/install/exclient.properties";

        private CachedFile applianceConfig;
        private CachedFile exclientConfig;

        public RMApplianceInfo()
            : this(APPLIANCE_CONFIG, EXCLIENT_CONFIG)
        {

        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "rma")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "exclient")]
        public RMApplianceInfo(string applianceConfigFile, string exclientConfigFile)
        {
            // Each CachedFile is created empty and reads its file on the first property access,
            // not here.
            this.applianceConfig = new CachedFile(applianceConfigFile);
            this.exclientConfig = new CachedFile(exclientConfigFile);
        }

        public string CustomerPin
        {
            get
            {
                return GetPropertyValue("com.hp.dws.bighorn.app.appliance.CustomerPin", this.applianceConfig);
            }
        }

        public string SerialNumber
        {
            get
            {
                return GetPropertyValue("com.hp.dws.bighorn.app.appliance.SerialNumber", this.applianceConfig);
            }
        }

        public string ProxyHost
        {
            get
            {
                return GetPropertyValue("web.proxy.host", this.exclientConfig);
            }
        }

        public string ProxyPort
        {
            get
            {
                return GetPropertyValue("web.proxy.port", this.exclientConfig);
            }
        }

        public string ProxyUser
        {
            get
            {
                return GetPropertyValue("web.proxy.username", this.exclientConfig);
            }
        }

        public string ProxyPass
        {
            get
            {
                return GetPropertyValue("web.proxy.password", this.exclientConfig);
            }
        }

        /// <summary>
        /// Returns the text after "key=" on the first line that starts with the key. For example,
        /// "web.proxy.port=8080" gives "8080", with no trimming or type conversion, so ProxyPort
        /// stays a string. Returns an empty string when configFile is null, when the file is
        /// missing or empty, or when no line matches. The key is inserted into the regular
        /// expression as written.
        /// </summary>
        public static string GetPropertyValue(string property, CachedFile configFile)
        {
            var result = string.Empty;
            
            if (configFile != null)
            {
                foreach (var line in configFile.Contents)
                {
                    var match = Regex.Match(line, string.Concat("^", property, "=(?'Property'.*)"));
                    if (match.Success)
                    {
                        result = match.Groups["Property"].Value;
                        break;
                    }
                }
            }
           
            return result;
        }
    }
}  
