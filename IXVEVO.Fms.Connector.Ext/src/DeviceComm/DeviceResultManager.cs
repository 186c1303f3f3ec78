using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.Discovery;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceResultManager : IDeviceResultManager
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer("DeviceResultManager", typeof(DeviceResultManager));

        private readonly IDeviceCache deviceCache;
        private readonly IFile file;
        private readonly IConfigFile configFile;
        private readonly IDeviceListDeviceManager deviceListDevMgr;
        private readonly IJsonConvert jsonConvert = new JsonConvertWrapper();

        private readonly object fileLock = new object();

        /// <summary>
        /// Constructs a new DeviceResultManager.
        /// </summary>
        /// <param name="deviceCache">The DeviceCache where device results are stored.</param>
        /// <param name="configFile">The config file to get settings from.</param>
        /// <param name="file">The File utility used to save the file.</param>
        public DeviceResultManager(
            IDeviceCache deviceCache,
            IConfigFile configFile,
            IFile file,
            IDeviceListDeviceManager deviceListDevMgr)
        {
            Guard.ArgumentNotNull(deviceCache, nameof(deviceCache));
            Guard.ArgumentNotNull(configFile, nameof(configFile));
            Guard.ArgumentNotNull(file, nameof(file));
            Guard.ArgumentNotNull(deviceListDevMgr, nameof(deviceListDevMgr));

            this.deviceCache = deviceCache;
            this.configFile = configFile;
            this.file = file;
            this.deviceListDevMgr = deviceListDevMgr;
        }

        /// <summary>
        /// Gathers information obtained in a scan and places it in a JSON file at the path
        /// specified by the config file. Directories are created if necessary.
        /// </summary>
        public IEnumerable<DeviceResult> WriteResultsToFileFromConfigFile()
        {
            const string defaultFilename = "JAMC_Troubleshooting.json";
            string resultsJson;

            // When the setting is absent, nothing is written and null is returned, which is
            // different from the empty sequence returned when there are no devices.
            string resultsJsonPath = configFile.GetConfigItem("DeviceResultsUri");

            if (resultsJsonPath == null)
            {
                tracer.InfoMsg("WriteResultsToFileFromConfigFile() null Device Results URI.");
                return null;
            }

            tracer.DebugMsg("DeviceResultsUri read from config file = " + resultsJsonPath);

            // Grab portion of URI we need
            try
            {
                resultsJsonPath = new Uri(resultsJsonPath).LocalPath;
            }
            catch (UriFormatException)
            {
                tracer.ErrorMsg("Invalid URI path. {0}", null, resultsJsonPath);
                throw new DeviceResultManagerException();
            }

            tracer.DebugMsg("DeviceResultsUri modified path = " + resultsJsonPath);

            // If the URI in the Config contains the filename, use that. Otherwise, use the default filename.
            string resultsFilename = defaultFilename;

            // If a file was in the URI, use it.
            if (!String.IsNullOrEmpty(file.GetExtension(resultsJsonPath)))
            {
                resultsFilename = file.GetFileName(resultsJsonPath);
                resultsJsonPath = file.GetDirectoryName(resultsJsonPath);
                tracer.DebugMsg("Filename detected. File: {0} Path: {1}.", null, new[] { resultsFilename, resultsJsonPath });
            }

            // Get all the devices in the cache
            var devices = deviceCache.GetDevices()?.Select(x => new DeviceResult(x));

            if (devices == null)
            {
                devices = new List<DeviceResult>();
            }

            tracer.DebugMsg("Retrieved {0} devices from the cache.", null, devices.Count());

            // Special processing to fill in missing results for devices that were never successful asset dlded
            // or any type of SNMP query.
            devices = SetMissingDeviceResults(devices);
            // Special processing to fill in any devices that were auto-added to the results json
            // e.g. because they were EWS device but not in the json.
            devices = SetFoundNotSupportedDeviceResults(devices);

            // With no devices, the existing file is left untouched rather than overwritten with an
            // empty array.
            if (!devices.Any())
            {
                tracer.InfoMsg("DeviceResultsUri there are no results to write.");
                return devices;
            }

            // Serialize the results before requesting the file lock.
            try
            {
                resultsJson = jsonConvert.SerializeObjectIndentedFormatting(devices);
            }
            catch (JsonSerializationException serializationException)
            {
                tracer.ErrorMsg("Error in serialization of device results.", serializationException);
                // A serialization failure returns null and leaves the file unchanged, unlike I/O
                // failures, which throw.
                return null;
            }

            // write the file
            lock (fileLock)
            {
                CreateDirAndWriteFile(resultsJsonPath, resultsFilename, resultsJson);
            }

            return devices;
        }

        /// <summary>
        /// Permission and I/O failures are logged with the full path and rethrown as
        /// DeviceResultManagerException without the inner exception. Other exceptions pass through
        /// unchanged.
        /// </summary>
        private void CreateDirAndWriteFile(string path, string resultsFilename, string jsonResults)
        {
            try
            {
                // Create the path if it doesn't exist.
                if (!file.DirectoryExists(path))
                {
                    tracer.InfoMsg("Directory: {0} does not exist. Creating path.", null, path);
                    file.CreateDirectory(path);
                }

                tracer.InfoMsg("Writing device results to " + Path.Combine(path, resultsFilename));
                file.WriteAllText(Path.Combine(path, resultsFilename), jsonResults);
            }
            // If access to the path is insufficient, log the error, and throw a DeviceResultManagerException.
            // the caller is expected to handled the issue.
            catch (Exception exception) when (exception is UnauthorizedAccessException || exception is SecurityException)
            {
                tracer.ErrorMsg("No permissions for path: {0}.", null, Path.Combine(path, resultsFilename));
                throw new DeviceResultManagerException();
            }
            catch (System.IO.IOException)
            {
                tracer.ErrorMsg("Failed to write to file or create directory {0}.", null, Path.Combine(path, resultsFilename));
                throw new DeviceResultManagerException();
            }
        }

        /// <summary>
        /// This function will take the current results and add a NotFound DeviceResult for
        /// any IP that was in the devices list, but not in the cache and not in the results.
        /// </summary>
        /// <param name="results">The results to compare to the Devices list.</param>
        /// <returns>Returns the modified results parameter.</returns>
        private IEnumerable<DeviceResult> SetMissingDeviceResults(IEnumerable<DeviceResult> results)
        {
            if (results == null)
            {
                return null;
            }
            IReadOnlyCollection<string> missingIPs = deviceListDevMgr.GetMissing;

            if (missingIPs == null || missingIPs.Count == 0)
            {
                tracer.InfoMsg("No Missing Device Results Found.");
                return results;
            }
            tracer.InfoMsg("Found {0} Missing Devices.", null, missingIPs.Count);

            // A local copy is taken so removals do not change the collection owned by the device
            // list manager.
            var localCopyMissingIPs = missingIPs.ToList();

            // Remove any missing IPs where we have a result... could occur if a device doesn't
            // support SNMP but the asset doc fails for some reason.
            foreach (var result in results)
            {
                // Only one occurrence of each IP is removed per result. If the missing list holds
                // duplicates, a NotFound entry can still be added for an IP that has a result.
                if (localCopyMissingIPs.Contains(result.IPAddress))
                {
                    localCopyMissingIPs.Remove(result.IPAddress);
                }
            }

            // Create a NotFound DeviceResult for each IP that was in the Devices list
            // but not found by SNMP or the asset doc
            var newResults = results.ToList();
            // Each NotFound entry carries only the IP address and discovery result. All other
            // fields stay null or false.
            foreach (var ip in localCopyMissingIPs)
            {
                DeviceResult missingResult = new DeviceResult()
                {
                    IPAddress = ip,
                    DiscoveryResult = DeviceDiscoveryResult.NotFound.ToString(),
                };

                newResults.Add(missingResult);
            }

            return newResults;
        }

        /// <summary>
        /// This function will take the current results and add a Found but Not Supported DeviceResult for
        /// any IP that was in the results but not in the device cache, e.g. an EWS device in the DeviceList.
        /// </summary>
        /// <param name="results">The results to compare to the Devices list.</param>
        /// <returns>Returns the modified results parameter.</returns>
        private IEnumerable<DeviceResult> SetFoundNotSupportedDeviceResults(IEnumerable<DeviceResult> results)
        {
            if (results == null)
            {
                return null;
            }
            IReadOnlyCollection<string> foundIPs = deviceListDevMgr.GetFound;

            if (foundIPs == null || foundIPs.Count == 0)
            {
                tracer.InfoMsg("No Found Devices.");
                return results;
            }

            tracer.InfoMsg("{0} Found Devices.", null, foundIPs.Count);

            // Add a FoundNotSupported DeviceResult for each IP that was not already 
            // in the results list.
            var resultsList = results.ToList();
            foreach (var ipAddress in foundIPs)
            {
                // The comparison is an exact string match on IPAddress, so differently formatted
                // forms of the same address count as distinct. The check sees entries added
                // earlier in this loop, so duplicate found IPs yield only one entry.
                if (!resultsList.Any(result => result.IPAddress == ipAddress))
                {
                    DeviceResult newResult = new DeviceResult()
                    {
                        IPAddress = ipAddress,
                        DiscoveryResult = DeviceDiscoveryResult.FoundNotSupported.ToString()
                    };

                    resultsList.Add(newResult);
                }
            }

            return resultsList;
        }
    }

    [Serializable]
    public class DeviceResultManagerException : Exception
    {
        private const string devResultMngrException = "Device Result Manager Exception occurred. See logs.";

        public DeviceResultManagerException() : this(devResultMngrException)
        {
        }

        public DeviceResultManagerException(string message) : base(message)
        {
        }

        /// <summary>
        /// The inner exception keeps the generic "see logs" message.
        /// </summary>
        public DeviceResultManagerException(Exception innerException) : this(devResultMngrException, innerException)
        {
        }

        public DeviceResultManagerException(string message, Exception innerException) : base(message, innerException)
        {
        }

#pragma warning disable CA1506
        /// <summary>
        /// Serialization constructor required so the exception can cross serialization boundaries,
        /// as its Serializable attribute implies.
        /// </summary>
        protected DeviceResultManagerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
#pragma warning restore CA1506
    }
}
