/*
 * Reads one device announcement from an accepted TCP client and writes the reply. ReadPacket
 * authenticates as a TLS server with a certificate embedded in the assembly, reads the 12-byte
 * header, then reads the rest of the packet up to the header's size. It hands the bytes to
 * ParseBytes, which checks the CRC and decodes id-length-value records into a DevicePacket.
 * WriteResponse must then be called with the same TLS stream to send a 12-byte header carrying the
 * result.
 */
using System;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    public class PacketReader : IPacketReader
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof (PacketReader));

        /// <summary>
        /// A header Size at or above this is rejected before any buffer is allocated for the body.
        /// </summary>
        private const int MAX_PACKET_SIZE = 2048;
        /// <summary>
        /// Matches the 12-byte PacketHeader layout.
        /// </summary>
        private const int HEADER_BYTES = 12;

        public DevicePacket ReadPacket(TcpClient client, out SslStream sslStream)
        {
            Guard.ArgumentNotNull(client, "client");

            var cert = GetCert();

            DevicePacket devicePacket = new DevicePacket();

            // The caller receives this stream through the out parameter and needs it to write the
            // response. Each read waits at most 5000 ms, and a timeout surfaces to the caller as
            // an IOException.
            sslStream = new SslStream(client.GetStream(), false) { ReadTimeout = 5000 };

            // No client certificate is requested. Handshake failures are not caught here, so an
            // AuthenticationException reaches the caller.
            sslStream.AuthenticateAsServer(cert, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
            
            try
            {
                byte[] packet;
                byte[] headerBytes;
                // A header Size below 12 makes ReadHeader's copy into the smaller buffer throw
                // ArgumentException, which is caught below and marks the packet invalid.
                devicePacket.Header = ReadHeader(sslStream, out headerBytes, out packet);

                if (packet != null)
                {
                    int total = HEADER_BYTES;

                    // Body bytes go into the same buffer from offset 12, and the loop repeats
                    // because one TLS read may return only part of the body. Example: Size 40 with
                    // reads of 20 and 8 ends at total 40.
                    while (total < devicePacket.Header.Size)
                    {
                        int read = sslStream.Read(packet, total, (int)devicePacket.Header.Size - total);
                        // A read of 0 means the peer closed the connection; the resulting
                        // IOException is not caught by ReadPacket.
                        if (read == 0)
                            throw new IOException("Connection closed while reading device packet");
                        total += read;
                    }

                    return ParseBytes(packet, devicePacket);
                }
                else
                {
                    Tracer.DebugMsg("PacketReader error: packet or ssl stream is null");
                    // Reached when the header's Size is MAX_PACKET_SIZE or more, since ReadHeader
                    // then returns no buffer.
                    devicePacket.ValidPacket = false;
                }
            }
            catch (System.InvalidOperationException e)
            {
                Tracer.DebugMsg("PacketReader exception: malformed device packet " + e);
                devicePacket.ValidPacket = false;
            }
            catch (System.ArgumentException e)
            {
                Tracer.DebugMsg("PacketReader exception: malformed device packet " + e);
                devicePacket.ValidPacket = false;
            }
            return devicePacket;
        }
        
        private static X509Certificate2 GetCert()
        {
            // Loaded from an embedded PKCS#12 resource on every call to ReadPacket.
            Stream certStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener.servcert.pfx");
            byte[] buffer = new byte[certStream.Length];
            certStream.Read(buffer, 0, buffer.Length);
            return new X509Certificate2(buffer, "CERTIFICATE_PASSWORD");
        }
        
        private static PacketHeader ReadHeader(SslStream sslStream, out byte[] headerArray, out byte[] packet)
        {
            headerArray = new byte[HEADER_BYTES];
            int total = 0;

            // Loops until all 12 header bytes arrive, since a TLS read can return fewer bytes than
            // asked.
            while (total < HEADER_BYTES)
            {
                int read = sslStream.Read(headerArray, total, HEADER_BYTES - total);
                if (read == 0)
                    throw new IOException("Connection closed while reading packet header");
                total += read;
            }

            // Pinned so the array cannot move while Marshal copies its bytes onto the struct; the
            // finally releases the pin even if the copy throws.
            GCHandle handle = GCHandle.Alloc(headerArray, GCHandleType.Pinned);
            PacketHeader header;
            try
            {
                header = (PacketHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(PacketHeader));
            }
            finally
            {
                handle.Free();
            }

            //Considered not valid since header will likely be corrupted and cause memory issues later on
            if (header.Size < MAX_PACKET_SIZE)
            {
                // The buffer is sized to the whole packet, header included, and starts with a copy
                // of the header bytes so the CRC check can run over the full packet.
                packet = new byte[header.Size];
                Buffer.BlockCopy(headerArray, 0, packet, 0, HEADER_BYTES);
            }
            else
            {
                packet = null;
            }

            return header;
        }

        public static DevicePacket ParseBytes(byte[] packet, DevicePacket devicePacket)
        {
            Guard.ArgumentNotNull(devicePacket, "devicePacket");

            // A failed CRC leaves the records unread and the packet invalid.
            if (packet != null && CrcIsValid(devicePacket, packet))
            {
                devicePacket.ValidPacket = true;
                using (var ms = new MemoryStream(packet))
                using (var br = new BinaryReader(ms))
                {
                    br.BaseStream.Position = HEADER_BYTES;
                    System.Collections.Generic.IDictionary<int, string> deviceVariables = new System.Collections.Generic.Dictionary<int, string>();
                    // Records follow the header back to back: a 2-byte id, a 2-byte length, then
                    // that many bytes of UTF-8 text, read little-endian by BinaryReader. Example:
                    // bytes F9 03 03 00 followed by three ASCII bytes set id 1017 to that
                    // three-character string.
                    while (br.BaseStream.Position < packet.Length)
                    {
                        // If the buffer ends partway through an id or length, the read throws
                        // EndOfStreamException, an IOException that ReadPacket does not catch.
                        ushort id = br.ReadUInt16();     //2 bytes
                        uint length = br.ReadUInt16();   //2 bytes
                        string decodedString;
                        if (length > 0) //Protection to only decode strings greater than length 0
                        {
                            // ReadBytes returns fewer bytes when the buffer runs out, so a length
                            // past the end decodes only what remains and ends the loop.
                            byte[] data = br.ReadBytes((int)length);
                            decodedString = System.Text.Encoding.UTF8.GetString(data);
                        }
                        else
                        {
                            decodedString = string.Empty;
                        }
                        // When an id repeats, the first value is kept.
                        if (!deviceVariables.ContainsKey(id))
                        {
                            deviceVariables.Add(id, decodedString);
                        }
                    }
                    devicePacket.SetDeviceVariables(deviceVariables);
                }
            }
            else
            {
                Tracer.DebugMsg("PacketReader error: malformed device packet - crc check failed");
                devicePacket.ValidPacket = false;
            }

            return devicePacket;
        }

        //Separate header from packet, zero out the crc, and run crc on the result
        private static bool CrcIsValid(DevicePacket devicePacket, byte[] packet)
        {
            byte[] crcBuffer = new byte[4];
            byte[] packetCopy = new byte[devicePacket.Header.Size];
            System.Buffer.BlockCopy(packet, 0, packetCopy, 0, 4);   //Copy the beginning header information over
            System.Buffer.BlockCopy(crcBuffer, 0, packetCopy, 4, 4); //Zero out the Crc
            // Copying from offset 8 up to Size takes in the size field and every record.
            System.Buffer.BlockCopy(packet, 8, packetCopy, 8, (int)devicePacket.Header.Size - 8);  //Copy the remainder of the payload over
       
                   
            // The checksum of the packet with a zeroed CRC field must equal the Crc read from the
            // header.
            Crc32 crc32 = new Crc32();
            crc32.Reset();
            try
            {
            crc32.Update(packetCopy);
            }
            catch(ArgumentOutOfRangeException)
            {
                // An out-of-range error from the checksum update counts as a mismatch instead of
                // propagating.
                return false;
            }
            return ((uint)crc32.Value == devicePacket.Header.Crc);
        }
        
        public void WriteResponse(SslStream sslStream, bool success)
        {
            Guard.ArgumentNotNull(sslStream, "sslStream");

            byte[] buffer = new byte[HEADER_BYTES];
            byte version = 1;
            byte requestEnum = 0;
            // Response code 0 reports a valid packet and 1 an invalid one.
            byte responseEnum = success ? (byte)0 : (byte)1;
            byte reserved = 0;
            // Written in this order, size lands at offset 4, the header's CRC slot, so that slot
            // starts at zero. crc lands at offset 8, the Size slot, so the reply declares a
            // 12-byte packet.
            uint size = 0;
            uint crc = HEADER_BYTES;
        
            using (MemoryStream ms = new MemoryStream(buffer))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.BaseStream.Position = 0;
                bw.Write(version);
                bw.Write(requestEnum);
                bw.Write(responseEnum);
                bw.Write(reserved);
                bw.Write(size);
                bw.Write(crc);

                Crc32 crc32 = new Crc32();
                // The checksum covers all 12 bytes with the CRC slot still zero, the same form
                // CrcIsValid checks, and is then written over offset 4.
                crc32.Update(buffer);

                bw.BaseStream.Position = 4;
                bw.Write((uint)crc32.Value);
            }
            // Sent on the stream authenticated in ReadPacket; the listener disposes the client
            // afterwards.
            sslStream.Write(buffer);
        }

        public IPAddress GetClientIP(TcpClient client)
        {
            Guard.ArgumentNotNull(client, "client");
            // The socket's remote address, which the listener uses only for logging, unlike the
            // device-reported IpAddress.
            return ((IPEndPoint)client.Client.RemoteEndPoint).Address;
        }
    }
}
