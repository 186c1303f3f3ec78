using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Monitor.HttpConfiguration
{
    internal class TlsPortAssociator : ITlsPortAssociator
    {
        // errors found from https://msdn.microsoft.com/en-us/library/windows/desktop/ms681385(v=vs.85).aspx
        public static readonly int NoError = 0;
        /// <summary>
        /// Win32 code 2. RemoveAssociation counts it as success and CurrentAssociation reads it as
        /// no certificate bound to the address.
        /// </summary>
        public static readonly int NoCerts = 2;
        /// <summary>
        /// Win32 code 122. The zero-length probe query in CurrentAssociation gets it back, and it
        /// triggers a second query with a buffer of the reported size.
        /// </summary>
        public static readonly int InsufficientBuffer = 122;

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(TlsPortAssociator));

        // Constants
        private static readonly IPAddress Address = IPAddress.Parse("0.0.0.0");
        /// <summary>
        /// Fixed application id stamped into each binding Associate creates and exposed through
        /// ApplicationId.
        /// </summary>
        private static readonly Guid AppId = Guid.Parse("{73A3C0CF-6B2C-4B17-A5B2-3103D947DBDB}");

        public Guid ApplicationId
        {
            get
            {
                return AppId;
            }
        }

        /// <summary>
        /// Perform an actual API call out to associate a port/IP address/ process
        /// with an SSL certificate that exists in the computers certificate store.
        /// </summary>
        /// <param name="port">Port to associate</param>
        /// <param name="thumbprint">The thumbprint of the certificate to associate</param>
        /// <returns>True if successful</returns>
        public bool Associate(Guid correlationId, int port, string thumbprint)
        {
            // Shared by the try and finally blocks: it holds the result of each native call in
            // turn, ending with HttpTerminate's.
            int win32Error;
            // Starts as Zero so the finally block's FreeHGlobal does nothing when the method
            // returns before allocating.
            IntPtr ipAddressBuffer = IntPtr.Zero;

            try
            {
                // Pre-condition check
                if (string.IsNullOrEmpty(thumbprint))
                {
                    // An empty thumbprint would give a zero-length hash, so it is rejected before
                    // any native work; the finally block still runs.
                    Tracer.ErrorMsg("source=TlsPortAssociatorPort, request=Associate, correlationid=" + correlationId +
                                    ", message=required thumbprint argument is null or empty");
                    return false;
                }

                // First, make a handle to the HTTPSYS API
                win32Error = NativeMethods.HttpInitialize(NativeMethods.HTTPAPI_VERSION_1, NativeMethods.HttpInitializeConfig,
                                                          IntPtr.Zero);
                // Any non-zero code from HttpInitialize aborts with false after logging the
                // message built by GetWin32ErrorMessage.
                if (win32Error != 0)
                {
                    Tracer.ErrorMsg("source=TlsPortAssociatorPort, request=Associate, correlationid=" + correlationId +
                                    ", message=association failed in Native.HttpInitialize, error=" + GetWin32ErrorMessage(win32Error));
                    return false;
                }

                // Next, make the association for the requested port on all interfaces of this machine with the thumbprint specified
                NativeMethods.SOCKADDR_IN ipaddr = GetSockAddrFrom(Address, port);
                // The key holds a pointer to the address, not the address itself. The SOCKADDR_IN
                // is therefore copied into unmanaged memory that must stay allocated until
                // HttpSetServiceConfigurationSsl returns; the finally block frees it.
                ipAddressBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.SOCKADDR_IN)));
                Marshal.StructureToPtr(ipaddr, ipAddressBuffer, false);

                NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET inputParameter = new NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET();
                        inputParameter.Key.saddr = ipAddressBuffer;

                // Parses the hex thumbprint two characters per byte, so "A1B2" gives { 0xA1, 0xB2
                // }. An odd trailing character is dropped because Length / 2 rounds down. A
                // non-hex character makes Convert.ToByte throw, and the catch block turns that
                // into false.
                byte[] sslHash = new byte[thumbprint.Length / 2];
                for (int i = 0; i < sslHash.Length; i++)
                {
                    var sub = thumbprint.Substring(i * 2, 2);
                    sslHash[i] = Convert.ToByte(sub, 16);
                }

                inputParameter.Param.AppId = AppId;
                // Pins the hash array so the garbage collector cannot move it while the native
                // call reads it through pSslHash.
                var pinned = GCHandle.Alloc(sslHash, GCHandleType.Pinned);
                IntPtr pSslHash = pinned.AddrOfPinnedObject();
                inputParameter.Param.pSslHash = pSslHash;
                inputParameter.Param.SslHashLength = sslHash.Length;

                win32Error = NativeMethods.HttpSetServiceConfigurationSsl(IntPtr.Zero, NativeMethods.HttpServiceConfigSslCertInfo,
                                                                          ref inputParameter, Marshal.SizeOf(typeof(NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET)), IntPtr.Zero);
                if (win32Error != 0)
                {
                    Tracer.ErrorMsg("source=TlsPortAssociatorPort, request=Associate, correlationid=" + correlationId +
                                    ", message=Port association failed in Native.HttpSetServiceConfigurationSsl, error=" +
                                    GetWin32ErrorMessage(win32Error));
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any managed exception, such as a thumbprint parse or marshalling failure, is
                // logged and reported as false instead of propagating.
                Tracer.ErrorMsg("source=TlsPortAssociatorPort, request=Associate, correlationid=" + correlationId +
                                ", message=Port association failed with exception " + e.Message);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, and freeing a Zero pointer
                // does nothing.
                Marshal.FreeHGlobal(ipAddressBuffer);

                // Pairs with HttpInitialize. A failure here only logs a warning and does not
                // change the value already chosen in the try or catch block.
                win32Error = NativeMethods.HttpTerminate(NativeMethods.HttpInitializeConfig, IntPtr.Zero);
                if (win32Error != 0)
                {
                    Tracer.WarningMsg("source=TlsPortAssociatorPort, request=Associate, correlationid=" + correlationId +
                                      ", message=Port association failed to terminate interaction with HTTPSYS in Native.HttpTerminate, error=" +
                                      GetWin32ErrorMessage(win32Error));
                }
            }
        }

        /// <summary>
        /// Determines if there is an association for the specified port for any IP address
        /// on this machine.
        /// </summary>
        /// <param name="port">The port we are checking.</param>
        /// <returns>true if the port is associated with a certificate, false otherwise.</returns>
        public bool IsAssociated(Guid correlationId, int port)
        {
            // Any non-empty thumbprint counts as bound. CurrentAssociation returns null both for
            // no binding and for native errors, so both read as false here. A negative port throws
            // ArgumentOutOfRangeException from CurrentAssociation, and nothing here catches it.
            string thumbprint = CurrentAssociation(correlationId, port);
            var associated = !string.IsNullOrEmpty(thumbprint);
            if (associated)
            {
                Tracer.InfoMsg("source=TlsPortAssociator, request=IsAssociated, correlationid=" + correlationId +
                               ", message=The requested port is already associated with the certificate thumbprint=" + thumbprint);
            }
            else
            {
                Tracer.InfoMsg("source=TlsPortAssociator, request=IsAssociated, correlationid=" + correlationId +
                               ", message=The requested port is not yet associated with any certificate");
            }
            return associated;
        }

        /// <summary>
        /// Determines if there is an association for the specified port for any IP address
        /// to the specified certificate thumbprint that has  on this machine.
        /// </summary>
        /// <param name="port">The port we are checking.</param>
        /// <param name="thumbprint">the certificate thumbprint we are checking to see if it is associated with the port.</param>
        /// <returns>true if the certificate thumbprint exists, false otherwise.</returns>
        public bool IsAssociatedWithThumbprint(Guid correlationId, int port, string thumbprint)
        {
            // Null or empty means no binding or a failed query, and both return false before any
            // comparison.
            var currentCertificate = CurrentAssociation(correlationId, port);

            if (string.IsNullOrEmpty(currentCertificate))
            {
                Tracer.InfoMsg("source=TlsPortAssociator, request=IsAssociated, correlationid=" + correlationId +
                               ", message=The requested port is not yet associated with any certificate");
                return false;
            }

            // CurrentAssociation produces uppercase hex, so the case-insensitive compare also
            // accepts a lowercase thumbprint from the caller. A null thumbprint makes Equals false
            // and falls through to the different-certificate result.
            if (currentCertificate.Equals(thumbprint, StringComparison.OrdinalIgnoreCase))
            {
                Tracer.InfoMsg("source=TlsPortAssociator, request=IsAssociated, correlationid=" + correlationId +
                               ", message=The requested port is associated with the certificate thumbprint=" + thumbprint);
                return true;    // port is associated with the provided certificate thumbprint
            }

            Tracer.InfoMsg("source=TlsPortAssociator, request=IsAssociated, correlationid=" + correlationId +
                           ", message=The requested port is associated with a different certificate thumbprint=" +
                           currentCertificate);
            return false;
        }

        /// <summary>
        /// Perform an actual API call to disassociate a port.
        /// </summary>
        /// <param name="port">Port to associate</param>
        /// <returns>True if successful</returns>
        public bool RemoveAssociation(Guid correlationId, int port)
        {
            int win32Error;
            IntPtr ipAddressBuffer = IntPtr.Zero;

            // Unlike Associate there is no catch block, so a managed exception reaches the caller
            // after the finally block has cleaned up.
            try
            {
                // get a handle to the HTTPSYS API pass
                win32Error = NativeMethods.HttpInitialize(NativeMethods.HTTPAPI_VERSION_1, NativeMethods.HttpInitializeConfig,
                                                          IntPtr.Zero);
                if (win32Error != 0)
                {
                    Tracer.ErrorMsg("source=TlsPortAssociator, request=RemoveAssociation, correlationid=" + correlationId +
                                    ", message=Port unassociation failed in Native.HttpInitialize, error=" + GetWin32ErrorMessage(win32Error));
                    return false;
                }

                // delete the association for the requested port on all interfaces of this machine
                NativeMethods.SOCKADDR_IN ipaddr = GetSockAddrFrom(Address, port);
                ipAddressBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.SOCKADDR_IN)));
                Marshal.StructureToPtr(ipaddr, ipAddressBuffer, false);

                NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET inputParameter = new NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET();
                        // Only the address key is filled in, because a delete needs no hash or
                        // AppId.
                        inputParameter.Key.saddr = ipAddressBuffer;

                win32Error = NativeMethods.HttpDeleteServiceConfigurationSsl(IntPtr.Zero,
                                                                             NativeMethods.HttpServiceConfigSslCertInfo, ref inputParameter,
                                                                             Marshal.SizeOf(typeof(NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET)), IntPtr.Zero);
                // NoCerts counts as success, so removing the binding from a port that has none
                // returns true.
                if (win32Error == NoError || win32Error == NoCerts)
                {
                    return true;
                }

                Tracer.ErrorMsg("source=TlsPortAssociator, request=RemoveAssociation, correlationid=" + correlationId +
                                ", message=Port unassociation failed in Native.HttpDeleteServiceConfigurationSsl, error=" +
                                GetWin32ErrorMessage(win32Error));
                return false;
            }
            finally
            {
                // Both cleanup steps run whether the delete succeeded, failed or threw.
                Marshal.FreeHGlobal(ipAddressBuffer);

                win32Error = NativeMethods.HttpTerminate(NativeMethods.HttpInitializeConfig, IntPtr.Zero);
                if (win32Error != 0)
                {
                    Tracer.WarningMsg("source=TlsPortAssociator, request=RemoveAssociation, correlationid=" + correlationId +
                                      ", message=Port unassociation failed to terminate interaction with HTTPSYS in Native.HttpTerminate, error=" +
                                      GetWin32ErrorMessage(win32Error));
                }
            }
        }

        /// <summary>
        /// Determines if there is an association for the specified port for any IP address
        /// on this machine and returning the thumbprint of the associated certificate.
        /// </summary>
        /// <param name="port">The port we are trying to retrieve.</param>
        /// <returns>Thumbprint of the certificate previously associated on the port, null if there is no association.</returns>
        private static string CurrentAssociation(Guid correlationId, int port)
        {
            // Checked before any native session is opened, so a negative port throws instead of
            // returning null. Port 0 passes the check.
            if (port < 0)
            {
                throw new ArgumentOutOfRangeException("port", "The port must be a positive integer");
            }

            // All three buffers start as Zero so the finally block can free them whatever point
            // the try block reached.
            IntPtr inputBuffer = IntPtr.Zero;
            IntPtr queryDesc = IntPtr.Zero;
            IntPtr outputBuffer = IntPtr.Zero;
            // Stays null unless the query succeeds, and null is what callers read as no binding.
            string thumbprint = null;
            int win32Error;

            try
            {
                var result = NativeMethods.HttpInitialize(NativeMethods.HTTPAPI_VERSION_1, NativeMethods.HttpInitializeConfig,
                                                          IntPtr.Zero);
                // A failed HttpInitialize returns null, which callers cannot tell apart from an
                // unbound port.
                if (result != NoError)
                {
                    Tracer.ErrorMsg("source=TlsPortAssociator, request=CurrentAssociation, correlationid=" + correlationId +
                                    ", message=Determining current port association failed in Native.HttpInitialize, error=" +
                                    GetWin32ErrorMessage(result));
                    return null;
                }

                NativeMethods.HTTP_SERVICE_CONFIG_SSL_KEY l;
                l = new NativeMethods.HTTP_SERVICE_CONFIG_SSL_KEY();
                NativeMethods.SOCKADDR_IN ipaddr = GetSockAddrFrom(Address, port);
                inputBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeMethods.SOCKADDR_IN)));
                Marshal.StructureToPtr(ipaddr, inputBuffer, false);
                l.saddr = inputBuffer;

                NativeMethods.HTTP_SERVICE_CONFIG_SSL_QUERY inputConfigInfoQuery = new NativeMethods.HTTP_SERVICE_CONFIG_SSL_QUERY
                                                                            {
                                                                                QueryDesc =
                                                                                    NativeMethods.HTTP_SERVICE_CONFIG_QUERY_TYPE
                                                                                    .HttpServiceConfigQueryExact,
                                                                                KeyDesc = l,
                                                                                dwToken = 0
                                                                            };
                queryDesc = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NativeMethods.HTTP_SERVICE_CONFIG_SSL_QUERY)));
                Marshal.StructureToPtr(inputConfigInfoQuery, queryDesc, true);

                // The first query goes out with a zero-length buffer, so the API reports the size
                // it needs in returnLength and answers with InsufficientBuffer.
                outputBuffer = Marshal.AllocCoTaskMem(0);
                int returnLength;
                // Make the call to newer ser config API to capture the tls port association
                win32Error = NativeMethods.HttpQueryServiceConfigurationSsl(IntPtr.Zero, NativeMethods.HttpServiceConfigSslCertInfo, 
                                                                            ref inputConfigInfoQuery, Marshal.SizeOf(inputConfigInfoQuery), 
                                                                            outputBuffer, 0, out returnLength, IntPtr.Zero);
                // Only the size-probe answer leads to a second call, made with a buffer of exactly
                // returnLength bytes. Any other first-call code, including NoError or NoCerts,
                // goes straight to the checks below.
                if (win32Error == InsufficientBuffer)
                {
                    Marshal.FreeCoTaskMem(outputBuffer);
                    int nOutBufLen = System.Convert.ToInt32(returnLength);
                    outputBuffer = Marshal.AllocCoTaskMem(nOutBufLen);
                    win32Error = NativeMethods.HttpQueryServiceConfigurationSsl(IntPtr.Zero, NativeMethods.HttpServiceConfigSslCertInfo, 
                                                                                ref inputConfigInfoQuery, Marshal.SizeOf(inputConfigInfoQuery), 
                                                                                outputBuffer, nOutBufLen, out returnLength, IntPtr.Zero);
                }

                if (win32Error == NoError)
                {
                    // The output buffer begins with an HTTP_SERVICE_CONFIG_SSL_SET. Its hash bytes
                    // are copied into a managed array here, while outputBuffer is still allocated,
                    // because the finally block frees it.
                    var sslConfigInfoOutput = (NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET)
                                              Marshal.PtrToStructure(outputBuffer, typeof(NativeMethods.HTTP_SERVICE_CONFIG_SSL_SET));

                    // get the contents of the pSslHash
                    var hash = GetSslHashFrom(sslConfigInfoOutput.Param);
                    thumbprint = GetThumbprintAsString(hash);
                }
                else if (win32Error == NoCerts)
                {
                    // No certificate is bound, so the method returns null without logging an
                    // error.
                    return null;
                }
                else
                {
                    Tracer.ErrorMsg("source=TlsPortAssociator, request=CurrentAssociation, correlationid=" + correlationId +
                                    ", message=Determining current port association failed in Native.HttpQueryServiceConfigurationSsl, error=" +
                                    GetWin32ErrorMessage(win32Error));
                    return null;
                }
            }
            finally
            {
                // Each free is harmless for a pointer that is still Zero because the try block
                // left early.
                Marshal.FreeHGlobal(inputBuffer);
                Marshal.FreeCoTaskMem(queryDesc);
                Marshal.FreeCoTaskMem(outputBuffer);

                // A terminate failure clears the thumbprint, so the method returns null even when
                // the query itself succeeded.
                win32Error = NativeMethods.HttpTerminate(NativeMethods.HttpInitializeConfig, IntPtr.Zero);
                if (win32Error != 0)
                {
                    Tracer.WarningMsg("source=TlsPortAssociator, request=CurrentAssociation, correlationid=" + correlationId +
                                      ", message=Determining current port association failed to terminate interaction with HTTPSYS in Native.HttpTerminate, error=" +
                                      GetWin32ErrorMessage(win32Error));
                    thumbprint = null;
                }
            }

            return thumbprint;
        }

        #region Copies from existing code base
        /// <summary>
        /// Takes an SSL_HASH struct from native code and converts the contents of the pSslHash member
        /// to a byte array.
        /// </summary>
        private static byte[] GetSslHashFrom(NativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM sslInfo)
        {
            // Copies SslHashLength bytes one at a time from the native pointer. A length of 0
            // gives an empty array, which GetThumbprintAsString turns into an empty string that
            // IsAssociated reads as unbound.
            byte[] hash = new byte[sslInfo.SslHashLength];
            for (int i = 0; i < sslInfo.SslHashLength; i++)
            {
                hash[i] = Marshal.ReadByte(sslInfo.pSslHash, i);
            }
            return hash;
        }

        private static NativeMethods.SOCKADDR_IN GetSockAddrFrom(IPAddress ipaddr, int port)
        {
            return new NativeMethods.SOCKADDR_IN
            {
                family = 2, // family.AF_INET,
                port = IPAddress.HostToNetworkOrder((short)port),
                addr = BitConverter.ToInt32(ipaddr.GetAddressBytes(), 0),
                zero = new byte[8]
            };
        }

        private static string GetWin32ErrorMessage(int errorCode)
        {
            // Stays empty when no exception comes back for the code, so log lines then end with
            // "error=".
            string win32ErrorMessage = "";

            // get the exception
            Exception exception = Marshal.GetExceptionForHR(HRESULT_FROM_WIN32(errorCode));
            if (exception != null)
            {
                win32ErrorMessage = exception.Message;
            }

            return win32ErrorMessage;
        }
        #endregion 

        /// <summary>
        /// Builds the HRESULT for a Win32 code by keeping its low 16 bits and setting facility 7
        /// and the failure bit, so 122 becomes 0x8007007A and 2 becomes 0x80070002. Zero and
        /// negative values pass through unchanged.
        /// </summary>
        private static int HRESULT_FROM_WIN32(int errorCode)
        {
            // If there is no error or the error is actually an HRESULT, just return the errorCode.
            return (errorCode <= 0) ? errorCode : (int)(((uint)errorCode & 0x0000FFFF) | (7 << 16) | 0x80000000);
        }

        private static string GetThumbprintAsString(byte[] sslThumbprint)
        {
            if (sslThumbprint == null)
            {
                throw new ArgumentNullException("sslThumbprint", "The thumbprint byte array cannot be null");
            }

            var tpString = new System.Text.StringBuilder();
            foreach (byte b in sslThumbprint)
            {
                // Writes each byte as two uppercase hex digits, so { 0x0A, 0xFF } gives "0AFF",
                // the format IsAssociatedWithThumbprint compares against.
                tpString.AppendFormat("{0:X2}", b);
            }
            return tpString.ToString();
        }
    }
}
