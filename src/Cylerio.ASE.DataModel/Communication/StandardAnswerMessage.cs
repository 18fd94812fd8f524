/*
 * Builds answer messages that carry a result code and an optional list of error texts next to the
 * answered message type. An instance made from parts keeps them and writes its text lazily through
 * GetXmlString, while the string constructor only parses received text. The static AddErrorInfo
 * and CreateAnswerHeader helpers let other code add the same Result and ErrorList elements, either
 * through an XmlWriter or into an existing XmlDocument.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Communication
{
    [ComVisible(false)]
    public class StandardAnswerMessage : Message
    {
        private readonly AnswerResult _result;
        private readonly List<string> _errorList;
        private readonly string _body;


        /// <summary>
        /// The shorter constructors default to AnswerResult.Ok with no errors and no body.
        /// </summary>
        public StandardAnswerMessage(string serverId, string messageId, string messageType)
            : this(serverId, messageId, messageType, AnswerResult.Ok, null)
        {
        }

        public StandardAnswerMessage(string serverId, string messageId, string messageType, string body)
            : this(serverId, messageId, messageType, AnswerResult.Ok, null, body)
        {
        }

        public StandardAnswerMessage(string serverId, string messageId, string messageType, AnswerResult result, List<string> errorList)
            : this(serverId, messageId, messageType, result, errorList, null)
        {
        }

        /// <summary>
        /// Null text is passed to the base, so XmlMessage is produced by GetXmlString on first
        /// access.
        /// </summary>
        public StandardAnswerMessage(string serverId, string messageId, string messageType, AnswerResult result, List<string> errorList, string body) : base(serverId, messageId, messageType, null)
        {
            _result = result;
            _body = body;
            _errorList = errorList;
        }

        public StandardAnswerMessage(string xmlMessage) : base(xmlMessage)
        {
        }

        /// <summary>
        /// Writes Result holding the enum name, then ErrorList with one Error per text; a null list
        /// omits ErrorList, and an empty list writes it empty.
        /// </summary>
        public static void AddErrorInfo(ref XmlWriter xmlWriter, AnswerResult result, List<string> errorList)
        {
            xmlWriter.WriteStartElement(ResultElementName);
            xmlWriter.WriteString(result.ToString());
            xmlWriter.WriteEndElement();
            if (errorList != null)
            {
                xmlWriter.WriteStartElement(ErrorListElementName);
                foreach (string error in errorList)
                {
                    xmlWriter.WriteStartElement(ErrorElementName);
                    xmlWriter.WriteString(error);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Adds the same elements to the DOM as siblings of the message element under its parent,
        /// after it, whereas the writer version places them before the message element; the message
        /// element must already have a parent.
        /// </summary>
        public static void AddErrorInfo(XmlElement messageElement, AnswerResult result, List<string> errorList)
        {
            XmlDocument doc = messageElement.OwnerDocument;
            var resultElement = doc.CreateElement(ResultElementName);
            resultElement.InnerText = result.ToString();
            messageElement.ParentNode.AppendChild(resultElement);
            if (errorList != null)
            {
                resultElement = doc.CreateElement(ErrorListElementName);
                messageElement.ParentNode.AppendChild(resultElement);
                foreach (var error in errorList)
                {
                    var errorElement = doc.CreateElement(ErrorElementName);
                    errorElement.InnerText = error;
                    resultElement.AppendChild(errorElement);
                }
            }
        }

        /// <summary>
        /// Writes the XML root with the ids and the result info, then opens the message element;
        /// close it with CloseMessageHeader.
        /// </summary>
        public static void CreateAnswerHeader(string serverId, string messageId, string messageName, AnswerResult result, List<string> errorList, ref XmlWriter xmlWriter)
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

        public static void CreateAnswerHeader(string serverId, string messageId, string messageName, ref XmlWriter xmlWriter)
        {
            CreateAnswerHeader(serverId, messageId, messageName, AnswerResult.Ok, null, ref xmlWriter);
        }

        /// <summary>
        /// The body goes in as escaped text, not markup, inside the message element; the writer is
        /// closed before reading the text so that buffered output is flushed.
        /// </summary>
        protected override string GetXmlString()
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = CreateXmlWriter(stringWriter);

            CreateAnswerHeader(ServerId, MessageId, MessageType, _result, _errorList, ref xmlWriter);
            if (_body != null) xmlWriter.WriteString(_body);
            CloseMessageHeader(ref xmlWriter);
            xmlWriter.Close();

            return stringWriter.ToString();
        }
    }
}
