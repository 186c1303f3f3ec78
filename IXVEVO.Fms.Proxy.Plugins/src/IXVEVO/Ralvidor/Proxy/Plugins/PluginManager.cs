/*
 * Keeps one process-wide list of plugin entries, each built by a factory and found by asking every
 * entry whether it matches a command and version. A repeating timer, whose period in days comes
 * from configuration, shuts down and drops entries that have been idle longer than that period and
 * have no current users. Singleton creation, the timer callback and every read or change of the
 * list after construction share one static lock, so lookups, additions and cleanups never overlap.
 * Dispose stops only the timer, while CleanupAll shuts down every remaining plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Common.Http;
using System.Timers;

namespace IXVEVO.Fms.Proxy.Plugins
{
    public class PluginManager : IPluginManager, IDisposable
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(PluginManager));

        /// <summary>
        /// Static, so all instances share this one lock for both singleton creation and the plugin
        /// list.
        /// </summary>
        private static readonly Object syncRoot = new Object();
        /// <summary>
        /// Volatile so the unlocked first check in Instance reads a fully published object.
        /// </summary>
        private static volatile PluginManager instance = null;

        private bool disposed = false;

        private List<IPluginInfo> plugins = null;
        private Timer cleanupCheckTimer = null;
        internal TimeSpan interval = TimeSpan.Zero;
        private IPluginInfoFactory pluginFactory = null;

        public static PluginManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check inside the lock lets only one of two threads that both
                        // passed the first check construct the manager.
                        if (instance == null)
                        {
                            instance = new PluginManager(new PluginInfoFactory(), ConfigFile.Instance);
                        }
                    }
                }
                return instance;
            }
        }

        internal PluginManager(IPluginInfoFactory pluginFactory, IConfigFile configFile)
        {
            this.pluginFactory = pluginFactory;
            this.plugins = new List<IPluginInfo>();

            this.cleanupCheckTimer = new Timer();

            int intervalInDays = 0;
            // A failed parse leaves 0, which the range check turns into 7, as does an out-of-range
            // value such as "20".
            int.TryParse(configFile.GetConfigItem("CleanupTimerIntervalInDays", "7"), out intervalInDays);
            if (intervalInDays < 1 || intervalInDays > 14)
            {
                intervalInDays = 7;
            }
            this.interval = TimeSpan.FromDays(intervalInDays);

            this.cleanupCheckTimer.Elapsed += new ElapsedEventHandler(CleanupUnusedPlugins);

            StartCleanupTimer();
        }

        public void AddPlugin(string command, string version, string pluginAssembly, string path)
        {
            Guard.ArgumentNotNullOrEmpty(command, "command");
            Guard.ArgumentNotNullOrEmpty(version, "version");
            Guard.ArgumentNotNullOrEmpty(pluginAssembly, "pluginAssembly");
            Guard.ArgumentNotNullOrEmpty(path, "path");

            // A null result is silently skipped. No duplicate check is made, so a second entry for
            // the same command and version is stored but GetPlugin keeps returning the earlier
            // one.
            IPluginInfo pluginInfo = pluginFactory.Create(command, version, pluginAssembly, path);
            if (pluginInfo != null)
            {
                lock (syncRoot)
                {
                    plugins.Add(pluginInfo);
                }
                tracer.DebugMsg("Added plugin: " + pluginInfo.FullName);
            }
        }

        public IPluginInfo GetPlugin(string command, string version)
        {
            Guard.ArgumentNotNullOrEmpty(command, "command");
            Guard.ArgumentNotNullOrEmpty(version, "version");

            lock (syncRoot)
            {
                IPluginInfo info = plugins.Find((a) =>
                {
                    return a.PluginMatch(command, version);
                });
                tracer.DebugMsg("Plugin " + (info != null ? "exists:" : "does not exist: ") + PluginInfo.FullPluginName(command, version));
                return info;
            }
        }

        internal void CleanupUnusedPlugins(object sender, ElapsedEventArgs e)
        {
            lock (syncRoot)
            {
                // One timestamp serves both passes below. With a 7-day interval, an entry last
                // used 8 days ago with a usage count of 0 is shut down and removed, while the same
                // entry with a count of 1 is kept.
                DateTime today = DateTime.Now;
                tracer.DebugMsg("Before Cleaning up unused plugins.  Plugin Count: " + plugins.Count);
                plugins.FindAll(
                    (a) => { return (today - a.TimeLastUsed) > interval && a.CurrentUsageCount == 0; }
                    ).ForEach(
                        (a) => { a.Shutdown(); }
                    );

                // Removal runs after the shutdown pass and uses the same test, so only entries
                // already shut down are dropped.
                plugins.RemoveAll(
                    (a) => { return (today - a.TimeLastUsed) > interval && a.CurrentUsageCount == 0; }
                );
                tracer.DebugMsg("After Cleaning up unused plugins.  Plugin Count: " + plugins.Count);
            }
        }

        public void CleanupAll()
        {
            lock (syncRoot)
            {
                plugins.ForEach((a) => { a.Shutdown(); });
                plugins.Clear();
            }
        }

        internal void StartCleanupTimer()
        {
            // Stopping first makes the new interval count from now. Seven days gives 604,800,000
            // ms, and AutoReset makes the check repeat.
            cleanupCheckTimer.Stop();
            cleanupCheckTimer.Interval = interval.TotalMilliseconds;
            cleanupCheckTimer.AutoReset = true;
            cleanupCheckTimer.Enabled = true;
            cleanupCheckTimer.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///  Cleanup
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Plugins are not shut down here; call CleanupAll for that.
                    if (cleanupCheckTimer != null)
                    {
                        // A new delegate for the same method and target compares equal, so this
                        // removes the handler added in the constructor.
                        cleanupCheckTimer.Elapsed -= new ElapsedEventHandler(CleanupUnusedPlugins);
                        cleanupCheckTimer.Dispose();
                        cleanupCheckTimer = null;
                    }
                }
                disposed = true;
            }
        }
    }
}
