/*
 * Builds and reads the XML messages about the server's database: a request to create it, a status
 * query with its answer, and a status-changed notification with its standard answer. Each builder
 * starts from Message.CreateMessageElement and uses the owner document's whole XML as the message
 * text. The status answer and the notification share one layout, a DbStatus child holding the enum
 * name plus an optional ErrorInfo child, so both readers call the same parser.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Communication;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    [ComVisible(false)]
    public static class DbMessageLibrary
    {
        public const string CreateDbTag = "CreateDb";
        public const string GetDbStatusTag = "GetDbStatus";
        public const string DbStatusChangedTag = "DbStatusChanged";
        private const string DbStatusTag = "DbStatus";
        private const string ErrorInfoTag = "ErrorInfo";

        public static Message CreateCreateDbMessage(string serverId, string messageId)
        {
            return new Message(serverId, messageId, Message.CreateMessageElement(serverId, messageId, CreateDbTag).OwnerDocument.InnerXml);
        }

        public static Message CreateGetDbStatusMessage(string serverId, string messageId)
        {
            return new Message(serverId, messageId, Message.CreateMessageElement(serverId, messageId, GetDbStatusTag).OwnerDocument.InnerXml);
        }

        /// <summary>
        /// The answer keeps the request's GetDbStatus element name and adds the standard result Ok
        /// with no error text, so a database problem is reported only through the DbStatus and
        /// ErrorInfo children.
        /// </summary>
        public static Message CreateGetDbStatusAnswer(string serverId, string messageId, DbStatus dbStatus, string errorInfo)
        {
            XmlElement messageElement = CreateDbStatusElement(serverId, messageId, GetDbStatusTag, dbStatus, errorInfo);
            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);
            return new Message(serverId, messageId, messageElement.OwnerDocument.InnerXml);
        }

        public static void GetGetDbStatusData(XmlElement element, out DbStatus dbStatus, out string errorInfo)
        {
            GetDbStatusData(element, out dbStatus, out errorInfo);
        }

        public static Message CreateDbStatusChangedMessage(string serverId, string messageId, DbStatus dbStatus, string errorInfo)
        {
            return new Message(serverId, messageId, CreateDbStatusElement(serverId, messageId, DbStatusChangedTag, dbStatus, errorInfo).OwnerDocument.InnerXml);
        }

        public static Message CreateDbStatusChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetDbStatusChangedData(XmlElement element, out DbStatus dbStatus, out string errorInfo)
        {
            GetDbStatusData(element, out dbStatus, out errorInfo);
        }

        private static XmlElement CreateDbStatusElement(string serverId, string messageId, string messageName, DbStatus dbStatus, string errorInfo)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, messageName);
            XmlElement statusElement = messageElement.OwnerDocument.CreateElement(DbStatusTag);
            // Written as the enum name, for example NoDatabase, which the reader parses back by
            // name.
            statusElement.InnerText = dbStatus.ToString();
            messageElement.AppendChild(statusElement);
            // With null error info the ErrorInfo element is left out, and the reader then returns
            // null for it.
            if (errorInfo != null)
            {
                XmlElement errorInfoElement = messageElement.OwnerDocument.CreateElement(ErrorInfoTag);
                errorInfoElement.InnerText = errorInfo;
                messageElement.AppendChild(errorInfoElement);
            }
            return messageElement;
        }

        private static void GetDbStatusData(XmlElement element, out DbStatus dbStatus, out string errorInfo)
        {
            // The values returned when a child element is missing: NotConnected and no error text.
            dbStatus = DbStatus.NotConnected;
            errorInfo = null;
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == DbStatusTag)
                {
                    // TryParse is case-sensitive here; on text it cannot parse it sets dbStatus to
                    // the zero value, NotConnected. Only direct children are examined, and a
                    // repeated tag overwrites the earlier value.
                    Enum.TryParse(childElement.InnerText, out dbStatus);
                }
                if (childElement.Name == ErrorInfoTag)
                {
                    errorInfo = childElement.InnerText;
                }
            }
        }
    }
}
