/*
 * Wraps the local machine certificate stores for installing, finding and deleting certificates.
 * Lookups go through FindInStore, which opens the requested store and returns the first
 * certificate the caller's selector accepts. The public find methods pass a hit through the
 * certificate factory. Installing imports the XML-form private key into a new machine key
 * container, attaches it to the certificate and adds the certificate to the personal store. Store
 * failures are traced and reported as false or null; a null selector passed to either find method
 * throws ArgumentNullException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Monitor.Certificate.X509;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal class CertificateStore : ICertificateStore
    {
        private const string TraceFormat = "source=CertificateStore, request={0}, message={1}";
        private readonly IX509CertificateFactory itsCertificateFactory;
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(CertificateStore));

        public CertificateStore(IX509CertificateFactory certificateFactory)
        {
            itsCertificateFactory = certificateFactory;
        }

        public bool InstallCertificateInLocalMachinePersonalStore(IX509Certificate certificate, string keyParameters)
        {
            X509Store store = null;

            bool result;
            try
            {
                // A new GUID container name on each install gives every imported key its own
                // machine-level container instead of overwriting an earlier one.
                var cspParams = new CspParameters { KeyContainerName = Guid.NewGuid().ToString(), KeyNumber = 1, Flags = CspProviderFlags.UseMachineKeyStore };
                X509Certificate2 convertedCert;
                using (var rsaProvider = new RSACryptoServiceProvider(cspParams))
                {
                    rsaProvider.FromXmlString(keyParameters);

                    // The certificate is rebuilt from its raw bytes so the private key can be
                    // attached before it is added to the store.
                    convertedCert = new X509Certificate2(certificate.ToRawData()) { PrivateKey = rsaProvider };
                }

                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);

                store.Add(convertedCert);
                result = true;
            }
            catch (FormatException)
            {
                TraceErrorMsg("InstallCertificateInLocalMachinePersonalStore", "certificate was not base64 encoded.");
                result = false;
            }
            catch (Exception e)
            {
                TraceErrorMsg("InstallCertificateInLocalMachinePersonalStore", e.Message);
                result = false;
            }
            finally
            {
                // The store is still null if the failure happened before it was created, hence the
                // null-conditional close.
                store?.Close();
            }

            return result;
        }

        public bool DeleteCertificateFromLocalMachinePersonalStore(CertificateSelector certificateSelector)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

            bool result;
            try
            {
                store.Open(OpenFlags.ReadWrite);

                // The lookup opens its own store instance. The certificate it returns is removed
                // through the read-write store opened above, and only the first match is removed.
                var certificate = FindInStore(certificateSelector, StoreName.My);
                if (certificate != null)
                {
                    store.Remove(certificate);
                }

                // Success is reported even when no certificate matched.
                result = true;
            }
            catch (Exception e)
            {
                TraceErrorMsg("DeleteCertificateFromLocalMachinePersonalStore", e.Message);
                result = false;
            }
            finally
            {
                store.Close();
            }

            return result;
        }

        public IX509Certificate FindCertificateInLocalMachinePersonalStore(CertificateSelector certificateSelector)
        {
            var result = FindInStore(certificateSelector, StoreName.My);
            if (result == null)
            {
                return null;
            }

            return itsCertificateFactory.Create(result);
        }

        public IX509Certificate FindCertificateInLocalMachineRootStore(CertificateSelector certificateSelector)
        {
            var result = FindInStore(certificateSelector, StoreName.Root);
            if (result == null)
            {
                return null;
            }

            return itsCertificateFactory.Create(result);
        }

        private static X509Certificate2 FindInStore(CertificateSelector certificateSelector, StoreName storeName)
        {
            if(certificateSelector == null)
            {
                throw new ArgumentNullException(nameof(certificateSelector));
            }

            X509Certificate2 result = null;
            var store = new X509Store(storeName, StoreLocation.LocalMachine);

            try
            {
                // OpenExistingOnly fails instead of creating a missing store; that failure, like
                // any other here, is traced and gives null.
                store.Open(OpenFlags.OpenExistingOnly);

                // Stops at the first certificate the selector accepts, so store enumeration order
                // decides which one wins when several match.
                foreach (var cert in store.Certificates.Cast<X509Certificate2>().Where(x509 => certificateSelector(x509)))
                {
                    result = cert;
                    break;
                }
            }
            catch (Exception e)
            {
                TraceErrorMsg("FindInStore", e.Message);
                result = null;
            }
            finally
            {
                store.Close();
            }

            return result;
        }

        private static void TraceErrorMsg(string request, string message)
        {
            Tracer.ErrorMsg(string.Format(CultureInfo.InvariantCulture, TraceFormat, request, message));
        }

        /// <summary>
        /// Predicate for choosing a certificate from a store; returning true selects it.
        /// </summary>
        public delegate bool CertificateSelector(X509Certificate2 certificate);
    }
}
