/*
 * Builds and reads the XML messages exchanged about SMTP server records: listing them, announcing
 * list changes, creating, updating and deleting them, and assigning them to sites. Each
 * Create...Message method gets a root element from Message.CreateMessageElement, appends children
 * created from that element's OwnerDocument, and wraps the document's InnerXml in a new Message
 * carrying the same serverId and messageId. Simple acknowledgements come from
 * Message.CreateStandardAnswer, while the list answers add an Ok error-info block through
 * StandardAnswerMessage and then the serialized servers. The Get...Data methods walk a received
 * message element and turn its children back into ids or SmtpServer objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Emails;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    /// <summary>
    /// Keeps this static helper out of COM type exposure.
    /// </summary>
    [ComVisible(false)]
    public static class SmtpServerMessageLibrary
    {
        #region Constants

        /// <summary>
        /// Each tag becomes the name of the message element, and the list-returning answers reuse
        /// the request tag instead of a separate answer tag.
        /// </summary>
        public const string GetSmtpServersTag = "GetSmtpServers";

        public const string SmtpServerListChangedTag = "SmtpServerListChanged";
        //SmtpServerListChangedAnswer as standard

        public const string CreateSmtpServerTag = "CreateSmtpServer";
        //CreateSmtpServerAnswer as standard

        public const string UpdateSmtpServerTag = "UpdateSmtpServer";
        //UpdateSmtpServerAnswer as standard

        public const string DeleteSmtpServerTag = "DeleteSmtpServer";
        //DeleteSmtpServerAnswer as standard

        public const string GetAvailableSmtpServersTag = "GetAvailableSmtpServers";

        /// <summary>
        /// Add and remove share one layout, a Site element followed by SmtpServer elements, so only
        /// the tag tells them apart.
        /// </summary>
        public const string AddSmtpServersToSiteTag = "AddSmtpServersToSite";
        //AddSmtpServersToSiteAnswer as standard

        public const string RemoveSmtpServersFromSiteTag = "RemoveSmtpServersFromSite";
        //RemoveSmtpServersFromSiteAnswer as standard

        #endregion

        #region GetSmtpServers

        public static Message CreateGetSmtpServersMessage(string serverId, string messageId, IList<int> smtpServerIdList)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetSmtpServersTag);
            // New children must be created from this owner document, because an element from
            // another document cannot be appended to messageElement.
            XmlDocument doc = messageElement.OwnerDocument;

            // A null list gives a message with no SmtpServer children. Each id goes in an Id
            // attribute, so [3, 7] becomes two SmtpServer elements with Id "3" and Id "7".
            if (smtpServerIdList != null)
            {
                foreach (int id in smtpServerIdList)
                {
                    XmlElement smtpServerElement = doc.CreateElement("SmtpServer");
                    smtpServerElement.SetAttribute("Id", id.ToString());
                    messageElement.AppendChild(smtpServerElement);
                }
            }

            // The whole document's InnerXml is sent, not just messageElement, so anything
            // CreateMessageElement placed in the document is kept.
            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateGetSmtpServersAnswer(string serverId, string messageId, List<SmtpServer> smtpServers)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetSmtpServersTag);
            XmlDocument doc = messageElement.OwnerDocument;

            // The Ok error info is written before any server elements, so it always comes first
            // among the answer's children.
            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);

            if (smtpServers != null)
            {
                foreach (SmtpServer smtpServer in smtpServers)
                {
                    XmlElement smtpServerElement = smtpServer.SerializeObject(doc);
                    // Servers whose serializer returns null are left out instead of appending a
                    // null child.
                    if (smtpServerElement != null)
                    {
                        messageElement.AppendChild(smtpServerElement);
                    }
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static void GetGetSmtpServersData(XmlElement messageElement, out List<int> smtpServerIdList)
        {
            // The list is always created, so a message with no SmtpServer children gives an empty
            // list, never null.
            smtpServerIdList = new List<int>();

            // The foreach casts every child node to XmlElement, so the message is expected to hold
            // element children only. Children with any other name are skipped.
            foreach (XmlElement element in messageElement)
            {
                if (element.Name == "SmtpServer")
                {
                    int id = MessageLibrary.GetId(element);
                    // Ids below zero are not added, so the list holds only non-negative ids.
                    if (id >= 0)
                    {
                        smtpServerIdList.Add(id);
                    }
                }
            }
        }
        #endregion

        #region SmtpServerListChanged

        /// <summary>
        /// Wraps the servers in one child element named after the change type. Added, Changed,
        /// Removed and Reset are the only types mapped.
        /// </summary>
        public static Message CreateSmtpServerListChangedMessage(string serverId, string messageId, List<SmtpServer> smtpServerList, ListChangedType type)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, SmtpServerListChangedTag);
            XmlDocument doc = messageElement.OwnerDocument;

            XmlElement listChangedDB = null;
            if (type == ListChangedType.ItemAdded)
            {
                listChangedDB = doc.CreateElement("Added");
            }
            if (type == ListChangedType.ItemChanged)
            {
                listChangedDB = doc.CreateElement("Changed");
            }
            if (type == ListChangedType.ItemDeleted)
            {
                listChangedDB = doc.CreateElement("Removed");
            }
            if (type == ListChangedType.Reset)
            {
                listChangedDB = doc.CreateElement("Reset");
            }

            // For any other ListChangedType no wrapper is created, and the servers are not
            // written, so the message carries only what CreateMessageElement produced.
            if (listChangedDB != null)
            {
                messageElement.AppendChild(listChangedDB);

                if (smtpServerList != null)
                {
                    foreach (SmtpServer smtpServer in smtpServerList)
                    {
                        XmlElement smtpServerElement = smtpServer.SerializeObject(doc);
                        if (smtpServerElement != null)
                        {
                            listChangedDB.AppendChild(smtpServerElement);
                        }
                    }
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateSmtpServerListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetSmtpServerListChangedData(XmlElement messageElement, out List<SmtpServer> smtpServerList, out ListChangedType type)
        {
            // Reset is the default, so a message with no wrapper child reads as Reset with an
            // empty list.
            type = ListChangedType.Reset;
            smtpServerList = new List<SmtpServer>();

            // Servers from every wrapper child are collected into one list, while the type comes
            // from the last wrapper with a known name. For example, an Added wrapper holding two
            // SmtpServer elements gives ItemAdded and two servers.
            foreach (XmlElement changedElement in messageElement)
            {
                foreach (XmlElement element in changedElement)
                {
                    // Elements that DeSerializeObject turns into null are dropped.
                    SmtpServer smtpServer = SmtpServer.DeSerializeObject(element);
                    if (smtpServer != null)
                    {
                        smtpServerList.Add(smtpServer);
                    }
                }

                // A wrapper with an unknown name still contributes its servers but leaves the type
                // unchanged.
                if (changedElement.Name == "Added")
                {
                    type = ListChangedType.ItemAdded;
                }
                if (changedElement.Name == "Removed")
                {
                    type = ListChangedType.ItemDeleted;
                }
                if (changedElement.Name == "Changed")
                {
                    type = ListChangedType.ItemChanged;
                }
                if (changedElement.Name == "Reset")
                {
                    type = ListChangedType.Reset;
                }
            }
        }

        #endregion

        #region CreateSmtpServer

        /// <summary>
        /// smtpServer must not be null, because SerializeObject is called on it directly. If
        /// serialization yields null, the message is sent with no server element.
        /// </summary>
        public static Message CreateCreateSmtpServerMessage(string serverId, string messageId, SmtpServer smtpServer)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, CreateSmtpServerTag);
            XmlDocument doc = messageElement.OwnerDocument;

            XmlElement smtpServerElement = smtpServer.SerializeObject(doc);
            if (smtpServerElement != null)
            {
                messageElement.AppendChild(smtpServerElement);
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateCreateSmtpServerAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
        #endregion

        #region DeleteSmtpServer

        /// <summary>
        /// Unlike the other id lists in this class, each id is written as the element's inner text
        /// rather than an Id attribute, so [5] becomes an SmtpServer element whose text is "5". Any
        /// reader must look at the text, not at the attribute.
        /// </summary>
        public static Message CreateDeleteSmtpServerMessage(string serverId, string messageId, List<int> smtpServerIdList)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, DeleteSmtpServerTag);
            XmlDocument doc = messageElement.OwnerDocument;

            if (smtpServerIdList != null)
            {
                foreach (int id in smtpServerIdList)
                {
                    XmlElement smtpServerElement = doc.CreateElement("SmtpServer");
                    smtpServerElement.InnerText = id.ToString();
                    messageElement.AppendChild(smtpServerElement);
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateDeleteSmtpServerAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        #endregion

        #region UpdateSmtpServer

        /// <summary>
        /// Same layout as the create message under the update tag, and smtpServer must likewise be
        /// non-null.
        /// </summary>
        public static Message CreateUpdateSmtpServerMessage(string serverId, string messageId, SmtpServer smtpServer)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, UpdateSmtpServerTag);
            XmlDocument doc = messageElement.OwnerDocument;

            XmlElement smtpServerElement = smtpServer.SerializeObject(doc);
            if (smtpServerElement != null)
            {
                messageElement.AppendChild(smtpServerElement);
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateUpdateSmtpServerAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        #endregion

        #region GetAvailableSmtpServers

        /// <summary>
        /// The request holds a single Site element whose Id attribute is the site number. siteId is
        /// written as given, including zero or negative values.
        /// </summary>
        public static Message CreateGetAvailableSmtpServersMessage(string serverId, string messageId, int siteId)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetAvailableSmtpServersTag);
            XmlDocument doc = messageElement.OwnerDocument;

            XmlElement siteElement = doc.CreateElement("Site");
            siteElement.SetAttribute("Id", siteId.ToString());
            messageElement.AppendChild(siteElement);

            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// Same layout as the GetSmtpServers answer: Ok error info first, then one serialized
        /// element per server, under the GetAvailableSmtpServers tag.
        /// </summary>
        public static Message CreateGetAvailableSmtpServersAnswer(string serverId, string messageId, List<SmtpServer> smtpServers)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetAvailableSmtpServersTag);
            XmlDocument doc = messageElement.OwnerDocument;

            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);

            if (smtpServers != null)
            {
                foreach (SmtpServer smtpServer in smtpServers)
                {
                    XmlElement smtpServerElement = smtpServer.SerializeObject(doc);
                    messageElement.AppendChild(smtpServerElement);
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        #endregion

        #region AddSmtpServersToSite

        /// <summary>
        /// The Site element is appended before the server elements, so the site comes first among
        /// the message's children. A null id list sends the site alone.
        /// </summary>
        public static Message CreateAddSmtpServersToSiteMessage(string serverId, string messageId, int siteId, List<int> smtpServerIds)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, AddSmtpServersToSiteTag);
            XmlDocument doc = messageElement.OwnerDocument;

            XmlElement siteElement = doc.CreateElement("Site");
            siteElement.SetAttribute("Id", siteId.ToString());
            messageElement.AppendChild(siteElement);

            if (smtpServerIds != null)
            {
                foreach (int Id in smtpServerIds)
                {
                    XmlElement smtpServerElement = doc.CreateElement("SmtpServer");
                    smtpServerElement.SetAttribute("Id", Id.ToString());
                    messageElement.AppendChild(smtpServerElement);
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateAddSmtpServersToSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
        #endregion

        #region RemoveSmtpServersFromSite

        /// <summary>
        /// Layout matches the add message exactly, including a null id list producing a Site
        /// element with no servers.
        /// </summary>
        public static Message CreateRemoveSmtpServersFromSiteMessage(string serverId, string messageId, int siteId, List<int> smtpServerIds)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, RemoveSmtpServersFromSiteTag);
            XmlDocument doc = messageElement.OwnerDocument;

            XmlElement siteElement = doc.CreateElement("Site");
            siteElement.SetAttribute("Id", siteId.ToString());
            messageElement.AppendChild(siteElement);

            if (smtpServerIds != null)
            {
                foreach (int Id in smtpServerIds)
                {
                    XmlElement smtpServerElement = doc.CreateElement("SmtpServer");
                    smtpServerElement.SetAttribute("Id", Id.ToString());
                    messageElement.AppendChild(smtpServerElement);
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// The acknowledgement carries no data beyond the standard answer content.
        /// </summary>
        public static Message CreateRemoveSmtpServersFromSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
        #endregion
    }
}
