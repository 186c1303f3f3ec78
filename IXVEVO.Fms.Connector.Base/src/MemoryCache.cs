/*
 * Holds one process-wide list of request URI host strings, created empty on first access and
 * shared by every caller, who add to it or read it directly.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base
{
    public static class MemoryCache
    {
        private static List<string> remoteEwsList;

        public static List<string> RemoteEwsRequestUriHost
        {
            get 
            {
                if (remoteEwsList == null)
                {
                    remoteEwsList = new List<string>();
                }
                return remoteEwsList; 
            }
        }
    }
}
