using System;
using IXVEVO.NordaVo.ManagementConsole.Security;
using Xunit;

namespace IXVEVO.NordaVo.ManagementConsole.Security.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void AesWithTheAssemblyKeyDecryptsWhatItEncrypts()
        {
            var cipher = Common.Encrypt("proxy-user");

            Assert.NotEqual("proxy-user", cipher);
            Assert.Equal("proxy-user", Common.Decrypt(cipher));
        }

        [Fact]
        public void AesRefusesEmptyText()
        {
            // Empty text is refused the same way as null, with ArgumentNullException rather than
            // an empty cipher.
            Assert.Throws<ArgumentNullException>(() => Common.Encrypt(string.Empty));
        }

        [Fact]
        public void DpapiUnprotectsWithTheSameEntropyOnly()
        {
            var entropy = Common.Hash("EncodeVal");
            var protectedText = new Encryption(entropy).Protect("secret");

            Assert.Equal("secret", new Encryption(entropy).Unprotect(protectedText));
            // Wrong entropy gives back an empty string instead of throwing.
            Assert.Equal(string.Empty, new Encryption(Common.Hash("other")).Unprotect(protectedText));
        }
    }
}
