/*
 * Builds and reads the messages exchanged between the main server and its backup: an alert-status
 * message whose element carries the alert id as an Id attribute and the status as its text, a bare
 * status request, and a standard answer to it. Each built message wraps its owner document's full
 * XML.
 */
using Cylerio.ASE.DataModel.Communication;
using System.Runtime.InteropServices;
using System.Xml;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    /// <summary>
    /// Provides methods for creating and reading aC! MainServerBackup messages.
    /// </summary>
    [ComVisible(false)]
    public static class MainServerBackupMessageLibrary
    {
        /// <summary>
        /// This message is send by the main server every time an alert is finished.
        /// </summary>
        public const string AlertStatusChangedTag = "AlertStatusChanged";

        public static Message CreateMonitorAlertMessage(string serverId, string messageId, string alertId, string status)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, AlertStatusChangedTag);
            messageElement.SetAttribute("Id", alertId);
            // The owner document is serialized whole, so the message body holds the document's
            // XML, not just this element.
            var document = messageElement.OwnerDocument;
            messageElement.InnerText = status;
            return new Message(serverId, messageId, document.InnerXml);
        }

        /// <summary>
        /// Reads back what CreateMonitorAlertMessage writes; a missing Id attribute yields an empty
        /// string.
        /// </summary>
        public static void GetMonitorAlertData(XmlElement element, out string alertId, out string status)
        {
            alertId = element.GetAttribute("Id");
            status = element.InnerText;
        }

        public const string StatusRequestTag = "StatusRequest";

        public static Message CreateStatusRequestMessage(string serverId, string messageId)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, StatusRequestTag);
            var document = messageElement.OwnerDocument;
            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateStatusRequestAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
    }
}
