/*
 * Models XML for serialization: a Manifests root holding repeated Manifest entries, plus a simple
 * key/value pair type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IXVEVO.Fms.Common.MefContract
{
    [Serializable()]
    [System.Xml.Serialization.XmlRoot("Manifests")]
    public class ManifestResponse
    {
        /// <summary>
        /// Each item becomes a sibling Manifest element under the root, with no wrapper;
        /// XmlSerializer adds to this getter-only list, so the initialized field is required.
        /// </summary>
        [XmlElement("Manifest")]
        public List<ManifestResponseItem> Items
        {
            get { return items; }
            
        }
        private List<ManifestResponseItem> items = new List<ManifestResponseItem>();
    }

    [Serializable()]
    public class DataValues
    {
        public string Key
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
        /// <summary>
        /// XmlSerializer needs a parameterless constructor; both properties default to empty
        /// strings, not null.
        /// </summary>
        public DataValues()
        {
            Key = "";
            Value = "";
        }
        public DataValues(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
