// Stand-in for Microsoft.Owin.Builder.AppBuilder (the Microsoft.Owin library, which no registry serves that these
// parts can take): holds the properties and the middleware, and builds them into one pipeline.
namespace Microsoft.Owin.Builder
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::Owin;

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<IOwinContext, Func<Task>, Task>> middleware = new List<Func<IOwinContext, Func<Task>, Task>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var handler = middleware as Func<IOwinContext, Func<Task>, Task>;
            if (handler == null)
            {
                throw new NotSupportedException("Middleware must be a Func<IOwinContext, Func<Task>, Task>.");
            }

            this.middleware.Add(handler);
            return this;
        }

        /// <summary>Runs the middleware in the order added; past the last one the answer is 404.</summary>
        public Func<IOwinContext, Task> Build()
        {
            Func<IOwinContext, Task> app = context =>
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            };
            for (int i = this.middleware.Count - 1; i >= 0; i--)
            {
                var handler = this.middleware[i];
                var next = app;
                app = context => handler(context, () => next(context));
            }

            return app;
        }
    }
}
