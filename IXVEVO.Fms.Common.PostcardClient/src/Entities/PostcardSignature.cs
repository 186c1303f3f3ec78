/*
 * A plain pair of hash and signature strings with no validation.
 */
namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public class PostcardSignature
    {
        public string Hash { get; set; }

        public string Signature { get; set; }
    }
}
