/*
 * Generates a new 2048-bit RSA key pair with BouncyCastle, using a SecureRandom built on
 * CryptoApiRandomGenerator, and returns it as .NET RSAParameters that include the private
 * components.
 */
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Security;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal class BouncyKeyProvider : IKeyProvider
    {
        public RSAParameters GenerateRsaKeyPair()
        {
            var keyGenParams = new KeyGenerationParameters(new SecureRandom(new CryptoApiRandomGenerator()), 2048);
            var keyGen = new RsaKeyPairGenerator();

            keyGen.Init(keyGenParams);
            var keyPair = keyGen.GenerateKeyPair();

            return ToRsaParameters(keyPair);
        }

        /// <summary>
        /// Only the private half is converted; its CRT parameters also carry the modulus and public
        /// exponent, so the result describes the whole pair.
        /// </summary>
        private static RSAParameters ToRsaParameters(AsymmetricCipherKeyPair keyPair) => 
            DotNetUtilities.ToRSAParameters(keyPair.Private as RsaPrivateCrtKeyParameters);
    }
}
