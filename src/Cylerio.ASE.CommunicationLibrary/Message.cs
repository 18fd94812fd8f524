/*
 * Wraps one message as XML whose root element is named "XML", with ServerId and MessageId
 * attributes and a body child whose name is the message type; Result and ErrorList siblings are
 * skipped when the body is looked up. The raw text lives in _xmlMessage, and when it is empty the
 * XmlMessage getter asks the virtual GetXmlString to build it and caches the result, so subclasses
 * can produce XML from their own fields. GetRootElement reparses the string on every call. Static
 * helpers build the same envelope either as an XmlDocument or through an XmlWriter, where
 * CreateMessageHeader must be paired with CloseMessageHeader.
 */
#region

using System;
using System.IO;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

#endregion

namespace Cylerio.ASE.CommunicationLibrary
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Message
    {
        public string ServerId;
        public string MessageId;
        public string MessageType;
        private string _xmlMessage;

        /// <summary>
        /// A null or empty cached string triggers GetXmlString; the base version returns null, so a
        /// base instance built with null XML stays null and retries on each access.
        /// </summary>
        public string XmlMessage
        {
            get
            {
                if (string.IsNullOrEmpty(_xmlMessage))
                {
                    _xmlMessage = GetXmlString();
                }
                return _xmlMessage;
            }
        }

        /// <summary>
        /// Stores the text as given without parsing it, so MessageType stays null.
        /// </summary>
        public Message(string serverId, string messageId, string message)
        {
            MessageId = messageId;
            ServerId = serverId;
            _xmlMessage = message;
        }

        /// <summary>
        /// Malformed XML makes LoadXml throw out of this constructor, because GetRootElement does
        /// not catch; a root not named "XML" leaves all three fields null.
        /// </summary>
        public Message(string xmlMessage)
        {
            _xmlMessage = xmlMessage;

            XmlElement xmlRootElement = GetRootElement();

            if (xmlRootElement != null)
            {
                ServerId = xmlRootElement.GetAttribute("ServerId");
                MessageId = xmlRootElement.GetAttribute("MessageId");

                // Iterates all child nodes, not only elements, and keeps the last match; for the
                // text produced by CreateUnknownMessageAnswer the only child is a text node, so
                // MessageType becomes "#text".
                foreach (XmlNode node in xmlRootElement)
                {
                    if (node.Name != ResultElementName && node.Name != ErrorListElementName)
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

        /// <summary>
        /// Hook for the lazy XmlMessage getter; StandardAnswerMessage overrides it to build the XML
        /// from its stored fields.
        /// </summary>
        protected virtual string GetXmlString()
        {
            return null;
        }

        public XmlReader GetXmlReader()
        {
            return XmlReader.Create(new StringReader(XmlMessage));
        }

        public static XmlWriter CreateXmlWriter(StringWriter stringWriter)
        {
            // OmitXmlDeclaration keeps WriteStartDocument from emitting an XML declaration into
            // the resulting string.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                Encoding = System.Text.Encoding.UTF8,
                OmitXmlDeclaration = true
            };

            return XmlWriter.Create(stringWriter, xmlWriterSettings);
        }

        public XmlElement GetRootElement()
        {
            if (!string.IsNullOrEmpty(XmlMessage))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external resources that the document
                // refers to.
                doc.XmlResolver = null;
                doc.LoadXml(XmlMessage);

                XmlElement xmlRootElement = doc.DocumentElement;
                // A fresh document is built on each call, so elements returned by separate calls
                // are never the same objects.
                if (xmlRootElement != null && xmlRootElement.Name == "XML")
                {
                    return xmlRootElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the parsing constructor, this takes the first child element that is not Result or
        /// ErrorList, and any exception, such as malformed XML, is logged and turned into null.
        /// </summary>
        public XmlElement GetMessageElement()
        {
            try
            {
                XmlElement xmlRootElement = GetRootElement();
                if (xmlRootElement != null)
                {
                    foreach (XmlElement childElement in xmlRootElement.SelectNodes("*"))
                    {
                        if (childElement.Name != ResultElementName && childElement.Name != ErrorListElementName)
                        {
                            return childElement;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException(exc);
            }
            return null;
        }

        public static string GenerateMessageId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The root has no children, so parsing the result leaves MessageType null.
        /// </summary>
        public static Message CreateStandardAnswer(string serverId, string messageId)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement xmlClient = xmlDoc.CreateElement("XML");
            xmlDoc.AppendChild(xmlClient);
            xmlClient.SetAttribute("ServerId", serverId);
            xmlClient.SetAttribute("MessageId", messageId);

            return new Message(xmlDoc.InnerXml);
        }

        public static Message CreateUnknownMessageAnswer(string serverId, string messageId)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement xmlClient = xmlDoc.CreateElement("XML");
            xmlDoc.AppendChild(xmlClient);
            xmlClient.SetAttribute("ServerId", serverId);
            xmlClient.SetAttribute("MessageId", messageId);
            xmlClient.InnerText = "Unknown Message";

            return new Message(xmlDoc.InnerXml);
        }

        /// <summary>
        /// Returns the body element rather than the document; callers reach the root through
        /// ParentNode, as AddErrorInfo does.
        /// </summary>
        public static XmlElement CreateMessageElement(string serverId, string messageId, string messageName)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement xmlClient = xmlDoc.CreateElement("XML");
            xmlClient.SetAttribute("ServerId", serverId);
            xmlClient.SetAttribute("MessageId", messageId);
            xmlDoc.AppendChild(xmlClient);

            XmlElement body = xmlDoc.CreateElement(messageName);
            xmlClient.AppendChild(body);
            return body;
        }

        /// <summary>
        /// Opens two elements, root then body, which CloseMessageHeader must close; a null writer
        /// makes this do nothing.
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

        public static void CloseMessageHeader(ref XmlWriter xmlWriter)
        {
            if (xmlWriter != null)
            {
                // The first call closes the body element and the second closes the XML root.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Names of the reserved children of the root that body lookups skip.
        /// </summary>
        protected const string ResultElementName = "Result";
        protected const string ErrorListElementName = "ErrorList";
        protected const string ErrorElementName = "Error";
    }
}
