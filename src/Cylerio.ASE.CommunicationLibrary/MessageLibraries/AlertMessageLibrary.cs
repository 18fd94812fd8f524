/*
 * Builds and parses the XML request and answer texts for alert operations. Each Create method
 * writes an XML root carrying ServerId and MessageId, adds its payload and wraps the finished text
 * in a Message with the same two ids. The root is written directly, through
 * Message.CreateMessageHeader and CloseMessageHeader, or through Message.CreateMessageElement, and
 * answers go through StandardAnswerMessage for the result and error list. The Get...Data methods
 * work the other way: they walk an XmlReader or inspect an XmlElement and hand payload values back
 * through out parameters. The reader-based ones log any exception raised while handling a node and
 * keep reading, so one bad element does not stop the rest of the input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Alerts.Location;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.CommonLibrary.Logging;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Message=Cylerio.ASE.DataModel.Communication.Message;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [ComVisible(false)]
    public static class AlertMessageLibrary
    {
        /// <summary>
        /// These names are passed as the message kind to the header and answer helpers; AlertTag is
        /// also the element name that GetCreateAlertData collects.
        /// </summary>
        public const string AlertTag = "Alert";
        public const string GetStatusTag = "GetStatus";
        public const string GetMessageTag = "GetMessage";
        public const string DeleteAllAlertsTag = "DeleteAllAlerts";
        public const string AddGisInformationToAlertTag = "AddGisInformationToAlert";

        /// <summary>
        /// When Message.CreateXmlWriter returns null nothing is written and the Message gets the
        /// still-empty StringWriter text; a null emailMessage yields a root holding only the two id
        /// attributes.
        /// </summary>
        public static Message CreateEmailMessageMessage(string serverId, string messageId, EmailMessage emailMessage)
        {
            var stringWriter = new StringWriter();

            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("XML");
                xmlWriter.WriteAttributeString("ServerId", serverId);
                xmlWriter.WriteAttributeString("MessageId", messageId);

                if (emailMessage != null) emailMessage.SerializeObject(xmlWriter);

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                // Close flushes the writer into stringWriter; reading stringWriter before this
                // could miss buffered output.
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

		/// <summary>
		/// Gets the create email message data.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="emailMessage">The email message.</param>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
        public static void GetCreateEmailMessageData(XmlReader reader, out EmailMessage emailMessage)
        {
            // Starts as null so callers get null when no EmailMessage element appears; if several
            // appear, the last one that deserializes without throwing is kept.
            emailMessage = null;

            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "EmailMessage")
                    {
                        // ReadSubtree limits EmailMessage.Deserialize to this element and its
                        // children.
                        emailMessage = EmailMessage.Deserialize(reader.ReadSubtree());
                    }
                } catch (Exception exception)
                {
                    // Logged and swallowed: the loop goes on with the next node and emailMessage
                    // keeps its previous value.
                    Logger.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Same layout as CreateEmailMessageMessage, with the MessageList serializing itself under
        /// the root.
        /// </summary>
        public static Message CreateMessageMessage(string serverId, string messageId, MessageList message)
        {
            var stringWriter = new StringWriter();

            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("XML");
                xmlWriter.WriteAttributeString("ServerId", serverId);
                xmlWriter.WriteAttributeString("MessageId", messageId);


                if (message != null) message.SerializeObject(xmlWriter);

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }
		/// <summary>
		/// Creates the message answer.
		/// </summary>
		/// <param name="serverId">The server id.</param>
		/// <param name="messageId">The message id.</param>
		/// <param name="messageIds">The message ids.</param>
		/// <param name="answerResults">The answer results.</param>
		/// <param name="errorLists">The error lists.</param>
		/// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static Message CreateMessageAnswer(string serverId, string messageId, List<string> messageIds, AnswerResult answerResults, List<string> errorLists)
        {
            var stringWriter = new StringWriter();

            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("XML");
            xmlWriter.WriteAttributeString("ServerId", serverId);
            xmlWriter.WriteAttributeString("MessageId", messageId);

            // AddErrorInfo writes answerResults and errorLists through the same writer, ahead of
            // the Message children, so the result comes first inside the root.
            StandardAnswerMessage.AddErrorInfo(ref xmlWriter, answerResults, errorLists);

            if (messageIds != null)
            {
                // Each id becomes an empty element under the root, e.g. ids a and b give two
                // Message elements with Id a and Id b; a null messageIds leaves only the error
                // info.
                foreach (string id in messageIds)
                {
                    xmlWriter.WriteStartElement("Message");
                    xmlWriter.WriteAttributeString("Id", id);
                    xmlWriter.WriteEndElement();
                }
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();

            xmlWriter.Close();

            return new Message(serverId, messageId, stringWriter.ToString());
        }

		/// <summary>
		/// Gets the create message data.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="messageList">The message list.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
		public static void GetCreateMessageData(XmlReader reader, out List<Cylerio.ASE.DataModel.Alerts.Message> messageList)
        {
            // The list is created before reading so a normal return always hands back a non-null
            // list, empty when no Message element is found.
            messageList = new List<Cylerio.ASE.DataModel.Alerts.Message>();

            while (reader.Read())
            {
            	try
            	{
            		if (reader.NodeType == XmlNodeType.Element)
	            	{
	            		if (reader.Name == "Message")
	            		{
	            			// A Message element that fails to deserialize is logged and skipped;
	            			// elements read before it stay in the list.
	            			Cylerio.ASE.DataModel.Alerts.Message message = Cylerio.ASE.DataModel.Alerts.Message.Deserialize(reader.ReadSubtree());
	            			messageList.Add(message);
	            		}
	            	}
            	} catch (Exception exception)
            	{
            		Logger.LogException(exception);
            	}
            }
        }

        public static Message CreateAlertMessage(string serverId, string messageId, Alert alert)
        {
            var stringWriter = new StringWriter();

            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                // Header and closing come from Message, so this root matches the other messages
                // built with those helpers.
                Message.CreateMessageHeader(serverId, messageId, AlertTag, ref xmlWriter);

                if (alert != null) alert.SerializeObject(xmlWriter);

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Restamps an already-built XML text with new ids rather than serializing an Alert object.
        /// </summary>
        public static Message CreateAlertMessage(string xml, string serverId, string messageId)
        {
            var inputDocument = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities referenced by
            // the input.
            inputDocument.XmlResolver = null;
            // Malformed xml throws an XmlException to the caller; nothing here catches it.
            inputDocument.LoadXml(xml);

            XmlElement inputRoot = inputDocument.DocumentElement;

            // Ids are replaced only when the root is named XML; any other root passes through
            // unchanged, yet the returned Message still carries the new ids.
            if (inputRoot != null)
                if (inputRoot.Name == "XML")
                {
                    inputRoot.SetAttribute("ServerId", serverId);
                    inputRoot.SetAttribute("MessageId", messageId);
                }

            return new Message(serverId, messageId, inputDocument.InnerXml);
        }
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static StandardAnswerMessage CreateAlertAnswer(string serverId, string messageId, AnswerResult answerResult, List<string> errorList)
        {
            return new StandardAnswerMessage(serverId, messageId, AlertTag, answerResult, errorList);
        }

		/// <summary>
		/// Gets the create alert data.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="alertList">The alert list.</param>
        public static void GetCreateAlertData(XmlReader reader, out List<Alert> alertList)
        {
            // Always non-null on return; Alert elements that throw during deserialization are
            // logged and left out.
            alertList = new List<Alert>();

            while (reader.Read())
            {
               	try
            	{
            		if (reader.NodeType == XmlNodeType.Element)
	            	{
	            		if (reader.Name == AlertTag)
	            		{
								Alert message = Alert.Deserialize(reader.ReadSubtree());
								alertList.Add(message);
	            		}
	            	}
            	} catch (Exception exception)
            	{
            		Logger.LogException(exception);
            	}
            }
        }

        public static Message CreateGetStatusMessage(string serverId, string messageId, string id)
        {
            // CreateMessageElement returns the root inside its own XmlDocument, so the Id
            // attribute set next shows up in OwnerDocument.InnerXml.
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetStatusTag);
            XmlDocument doc = messageElement.OwnerDocument;

            messageElement.SetAttribute("Id", id);

            return new Message(serverId, messageId, doc.InnerXml);
        }
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static Message CreateGetStatusAnswer(string serverId, string messageId, AnswerResult answerResult, List<string> errorList, AlertMessageBase alert)
        {
            var stringWriter = new StringWriter();

            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            // A missing alert forces the answer to NOk and appends a text to errorList, so
            // errorList must not be null in that case, and the caller's list is changed.
            if (alert == null)
            {
                answerResult = AnswerResult.NOk;
                errorList.Add("Alert not found in database");
            }

            StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetStatusTag, answerResult, errorList, ref xmlWriter);

            // GetAlertInfo writes into the answer root opened by CreateAnswerHeader, before
            // CloseMessageHeader ends it.
            if (alert != null) alert.GetAlertInfo(ref xmlWriter);

            Message.CloseMessageHeader(ref xmlWriter);

            xmlWriter.Close();

            return new Message(serverId, messageId, stringWriter.ToString());
        }
		/// <summary>
		/// Gets the get status data.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="id">The id.</param>
		[SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
        public static void GetGetStatusData(XmlElement element, out string id)
        {
            // id stays null for a null element; an element without an Id attribute gives an empty
            // string, as XmlElement.GetAttribute does for missing attributes. The element name is
            // not checked here.
            id = null;

            if (element != null)
            {
                string localId = element.GetAttribute("Id");
                id = localId;
            }
        }

        public static Message CreateDeleteAllAlertsMessage(string serverId, string messageId)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, DeleteAllAlertsTag);
            XmlDocument doc = messageElement.OwnerDocument;

            return new Message(serverId, messageId, doc.InnerXml);
        }
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static Message CreateDeleteAllAlertsAnswer(string serverId, string messageId, AnswerResult answerResult, List<string> errorList)
        {
            var messageAnswerElement = new StandardAnswerMessage(serverId, messageId, DeleteAllAlertsTag, answerResult, errorList);

            return messageAnswerElement;
        }

        public static Message CreateGetMessageMessage(string serverId, string messageId, string id, OutputType kind)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetMessageTag);
            XmlDocument doc = messageElement.OwnerDocument;

            messageElement.SetAttribute("Id", id);
            // Kind travels as the string from OutputTypeConverter; GetGetMessageData turns it back
            // with StringToOutputType.
            messageElement.SetAttribute("Kind", OutputTypeConverter.OutputTypeToString(kind));

            return new Message(serverId, messageId, doc.InnerXml);
        }
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static Message CreateGetMessageAnswer(string serverId, string messageId, AnswerResult answerResult, List<string> errorList, string id, string output)
        {
            var stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetMessageTag, answerResult, errorList, ref xmlWriter);

            // This attribute lands on the element CreateAnswerHeader left open and must precede
            // WriteStartElement, since XmlWriter accepts attributes only while a start tag is
            // still open.
            xmlWriter.WriteAttributeString("Id", id);
            xmlWriter.WriteStartElement("Message");
            // WriteRaw copies output unescaped, so output must already be well-formed XML content
            // or the answer text will not parse.
            xmlWriter.WriteRaw(output);
            xmlWriter.WriteEndElement();

            Message.CloseMessageHeader(ref xmlWriter);

            xmlWriter.Close();

            return new Message(serverId, messageId, stringWriter.ToString());
        }
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", MessageId = "Cylerio.ASE.CommonLibrary.OutputType")]
		public static void GetGetMessageData(XmlElement element, out string id, out OutputType kind)
        {
            // Defaults returned when element is null or is not a GetMessage element: id null and
            // kind Email.
            id = null;
            kind = OutputType.Email;

            if (element != null)
                if (element.Name == GetMessageTag)
                {
                    id = element.GetAttribute("Id");
                    string message = element.GetAttribute("Kind");
                    kind = OutputTypeConverter.StringToOutputType(message);
                }
        }

        public static Message CreateAddGisInformationToAlertMessage(string serverId, string messageId, string alertId, Gis gisInformation)
        {
            var stringWriter = new StringWriter();

            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, AddGisInformationToAlertTag, ref xmlWriter);
                // The alert id goes out as a text-only element, which
                // GetCreateAddGisInformationToAlertData picks up from text nodes.
                xmlWriter.WriteElementString(TagLibrary.AlertIdTag, alertId);

                if (gisInformation != null) gisInformation.Serialize(ref xmlWriter);

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static StandardAnswerMessage CreateAddGisInformationToAlertAnswer(string serverId, string messageId)
        {
            return new StandardAnswerMessage(serverId, messageId, AddGisInformationToAlertTag);
        }

		/// <summary>
		/// Gets the create add gis information to alert data.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="alertId">The alert id.</param>
		/// <param name="gisInformation">The gis information.</param>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
        public static void GetCreateAddGisInformationToAlertData(XmlReader reader, out string alertId, out string gisInformation)
        {
            alertId = null;
            gisInformation = null;

            // Name of the most recently opened element; text nodes are matched against it, so
            // alertId comes from text read while the latest start tag was the AlertId tag.
            string currentTag = null;

            while (reader.Read())
            {
               	try
            	{
            		if (reader.NodeType == XmlNodeType.Element)
	            	{
	            		currentTag = reader.Name;
	            		if (currentTag == "Gis")
	            		{
	            			// The whole Gis element, tags included, is handed back as a string
	            			// rather than parsed; ReadOuterXml also moves the reader past that
	            			// element.
	            			gisInformation = reader.ReadOuterXml();
	            		}
	            	} else if (reader.NodeType == XmlNodeType.Text)
	            	{
	            		if (currentTag == TagLibrary.AlertIdTag)
	            		{
	            			alertId = reader.Value;
	            		}
	            	}
            	} catch (Exception exception)
            	{
            		Logger.LogException(exception);
            	}
            }
        }
    }
}
