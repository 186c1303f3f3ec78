/*
 * Maps encryption names to two shared instances, Aes128 and None, and returns None whenever a name
 * is not recognised.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public sealed class PostcardEncryption
    {
        public static readonly PostcardEncryption Aes128 = new PostcardEncryption("aes_128");
        public static readonly PostcardEncryption None = new PostcardEncryption("none");

        private PostcardEncryption(string value)
        {
            Value = value;
        }

        public string Value
        {
            get; private set;
        }

        public static PostcardEncryption GetEncryption(string encryption)
        {
            var list = new List<PostcardEncryption>();
            list.Add(Aes128);
            list.Add(None);
            foreach (PostcardEncryption enc in list)
            {
                // Matching ignores case, so "AES_128" yields Aes128, while null, empty or near
                // misses such as "aes128" return None.
                if (!string.IsNullOrEmpty(encryption) && enc.Value.Equals(encryption, StringComparison.OrdinalIgnoreCase)) 
                {
                    return enc;
                }
            }
            return None;
        }
    }
}
