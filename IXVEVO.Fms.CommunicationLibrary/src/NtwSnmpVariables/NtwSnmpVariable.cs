// ReSharper disable once CheckNamespace
namespace IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables
{
    /// <summary>
    /// Base of the converted variable classes: the OID read and its type tag.
    /// </summary>
    public abstract class NtwSnmpVariable
    {
        public string ObjectIdentifier { get; set; }

        public SnmpOidType SnmpOidType { get; set; }
    }
}
