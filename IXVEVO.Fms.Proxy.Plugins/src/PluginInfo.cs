namespace IXVEVO.Fms.Proxy.Plugins
{
    using Common;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.MefContract;
    using IXVEVO.Fms.Common.Utility;
    using MefComposer;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Threading;
    using ProxyAPI = IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// Plugin level abstraction
    /// Contains an appdomain dedicated to this plugin instruction and version
    /// Contains the abstractions to the Composer that is used within the appdomain for plugin creation
    /// Contains methods that allow for constrctions of the composers and subsequent execution of the plugin commands
    /// </summary>
    public class PluginInfo : IPluginInfo
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(PluginInfo));
        /// <summary>
        /// Both lock objects are static, so every PluginInfo instance shares them, and the usage
        /// counters and task tables of all plug-ins are serialized against each other.
        /// </summary>
        private static readonly object updateSync = new object();
        private static readonly object threadSync = new object();
        /// <summary>
        /// This table is keyed by resource UniqueId, and each entry holds the task's Composer
        /// together with its thread, which is null for synchronous runs.
        /// </summary>
        private Dictionary<string, Tuple<Composer, Thread>> threads;

        public string FullName { get { return FullPluginName(this.Instruction, this.Version); } }

        public string Instruction { get; private set; }

        public string Version { get; private set; }

        public string Assembly { get; private set; }

        public string Path { get; private set; }

        public int CurrentUsageCount { get; private set; }

        public int TotalUsageCount { get; private set; }

        public AppDomain Domain { get; private set; }

        public DateTime TimeLastUsed { get; private set; }

        /// <summary>
        /// Case insensitive compare of "[Instruction_Version]" name (Instruction_Version) with what the "[Instruction_Version]" name of this plugin.
        /// </summary>
        /// <param name="instruction">instruction</param>
        /// <param name="version">version</param>
        /// <returns>True is matched, otherwise False.</returns>
        public bool PluginMatch(string instruction, string version)
        {
            // Two names match ignoring case, so "Backup_1.0" and "backup_1.0" refer to the same
            // plug-in.
            if (string.Compare(this.FullName, FullPluginName(instruction, version), StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        public PluginInfo(string instruction, string version, string pluginAssembly, string path)
        {
            try
            {
                this.Instruction = instruction;
                this.Version = version;
                this.Assembly = pluginAssembly;
                this.Path = path;
                this.TimeLastUsed = DateTime.Now;
                this.CurrentUsageCount = 0;
                this.TotalUsageCount = 0;
                this.threads = new Dictionary<string, Tuple<Composer, Thread>>();

                // Each plugin gets its own shadow-copying AppDomain, in which a Composer loads the plugin.
                var appDomainSetup = new AppDomainSetup
                {
                    ApplicationName = this.FullName,
                    ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    CachePath = DirectoryFinder.GetDynamicComposedDirectory(),
                    ShadowCopyFiles = "true",
                    ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                    ShadowCopyDirectories = DirectoryFinder.GetDynamicPluginsDirectory(this.FullName) + ";" + AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                };

                // Loading the plug-in once here makes a composition failure surface while the
                // plug-in is being registered instead of on its first task.
                this.Domain = AppDomain.CreateDomain(this.FullName, AppDomain.CurrentDomain.Evidence, appDomainSetup);
                var plugin = (Composer)this.Domain.CreateInstanceAndUnwrap(typeof(Composer).Assembly.FullName, typeof(Composer).FullName);
                plugin.LoadPlugin(this.Path, this.Assembly);
            }
            catch (ComposerException ex)
            {
                throw new PluginException(ProxyAPI.PluginsUpdateInfoStatus.Failed, ProxyAPI.PluginsUpdateInfoReason.ComposerError, "Composer could not compose plugin: " + this.FullName, ex);
            }
            catch (Exception ex)
            {
                // Any failure other than a ComposerException is also reported with reason
                // ComposerError, and only the message tells the two cases apart.
                throw new PluginException(ProxyAPI.PluginsUpdateInfoStatus.Failed, ProxyAPI.PluginsUpdateInfoReason.ComposerError, "AppDomain could not be created for plugin: " + this.FullName, ex);
            }
        }

        /// <summary>
        /// Service call from management service to cancel this plugin instruction instance.
        /// </summary>
        /// <param name="resource">Resource</param>
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "By design.")]
        public void Cancel(MefResource resource)
        {
            Guard.ArgumentNotNull(resource, "resource");
            Composer plugin = null;

            // Get the plugin thread to execute the plugin - don't hold threadSync and call long lasting 
            // operation like Task.Wait, Thread.Join, or Monitor.Wait that may causing deadlocking with worker threads.
            try
            {
                // Only the Composer lookup happens under the lock, and CancelPlugin is called
                // after it is released so that a long cancel cannot block the worker threads,
                // which need the lock to unregister.
                lock (threadSync)
                {
                    if (this.threads.ContainsKey(resource.UniqueId))
                    {
                        plugin = this.threads[resource.UniqueId].Item1;
                    }
                }

                // An id that is unknown or has already finished is ignored without any error.
                if (plugin != null)
                {
                    tracer.DebugMsg(this.DebugPluginMessage("Attempting Cancel", resource));
                    plugin.CancelPlugin();
                    tracer.DebugMsg(this.DebugPluginMessage("Canceled", resource));
                }
            }
            catch
            {
                // Don't kill proxy
            }
        }

        /// <summary>
        /// Debug informational messages as to the plugin we are talking about
        /// </summary>
        /// <param name="output">debug message</param>
        /// <param name="resource">plugin resource information</param>
        /// <returns>plugin debug message</returns>
        public string DebugPluginMessage(string output, MefResource resource)
        {
            Guard.ArgumentNotNull(output, "output");
            Guard.ArgumentNotNull(resource, "resource");

            return string.Format(CultureInfo.CurrentCulture, "{0}[{1}]: {2}", this.FullName, resource.UniqueId, output);
        }

        /// <summary>
        /// Determine if an instruction task with given id exists.
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <returns>true if exist. false otherwise.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "By design.")]
        public bool TaskExists(MefResource resource)
        {
            Guard.ArgumentNotNull(resource, "resource");

            lock (threadSync)
            {
                if (this.threads.ContainsKey(resource.UniqueId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Wait for an instruction task given by id to complete.
        /// </summary>
        /// <param name="resource">Resource</param>
        public void WaitForTask(MefResource resource)
        {
            Guard.ArgumentNotNull(resource, "resource");
            Thread thread = null;

            lock (threadSync)
            {
                if (this.threads.ContainsKey(resource.UniqueId))
                {
                    thread = this.threads[resource.UniqueId].Item2;
                }
            }

            // Join happens outside the lock, because the finishing task takes threadSync to remove
            // itself and would otherwise deadlock against this wait.
            if (thread != null)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Create the plugin instance ready for execution and create a new
        /// thread to do the execution.
        /// </summary>
        /// <param name="resource">Resource client sent in</param>
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "By design.")]
        public void RunAsync(MefResource resource)
        {
            Guard.ArgumentNotNull(resource, "resource");

            try
            {
                // Each task gets a fresh Composer in the plug-in's domain, so concurrent tasks
                // never share plug-in state.
                var plugin = (Composer)this.Domain.CreateInstanceAndUnwrap(typeof(Composer).Assembly.FullName, typeof(Composer).FullName);
                plugin.LoadPlugin(this.Path, this.Assembly);

                // Create the thread
                var job = new ThreadStart(() =>
                {
                    try
                    {
                        this.RunTask(resource);
                    }
                    catch (Exception ex)
                    {
                        // Don't kill proxy
                        tracer.DebugMsg(this.DebugPluginMessage("Failed: " + ex.Message, resource));
                    }
                });
                var thread = new Thread(job);
                lock (threadSync)
                {
                    // The entry must be registered before the thread starts, because RunTask looks
                    // up its Composer by UniqueId and would skip execution if the entry were not
                    // there yet.
                    if (this.threads.ContainsKey(resource.UniqueId))
                    {
                        // A duplicate id throws inside the try block and therefore reaches the
                        // caller wrapped a second time as "Plugin did not execute successfully".
                        throw new PluginException("Plugin task already exists. " + resource.FullName + "[" + resource.UniqueId + "]");
                    }

                    this.threads.Add(resource.UniqueId, new Tuple<Composer, Thread>(plugin, thread));
                }

                thread.Start();
            }
            catch (Exception ex)
            {
                throw new PluginException("Plugin did not execute successfully: " + this.FullName, ex);
            }
        }

        /// <summary>
        /// Create the plugin instance ready for execution.
        /// Call is synchronous, execution thread will wait until task completes.
        /// </summary>
        /// <param name="resource">Resource client sent in</param>
        /// <param name="updateResults">Interface for posting updates</param>
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "By design.")]
        public void RunSync(MefResource resource, ProxyAPI.IPostPluginsResults updateResults)
        {
            Guard.ArgumentNotNull(resource, "resource");

            try
            {
                var plugin = (Composer)this.Domain.CreateInstanceAndUnwrap(typeof(Composer).Assembly.FullName, typeof(Composer).FullName);
                plugin.LoadPlugin(this.Path, this.Assembly);
                plugin.PostPluginsResults = updateResults;

                lock (threadSync)
                {
                    // Dictionary.Add throws on a duplicate UniqueId, so a second synchronous run
                    // with a live id fails before it executes.
                    this.threads.Add(resource.UniqueId, new Tuple<Composer, Thread>(plugin, null));
                }

                // Running on the caller's thread means plug-in exceptions arrive here wrapped once
                // in RunTask and then again by the catch below.
                this.RunTask(resource);
            }
            catch (Exception ex)
            {
                throw new PluginException("Plugin did not execute successfully: " + this.FullName, ex);
            }
        }

        /// <summary>
        /// Appdomain tear down, best to wait for all plugins to return before calling shutdown
        /// </summary>
        public void Shutdown()
        {
            // Clearing thread list will buy time for running threads to complete or catch exception and complete.
            lock (threadSync)
            {
                // Once the table is cleared, running tasks find no entry and can no longer be
                // cancelled or awaited, and their final Remove does nothing.
                this.threads.Clear();
            }

            // Unloading the domain aborts any threads still executing in it, so waiting for tasks
            // to finish before shutting down avoids cutting them off.
            AppDomain.Unload(this.Domain);
        }

        /// <summary>
        /// Run Task that doesn't return until execution is complete.
        /// Run thread use threadSync to remove its thread info from instance list
        /// Cancel will use threadSync to get info and call cancel
        /// </summary>
        /// <param name="resource">Resource client sent in</param>
        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types", Justification = "By design - provides additional log information.")]
        private void RunTask(MefResource resource)
        {
            Composer plugin = null;

            try
            {
                // Usage is counted before the lookup, and the finally block always decrements it,
                // so the count stays balanced even when no entry is found.
                this.IncrementPluginUsage();

                lock (threadSync)
                {
                    if (this.threads.ContainsKey(resource.UniqueId))
                    {
                        plugin = this.threads[resource.UniqueId].Item1;
                    }
                }

                //// Execute Plugin
                if (plugin != null)
                {
                    // These three values are appended to the caller's list on every run, so a
                    // resource that is reused gathers duplicate entries.
                    resource.ParameterList.Add(new DataValues("WorkId", resource.WorkId));
                    resource.ParameterList.Add(new DataValues("Instruction", resource.Instruction));
                    resource.ParameterList.Add(new DataValues("PluginsSettingId", resource.PluginsSettingId));

                    tracer.DebugMsg(this.DebugPluginMessage("Starting", resource));

                    plugin.InitializePlugin();
                    plugin.ExecutePlugin(resource.ParameterList, new Uri(resource.PluginsUpdateUri));
                }
            }
            catch (Exception ex)
            {
                // In the asynchronous path this exception is caught and traced by the worker
                // thread's start routine.
                throw new PluginException("Plugin did not execute successfully: " + this.FullName, ex);
            }
            finally
            {
                // Disconnecting and removing the entry under one lock means Cancel can never pick
                // up a Composer that has already been disconnected.
                lock (threadSync)
                {
                    tracer.DebugMsg(this.DebugPluginMessage("Complete", resource));
                    if (plugin != null)
                    {
                        plugin.Disconnect();
                    }

                    this.threads.Remove(resource.UniqueId);
                }

                this.DecrementPluginUsage();
            }
        }

        /// <summary>
        /// return "[Instruction_Version]"
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="version">version</param>
        /// <returns>return "[Instruction_Version]"</returns>
        public static string FullPluginName(string command, string version)
        {
            // Neither part is escaped, so "a_b" with "c" and "a" with "b_c" both produce "a_b_c"
            // and are treated as the same plug-in.
            return command + "_" + version;
        }

        private void DecrementPluginUsage()
        {
            lock (updateSync)
            {
                this.CurrentUsageCount--;
            }
        }

        private void IncrementPluginUsage()
        {
            lock (updateSync)
            {
                this.TimeLastUsed = DateTime.Now;
                this.CurrentUsageCount++;
                this.TotalUsageCount++;
            }
        }
    }
}
