/*
 * Represents a template as an id and a name, and converts it to and from a Template element with
 * Id and Name children. SerializeObject and DeSerializeObject use the same tags, so an element
 * written by one reads back through the other.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class Template : IdNameObject
    {
        public const string TemplateTag = "Template";

        public Template()
        {
        }

        public Template(int id, string name)
            : base(id, name)
        {
        }

        public XmlElement SerializeObject(XmlDocument document)
        {
            // Any exception while building the element is logged and swallowed, so callers get
            // null rather than an exception and must check for it.
            try
            {
                XmlElement element = document.CreateElement(TemplateTag);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.IdTag, Id);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.NameTag, Name);
                return element;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <returns>null if the element is not a template</returns>
        public static Template DeSerializeObject(XmlElement element)
        {
            if (element == null || element.Name != TemplateTag)
            {
                return null;
            }

            var template = new Template();
            // Children with other names are skipped. A missing Id or Name child leaves that
            // property as the parameterless constructor set it, and if a tag appears twice the
            // last one wins.
            foreach (XmlElement child in element)
            {
                if (child.Name == TagLibrary.IdTag)
                {
                    template.Id = XmlSerializerHelper.DeserializeObject(child);
                }
                if (child.Name == TagLibrary.NameTag)
                {
                    template.Name = child.InnerText;
                }
            }
            return template;
        }
    }
}
