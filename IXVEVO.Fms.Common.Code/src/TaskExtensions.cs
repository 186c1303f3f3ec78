using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.Code
{
    public static class TaskExtensions
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(TaskExtensions));

        /// <summary>
        /// Lets a task run on without being awaited: its failure is logged instead of going unobserved.
        /// </summary>
        public static void ForgetSafely(this Task task)
        {
            task?.ContinueWith(t => Tracer.ErrorMsg("A task that nobody waits for failed", t.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
