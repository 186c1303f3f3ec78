using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.Code
{
    /// <summary>
    /// A task that has already finished, for methods that must return one without doing work.
    /// </summary>
    public static class CompletedTask
    {
        public static Task Create()
        {
            return Task.FromResult(0);
        }
    }
}
