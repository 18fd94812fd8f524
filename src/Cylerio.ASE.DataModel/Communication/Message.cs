/*
 * Represents an XML message passed between servers: a root element named XML with ServerId and
 * MessageId attributes, one child named after the message type, and optional Result and ErrorList
 * children. A message is either parsed from received text, which fills the ids and type from the
 * root, or produced by a subclass whose GetXmlString builds the text on first access to
 * XmlMessage. Static helpers create answer documents and write the opening and closing of this
 * envelope through an XmlWriter. CreateMessageHeader must be matched by CloseMessageHeader on the
 * same writer.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Communication
{
    [ComVisible(false)]
    public class Message
    {
        public string ServerId;
        public string MessageId;

        public string MessageType;
        protected const string ResultElementName = "Result";
        protected const string ErrorListElementName = "ErrorList";
        protected const string ErrorElementName = "Error";

        /// <summary>
        /// Cached message text; null or empty means it has still to be built by GetXmlString.
        /// </summary>
        private string _xmlMessage;

        public string XmlMessage
        {
            get
            {
                // Built only while the cache is empty; because the base GetXmlString returns null,
                // a plain Message without text calls it again on every access.
                if (string.IsNullOrEmpty(_xmlMessage))
                {
                    _xmlMessage = GetXmlString();
                }
                return _xmlMessage;
            }
        }

        public Message(string serverId, string messageId, string message)
        {
            MessageId = messageId;
            ServerId = serverId;
            _xmlMessage = message;
        }

        /// <summary>
        /// Parses the text at once, so malformed XML makes LoadXml throw from here. A root not
        /// named XML leaves the ids and the type null. The type becomes the name of the last child
        /// node not named Result or ErrorList.
        /// </summary>
        public Message(string xmlMessage)
        {
            _xmlMessage = xmlMessage;
            XmlElement rootElement = GetRootElement();
            if (rootElement != null)
            {
                ServerId = rootElement.GetAttribute("ServerId");
                MessageId = rootElement.GetAttribute("MessageId");
                foreach (XmlNode node in rootElement)
                {
                    if ((node.Name != ResultElementName) && (node.Name != ErrorListElementName))
                    {
                        MessageType = node.Name;
                    }
                }
            }
        }

        public Message(string serverId, string messageId, string messageType, string xmlMessage)
        {
            ServerId = serverId;
            MessageId = messageId;
            MessageType = messageType;
            _xmlMessage = xmlMessage;
        }

        protected virtual string GetXmlString()
        {
            return null;
        }

        public XmlReader GetXmlReader()
        {
            // Each call returns a new reader positioned at the start of the current text.
            return XmlReader.Create(new StringReader(XmlMessage));
        }

        public static XmlWriter CreateXmlWriter(StringWriter stringWriter)
        {
            // The declaration is omitted, so WriteStartDocument in the header helpers writes none
            // and the text starts at the XML element.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Encoding = Encoding.UTF8, OmitXmlDeclaration = true };
            return XmlWriter.Create(stringWriter, xmlWriterSettings);
        }

        /// <summary>
        /// Parses the text anew on each call and returns the root only when it is named XML; for
        /// empty text or any other root name it returns null.
        /// </summary>
        public XmlElement GetRootElement()
        {
            if (!string.IsNullOrEmpty(XmlMessage))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external references in the text are not fetched.
                doc.XmlResolver = null;
                doc.LoadXml(XmlMessage);

                XmlElement rootElement = doc.DocumentElement;
                if ((rootElement != null) && (rootElement.Name == "XML"))
                {
                    return rootElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first element child that is neither Result nor ErrorList; unlike the
        /// constructor, parse errors here are logged and give null.
        /// </summary>
        public XmlElement GetMessageElement()
        {
            try
            {
                XmlElement rootElement = GetRootElement();
                if (rootElement != null)
            {
                foreach (XmlElement node in rootElement.SelectNodes("*"))
                {
                    if ((node.Name != ResultElementName) && (node.Name != ErrorListElementName))
                    {
                        return node;
                    }
                }
            }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        public static string GenerateMessageId()
        {
            // A new random GUID string on each call.
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// An answer whose XML root carries only the two ids; the text is parsed back by the string
        /// constructor.
        /// </summary>
        public static Message CreateStandardAnswer(string serverId, string messageId)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement xmlElemen = doc.CreateElement("XML");
            doc.AppendChild(xmlElemen);
            xmlElemen.SetAttribute("ServerId", serverId);
            xmlElemen.SetAttribute("MessageId", messageId);

            return new Message(doc.InnerXml);
        }

        /// <summary>
        /// Same as the standard answer, with the text Unknown Message inside the root.
        /// </summary>
        public static Message CreateUnknownMessageAnswer(string serverId, string messageId)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement xmlElemen = doc.CreateElement("XML");
            doc.AppendChild(xmlElemen);
            xmlElemen.SetAttribute("ServerId", serverId);
            xmlElemen.SetAttribute("MessageId", messageId);
            xmlElemen.InnerText = "Unknown Message";
            return new Message(doc.InnerXml);
        }

        /// <summary>
        /// Returns the message element rather than the document; callers reach the document through
        /// OwnerDocument or the parent XML element.
        /// </summary>
        public static XmlElement CreateMessageElement(string serverId, string messageId, string messageName)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement xmlElemen = doc.CreateElement("XML");
            xmlElemen.SetAttribute("ServerId", serverId);
            xmlElemen.SetAttribute("MessageId", messageId);
            doc.AppendChild(xmlElemen);

            XmlElement rootElementMessageInstance = doc.CreateElement(messageName);
            xmlElemen.AppendChild(rootElementMessageInstance);
            return rootElementMessageInstance;
        }

        /// <summary>
        /// Leaves the XML and message elements open for the caller to write the body; a null writer
        /// is ignored.
        /// </summary>
        public static void CreateMessageHeader(string serverId, string messageId, string messageName, ref XmlWriter xmlWriter)
        {
            if (xmlWriter != null)
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("XML");
                xmlWriter.WriteAttributeString("ServerId", serverId);
                xmlWriter.WriteAttributeString("MessageId", messageId);
                xmlWriter.WriteStartElement(messageName);
            }
        }

        /// <summary>
        /// Closes the message element, the XML element and then the document.
        /// </summary>
        public static void CloseMessageHeader(ref XmlWriter xmlWriter)
        {
            if (xmlWriter != null)
            {
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
        }

    }
}
