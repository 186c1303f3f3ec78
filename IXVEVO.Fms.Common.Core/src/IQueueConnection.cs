/*
 * Disposable connection whose Connect method and Client property both expose an IQueueProtocol.
 */
using System;

namespace IXVEVO.Fms.Common.Core
{
    public interface IQueueConnection : IDisposable
    {
        bool IsConnected { get; }
        IQueueProtocol Connect();
        IQueueProtocol Client { get; }
    }
}
