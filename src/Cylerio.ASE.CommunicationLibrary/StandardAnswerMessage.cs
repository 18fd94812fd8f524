/*
 * Answer message that builds its own XML from a result, an optional error list and optional body
 * text, instead of receiving it ready-made. The field-based constructors pass null XML to the
 * base, so the first read of XmlMessage runs the GetXmlString override, which writes root, Result,
 * ErrorList, then the body element named by the message type. The parsing constructor only does
 * the base parsing and leaves the answer fields at their defaults.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Xml;

#endregion

namespace Cylerio.ASE.CommunicationLibrary
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StandardAnswerMessage : Message
    {
        public StandardAnswerMessage(string serverId, string messageId, string messageType, AnswerResult result, List<string> errorList)
            : this(serverId, messageId, messageType, result, errorList, null)
        {
        }

        public StandardAnswerMessage(string serverId, string messageId, string messageType, AnswerResult result, List<string> errorList, string body)
            : base(serverId, messageId, messageType, null)
        {
            _result = result;
            _body = body;
            _errorList = errorList;
        }

        public StandardAnswerMessage(string xmlMessage)
            : base(xmlMessage)
        {
        }

        /// <summary>
        /// Writes Result and then, unless errorList is null, an ErrorList with one Error per entry;
        /// an empty list still writes an empty ErrorList. It must run while the root is open and
        /// before the body element starts.
        /// </summary>
        public static void AddErrorInfo(ref XmlWriter xmlWriter, AnswerResult result, List<string> errorList)
        {
            xmlWriter.WriteStartElement(ResultElementName);
            xmlWriter.WriteString(result.ToString());
            xmlWriter.WriteEndElement();

            if (errorList != null)
            {
                xmlWriter.WriteStartElement(ErrorListElementName);
                foreach (string msg in errorList)
                {
                    xmlWriter.WriteStartElement(ErrorElementName);
                    xmlWriter.WriteString(msg);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Appends to the body's parent, so here Result and ErrorList end up after the body
        /// element, unlike the writer variant, which places them before it; a body with no parent
        /// throws.
        /// </summary>
        public static void AddErrorInfo(XmlElement messageElement, AnswerResult result, List<string> errorList)
        {
            XmlDocument xmlDoc = messageElement.OwnerDocument;

            XmlElement element = xmlDoc.CreateElement(ResultElementName);
            element.InnerText = result.ToString();
            messageElement.ParentNode.AppendChild(element);

            if (errorList != null)
            {
                element = xmlDoc.CreateElement(ErrorListElementName);
                messageElement.ParentNode.AppendChild(element);

                foreach (string msg in errorList)
                {
                    XmlElement msgElement = xmlDoc.CreateElement(ErrorElementName);
                    msgElement.InnerText = msg;
                    element.AppendChild(msgElement);
                }
            }
        }

        public static void CreateMessageHeader(string serverId, string messageId, string messageName, AnswerResult result, List<string> errorList, ref XmlWriter xmlWriter)
        {
            if (xmlWriter != null)
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("XML");
                xmlWriter.WriteAttributeString("ServerId", serverId);
                xmlWriter.WriteAttributeString("MessageId", messageId);
                AddErrorInfo(ref xmlWriter, result, errorList);
                xmlWriter.WriteStartElement(messageName);
            }
        }

        /// <summary>
        /// For server S1, id M1, type Ping, errors ["x"] and body "hi" this yields &lt;XML
        /// ServerId="S1"
        /// MessageId="M1"&gt;&lt;Result&gt;…&lt;/Result&gt;&lt;ErrorList&gt;&lt;Error&gt;x&lt;/Error&gt;&lt;/ErrorList&gt;&lt;Ping&gt;hi&lt;/Ping&gt;&lt;/XML&gt;,
        /// with the result's enum name inside Result.
        /// </summary>
        protected override string GetXmlString()
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = CreateXmlWriter(stringWriter);

            CreateMessageHeader(ServerId, MessageId, MessageType, _result, _errorList, ref xmlWriter);
            if (_body != null)
            {
                // WriteString escapes the body, so markup in it becomes text rather than child
                // elements.
                xmlWriter.WriteString(_body);
            }
            CloseMessageHeader(ref xmlWriter);

            // Closing flushes the writer; reading the StringWriter before this could return
            // incomplete output.
            xmlWriter.Close();

            return stringWriter.ToString();
        }

        private readonly AnswerResult _result;
        private readonly List<string> _errorList;
        private readonly string _body;
    }
}
