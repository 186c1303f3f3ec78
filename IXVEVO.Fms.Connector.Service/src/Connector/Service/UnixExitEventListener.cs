/*
 * Contracts for a ProgramExit event source and a factory that creates one.
 */
using System;
using Mono.Unix;
using Mono.Unix.Native;

namespace IXVEVO.Fms.Connector.Service
{
    public interface IExitFactory
    {
        IExitSignal Create();
    }

    public interface IExitSignal
    {
        event EventHandler ProgramExit;
    }
}
