/*
 * Plugin contract with Initialize and Shutdown calls and a Run method that takes parameters, a
 * results poster and an update URI and returns a string.
 */
using System;
using System.Collections.ObjectModel;
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Common.MefContract
{
    public interface IMefPlugin
    {
        void Initialize();
        void Shutdown();

        string Run(Collection<DataValues> paramList, IPostPluginsResults pluginsServerRestComm, Uri pluginsUpdateUri);
    }
}
