/*
 * Maps a target Uri and an IWebProxy to that target's content as a byte array.
 */
using System;
using System.Net;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    public interface ICertificateChainWebRequest
    {
        byte[] GetUriTargetContent(Uri uriTarget, IWebProxy proxy);
    }
}
