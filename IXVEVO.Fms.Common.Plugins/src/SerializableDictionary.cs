/*
 * Lets a Dictionary be written to and read from XML as well as by runtime serialization. Each
 * entry becomes an item element holding key and value elements, whose contents come from an
 * XmlSerializer for TKey or TValue. WriteXml writes entries inside an element the caller has
 * already opened. ReadXml consumes that enclosing element itself, start and end tags included.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization; 
using IXVEVO.Fms.Common.Utility;


namespace IXVEVO.Fms.Common.Plugins
{  
    [Serializable]  
    public class SerializableDictionary<TKey, TValue>
                            : Dictionary<TKey, TValue>, IXmlSerializable
    
    {
        #region Public Constructors
        
        public SerializableDictionary()
        {
        }

        /// <summary>
        /// Runtime deserialization enters here and hands the stored entries to Dictionary's own
        /// constructor.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
                        : base(info, context)
        {
        }

        #endregion

        #region IXmlSerializable Methods

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Guard.ArgumentNotNull(reader, "reader");

            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Checked before Read, because a self-closed wrapper has no end tag and ReadEndElement
            // below would fail on it.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key, and read entries join any already in the
                // dictionary.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace so the loop test sees the next item or the wrapper's end tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            Guard.ArgumentNotNull(writer, "writer");

            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty dictionary writes nothing, which ReadXml then reads back as an empty
            // element.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        #endregion

    }
}
