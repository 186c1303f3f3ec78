using System;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// A configuration item with a single string as content
    /// </summary>
    [Serializable]
    public class ConfigurationItemString : ConfigurationItem
    {

        #region public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationItemString()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of configuration</param>
        /// <param name="userId">Windows credential userId associated with configuration</param>
        public ConfigurationItemString(String name, String userId): base(name,userId)
        { 

        }

        #endregion

        public String StringValue
        {
            get { return stringContent; }
            set { stringContent = value; }
        }

        #region configuration item subclass overrides

        /// <summary>
        /// Initializes this object's content based on the XML serialized representation.
        /// </summary>
        /// <param name="el">The XmlElement instance.</param>
        public override void FromXmlElement(XmlElement el)
        {
            // Reads the text of all descendant nodes, so any nested markup is flattened into one
            // string. The element's name is not checked.
            stringContent = el.InnerText;
        }

        /// <summary>
        /// Converts the configuration item to its XML serialized representation.
        /// </summary>
        /// <param name="doc">The XML document of XmlElement</param>
        public override XmlElement ToXmlElement(XmlDocument doc)
        {
            // Creates the element in the given document without appending it; the caller decides
            // where it goes.
            XmlElement el = doc.CreateElement("value");
            el.InnerText = stringContent;
            return el;
        }

        #endregion

        #region protected members

        /// <summary>
        /// Null until set through StringValue or loaded from XML; subclasses may access it
        /// directly.
        /// </summary>
        protected string stringContent;

        #endregion
    }
}
