/*
 * Shared base for the version 1 and version 2c decoders. Subclasses parse bytes with their
 * version's library class, and this base supplies the table from PDU type to operation and
 * converts decoded library variables to ISnmpVariable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal abstract class NtwV1V2CMessageDecoder
    {
        /// <summary>
        /// Only Get, GetNext and Set map to real operations, and the other listed types decode as
        /// NotSupported. A PduType not listed throws KeyNotFoundException on lookup.
        /// </summary>
        internal static readonly Dictionary<PduType, SnmpOperation> NtwPduTypeToOperation = new Dictionary<PduType, SnmpOperation>
                                                                            {
                                                                                {PduType.Get, SnmpOperation.Get},
                                                                                {PduType.GetBulk, SnmpOperation.NotSupported},
                                                                                {PduType.GetNext, SnmpOperation.GetNext},
                                                                                {PduType.InformRequest, SnmpOperation.NotSupported},
                                                                                {PduType.Notification, SnmpOperation.NotSupported},
                                                                                {PduType.Report, SnmpOperation.NotSupported},
                                                                                {PduType.Response, SnmpOperation.NotSupported},
                                                                                {PduType.Set, SnmpOperation.Set},
                                                                                {PduType.SNMPv2Trap, SnmpOperation.NotSupported}
                                                                            };

        /// <summary>
        /// One static converter is shared by all decoders and by every call of
        /// NtwPduVariablesToVariables.
        /// </summary>
        private static readonly INtwSnmpTypeConverter Converter = new NtwSnmpTypeConverter();

        public abstract V1V2CRequestMessage CreateRequestMessage(byte[] bytes);

        public abstract V1V2CResponseMessage CreateResponseMessage(byte[] bytes);

        internal static IEnumerable<ISnmpVariable> NtwPduVariablesToVariables(IEnumerable ntwVariables)
        {
            // Cast throws InvalidCastException for an element that is not a SnmpVariable, and null
            // input throws ArgumentNullException. ToList converts everything at once, in order, so
            // conversion failures surface during decoding and the result is a fixed list.
            return ntwVariables.Cast<SnmpVariable>()
                               .Select(ntwVariable => Converter.ConvertTo(ntwVariable))
                               .ToList();
        }
    }
}
