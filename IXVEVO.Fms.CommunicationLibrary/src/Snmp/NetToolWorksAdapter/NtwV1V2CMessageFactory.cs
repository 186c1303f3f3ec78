/*
 * Chooses the version 1 or 2c decoder by reading the SNMP version value from the raw bytes. It
 * also creates empty adapter messages for callers that fill in a message before encoding it.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwV1V2CMessageFactory : IV1V2CMessageFactory
    {
        /// <summary>
        /// With one-byte BER lengths, the bytes run: SEQUENCE tag, length, INTEGER tag, INTEGER
        /// length, then the version value at offset 4.
        /// </summary>
        private const int VersionIndex = 4;

        public V1V2CRequestMessage CreateRequest(byte[] bytes)
        {
            if (bytes != null)
            {
                byte version = bytes[GetVersionIndex(bytes)];
                // Version 0 is SNMP v1 and 1 is v2c. Any other value, like null input, falls
                // through to the ArgumentException.
                switch (version)
                {
                    case 1:
                        return new NtwV2CMessageDecoder().CreateRequestMessage(bytes);
                    case 0:
                        return new NtwV1MessageDecoder().CreateRequestMessage(bytes);
                }
            }

            throw new ArgumentException("bytes do not contain a supported SNMP version.", "bytes");
        }

        public V1V2CResponseMessage CreateResponse(byte[] responseMessage)
        {
            if (responseMessage != null)
            {
                byte version = responseMessage[GetVersionIndex(responseMessage)];
                switch (version)
                {
                    case 1:
                        return new NtwV2CMessageDecoder().CreateResponseMessage(responseMessage);
                    case 0:
                        return new NtwV1MessageDecoder().CreateResponseMessage(responseMessage);
                }
            }

            throw new ArgumentException("bytes do not contain a supported SNMP version.", "responseMessage");
        }

        /// <summary>
        /// Offset of the version value, allowing for a long-form outer SEQUENCE length.
        /// </summary>
        private static int GetVersionIndex(byte[] bytes)
        {
            int lengthByte = bytes[1];
            // A set 0x80 bit marks the long form, whose low bits count the extra length bytes. For
            // example, bytes[1] = 0x82 means two length bytes follow, so the version sits at 4 + 2
            // = 6, while bytes[1] = 0x2C gives 4. An array too short for the computed index throws
            // IndexOutOfRangeException.
            return (lengthByte & 0x80) == 0 ? VersionIndex : VersionIndex + (lengthByte & 0x7F);
        }

        public V1V2CRequestMessage CreateV1Request()
        {
            return new NtwV1RequestMessage();
        }

        public V1V2CResponseMessage CreateV1Response()
        {
            return new NtwV1ResponseMessage();
        }

        public V1V2CRequestMessage CreateV2CRequest()
        {
            return new NtwV2CRequestMessage();
        }

        public V1V2CResponseMessage CreateV2CResponse()
        {
            return new NtwV2CResponseMessage();
        }
    }
}
