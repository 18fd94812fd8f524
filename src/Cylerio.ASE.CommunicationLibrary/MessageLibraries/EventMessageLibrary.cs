/*
 * Builds the XML request and answer messages for fetching events and for deleting all events.
 * Every method asks Message.CreateMessageElement for a root element tagged with the operation name
 * and adds children through that root's owner document. It then wraps the document's InnerXml in a
 * new Message that carries the same server and message ids. Request and answer share one tag
 * constant per operation. The events answer differs from its request by an ErrorInfo element that
 * reports Ok; the delete answer is built exactly like its request.
 */
namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Xml;

    using Cylerio.ASE.DataModel;
    using Cylerio.ASE.DataModel.Alerts;
    using Cylerio.ASE.DataModel.Communication;
    using Cylerio.CommonLibrary.Logging;
    using Message = Cylerio.ASE.DataModel.Communication.Message;

    [ComVisible(false)]
    public static class EventMessageLibrary
    {
        public static Message CreateGetEventsMessage(string serverId, string messageId, IList<int> eventIdList)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, GetEventsTag);
            XmlDocument xmlDocument = root.OwnerDocument;
            // Create return message element for every eventId
            if (eventIdList != null)
            {
                // Each id becomes its own child element named by TagLibrary.EventTag with the id
                // in an Id attribute, so ids [3, 7] give two children with Id="3" and Id="7"; a
                // null list leaves a bare root.
                foreach (int eventId in eventIdList)
                {
                    XmlElement eventIdElement = xmlDocument.CreateElement(TagLibrary.EventTag);
                    eventIdElement.SetAttribute("Id", eventId.ToString());
                    root.AppendChild(eventIdElement);
                }
            }

            // The Message content is the whole document text, root element included.
            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Message CreateGetEventsAnswer(string serverId, string messageId, List<Event> events)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, GetEventsTag);
            XmlDocument xdocument = root.OwnerDocument;
            
            // Create ErrorInfo element
            StandardAnswerMessage.AddErrorInfo(root, AnswerResult.Ok, null);

            // Create return message element for every Event
            if (events != null)
            {
                foreach (Event evnt in events)
                {
                    // An event whose serialization returns null is left out rather than appended,
                    // so the answer can list fewer events than were passed.
                    XmlElement eventIdElement = evnt.SerializeObject(xdocument);
                    if (eventIdElement != null)
                        root.AppendChild(eventIdElement);
                }
            }

            return new Message(serverId, messageId, xdocument.InnerXml);
        }

        public const string GetEventsTag = "GetEvents";

        public static Message CreateDeleteAllEventsMessage(string serverId, string messageId)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, DeleteAllEventsTag);
            XmlDocument xmlDocument = root.OwnerDocument;

            // The delete request carries nothing beyond the tagged root element.
            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Message CreateDeleteAllEventsAnswer(string serverId, string messageId)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, DeleteAllEventsTag);
            XmlDocument xmlDocument = root.OwnerDocument;

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public const string DeleteAllEventsTag = "DeleteAllEvents";
    }
}
