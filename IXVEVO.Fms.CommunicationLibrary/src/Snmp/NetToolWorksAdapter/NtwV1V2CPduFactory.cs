/*
 * Builds NetToolWorks PDUs from adapter request and response messages for the version 1 and 2c
 * encoders. Both entry points first convert the message variables into a library
 * SnmpVariableCollection. They then copy the error index, the error status (translated through
 * NtwError.ErrorStatusToNtwErrorStatus) and the message id, as the request id, into a Get,
 * GetNext, Set or Response PDU.
 */
#region Using directives

using System.Linq;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using NetToolWorks.Snmp;

#endregion

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal static class NtwV1V2CPduFactory
    {
        public static CommonPduBase CreateRequestPdu(V1V2CRequestMessage message)
        {
            CommonPduBase getRequestPdu = null;
            // Variables are converted before the operation is checked, so a conversion failure
            // surfaces ahead of the unsupported-operation error.
            SnmpVariableCollection ntwVariableCollection = CreateNtwVariableCollection(message);

            switch (message.Operation)
            {
                case SnmpOperation.Get:
                    getRequestPdu = CreateGetPdu(message, ntwVariableCollection);
                    break;
                case SnmpOperation.GetNext:
                    getRequestPdu = CreateGetNextPdu(message, ntwVariableCollection);
                    break;
                case SnmpOperation.Set:
                    getRequestPdu = CreateSetPdu(message, ntwVariableCollection);
                    break;
                default:
                    // NotSupported and any other operation value are rejected with an
                    // ArgumentException that names the operation.
                    throw new System.ArgumentException("The SNMP request Message contains an unsupported operation type=" + message.Operation);
            }

            return getRequestPdu;
        }

        public static CommonPduBase CreateResponsePdu(V1V2CResponseMessage message)
        {
            var ntwVariables = CreateNtwVariableCollection(message);

            // A Response PDU is built whatever the message's operation. An error status missing
            // from the mapping table throws KeyNotFoundException.
            var pdu = new ResponsePdu
                          {
                              ErrorIndex = message.Error.Index,
                              ErrorStatus = NtwError.ErrorStatusToNtwErrorStatus[message.Error.Status],
                              Variables = ntwVariables,
                              RequestID = message.MessageId
                          };

            return pdu;
        }

        /// <summary>
        /// Request PDUs copy the message's error fields too, so a request decoded and re-encoded
        /// keeps NoError at index 0.
        /// </summary>
        private static CommonPduBase CreateGetPdu(V1V2CMessage message, SnmpVariableCollection ntwVariableCollection)
        {

            var operation = new GetPdu
                                {
                                    ErrorIndex = message.Error.Index,
                                    ErrorStatus =
                                        NtwError.ErrorStatusToNtwErrorStatus[message.Error.Status],
                                    RequestID = message.MessageId, 
                                    Variables = ntwVariableCollection
                                };
            
            return operation;
        }

        /// <summary>
        /// Copies the same fields as CreateGetPdu and produces a GetNextPdu.
        /// </summary>
        private static CommonPduBase CreateGetNextPdu(V1V2CMessage message, SnmpVariableCollection ntwVariableCollection)
        {
            var operation = new GetNextPdu
            {
                ErrorIndex = message.Error.Index,
                ErrorStatus =
                    NtwError.ErrorStatusToNtwErrorStatus[message.Error.Status],
                RequestID = message.MessageId,
                Variables = ntwVariableCollection
            };

            return operation;
        }

        private static SnmpVariableCollection CreateNtwVariableCollection(V1V2CMessage message)
        {
            var ntwVariableCollection = new SnmpVariableCollection();
            // Each variable goes through a fresh NtwSnmpTypeConverter.ConvertFrom and is added in
            // the message's order. A null Variables throws ArgumentNullException from ToList, and
            // an empty one yields an empty collection.
            message.Variables.ToList()
                 // ReSharper disable AccessToModifiedClosure
                 .ForEach(v => ntwVariableCollection.Add(new NtwSnmpTypeConverter().ConvertFrom(v)));
            // ReSharper restore AccessToModifiedClosure
            return ntwVariableCollection;
        }

        /// <summary>
        /// Copies the same fields as CreateGetPdu and produces a SetPdu; the values to set travel
        /// in the converted variables.
        /// </summary>
        private static CommonPduBase CreateSetPdu(V1V2CMessage message, SnmpVariableCollection ntwVariableCollection)
        {
            var operation = new SetPdu
                                {
                                    ErrorIndex = message.Error.Index,
                                    ErrorStatus =
                                        NtwError.ErrorStatusToNtwErrorStatus[
                                            message.Error.Status],
                                    RequestID = message.MessageId,
                                    Variables = ntwVariableCollection
                                };
            return operation;
        }
    }
}
