/*
 * Declares read-only name and version metadata that implementers expose.
 */
namespace IXVEVO.Fms.Common.MefContract
{
    public interface IMefMetadata
    {
        string Name { get; }
        string Version { get; }
    }
}
