/*
 * Declares an internal delegate type that takes Matrix certificate event arguments and returns a
 * bool.
 */
namespace IXVEVO.Fms.Common.Xmpplib
{
    using Matrix;

    internal delegate bool MatrixOnCertificateDelegate(CertificateEventArgs args);
}
