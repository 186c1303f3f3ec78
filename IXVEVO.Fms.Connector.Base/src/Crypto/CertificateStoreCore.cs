/*
 * Checks whether raw certificate bytes match a certificate in the Root store, first for the
 * current user and then for the local machine. The bytes are parsed into an X509Certificate2, each
 * store is opened read-only and searched, and the local machine store is searched only when the
 * current user store has no match. A CryptographicException, such as one from bytes that cannot be
 * parsed, is logged and reported as false rather than thrown. No state is kept between calls; the
 * store name and both locations are constants.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    /// <summary>
    /// Concrete implementation of the ICertificateStore interface
    /// </summary>
    public class CertificateStoreCore : ICertificateStore
    {
        /// <summary>
        /// Both lookups use the Root store; only the location differs between them.
        /// </summary>
        private const StoreName s_StoreName = StoreName.Root;
        private const StoreLocation s_StoreLocationCurrentUser = StoreLocation.CurrentUser;
        private const StoreLocation s_StoreLocationLocalMachine = StoreLocation.LocalMachine;
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CertificateStoreCore));

        /// <summary>
        /// Standard constructor
        /// </summary>
        public CertificateStoreCore()
        {
        }

        #region ICertificateStore Members

        /// <summary>
        /// Checks to see if the current certificate is in the trust store.
        /// </summary>
        /// <param name="certificateContents"></param>
        /// <returns></returns>
        public bool CertificateExistsInStore(byte[] certificateContents)
        {
            Guard.ArgumentNotNull(certificateContents, "certificateContents");

            // Starts false, so a miss in both stores or a caught exception both return false.
            bool certificateExists = false;
            try
            {
                // Malformed or empty bytes make this constructor throw a CryptographicException,
                // which the catch below turns into false.
                X509Certificate2 certificate = new X509Certificate2(certificateContents);
                // This is the Root Certificate Store for the current user
                X509Store currentUserRootStore = new X509Store(s_StoreName, s_StoreLocationCurrentUser);
                currentUserRootStore.Open(OpenFlags.ReadOnly);

                // Contains compares through X509Certificate.Equals, which matches on issuer and
                // serial number rather than on the full raw bytes.
                if (currentUserRootStore.Certificates.Contains(certificate))
                {
                    tracer.InfoMsg("The store contained the certificate for the current user in the StoreLocation.CurrentUser");
                    certificateExists = true;
                }
                else
                {
                    // A miss for the current user is not final; the machine-wide Root store is
                    // checked next.
                    tracer.InfoMsg("The store did not contain the certificate for the current user in the StoreLocation.CurrentUser - trying for the local machine");
                    // if we didn't find it in the current Users Store, try the local machine store
                    X509Store localMachineRootStore = new X509Store(s_StoreName, s_StoreLocationLocalMachine);
                    localMachineRootStore.Open(OpenFlags.ReadOnly);
                    if (localMachineRootStore.Certificates.Contains(certificate))
                    {
                        tracer.InfoMsg("The store contained the certificate for the current user in the StoreLocation.LocalMachine");
                        certificateExists = true;
                    }
                    else
                    {
                        tracer.InfoMsg("The store did not contain the certificate for the current user in the StoreLocation.LocalMachine. The answer is no, and that's final");
                    }
                }
            }
            catch (CryptographicException cryptoException)
            {
                tracer.ErrorMsg("Error checking Certificate", cryptoException);
                // Crypto failures are not passed to the caller, so a caller cannot tell "not
                // found" apart from "could not check".
                certificateExists = false;
            }

            return certificateExists;
        }

        #endregion
    }
}
