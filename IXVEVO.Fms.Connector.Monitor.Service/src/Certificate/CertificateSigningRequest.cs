/*
 * Holds the common name, RSA key and subject alternative names for one request and renders them as
 * a signed PKCS#10 certification request. ToString imports the key into a .NET RSA object and
 * converts it to a BouncyCastle key pair. It builds a subject from fixed country, organization and
 * unit values plus the common name, and attaches an extension request for key usage, server-auth
 * extended usage, IP-address alternative names and a subject key identifier. It then signs with
 * SHA-256 with RSA and returns the DER bytes as Base64.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal class CertificateSigningRequest
    {
        public const string Country = "US";
        public const string Organization = "IXVEVO Inc.";
        public const string OrganizationUnit = "IXVEVO Jetadvantage Management Connector";
        private readonly List<string> itsSubjectAlternativeNames;

        public CertificateSigningRequest(string commonName, RSAParameters keyParameters,
            IEnumerable<string> subjectAlternativeNames)
        {
            CommonName = commonName;
            KeyParameters = keyParameters;
            // The input is copied, so later changes to the caller's sequence do not alter the
            // request; a null sequence throws here.
            itsSubjectAlternativeNames = new List<string>(subjectAlternativeNames);
        }

        public string CommonName { get; }
        public RSAParameters KeyParameters { get; }
        /// <summary>
        /// Each read returns a new copy, so callers cannot change the names that go into the
        /// request.
        /// </summary>
        public IList<string> SubjectAlternativeNames => new List<string>(itsSubjectAlternativeNames);

        public override string ToString() => CreateWithKeyPair(KeyParameters);

        private string CreateWithKeyPair(RSAParameters rsaParameters)
        {
            string result;
            // The subject order is set by an explicit ordering list below: C, O, OU, CN.
            var attrs = new System.Collections.Hashtable
            {
                    {X509Name.CN, CommonName},
                    {X509Name.C, Country},
                    {X509Name.O, Organization},
                    {X509Name.OU, OrganizationUnit}
            };
            // Each entry is encoded as an IP address name, so entries must be IP address text such
            // as 192.168.1.10.
            var sanNames = new GeneralNames(itsSubjectAlternativeNames.Select(name => new GeneralName(GeneralName.IPAddress, name)).ToArray());

            using (var cspParams = RSA.Create())
            {
                cspParams.ImportParameters(rsaParameters);

                var keyPair = DotNetUtilities.GetKeyPair(cspParams);

                var signatureFactory = new Asn1SignatureFactory(PkcsObjectIdentifiers.Sha256WithRsaEncryption.Id, keyPair.Private);

                var objectIdentifiers = new[]
                {
                    X509Extensions.KeyUsage,
                    X509Extensions.ExtendedKeyUsage,
                    X509Extensions.SubjectAlternativeName,
                    X509Extensions.SubjectKeyIdentifier
                };

                // Key usage is the only critical extension. These four entries are paired by index
                // with the identifiers above, so both arrays must keep the same order.
                var x509Extensions = new[]
                {
                    new X509Extension(true,
                        new DerOctetString(new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment))),
                    new X509Extension(false,
                        new DerOctetString(new ExtendedKeyUsage(KeyPurposeID.IdKPServerAuth))),
                    new X509Extension(false, new DerOctetString(sanNames)),
                    new X509Extension(false,
                        new DerOctetString(new SubjectKeyIdentifierStructure(keyPair.Public)))
                };

                var x509Attributes = new X509Extensions(objectIdentifiers, x509Extensions);

                var csrAttribute = new X509Attribute(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest.Id, x509Attributes);

                var pkcs10Req = new Pkcs10CertificationRequest(signatureFactory,
                    new X509Name(new System.Collections.ArrayList { X509Name.C, X509Name.O, X509Name.OU, X509Name.CN }, attrs), keyPair.Public, new DerSet(csrAttribute),
                    keyPair.Private);
                // Only the Base64 of the DER encoding is returned, with no PEM header or footer
                // lines.
                result = System.Convert.ToBase64String(pkcs10Req.GetDerEncoded());
            }
            return result;
        }
    }
}
