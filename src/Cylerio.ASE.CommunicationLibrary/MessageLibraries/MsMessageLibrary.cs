/*
 * Builds the two messages of the SynchronizeWithMS exchange: a request made only of the message
 * element from Message.CreateMessageElement, and an answer that is the standard answer for the
 * same ids.
 */
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Communication;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    [ComVisible(false)]
    public static class MsMessageLibrary
    {
        public const string SynchronizeWithMSTag = "SynchronizeWithMS";

        #region SynchronizeWithMSTag

        public static Message CreateSynchronizeWithMSMessage(string serverId, string messageId)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, SynchronizeWithMSTag);
            // The request element gets no children, so the owner document's whole XML is the
            // request body.
            XmlDocument doc = messageElement.OwnerDocument;

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateSynchronizeWithMSAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        #endregion
    }
}
