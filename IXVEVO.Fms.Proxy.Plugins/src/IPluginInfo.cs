/*
 * Describes one registered plugin: its identity, the folder it came from, usage counters, its
 * AppDomain and last-use time. It also runs, cancels and waits on work keyed by a MefResource.
 * RunSync receives an IPostPluginsResults so the caller can capture status posts.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.MefContract;
using System;

namespace IXVEVO.Fms.Proxy.Plugins
{
    public interface IPluginInfo
    {
        string FullName { get; }

        string Instruction { get; }

        string Version { get; }

        string Assembly { get; }

        string Path { get; }

        int CurrentUsageCount { get; }

        int TotalUsageCount { get; }

        AppDomain Domain { get; }

        DateTime TimeLastUsed { get; }

        bool PluginMatch(string instruction, string version);

        void RunAsync(MefResource resource);

        void RunSync(MefResource resource, IPostPluginsResults updateResults);

        void Cancel(MefResource resource);

        bool TaskExists(MefResource resource);

        void WaitForTask(MefResource resource);

        void Shutdown();
    }
}
