/*
 * Represents the supported compression methods as two shared instances, None and Gzip, each
 * carrying its wire name in Value and its own Compress and Uncompress behaviour. GetCompression
 * turns a name from a message into one of them, so callers can dispatch on the result without
 * switching on strings. The concrete subclasses are private and nested, which lets them assign the
 * private Value setter and keeps other code from adding methods.
 */
using System;
using System.Collections.Generic;

using IXVEVO.Fms.Common.PostcardClient.Utils.Compression;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public abstract class PostcardCompression
    {
        public static readonly PostcardCompression None = new CompressionNone("none");
        public static readonly PostcardCompression Gzip = new CompressionZip("gzip");

        public string Value
        {
            get; private set;
        }

        public static PostcardCompression GetCompression(string compression)
        {
            var list = new List<PostcardCompression>();
            list.Add(None);
            list.Add(Gzip);
            foreach (PostcardCompression comp in list)
            {
                // Matching ignores case, so "GZIP" yields Gzip, while null, empty or unknown names
                // such as "zip" fall through to None.
                if (!string.IsNullOrEmpty(compression) && comp.Value.Equals(compression, StringComparison.OrdinalIgnoreCase))
                {
                    return comp;
                }
            }
            return None;
        }

        #region Methods
        public abstract byte[] Compress(byte[] array);

        public abstract byte[] Uncompress(byte[] array);
        #endregion Methods

        private class CompressionNone : PostcardCompression
        {
            public CompressionNone(string value)
            {
                this.Value = value;
            }

            public override byte[] Compress(byte[] array)
            {
                return null;
            }

            public override byte[] Uncompress(byte[] array)
            {
                return null;
            }
        }

        private class CompressionZip : PostcardCompression
        {
            /// <summary>
            /// Gzip is a static instance, so this one compressor object serves every caller that
            /// uses it.
            /// </summary>
            private readonly ICompressor compresssor = new ZipCompressor();

            public CompressionZip(string value)
            {
                this.Value = value;
            }

            public override byte[] Compress(byte[] array)
            {
                return this.compresssor.CompressByteArray(array);
            }

            public override byte[] Uncompress(byte[] array)
            {
                return this.compresssor.UncompressByteArray(array);
            }
        }
    }
}
