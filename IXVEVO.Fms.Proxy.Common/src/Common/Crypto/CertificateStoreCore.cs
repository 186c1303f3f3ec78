/*
 * Tells whether raw certificate bytes match a certificate in the trusted Root store, searching the
 * current user's store first and the local machine's store second, both opened read-only. A match
 * in either location gives true. Bytes that cannot be parsed raise CryptographicException, which
 * is caught and logged, so callers get false instead of an exception.
 */
#region Using Directives

using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

#endregion

namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    public class CertificateStoreCore : ICertificateStore
    {
        // Instrumentation ----------------------------------

        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof (CertificateStoreCore));
        
        /// <summary>
        /// Only the Root store is searched, at both locations.
        /// </summary>
        private const StoreName s_StoreName = StoreName.Root;
        private const StoreLocation s_StoreLocationCurrentUser = StoreLocation.CurrentUser;
        private const StoreLocation s_StoreLocationLocalMachine = StoreLocation.LocalMachine;

        public CertificateStoreCore()
        {
        }

        public bool CertificateExistsInStore(byte[] certificateContents)
        {
            Guard.ArgumentNotNull(certificateContents, "certificateContents");

            var result = false;
            try
            {
                // Try the current user location
                var cert = new X509Certificate2(certificateContents);
                if (cert != null)
                {
                    var sHandle = new X509Store(s_StoreName, StoreLocation.CurrentUser);
                    sHandle.Open(OpenFlags.ReadOnly);
                    // Contains compares by certificate equality (issuer and serial number), not by
                    // object instance.
                    if (sHandle.Certificates.Contains(cert))
                    {
                        tracer.InfoMsg("The store contained the certificate for the current user in the StoreLocation.CurrentUser");
                        result = true;
                    }
                    else
                    {
                        tracer.InfoMsg("The store did not contain the certificate for the current user in the StoreLocation.CurrentUser - trying for the local machine");

                        // check the local machine as well
                        sHandle = new X509Store(s_StoreName, StoreLocation.LocalMachine);
                        sHandle.Open(OpenFlags.ReadOnly);
                        if (sHandle.Certificates.Contains(cert))
                        {
                            tracer.InfoMsg("The store contained the certificate for the current user in the StoreLocation.LocalMachine");
                            result = true;
                        }
                        else
                        {
                            // if we don't have it here, we have to assume that it is not accepted
                            tracer.InfoMsg("The store did not contain the certificate for the current user in the StoreLocation.LocalMachine. The answer is no, and that's final");
                        }
                    }
                }
                else
                {
                    tracer.ErrorMsg("Certificate to check was null after conversion from the byte array to X509Certificate2");
                    result = false;
                }
            }
            catch (CryptographicException ex)
            {
                // Store and parse errors both end here as a logged false.
                tracer.ErrorMsg("Error checking Certificate", ex);
                result = false;
            }
            return result;
        }
    }
}
