/*
 * Builds the XML bodies of SMS subscriber requests for a server, and reads the SMS list change
 * notification that comes back. Each Create method asks Message.CreateMessageElement for a named
 * message element. It then appends child elements in a fixed order through the private helpers.
 * Finally it wraps the owner document's InnerXml in a new Message with the same server and message
 * ids. The confirmation-style requests share AppendConfirmationData, and each request that carries
 * whole Sms objects goes through CreateSmsListMessage. GetSmsListChangedData works the other way,
 * turning a received element into Sms objects and a ListChangedType.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Sms;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    /// <summary>
    /// The client's SMS subscriber messages; each one is laid out like its e-mail twin in EmailMessageLibrary
    /// </summary>
    [ComVisible(false)]
    public static class SmsMessageLibrary
    {
        /// <summary>
        /// Each tag is the message name handed to Message.CreateMessageElement, so the message
        /// carries the string value, not the constant's name.
        /// </summary>
        public const string AddSmsToConfirmTag = "AddSmsToConfirm";
        public const string ConfirmSmsTag = "ConfirmSms";
        public const string AddSmsToGroupByAliasTag = "AddSmsToGroupByAlias";
        public const string DeleteSmsByGroupAliasAndPhoneNumberTag = "DeleteSmsByGroupAliasAndPhoneNumber";
        public const string AddSmsToGroupTag = "AddSmsToGroup";
        public const string AddSmsListToGroupTag = "AddSmsListToGroup";
        public const string DeleteSmsListTag = "DeleteSmsList";
        public const string UpdateSmsTag = "UpdateSms";
        public const string UpdateSmsListByGroupIdAndPhoneNumberTag = "UpdateSmsListByGroupIdAndPhoneNumber";
        public const string AddSmsToSiteTag = "AddSmsToSite";
        public const string DeleteSmsFromSiteTag = "DeleteSmsBySiteId";
        public const string DeleteSmsListByGroupIdAndPhoneNumberTag = "DeleteSmsListByGroupIdAndPhoneNumber";
        public const string GetSmsListFromSiteTag = "GetSmsListFromSite";
        public const string GetSmsListByGroupIdListTag = "GetSmsListByGroupIdList";
        public const string GetSmsListTag = "GetSmsList";
        public const string SmsListChangedTag = "SmsListChanged";

        public static Message CreateAddSmsToConfirmMessage(string serverId, string messageId, int alias, Sms sms, string urlInfo, string keyword, int smsAccountAlias, int templateId)
        {
            // The group alias comes first, then the sms fields, then the confirmation data. sms
            // must not be null, since CreateAliasSmsElement calls SerializeObject on it.
            var messageDataElement = CreateAliasSmsElement(serverId, messageId, AddSmsToConfirmTag, alias, sms);
            AppendConfirmationData(messageDataElement, urlInfo, keyword, smsAccountAlias, templateId);
            // The InnerXml of the owner document is taken rather than that of the element, so the
            // text covers the whole document that holds the message element.
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateConfirmSmsMessage(string serverId, string messageId, string phoneNumber, string keyword, string urlInfo, int smsAccountAlias, int templateId)
        {
            // Unlike the add request, this one names the subscriber only by phone number, with no
            // group alias and no sms fields.
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, ConfirmSmsTag);
            AppendElement(messageDataElement, "PhoneNumber", phoneNumber);
            AppendConfirmationData(messageDataElement, urlInfo, keyword, smsAccountAlias, templateId);
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateAddSmsToGroupByAliasMessage(string serverId, string messageId, int alias, Sms sms, string urlInfo, int smsAccountAlias, int templateId)
        {
            var messageDataElement = CreateAliasSmsElement(serverId, messageId, AddSmsToGroupByAliasTag, alias, sms);
            // A null keyword keeps the Keyword element out, so this request carries UrlInfo,
            // SmsAccountAlias and TemplateId only.
            AppendConfirmationData(messageDataElement, urlInfo, null, smsAccountAlias, templateId);
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateDeleteSmsByGroupAliasesAndPhoneNumberMessage(string serverId, string messageId, List<int> groupAliases, string phoneNumber, string urlInfo, int smsAccountAlias, int templateId)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, DeleteSmsByGroupAliasAndPhoneNumberTag);
            // A null or empty alias list leaves out the alias list element entirely rather than
            // sending it empty. For example, aliases [3, 7] give one list element with two
            // GroupAlias children holding 3 and 7.
            if (groupAliases != null && groupAliases.Count > 0)
            {
                var aliasListElement = AppendElement(messageDataElement, TagLibrary.GroupAliasListTag, null);
                foreach (var groupAlias in groupAliases)
                {
                    AppendElement(aliasListElement, "GroupAlias", groupAlias.ToString());
                }
            }
            // PhoneNumber follows the alias list and precedes the confirmation data.
            AppendElement(messageDataElement, "PhoneNumber", phoneNumber);
            AppendConfirmationData(messageDataElement, urlInfo, null, smsAccountAlias, templateId);
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateAddSmsToGroupMessage(string serverId, string messageId, Sms sms)
        {
            // A single sms goes through the list path with no GroupId. A null sms is filtered out
            // there, giving a message with no sms element.
            return CreateSmsListMessage(serverId, messageId, AddSmsToGroupTag, null, new List<Sms> { sms });
        }

        public static Message CreateAddSmsListToGroupMessage(string serverId, string messageId, int groupId, List<Sms> smsList)
        {
            // Here the group id is written as a GroupId element ahead of the serialized sms
            // entries.
            return CreateSmsListMessage(serverId, messageId, AddSmsListToGroupTag, groupId, smsList);
        }

        public static Message CreateDeleteSmsListMessage(string serverId, string messageId, List<int> smsIdList)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, DeleteSmsListTag);
            // Ids go straight under the message element as Sms elements holding only the number. A
            // null list adds no ids at all.
            if (smsIdList != null)
            {
                foreach (var smsId in smsIdList)
                {
                    AppendElement(messageDataElement, "Sms", smsId.ToString());
                }
            }
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateUpdateSmsMessage(string serverId, string messageId, Sms sms)
        {
            return CreateSmsListMessage(serverId, messageId, UpdateSmsTag, null, new List<Sms> { sms });
        }

        public static Message CreateUpdateSmsListByGroupIdAndPhoneNumberMessage(string serverId, string messageId, List<Sms> smsList)
        {
            // This has the same shape as the delete-by-group-id-and-phone-number request below;
            // only the message name differs.
            return CreateSmsListMessage(serverId, messageId, UpdateSmsListByGroupIdAndPhoneNumberTag, null, smsList);
        }

        public static Message CreateAddSmsToSiteMessage(string serverId, string messageId, int msSiteId, string phoneNumber, string description)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, AddSmsToSiteTag);
            // MSSiteId, PhoneNumber and Description are written in that order. A null description
            // still appends Description, just with no text, as AppendElement does for any null
            // text.
            AppendElement(messageDataElement, "MSSiteId", msSiteId.ToString());
            AppendElement(messageDataElement, "PhoneNumber", phoneNumber);
            AppendElement(messageDataElement, "Description", description);
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateDeleteSmsFromSiteMessage(string serverId, string messageId, int msSiteId, string phoneNumber)
        {
            // These are the same fields as the add-to-site request, without Description.
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, DeleteSmsFromSiteTag);
            AppendElement(messageDataElement, "MSSiteId", msSiteId.ToString());
            AppendElement(messageDataElement, "PhoneNumber", phoneNumber);
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateDeleteSmsListByGroupIdAndPhoneNumberMessage(string serverId, string messageId, List<Sms> smsList)
        {
            return CreateSmsListMessage(serverId, messageId, DeleteSmsListByGroupIdAndPhoneNumberTag, null, smsList);
        }

        public static Message CreateGetSmsListFromSiteMessage(string serverId, string messageId, int msSiteId)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, GetSmsListFromSiteTag);
            AppendElement(messageDataElement, "MSSiteId", msSiteId.ToString());
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateGetSmsListByGroupIdListMessage(string serverId, string messageId, List<int> groupIdList, int? startIndex, int? count)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, GetSmsListByGroupIdListTag);
            // Each id becomes its own GroupId sibling, and the paging elements follow only when
            // given. For example, startIndex 20 and count 10 append StartIndex 20 and Count 10
            // after the ids.
            if (groupIdList != null)
            {
                foreach (int id in groupIdList)
                {
                    AppendElement(messageDataElement, "GroupId", id.ToString());
                }
            }
            if (startIndex.HasValue)
            {
                // HasValue was checked, so ToString on the nullable yields the number it holds.
                AppendElement(messageDataElement, TagLibrary.StartIndexTag, startIndex.ToString());
            }
            if (count.HasValue)
            {
                AppendElement(messageDataElement, TagLibrary.CountTag, count.ToString());
            }
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateGetSmsListMessage(string serverId, string messageId, List<int> smsIdList)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, GetSmsListTag);
            // The SmsList wrapper is appended even when the id list is null or empty. The delete
            // request differs: it puts its ids straight under the message element.
            var listElement = AppendElement(messageDataElement, "SmsList", null);
            if (smsIdList != null)
            {
                foreach (var smsId in smsIdList)
                {
                    AppendElement(listElement, "Id", smsId.ToString());
                }
            }
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }

        public static Message CreateSmsListChangedAnswer(string serverId, string messageId)
        {
            // The change notification is acknowledged with the standard answer for the same server
            // and message ids.
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetSmsListChangedData(XmlElement element, out List<Sms> smsList, out ListChangedType type)
        {
            // These defaults are what an element with no children yields: an empty list and Reset.
            smsList = new List<Sms>();
            type = ListChangedType.Reset;

            // Sms objects are collected from every child, whatever its name, and entries that
            // Sms.DeSerializeObject turns into null are dropped.
            foreach (XmlElement childElement in element)
            {
                smsList.AddRange(childElement.Cast<XmlElement>().Select(Sms.DeSerializeObject).Where(sms => sms != null));

                // Each recognized child overwrites the type, so the last one wins and unknown
                // names leave it unchanged. For example, Added then Removed gives ItemDeleted,
                // with the list holding the sms items of both.
                switch (childElement.Name)
                {
                    case "Added":
                        type = ListChangedType.ItemAdded;
                        break;
                    case "Removed":
                        type = ListChangedType.ItemDeleted;
                        break;
                    case "Changed":
                        type = ListChangedType.ItemChanged;
                        break;
                    case "Reset":
                        type = ListChangedType.Reset;
                        break;
                }
            }
        }

        #region Help methodes

        /// <summary>
        /// Creates the element in the parent's document and appends it as the last child; a null
        /// text still appends an element, just without content. The new element is returned so
        /// callers can nest children under it.
        /// </summary>
        private static XmlElement AppendElement(XmlElement parentElement, string name, string text)
        {
            var element = parentElement.OwnerDocument.CreateElement(name);
            if (text != null)
            {
                element.InnerText = text;
            }
            parentElement.AppendChild(element);
            return element;
        }

        /// <summary>
        /// The group alias and the fields of the sms, flattened into the message as AddEmailToConfirm does
        /// </summary>
        private static XmlElement CreateAliasSmsElement(string serverId, string messageId, string messageName, int alias, Sms sms)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, messageName);
            AppendElement(messageDataElement, "GroupAlias", alias.ToString());
            // The sms is serialized with the flag false and only its children are copied, so the
            // fields sit directly beside GroupAlias with no wrapping sms element.
            var smsElement = sms.SerializeObject(messageDataElement.OwnerDocument, false);
            if (smsElement != null)
            {
                foreach (XmlElement item in smsElement)
                {
                    // Each child is deep-cloned rather than moved, because appending the node
                    // itself would take it out of smsElement while its child list is being
                    // enumerated.
                    messageDataElement.AppendChild(item.CloneNode(true));
                }
            }
            return messageDataElement;
        }

        private static void AppendConfirmationData(XmlElement messageDataElement, string urlInfo, string keyword, int smsAccountAlias, int templateId)
        {
            // UrlInfo is written even when null, and every caller gets the same order: UrlInfo,
            // Keyword, SmsAccountAlias, TemplateId.
            AppendElement(messageDataElement, "UrlInfo", urlInfo);
            // Callers pass null to omit Keyword, as the group-alias and delete requests do.
            if (keyword != null)
            {
                AppendElement(messageDataElement, "Keyword", keyword);
            }
            AppendElement(messageDataElement, "SmsAccountAlias", smsAccountAlias.ToString());
            AppendElement(messageDataElement, "TemplateId", templateId.ToString());
        }

        private static Message CreateSmsListMessage(string serverId, string messageId, string messageName, int? groupId, IEnumerable<Sms> smsList)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, messageName);
            // GroupId, when given, precedes all sms entries.
            if (groupId.HasValue)
            {
                AppendElement(messageDataElement, "GroupId", groupId.ToString());
            }
            if (smsList != null)
            {
                // Null sms objects and null serialization results are both skipped. The elements
                // are created in the message document, so they are appended in list order without
                // importing.
                foreach (var smsElement in smsList.Where(sms => sms != null).Select(sms => sms.SerializeObject(messageDataElement.OwnerDocument, true)).Where(smsElement => smsElement != null))
                {
                    messageDataElement.AppendChild(smsElement);
                }
            }
            return new Message(serverId, messageId, messageDataElement.OwnerDocument.InnerXml);
        }
        #endregion
    }
}
