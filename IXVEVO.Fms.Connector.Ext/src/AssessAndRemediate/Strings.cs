using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    /// <summary>
    /// Marker values that the device returns for secret items, and the upper-case names of the
    /// items treated as secrets.
    /// </summary>
    internal static class Strings
    {
        public const string NotSet = "NOT_SET";
        public const string Set = "SET";
        public const string SetMatch = "SET_MATCH";
        public const string SetNoMatch = "SET_NOMATCH";
	    public const string SetUnknownMatch = "SET_UNKNOWNMATCH";
        
        /// <summary>
        /// Names must be upper case, because callers upper-case the item name before looking it up.
        /// </summary>
        public static List<string> SecretConfigs
        {
            get
            {
                return new List<string>
                    {
			            "ADMINPASSWORD",
			            "WEBPROXYSERVERPASSWORD",
			            "PJLPASSWORD",
			            "SNMPV3CREDENTIALS",
			            "FILESYSTEMPASSWORD",
                        "GETCOMMUNITYNAME",
                        "SETCOMMUNITYNAME"
                    };
            }
        }
    }
}
