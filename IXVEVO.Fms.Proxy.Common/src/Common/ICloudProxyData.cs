/*
 * Declares the settings of the cloud proxy: identity and configuration data, contact and XMPP
 * settings, web proxy information, the certificate checking switches, and registration details.
 * IsRegistered, FmsLocation, NetworkInformation and both trace switches are read-only here, so
 * callers can't change them through this interface.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;

    using IXVEVO.Fms.Common.Api.Proxy;

    public interface ICloudProxyData
    {
        CloudProxyIdentification CloudProxyIdentificationData { get; }

        CloudProxyConfiguration CloudProxyConfigurationData { get; set; }
       
#pragma warning disable 419
        ContactInfo ContactInfo { get; set; }
#pragma warning restore 419

        string FmsLocation { get; }

        NetworkInformation NetworkInformation { get; }

        WebProxyInformation WebProxyInformation { get; set; }

        /// <summary>
        /// ValidateCertificates and CheckCertificateRevocations are separate switches, so each can
        /// be set on its own.
        /// </summary>
        bool ValidateCertificates { get; set; }

        bool CheckCertificateRevocations { get; set;  }

#pragma warning disable 419
        XmppConfig XmppConfig { get; set; }
#pragma warning restore 419

        string RegistrationKey { get; set; }

        string InstallInfo { get; set; }

        bool IsRegistered { get; }

        bool TraceXmpp { get; }

        bool TraceOutgoingCommunications { get; }

        string CustomerPin { get; set; }

        Uri BoshUri { get; set; }

        /// <summary>
        /// The XMPP ping timeout, IBB block size and IBB timeout are nullable, so null stands for
        /// no value given.
        /// </summary>
        int? XmppPingTimeoutSec { get; set; }

        int? XmppIbbBlockSizeBytes { get; set; }

        int? XmppIbbTimeoutSec { get; set; }
    }
}
