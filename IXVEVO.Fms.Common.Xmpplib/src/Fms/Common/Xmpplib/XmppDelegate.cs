namespace IXVEVO.Fms.Common.Xmpplib
{
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// A certificate delegate.
	/// </summary>
	/// <param name="certificate">The createCert.</param>
	/// <param name="chain">The chain.</param>
	/// <param name="sslPolicyErrors">The SSL policy errors.</param>
	/// <returns>
	/// True if certificate is valid for the certificate chain and policy errors received, i.e.
	/// stop negotiation on bad certs, specify invalid connection options.
	/// </returns>
	public delegate bool CertificateHandler(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);

	/// <summary>
	/// A debug message delegate.
	/// </summary>
	/// <param name="xml">XML text.</param>
	public delegate void DebugHandler(string xml);

	/// <summary>
	/// In-Band Bytestreams request handler.
	/// </summary>
	/// <param name="request">The request data received.</param>
	/// <returns>Response data.</returns>
	public delegate byte[] IbbRequestHandler(byte[] request);
}
