// Stand-in for Owin's IAppBuilder (the Owin library, which no registry serves that these parts can take). Middleware
// is a Func<IOwinContext, Func<Task>, Task>; the pipeline runs in the order it was added.
namespace Owin
{
    using System.Collections.Generic;

    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);
    }
}
