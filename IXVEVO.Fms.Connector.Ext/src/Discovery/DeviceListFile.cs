/*
 * Loads IPv4-style addresses from a local text file, one per line, and keeps them current by
 * watching the file for writes. The constructor resolves the path and reads the file once. It then
 * attaches a FileSystemWatcher, whose change handler waits and rereads the file. Each read builds
 * a fresh list, and MergeAddresses swaps it in and raises IPAddressCollectionChanged only when the
 * set of addresses differs. One static lock guards the list swap, the reread timing and the merge
 * for every instance in the process.
 */
namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;

    using IXVEVO.Fms.Common.Code.EventRouter;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;

    public class DeviceListFile : IDeviceListFile, IDisposable
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceListFile));

        /// <summary>
        /// Static, so change handling and merges in all DeviceListFile instances are serialized
        /// against one another, not just within one file.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Time of the last watcher-triggered reread; MinValue lets the first change event pass the
        /// threshold check, and the constructor's initial read does not set it.
        /// </summary>
        DateTime lastRead = DateTime.MinValue;

        /// <summary>
        /// Serves both as the debounce window and as the pause before rereading a changed file.
        /// </summary>
        readonly TimeSpan lastReadThreshold = TimeSpan.FromMilliseconds(3000);

        private List<string> ipAddressList;

        private FileSystemWatcher watcher;

        public event EventHandler IPAddressCollectionChanged;

        public string FileName { get; private set; }

        public IReadOnlyCollection<string> IPAddressCollection
        {
            get
            {
                // Returns the current list object; merges assign a new list instead of editing
                // this one, so a caller holding the result keeps the older snapshot.
                lock (syncRoot)
                {
                    return this.ipAddressList;
                }
            }
        }




        public DeviceListFile(string filePath)
        {
            this.ipAddressList = new List<string>();

            try
            {
                // A path such as C:\data\devices.txt parses as a local file URI and becomes its
                // LocalPath; a non-file or remote URI leaves FileName null with only a warning,
                // and a string Uri rejects, such as a relative path, is kept as given.
                Uri uri = new Uri(filePath);
                if (uri.IsFile && uri.IsLoopback)
                {
                    this.FileName = uri.LocalPath;
                }
                else
                {
                    Tracer.WarningMsg("DeviceListFile {0} is not a local file", null, filePath);
                }
            }
            catch (Exception)
            {
                this.FileName = filePath;
            }

            // With no existing file, no watcher is created, so this instance never sees later
            // edits and its collection stays empty.
            if (!string.IsNullOrWhiteSpace(FileName) && File.Exists(FileName))
            {
                ReadAndMergeDeviceListFile();
                // The watcher observes the containing directory filtered to the file name;
                // GetFullPath resolves a bare name against the current directory.
                watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(FileName)), Path.GetFileName(FileName));
                watcher.NotifyFilter = NotifyFilters.LastWrite;
                watcher.Changed += OnChanged;
                watcher.EnableRaisingEvents = true;
                Tracer.InfoMsg("Watching DeviceListFile {0} for changes.", null, FileName);
            }
            else
            {
                Tracer.WarningMsg("DeviceListFile {0} does not exist", null, FileName);
            }
        }



        void OnChanged(object source, FileSystemEventArgs e)
        {
            if (e != null && e.FullPath == Path.GetFullPath(this.FileName))
            {
                lock (syncRoot)
                {
                    // A single save can raise several Changed events; only one outside the window
                    // causes a reread, and events queued on the lock meanwhile find lastRead fresh
                    // and are skipped.
                    if (DateTime.Now - lastRead > lastReadThreshold)
                    {
                        Tracer.InfoMsg("DeviceListFile {0} changed", null, this.FileName);
                        // The pause runs while the lock is held, and lastRead is set after it, so
                        // the window is counted from the reread: an event at t=0 sleeps until
                        // t=3s, and events before t=6s are skipped.
                        Thread.Sleep(lastReadThreshold);
                        lastRead = DateTime.Now;
                        ReadAndMergeDeviceListFile();
                    }
                    else
                    {
                        Tracer.DebugMsg("DeviceListFile {0} last read within threshold.  Skipping...", null, this.FileName);
                    }
                }
            }

        }

        void ReadAndMergeDeviceListFile()
        {
            List<string> newIPAddressList = new List<string>();
            try
            {
                using (StreamReader sr = new StreamReader(this.FileName))
                {
                    Regex regEx = new Regex("^(?:[0-9]{1,3}\\.){3}[0-9]{1,3}$");
                    string ipAddress;
                    while ((ipAddress = sr.ReadLine()) != null)
                    {
                        ipAddress = ipAddress.Trim();
                        if (regEx.IsMatch(ipAddress))
                        {
                            if (!newIPAddressList.Contains(ipAddress))
                            {
                                Tracer.DebugMsg("Adding IPAddress={0}", null, ipAddress);
                                newIPAddressList.Add(ipAddress);
                            }
                        }
                        else
                        {
                            Tracer.DebugMsg("Skipping invalid entry: IPAddress={0}", null, ipAddress);
                        }
                    }
                }
                MergeAddresses(newIPAddressList);
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("Exception while reading DeviceListFile {0}", ex, this.FileName);
            }
            Tracer.InfoMsg("DeviceListFile found {0} entries", null, newIPAddressList.Count);
        }

        /// <summary>
        /// Set difference both ways decides whether anything changed, so a pure reorder such as
        /// [a,b] to [b,a] raises no event. The event is invoked inside the static lock, so handlers
        /// run while holding it.
        /// </summary>
        private void MergeAddresses(List<string> newIPAddresses)
        {
            lock (syncRoot)
            {
                List<string> removedIPAddresses = this.ipAddressList.Except(newIPAddresses).ToList();
                List<string> addedIPAddresses = newIPAddresses.Except(this.ipAddressList).ToList();

                if (removedIPAddresses.Any() || addedIPAddresses.Any())
                {
                    Tracer.InfoMsg("IPAddressCollection has changed");
                    this.ipAddressList = newIPAddresses;
                    this.IPAddressCollectionChanged?.Invoke(this, null);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the watcher is released; the address list and event subscribers are left as they
        /// are.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
                return;

            if (watcher != null)
            {
                watcher.Dispose();
                watcher = null;
            }
        }

    }
}
