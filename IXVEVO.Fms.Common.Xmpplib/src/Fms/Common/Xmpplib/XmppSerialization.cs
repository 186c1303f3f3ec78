namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// This class combines arbitrary length byte array data with a message Id into a single buffer.
    /// The message Id is stored at the beginning of the buffer, after a reserved area, followed by the data.
    /// The receiver parses the buffer back into MessageId and byte array data.
    /// </summary>
    public sealed class XmppSerialization
    {
        /// <summary>
        /// Layout: 2 reserved bytes, then the id, then the data. A 45-character id takes 2 + 90 =
        /// 92 bytes before the data.
        /// </summary>
        private static readonly int reservedBuffSize = 2;
        /// <summary>
        /// The readers always take exactly 90 bytes for the id, which is 45 UTF-16 chars.
        /// GetEncodedBuffer pads or cuts the id to that size, so the data always starts where
        /// GetDataBuffer expects it.
        /// </summary>
        private static readonly int idBuffSize = 90;

        private XmppSerialization()
        {
        }

        /// <summary>
        /// This method retrieves the message Id stored at the beginning of the input array data.
        /// </summary>
        /// <param name="buffer">The byte array of serialized data.</param>
        /// <returns>The message Id present in the byte array or null if the buffer is null or too short to hold a message Id.</returns>
        public static string GetMessageId(byte[] buffer)
        {
            if (buffer == null) return null;
            // Buffers shorter than 92 bytes give null. A 92-byte buffer gives an id and an empty
            // data array.
            if (buffer.Length < reservedBuffSize + idBuffSize) return null;

            byte[] idBuff = new byte[idBuffSize];
            System.Buffer.BlockCopy(buffer, reservedBuffSize, idBuff, 0, idBuffSize);
            return GetString(idBuff);
        }

        /// <summary>
        /// Returns the actual data by removing the message Id.
        /// </summary>
        /// <param name="buffer">The byte array of serialized data.</param>
        /// <returns>The data byte array with the message Id removed, or null if the buffer is null or too short to hold a message Id.</returns>
        public static byte[] GetDataBuffer(byte[] buffer)
        {
            if (buffer == null) return null;
            if (buffer.Length < reservedBuffSize + idBuffSize) return null;

            // For example, a 100-byte buffer yields 100 - 92 = 8 data bytes.
            byte[] dataBuff = new byte[buffer.Length - (idBuffSize + reservedBuffSize)];

            System.Buffer.BlockCopy(buffer, idBuffSize + reservedBuffSize, dataBuff, 0, buffer.Length - (idBuffSize + reservedBuffSize));

            return dataBuff;
        }

        /// <summary>
        /// This method allow to put the message Id at the begining of the data.
        /// </summary>
        /// <param name="messageId">The unique message Id to be used</param>
        /// <param name="buffer">The byte array of serialized data.</param>
        /// <returns>The data array with the MessageId prepended</returns>
        public static byte[] GetEncodedBuffer(string messageId, byte[] buffer)
        {
            Guard.ArgumentNotNull(messageId, "messageId");

            if (buffer == null) return null;

            byte[] idBuff = GetBytes(messageId);
            int idLength = Math.Min(idBuff.Length, idBuffSize);
            // The reserved bytes are never written, so they stay zero.
            byte[] dataBuff = new byte[reservedBuffSize + idBuffSize + buffer.Length];
            System.Buffer.BlockCopy(idBuff, 0, dataBuff, reservedBuffSize, idLength);
            System.Buffer.BlockCopy(buffer, 0, dataBuff, idBuffSize + reservedBuffSize, buffer.Length);

            return dataBuff;
        }

        /// <summary>
        /// Converts the string to its equivalent byte representation.
        /// </summary>
        /// <param name="str">The input string.</param>
        /// <returns>The bytes astform of the string.</returns>
        private static byte[] GetBytes(string str)
        {
            // Raw UTF-16 code units in machine byte order with no length prefix. "ab" becomes 4
            // bytes.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Converts the byte array representation into a string.
        /// </summary>
        /// <param name="bytes">The byte representation.</param>
        /// <returns>The converted string</returns>
        private static string GetString(byte[] bytes)
        {
            // An odd trailing byte is dropped by the division, and zero chars come back as '\0'
            // characters rather than being trimmed.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
