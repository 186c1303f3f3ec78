/*
 * Declares the container contract that BaseContainer and the generic extension methods build on,
 * and the module type whose Unity extension AddModule attaches.
 */
using Unity.Extension;
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.DependencyInjection
{
    public interface IContainer: IDisposable
    {
        bool IsRegistered(Type type);
        object Resolve(Type type);
        IEnumerable<object> ResolveAll(Type type);
        void AddDefaultModules();
        IContainer AddModule(IContainerModule containerModule);
    }

    public interface IContainerModule
    {
        UnityContainerExtension Extension { get; }
    }
}
