/*
 * Maps certificate domain names to three shared PostcardDomain instances. Unlike the other lookups
 * in these entities, FromValue has no fallback value.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public sealed class PostcardDomain
    {
        public static readonly PostcardDomain CertificateDevice = new PostcardDomain("certificate_device");
        public static readonly PostcardDomain CertificateEntity = new PostcardDomain("certificate_entity");
        public static readonly PostcardDomain CertificateModel = new PostcardDomain("certificate_model");

        private PostcardDomain(string value)
        {
            Value = value;
        }

        public string Value
        {
            get; private set;
        }

        public static PostcardDomain FromValue(string value)
        {
            var list = new List<PostcardDomain>();
            list.Add(CertificateDevice);
            list.Add(CertificateEntity);
            list.Add(CertificateModel);
            foreach (PostcardDomain domain in list)
            {
                // Comparison ignores case, so "CERTIFICATE_MODEL" yields CertificateModel. A null
                // value equals no candidate, so null and any unknown name reach the
                // ArgumentException, whose message is the rejected value itself.
                if (domain.Value.Equals(value, StringComparison.OrdinalIgnoreCase)) 
                {
                    return domain;
                }
            }
            throw new ArgumentException(value);
        }
    }
}
