namespace IXVEVO.Fms.Common.Xmpplib
{
	using System;
	using System.Globalization;
	using System.Net;
	using Matrix.Net.Proxy;

	internal class XmppUtility
	{
		public static void ConfigureForPort(IMatrixClient matrixClient, IWebProxy proxy)
		{
			if (matrixClient != null)
			{
				// Clear out any data which we may have put there
				ClearProxySettings(matrixClient);

				Uri matrixUri = null;

				// Configure StartTls and proxy settings per port from the IE proxy.
				switch (matrixClient.Port)
				{
					case 80:
						matrixClient.StartTls = true;

						// We created a new matrix Uri for the start tls call.
						matrixUri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/", matrixClient.Hostname, matrixClient.Port));

						// Check to see if our IE proxy is bypassing this URI.
						// If so, leave the proxy settings cleared otherwise, set the proxy.
						if (!proxy.IsBypassed(matrixUri))
						{
							SetProxySettings(matrixClient, matrixUri, proxy);
						}

						break;

					case 443:
						matrixClient.StartTls = true;

						// We created a new matrix Uri for the start tls call.
						matrixUri = new Uri(string.Format(CultureInfo.InvariantCulture, "https://{0}:{1}/", matrixClient.Hostname, matrixClient.Port));

						// Check to see if our IE proxy is bypassing this URI.
						// If so, leave the proxy settings cleared otherwise, set the proxy.
						if (!proxy.IsBypassed(matrixUri))
						{
							SetProxySettings(matrixClient, matrixUri, proxy);
						}

						break;

					// Ports 5222 and 5223 never use a proxy. Unlisted ports keep their StartTls
					// setting and also get no proxy.
					case 5222:
						matrixClient.StartTls = true;
						break;

					case 5223:
						matrixClient.StartTls = true;
						break;

					case 5280:
						// BOSH ports turn StartTls off and check the proxy against BoshUri, which
						// SingleLogin must set before this call.
						matrixClient.StartTls = false;

						// Use the original boshUri to check if there was a proxy set for that URI.
						// If so, setup our proxy settings with the proxy.  If not, leave it unset.
						if (!proxy.IsBypassed(matrixClient.BoshUri))
						{
							SetProxySettings(matrixClient, matrixClient.BoshUri, proxy);
						}

						break;

					case 5281:
						matrixClient.StartTls = false;

						// Use the original boshUri to check if there was a proxy set for that URI.
						// If so, setup our proxy settings with the proxy.  If not, leave it unset.
						if (!proxy.IsBypassed(matrixClient.BoshUri))
						{
							SetProxySettings(matrixClient, matrixClient.BoshUri, proxy);
						}

						break;
				}
			}
		}

		private static void SetProxySettings(IMatrixClient matrixClient, Uri matrixUri, IWebProxy proxy)
		{
			var proxyUri = proxy.GetProxy(matrixUri);

			matrixClient.ProxyHostname = proxyUri.Host;
			matrixClient.ProxyPort = proxyUri.Port;
			matrixClient.ProxyType = ProxyType.HttpConnect;

			// Don't stomp NTLM type credentials, which are caught by below JIT.
			NetworkCredential credentials = proxy.Credentials as NetworkCredential;
			if (credentials != null)
			{
				matrixClient.ProxyUser = credentials.UserName;
				matrixClient.ProxyPass = credentials.Password;
			}
			else
			{
				matrixClient.ProxyUser = null;
				matrixClient.ProxyPass = null;
			}
		}

		private static void ClearProxySettings(IMatrixClient matrixClient)
		{
			matrixClient.ProxyHostname = null;
			matrixClient.ProxyPort = -1;
			matrixClient.ProxyType = ProxyType.None;
			matrixClient.ProxyUser = null;
			matrixClient.ProxyPass = null;
		}
	}
}
