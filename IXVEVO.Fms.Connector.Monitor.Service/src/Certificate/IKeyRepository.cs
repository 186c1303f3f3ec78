using System.Security.Cryptography;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    public interface IKeyRepository
    {
        void SaveKeyPair(RSAParameters keyPair, string id);

        /// <summary>
        /// Returns the saved key pair (RSA XML, private parts included) whose public key is the one
        /// given, saved under the id; null when there is none.
        /// </summary>
        string ReadKeyPair(RSAParameters publicKey, string id);
    }
}
