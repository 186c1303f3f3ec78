namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Accepts the XMPP server's certificate when the validator finds it good; a name mismatch is forgiven when one
    /// of the certificate's DNS names is the XMPP host the session connects to.
    /// </summary>
    public class XmppCertificateValidationWrapper : IXmppCertificateValidationWrapper
    {
        private readonly IXmppServerCertificateValidator validator;

        public XmppCertificateValidationWrapper(IXmppServerCertificateValidator validator)
        {
            Guard.ArgumentNotNull(validator, "validator");
            this.validator = validator;
        }

        public bool ValidateXmppServerCertificateWrapper(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, string xmppSessionHostName, bool checkCertificateRevocations, out ConnectorStatus certificateStatus)
        {
            // Only a name mismatch is forgiven here; chain and other errors still reach the
            // validator. Names are compared case-insensitively as plain text, so a wildcard entry
            // matches only identical text.
            if (certificate != null && (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                foreach (var dnsName in CertificateHelper.GetCertificateDnsNamesFromSan(certificate))
                {
                    if (dnsName.Equals(xmppSessionHostName, StringComparison.OrdinalIgnoreCase))
                    {
                        sslPolicyErrors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
                        break;
                    }
                }
            }

            certificateStatus = this.validator.ValidateXmppServerCertificate(certificate, chain, sslPolicyErrors, checkCertificateRevocations);
            // Only XmppLoggingIn counts as accepted. certificateStatus carries the validator's
            // status either way.
            return certificateStatus == ConnectorStatus.XmppLoggingIn;
        }
    }
}
