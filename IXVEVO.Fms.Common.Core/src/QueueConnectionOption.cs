/*
 * Connection option enum whose only member is CreateNew, with value zero.
 */
namespace IXVEVO.Fms.Common.Core
{
    public enum QueueConnectionOption
    {
       CreateNew = 0,
    }
}
