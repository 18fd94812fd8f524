/*
 * Builds and reads the XML messages for SMS accounts: lookups by id or by domain id, create,
 * update, delete, list-change notifications, and their answers. The builders work on an
 * XmlDocument rather than a writer. Message.CreateMessageElement supplies the message element,
 * children are created from its OwnerDocument and appended, and doc.InnerXml becomes the Message
 * body. Answers are either the plain standard answer from Message.CreateStandardAnswer, or carry
 * Ok error info from StandardAnswerMessage.AddErrorInfo followed by serialized accounts. The
 * readers take an already parsed XmlElement and walk its children with LINQ.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    [ComVisible(false)]
    public static class SmsAccountMessageLibrary
    {
        public const string GetSmsAccountsTag = "GetSmsAccounts";
        public const string SmsAccountListChangedTag = "SmsAccountListChanged";
        public const string CreateSmsAccountTag = "CreateSmsAccount";
        public const string DeleteSmsAccountTag = "DeleteSmsAccount";
        public const string UpdateSmsAccountTag = "UpdateSmsAccount";
        /// <summary>
        /// Each tag names the message element of its request and of its answer, so request and
        /// answer share one tag.
        /// </summary>
        public const string GetSmsAccountsByMsDomainIdTag = "GetSmsAccountsByMsDomainId";

        #region GetSmsAccountsTag

        /// <summary>
        /// Each id becomes an empty SmsAccount element with an Id attribute, so ids 3 and 8 give
        /// two SmsAccount elements with Id 3 and Id 8. A null list gives the bare message element.
        /// </summary>
        public static Message CreateGetSmsAccountsMessage(string serverId, string messageId, IList<int> smsAccountIdList)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetSmsAccountsTag);
            XmlDocument doc = messageElement.OwnerDocument;

            if (smsAccountIdList != null)
            {
                foreach (var smsAccountId in smsAccountIdList)
                {
                    XmlElement smsAccount = doc.CreateElement("SmsAccount");
                    smsAccount.SetAttribute("Id", smsAccountId.ToString());
                    messageElement.AppendChild(smsAccount);
                }
            }
            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// The answer always reports AnswerResult.Ok with no errors. Each account is serialized
        /// with false as the second argument and appended only when the result is non-null; the
        /// accounts themselves must be non-null.
        /// </summary>
        public static Message CreateGetSmsAccountsAnswer(string serverId, string messageId, List<SmsAccount> smsAccounts)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetSmsAccountsTag);
            XmlDocument doc = messageElement.OwnerDocument;
            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);

            if (smsAccounts != null)
            {
                foreach (SmsAccount smsAccount in smsAccounts)
                {
                    XmlElement smsAccountElement = smsAccount.SerializeObject(doc, false);
                    if (smsAccountElement != null)
                        messageElement.AppendChild(smsAccountElement);
                }
            } 
            return new Message(serverId, messageId, doc.InnerXml);
        }

        #endregion

        #region GetSmsAccountsByMsDomainIdTag

        /// <summary>
        /// The domain id travels as the inner text of a single MsDomainId child, which
        /// GetGetSmsAccountsByMsDomainIdData reads back.
        /// </summary>
        public static Message CreateGetSmsAccountsByMsDomainIdMessage(string serverId, string messageId, int domainId)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetSmsAccountsByMsDomainIdTag);
            XmlDocument doc = messageElement.OwnerDocument;
            XmlElement element = doc.CreateElement("MsDomainId");
            element.InnerText = domainId.ToString();
            messageElement.AppendChild(element);
            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// Like the plain accounts answer, but accounts are serialized with true as the second
        /// argument; the Where drops null serializations before appending.
        /// </summary>
        public static Message CreateGetSmsAccountsByMsDomainIdAnswer(string serverId, string messageId, List<SmsAccount> smsAccounts)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, GetSmsAccountsByMsDomainIdTag);
            XmlDocument doc = messageElement.OwnerDocument;
            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);
            if (smsAccounts != null && smsAccounts.Count > 0)
            {
                foreach (
                    XmlElement child in
                        smsAccounts.Select(smsAccount => smsAccount.SerializeObject(doc, true)).Where(
                            child => child != null))
                {
                    messageElement.AppendChild(child);
                }
            }
            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// Returns the first MsDomainId child whose text parses as an int, and domainId stays 0 if
        /// none does. For example, children with texts x and then 5 yield 5.
        /// </summary>
        public static void GetGetSmsAccountsByMsDomainIdData(XmlElement element, out int domainId)
        {
            domainId = 0;
            // Cast<XmlElement>() casts every child node, so any non-element child, such as text or
            // a comment, throws InvalidCastException here.
            foreach (XmlElement child in element.Cast<XmlElement>().Where(child => child.Name == "MsDomainId"))
            {
                int id;
                if (int.TryParse(child.InnerText, out id))
                {
                    domainId = id;
                    break;
                }
            }
        }

        #endregion GetSmsAccountsByMsDomainIdTag

        #region SmsAccountListChanged

        /// <summary>
        /// Puts the accounts inside an Added, Changed, Removed or Reset element chosen from type.
        /// For other ListChangedType values no wrapper is created, and the message goes out with no
        /// payload.
        /// </summary>
        public static Message CreateSmsAccountListChangedMessage(string serverId, string messageId, List<SmsAccount> smsAccountList, ListChangedType type)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, SmsAccountListChangedTag);
            XmlDocument doc = messageElement.OwnerDocument;
            XmlElement sendingElement = null;
            if (type == ListChangedType.ItemAdded)
            {
                sendingElement = doc.CreateElement("Added");
            }
            if (type == ListChangedType.ItemChanged)
            {
                sendingElement = doc.CreateElement("Changed");
            }
            if (type == ListChangedType.ItemDeleted)
            {
                sendingElement = doc.CreateElement("Removed");
            }
            if (type == ListChangedType.Reset)
            {
                sendingElement = doc.CreateElement("Reset");
            }
            // Accounts are only ever appended under the wrapper, so without one they are left out.
            if (sendingElement != null)
            {
                messageElement.AppendChild(sendingElement);
                if (smsAccountList != null)
                {
                    foreach (SmsAccount smsAccount in smsAccountList)
                    {
                        XmlElement smsAccountElement = smsAccount.SerializeObject(doc, false);
                        if (smsAccountElement != null)
                            sendingElement.AppendChild(smsAccountElement);
                    }
                }
            }
            return new Message(serverId, messageId, doc.InnerXml);
        }

        /// <summary>
        /// The list-change, create, delete and update answers are all plain standard answers with
        /// no payload.
        /// </summary>
        public static Message CreateSmsAccountListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// For each child of the message, deserializes that child's own children as accounts and
        /// sets type from the child's name. The last recognized name wins, and type stays Reset if
        /// no child has one. For example, a Changed wrapper with one account yields one account and
        /// ItemChanged.
        /// </summary>
        public static void GetSmsAccountListChangedData(XmlElement messageElement, out List<SmsAccount> smsAccounts, out ListChangedType type)
        {
            smsAccounts = new List<SmsAccount>();
            type = ListChangedType.Reset;

            foreach (XmlElement element in messageElement)
            {
                // AddRange runs before the name check, so accounts under an unknown wrapper name
                // are still added; the Cast also requires every grandchild to be an element.
                smsAccounts.AddRange(
                    element.Cast<XmlElement>().Select(SmsAccount.DeSerializeObject).Where(
                        smsAccount => smsAccount != null));
                if (element.Name == "Added")
                {
                    type = ListChangedType.ItemAdded;
                }
                else
                    if (element.Name == "Removed")
                    {
                        type = ListChangedType.ItemDeleted;
                    }
                    else
                        if (element.Name == "Changed")
                        {
                            type = ListChangedType.ItemChanged;
                        }
                        else
                            if (element.Name == "Reset")
                            {
                                type = ListChangedType.Reset;
                            }
                            else
                            {
                                Logger.LogInformation("Unknown list changed type encountered: " + element.Name, "SmsAccountMessageLibrary", "GetSmsAccountListChangedData");
                            }
            }

        }

        #endregion

        #region CreateSmsAccount

        /// <summary>
        /// SerializeObject is called on smsAccount directly, so it must not be null; a null
        /// serialization result leaves the message without an account.
        /// </summary>
        public static Message CreateCreateSmsAccountMessage(string serverId, string messageId, SmsAccount smsAccount)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, CreateSmsAccountTag);
            XmlDocument doc = messageElement.OwnerDocument;
            XmlElement smsAccountElement = smsAccount.SerializeObject(doc, false);
            if (smsAccountElement != null)
                messageElement.AppendChild(smsAccountElement);
            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateCreateSmsAccountAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        #endregion

        #region DeleteSmsAccount

        /// <summary>
        /// Unlike the get request, each id goes into the text of an SmsAccount element, not an Id
        /// attribute, so readers of the two messages look in different places.
        /// </summary>
        public static Message CreateDeleteSmsAccountMessage(string serverId, string messageId, List<int> smsAccountIdList)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, DeleteSmsAccountTag);
            XmlDocument doc = messageElement.OwnerDocument;

            if (smsAccountIdList != null)
            {
                foreach (var smsAccountId in smsAccountIdList)
                {
                    XmlElement smsAccount = doc.CreateElement("SmsAccount");
                    smsAccount.InnerText = smsAccountId.ToString();
                    messageElement.AppendChild(smsAccount);
                }
            }

            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateDeleteSmsAccountAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        #endregion

        #region UpdateSmsAccount

        /// <summary>
        /// Same shape as the create message, under UpdateSmsAccountTag.
        /// </summary>
        public static Message CreateUpdateSmsAccountMessage(string serverId, string messageId, SmsAccount smsAccount)
        {
            XmlElement messageElement = Message.CreateMessageElement(serverId, messageId, UpdateSmsAccountTag);
            XmlDocument doc = messageElement.OwnerDocument;
            XmlElement smsAccountElement = smsAccount.SerializeObject(doc, false);
            if (smsAccountElement != null)
                messageElement.AppendChild(smsAccountElement);
            return new Message(serverId, messageId, doc.InnerXml);
        }

        public static Message CreateUpdateSmsAccountAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
        #endregion
    }
}
