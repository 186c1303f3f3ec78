/*
 * Maps content-type strings to a closed set of ContentType instances that are created once in
 * static fields, and the private constructor prevents any others. GetContentType is the only way
 * to turn text into one of them, and it never returns null.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public sealed class ContentType
    {
        public static readonly ContentType ApplicationJson = new ContentType("application/json");
        public static readonly ContentType ApplicationXml = new ContentType("application/xml");
        public static readonly ContentType ApplicationIpp = new ContentType("application/ipp");
        public static readonly ContentType ApplicationText = new ContentType("application/text");
        public static readonly ContentType ApplicationOther = new ContentType("application/other");
        public static readonly ContentType ApplicationServiceInstruction = new ContentType("application/vnd.hpi.eprint.postcard.service_instruction+json");

        private ContentType(string value)
        {
            Value = value;
        }

        public string Value
        {
            get; private set;
        }

        public static ContentType GetContentType(string contentType)
        {
            var list = new List<ContentType>();
            list.Add(ApplicationJson);
            list.Add(ApplicationXml);
            list.Add(ApplicationIpp);
            list.Add(ApplicationText);
            list.Add(ApplicationOther);
            list.Add(ApplicationServiceInstruction);
            foreach (ContentType type in list)
            {
                // Matching ignores case, so "APPLICATION/JSON" yields ApplicationJson. Null or
                // empty input fails every candidate, so it ends at ApplicationOther, as does any
                // unlisted value such as "text/plain".
                if (!string.IsNullOrEmpty(contentType) && type.Value.Equals(contentType, StringComparison.OrdinalIgnoreCase)) 
                {
                    return type;
                }
            }
            return ApplicationOther;
        }
    }
}
