/*
 * Collects the fixed protocol values, MIME types, algorithm names, sizes and command strings used
 * across the postcard client. The class is sealed and has a private constructor, so it serves only
 * as a holder for static readonly fields. These fields are read at run time rather than inlined
 * like const, so changing one here takes effect in dependent assemblies without recompiling them.
 */
namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public sealed class PostcardConstants
    {
        private PostcardConstants()
        {
        }

        public static readonly string PostcardProtocolVersion = "1.0";

        public static readonly string PostcardVersion = "1.0";

        public static readonly string PostcardMimeType = "application/vnd.hpi.postcard+json";

        public static readonly string PostcardServiceInstructionContentType =
            "application/vnd.hpi.postcard.service_instruction+json";

        public static readonly string PostcardDeviceInstructionContentType =
            "application/vnd.hpi.postcard.device_instruction+json";

        /// <summary>
        /// The quoted 'T' and 'Z' are literal characters and HH is the 24-hour clock, so the
        /// formatted text carries no offset beyond the literal Z.
        /// </summary>
        public static readonly string PostcardDateFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        public static readonly string UniversalTimeZone = "GMT";

        public static readonly string Sha256AlgorithmName = "SHA-256";

        public static readonly string MaskGenerationFunctionName = "MGF1";

        public static readonly string BouncyCastleProviderName = "BC";

        public static readonly string RsassaPssAlgorithmName = "RSASSA-PSS";

        public static readonly string RsaAlgorithmName = "RSA";

        public static readonly string HmacSha256 = "HmacSHA256";

        public static readonly int PostcardSaltSize = 255;

        public static readonly int PostcardSecretKeySize = 16; // 128 bits

        public static readonly int DKIterationCount = 1033;

        /// <summary>
        /// This equals MekLength 16 plus MakLength 32.
        /// </summary>
        public static readonly int DerivedKeySize = 48;

        public static readonly int MekLength = 16;

        public static readonly int MakLength = 32;

        public static readonly int PostcardIdLength = 32;

        public static readonly int IVLength = 16;

        public static readonly int RsassaPssAlgorithmSaltLength = 16;

        public static readonly string GenerateNewSecretCommand = "generate_new_secret";

        public static readonly string ServiceInstructionOption = "encrypt_with_new_secret";

        public static readonly string SvcConnectivityApplicationId = "svc_connectivity";
    }
}
