using System;
using System.Security.Cryptography;
using IXVEVO.Fms.Connector.Monitor.Settings;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    /// <summary>
    /// Keeps the key pair of each CSR as a protected setting, named after its public key and owned
    /// by the request's correlation id, until the signed certificate comes back (protected
    /// settings expire).
    /// </summary>
    internal class KeyRepository : IKeyRepository
    {
        private readonly ISettings itsSettings;

        public KeyRepository(ISettings settings)
        {
            itsSettings = settings;
        }

        public void SaveKeyPair(RSAParameters keyPair, string id)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportParameters(keyPair);
                itsSettings.ProtectedSave(SettingName(keyPair), rsa.ToXmlString(true), id);
            }
        }

        public string ReadKeyPair(RSAParameters publicKey, string id)
        {
            return itsSettings.ProtectedRead(SettingName(publicKey), id);
        }

        private static string SettingName(RSAParameters key)
        {
            return "KeyPair-" + Convert.ToBase64String(key.Modulus);
        }
    }
}
