/*
 * Builds and parses the XML messages that create, delete, update and query MsServer records and
 * announce changes to their list. Each operation has one tag constant shared by request and
 * answer, a builder for the request, a builder for the reply, and a Get...Data method that turns a
 * received root element back into ids or MsServer objects. Builders that carry data start from
 * Message.CreateMessageElement and return the owner document's InnerXml wrapped in a Message.
 * Answers with data add an Ok ErrorInfo element first, and answers without data come from
 * Message.CreateStandardAnswer. The three query operations go through shared private helpers, so
 * their formats differ only in the tag.
 */
namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;

    using Cylerio.ASE.DataModel;
    using Cylerio.ASE.DataModel.Communication;
    using Cylerio.ASE.DataModel.Configuration;
    using Cylerio.CommonLibrary.Logging;

    [ComVisible(false)]
    public class MsServerMessageLibrary
    {
        #region CreateMsServer

        public const string CreateMsServerTag = "CreateMSServer";

        public static Message CreateCreateMsServerMessage(string serverId, string messageId, MsServer msServer)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, CreateMsServerTag);
            XmlDocument xmlDocument = root.OwnerDocument;

            // SerializeObject is called on msServer directly, so msServer must not be null; a null
            // serialization result leaves the request with an empty root.
            XmlElement msServerElement = msServer.SerializeObject(xmlDocument);
            if (msServerElement != null)
                root.AppendChild(msServerElement);

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Message CreateCreateMsServerAnswer(string serverId, string messageId, MsServer msServer)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, CreateMsServerTag);
            XmlDocument xmlDocument = root.OwnerDocument;

            // Create ErrorInfo element
            StandardAnswerMessage.AddErrorInfo(root, AnswerResult.Ok, null);

            // Create return message element for the MsServer
            XmlElement msServerElement = msServer.SerializeObject(xmlDocument);
            // The answer echoes the MsServer back after the ErrorInfo element.
            root.AppendChild(msServerElement);

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static void GetCreateMsServersData(XmlElement element, out List<MsServer> msServers)
        {
            // Every child element of the root is passed to MsServer.DeSerializeObject, and null
            // results are dropped. Cast requires every child node to be an XmlElement, so a text
            // or comment node under the root throws InvalidCastException.
            msServers = element.Cast<XmlElement>().Select(MsServer.DeSerializeObject).Where(msServer => msServer != null).ToList();
        }
        #endregion

        #region DeleteMsServers

        public const string DeleteMsServersTag = "DeleteMSServers";

        public static Message CreateDeleteMsServersMessage(string serverId, string messageId, IList<int> idList)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, DeleteMsServersTag);
            XmlDocument xmlDocument = root.OwnerDocument;

            // A null or empty list gives a root with no Id children.
            if (idList != null && idList.Count > 0)
            {
                foreach (int ipAdres in idList)
                {
                    // Each id is written as the text of its own Id element, so [4, 9] gives
                    // <Id>4</Id><Id>9</Id>.
                    XmlElement ipAdresElement = xmlDocument.CreateElement("Id");
                    ipAdresElement.InnerText = ipAdres.ToString();
                    root.AppendChild(ipAdresElement);
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Message CreateDeleteMsServersAnswer(string serverId, string messageId)
        {
            // Deletion returns no data, only the standard answer that Message builds.
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetDeleteMsServersData(XmlElement element, out IList<int> idList)
        {
            idList = new List<int>();
            // The foreach casts each child node to XmlElement, so a non-element child such as text
            // would throw here.
            foreach (XmlElement child in element)
            {
                // Only children named Id count; any other element is skipped.
                if (child.Name != "Id") continue;
                int id;
                // The TryParse result is not checked, so text that is not an integer leaves id at
                // 0 and 0 is still added; <Id>x</Id> yields 0.
                int.TryParse(child.InnerText, out id);
                idList.Add(id);
            }
        }
        #endregion

        #region UpdateMsServer

        public const string UpdateMsServerTag = "UpdateMSServer";

        public static Message CreateUpdateMsServerMessage(string serverId, string messageId, MsServer msServer)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, UpdateMsServerTag);
            XmlDocument xmlDocument = root.OwnerDocument;

            // The update request has the same shape as the create request, one serialized MsServer
            // under the root.
            XmlElement msServerElement = msServer.SerializeObject(xmlDocument);
            if (msServerElement != null)
                root.AppendChild(msServerElement);
        
            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Message CreateUpdateMsServerAnswer(string serverId, string messageId)
        {
            // Update answers carry no data, only the standard answer.
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetUpdateMsServersData(XmlElement element, out List<MsServer> msServers)
        {
            // Parsed the same way as create data, so a list is returned even though the request
            // builder writes a single server.
            msServers = element.Cast<XmlElement>().Select(MsServer.DeSerializeObject).Where(msServer => msServer != null).ToList();
        }
    
        #endregion

        #region GetMsServers

        public const string GetMsServersTag = "GetMSServers";

        public static Message CreateGetMsServersMessage(string serverId, string messageId, IList<int> idList)
        {
            // The request is a list of Id elements under the GetMSServers tag, built by the shared
            // helper.
            return CreateGetMessage(serverId, messageId, idList, GetMsServersTag);
        }

        public static Message CreateGetMsServersAnswer(string serverId, string messageId, List<MsServer> list)
        {
            // The reply is an Ok ErrorInfo followed by the serialized servers, built by the shared
            // helper.
            return CreateGetAnswer(serverId, messageId, list, GetMsServersTag);
        }

        public static void GetGetMsServersData(XmlElement element, out IList<int> idList)
        {
            GetGetData(element, out idList);
        }

        #endregion

        #region GetAvailableMsServers

        public const string GetAvailableMsServersTag = "GetAvailableMSServers";

        public static Message CreateGetAvailableMsServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
        {
            // The ids arrive as serverNameIdList but are written as plain Id elements, the same
            // format as GetMsServers.
            return CreateGetMessage(serverId, messageId, serverNameIdList, GetAvailableMsServersTag);
        }

        public static Message CreateGetAvailableMsServersAnswer(string serverId, string messageId, List<MsServer> list)
        {
            return CreateGetAnswer(serverId, messageId, list, GetAvailableMsServersTag);
        }

        public static void GetGetAvailableMsServersData(XmlElement element, out IList<int> serverNameIdList)
        {
            // The same Id parsing as the other queries, so unparsable ids come back as 0.
            GetGetData(element, out serverNameIdList);
        }

        #endregion

        #region GetMsServersByASEServers

        public const string GetMsServersByAseServersTag = "GetMSServersByASEServers";

        public static Message CreateGetMsServersByAseServersMessage(string serverId, string messageId, IList<int> serverNameIdList)
        {
            // The same Id-list format as the other queries, only the tag differs.
            return CreateGetMessage(serverId, messageId, serverNameIdList, GetMsServersByAseServersTag);
        }

        public static Message CreateGetMsServersByAseServersAnswer(string serverId, string messageId, List<MsServer> list)
        {
            return CreateGetAnswer(serverId, messageId, list, GetMsServersByAseServersTag);
        }

        public static void GetGetMsServersByAseServersData(XmlElement element, out IList<int> serverNameIdList)
        {
            GetGetData(element, out serverNameIdList);
        }

        #endregion

        #region MsServerListChanged

        public const string MsServerListChangedTag = "MSServerListChanged";

        public static Message CreateMsServerListChangedMessage(string serverId, string messageId, List<MsServer> msServerList, ListChangedType type)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, MsServerListChangedTag);
            XmlDocument xmlDocument = root.OwnerDocument;

            XmlElement eventTypeElement = null;
            // The change type picks the name of a wrapper element: ItemAdded gives Added,
            // ItemChanged gives Changed, ItemDeleted gives Removed, and Reset gives Reset. Any
            // other ListChangedType, such as ItemMoved, leaves the wrapper null.
            switch (type)
            {
                case ListChangedType.ItemAdded:
                    eventTypeElement = xmlDocument.CreateElement("Added");
                    break;
                case ListChangedType.ItemChanged:
                    eventTypeElement = xmlDocument.CreateElement("Changed");
                    break;
                case ListChangedType.ItemDeleted:
                    eventTypeElement = xmlDocument.CreateElement("Removed");
                    break;
                case ListChangedType.Reset:
                    eventTypeElement = xmlDocument.CreateElement("Reset");
                    break;
            }
            // Without a wrapper nothing is appended, so the message is just the root and the
            // server list is not sent.
            if (eventTypeElement != null)
            {
                root.AppendChild(eventTypeElement);

                // Servers are nested inside the wrapper, not directly under the root, and the
                // parser below expects that nesting.
                if (msServerList != null)
                    foreach (MsServer msServer in msServerList)
                    {
                        // Null entries and null serializations are skipped, so the sent list can
                        // be shorter than msServerList.
                        if (msServer == null) continue;
                        XmlElement msServerElement = msServer.SerializeObject(xmlDocument);
                        if (msServerElement != null)
                            eventTypeElement.AppendChild(msServerElement);
                    }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Message CreateMsServerListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetMsServerListChangedData(XmlElement element, out List<MsServer> msServers, out ListChangedType type)
        {
            msServers = new List<MsServer>();

            // Reset is the value returned when the root has no children at all.
            type = ListChangedType.Reset;
            // Every child of the root is treated as a wrapper. Servers from all wrappers are
            // gathered into one list, while type ends as the last recognized wrapper name: an
            // Added wrapper followed by a Removed one yields both servers and ItemDeleted.
            foreach (XmlElement eventType in element)
            {
                // Servers are collected before the wrapper name is checked, so servers under an
                // unknown wrapper are still returned.
                msServers.AddRange(eventType.Cast<XmlElement>().Select(MsServer.DeSerializeObject).Where(msServer => msServer != null));

                // Unknown wrapper names are logged and keep the type set by an earlier wrapper, or
                // Reset if there was none.
                if (eventType.Name == "Added")
                    type = ListChangedType.ItemAdded;
                else if (eventType.Name == "Removed")
                    type = ListChangedType.ItemDeleted;
                else if (eventType.Name == "Changed")
                    type = ListChangedType.ItemChanged;
                else if (eventType.Name == "Reset")
                    type = ListChangedType.Reset;
                else
                    Logger.LogInformation("Unknown list changed type encountered: " + eventType.Name, "MsServerMessageLibrary", "GetMsServerListChangedData");
            }
        }
        #endregion

        #region Utils

        /// <summary>
        /// Writes each id as an Id element under a root with the given tag for all three query
        /// requests; a null or empty list gives a bare root.
        /// </summary>
        private static Message CreateGetMessage(string serverId, string messageId, ICollection<int> list, string messageName)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, messageName);
            XmlDocument xmlDocument = root.OwnerDocument;

            if (list != null && list.Count > 0)
            {
                foreach (int idElement in list)
                {
                    XmlElement ipAdresElement = xmlDocument.CreateElement("Id");
                    ipAdresElement.InnerText = idElement.ToString();
                    root.AppendChild(ipAdresElement);
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// The Ok ErrorInfo is appended before the servers. Each list entry has SerializeObject
        /// called on it, so entries must not be null, and null serializations are skipped.
        /// </summary>
        private static Message CreateGetAnswer(string serverId, string messageId, ICollection<MsServer> list, string messageName)
        {
            XmlElement root = Message.CreateMessageElement(serverId, messageId, messageName);
            XmlDocument xmlDocument = root.OwnerDocument;

            // Create ErrorInfo element
            StandardAnswerMessage.AddErrorInfo(root, AnswerResult.Ok, null);

            // Create return message element for every MsServer
            if (list != null && list.Count > 0)
            {
                foreach (MsServer msServer in list)
                {
                    XmlElement msServerElement = msServer.SerializeObject(xmlDocument);
                    if (msServerElement != null)
                        root.AppendChild(msServerElement);
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// Accepts any IEnumerable so the root element can be passed directly. Cast throws when a
        /// non-element node is reached during iteration, non-Id elements are filtered out, and text
        /// that is not an integer is added as 0.
        /// </summary>
        private static void GetGetData(IEnumerable element, out IList<int> list)
        {
            list = new List<int>();
            IEnumerable<XmlElement> idElements = element.Cast<XmlElement>().Where(child => child.Name == "Id");
            foreach (XmlElement child in idElements)
            {
                int ipAdres;
                int.TryParse(child.InnerText, out ipAdres);
                list.Add(ipAdres);
            }
        }
        #endregion
    }
}
