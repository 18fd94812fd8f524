/*
 * Builds and parses the XML bodies of email messages exchanged between servers. Each operation has
 * a Create...Message method, a matching Get...Data parser and a Create...Answer method. The
 * Create...Message method asks Message.CreateMessageElement for a body element named by one of the
 * tag constants, appends child elements to it, and wraps the owning document's InnerXml in a new
 * Message. The parser walks the children of a received body element and fills its out parameters,
 * starting each one at a default so that a missing child leaves 0, null, "" or an empty list.
 * Answers that carry emails go through CreateGetEmailsAnswer, which writes an Ok result before the
 * serialized emails; the rest return Message.CreateStandardAnswer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    /// <summary>
    /// Holds only constants, so its methods share no state of their own; each one works on the
    /// document that owns the body element it creates or receives.
    /// </summary>
    [ComVisible(false)]
    public static class EmailMessageLibrary
    {
        /// <summary>
        /// The string values, not the constant names, are what go into the messages, so sender and
        /// receiver must agree on each value exactly; a peer still using an old value will no
        /// longer match a changed one.
        /// </summary>
        public const string AddEmailToConfirmTag = "AddEmailToConfirm";
        public const string AddEmailToSiteTag = "AddEmailToSite";
        public const string AddEmailListToGroupTag = "AddEmailListToGroup";
        /// <summary>
        /// This value ends in "Tag", as does the next one, unlike the rest of the list; only the
        /// value itself matters for matching.
        /// </summary>
        public const string AddEmailToGroupByAliasTag = "AddEmailToGroupByAliasTag";
        public const string AddEmailToGroupTag = "AddEmailToGroupTag";
        public const string ConfirmEmailTag = "ConfirmEmail";
        public const string DeleteEmailByGroupAliasesAndEmailAddressTag = "DeleteEmailByGroupAliasesAndEmailAddress";
        public const string DeleteEmailByGroupIdsAndEmailAddressTag = "DeleteEmailByGroupIdsAndEmailAddress";
        public const string DeleteEmailsTag = "DeleteEmails";
        public const string DeleteEmailTag = "DeleteEmail";
        /// <summary>
        /// The value on the wire is "DeleteEmailBySiteId", which differs from the constant's name.
        /// </summary>
        public const string DeleteEmailFromSiteTag = "DeleteEmailBySiteId";
        public const string EmailListChangedTag = "EmailListChanged";
        public const string GetEmailListTag = "GetEmailList";
        public const string GetEmailsFromSiteTag = "GetEmailsFromSite";
        public const string GetEmailListByGroupIdListTag = "GetEmailListByGroupIdList";
        public const string UpdateEmailTag = "UpdateEmail";
        public const string CreateEmailTag = "CreateEmail";
        public const string GetEmailTag = "GetEmail";

        /// <summary>
        /// Writes one wrapper element named after the change kind and puts a complete serialization
        /// of each email inside it. Only ItemAdded, ItemChanged, ItemDeleted and Reset get a
        /// wrapper. For any other ListChangedType, such as ItemMoved, nothing is appended and the
        /// body under EmailListChangedTag stays empty. A null list and null entries are skipped.
        /// </summary>
        public static Message CreateEmailListChangedMessage(string serverId, string messageId, List<Email> emailList, ListChangedType type)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, EmailListChangedTag);
            var document = messageDataElement.OwnerDocument;

            // Stays null for change kinds the switch does not cover, and the guard below then
            // drops the whole list.
            XmlElement listElemet = null;

            switch (type)
            {
                case ListChangedType.ItemAdded:
                    listElemet = document.CreateElement("Added");
                    break;
                case ListChangedType.ItemChanged:
                    listElemet = document.CreateElement("Changed");
                    break;
                // ItemDeleted is written as "Removed", the name GetEmailListChangedData maps back
                // to ItemDeleted.
                case ListChangedType.ItemDeleted:
                    listElemet = document.CreateElement("Removed");
                    break;
                case ListChangedType.Reset:
                    listElemet = document.CreateElement("Reset");
                    break;
            }

            if (listElemet != null)
            {
                messageDataElement.AppendChild(listElemet);
                if (emailList != null)
                {
                    foreach (var item in emailList)
                    {
                        if (item != null)
                        {
                            // true asks for the complete form of the email; a null result from
                            // SerializeObject is left out.
                            var emailElemet = item.SerializeObject(document, true);
                            if (emailElemet != null)
                            {
                                listElemet.AppendChild(emailElemet);
                            }
                        }
                    }
                }
            }
            // The owning document is serialized at this point, so anything appended to it
            // afterwards would not reach the message.
            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateEmailListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Reverses CreateEmailListChangedMessage, where element is the body holding the wrapper.
        /// Emails are collected from every child element whatever its name, and type follows the
        /// last child whose name is one of the four wrappers. Example: a body holding only
        /// &lt;Removed&gt; with two emails yields those two emails and ItemDeleted. A body with no
        /// children yields an empty list and Reset.
        /// </summary>
        public static void GetEmailListChangedData(XmlElement element, out List<Email> emailList, out ListChangedType type)
        {
            emailList = new List<Email>();
            type = ListChangedType.Reset;

            foreach (XmlElement childElement in element)
            {
                // Every grandchild goes through the one-argument DeSerializeObject, and its
                // results are added exactly as returned. GetAddEmailListToGroupData, by contrast,
                // filters out nulls first.
                emailList.AddRange(childElement.Cast<XmlElement>().Select(Email.DeSerializeObject));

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

        /// <summary>
        /// Here the email is flattened: the children of its partial serialization are copied
        /// straight into the body, between GroupAlias and SmtpServerAlias. GetAddEmailToConfirmData
        /// therefore reads the email from the body element itself.
        /// </summary>
        public static Message CreateAddEmailToConfirmMessage(string serverId, string messageId, int groupAlias, Email email, int smtpServerAlias, int emailTemplateId)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, AddEmailToConfirmTag);
            var document = messageDataElement.OwnerDocument;

            var groupAliasElemet = document.CreateElement("GroupAlias");
            groupAliasElemet.InnerText = groupAlias.ToString();

            messageDataElement.AppendChild(groupAliasElemet);

            // false requests the partial form; it is the children of the returned node that get
            // copied, not the node itself.
            var emailElements = email.SerializeObject(document, false);
            if (emailElements != null)
            {
                foreach (XmlElement item in emailElements)
                {
                    // The clone is needed because AppendChild would move the original node out of
                    // emailElements, changing the child list the foreach is walking and causing
                    // nodes to be skipped.
                    messageDataElement.AppendChild(item.CloneNode(true));
                }
            }

            var smtpServerAliasElemet = document.CreateElement("SmtpServerAlias");
            smtpServerAliasElemet.InnerText = smtpServerAlias.ToString();

            messageDataElement.AppendChild(smtpServerAliasElemet);

            // This element name comes from TagLibrary rather than a literal, so both sides must
            // use the same TagLibrary value.
            var emailTemplateIdElemet = document.CreateElement(TagLibrary.EmailTemplateIdTag);
            emailTemplateIdElemet.InnerText = emailTemplateId.ToString();

            messageDataElement.AppendChild(emailTemplateIdElemet);

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateAddEmailToConfirmAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Deserializes the email from the whole body with the partial flag, matching the flattened
        /// layout written by CreateAddEmailToConfirmMessage. The three integers stay 0 when their
        /// element is missing or not a valid integer, because TryParse writes 0 on failure.
        /// </summary>
        public static void GetAddEmailToConfirmData(XmlElement element, out int groupAlias, out Email email, out int smtpServerAlias, out int emailTemplateId)
        {
            groupAlias = 0;
            smtpServerAlias = 0;
            emailTemplateId = 0;
            email = Email.DeSerializeObject(element, false);
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == "GroupAlias")
                {
                    // The TryParse result is not kept, so text such as "abc" leaves groupAlias at
                    // 0, which looks the same as a real alias of 0.
                    int.TryParse(childElement.InnerText, out groupAlias);
                }
                else if (childElement.Name == "SmtpServerAlias")
                {
                    int.TryParse(childElement.InnerText, out smtpServerAlias);
                }
                else if (childElement.Name == TagLibrary.EmailTemplateIdTag)
                {
                    int.TryParse(childElement.InnerText, out emailTemplateId);
                }
            }
        }

        /// <summary>
        /// Carries only the confirmation Guid. Guid.ToString() writes the default hyphenated
        /// 32-hex-digit form, which the Guid constructor in GetConfirmEmailData reads back.
        /// </summary>
        public static Message CreateConfirmEmailMessage(string serverId, string messageId, Guid emailGuid)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, ConfirmEmailTag);
            var document = messageDataElement.OwnerDocument;

            var emailGuidElemet = document.CreateElement(TagLibrary.GuidTag);
            emailGuidElemet.InnerText = emailGuid.ToString();
            messageDataElement.AppendChild(emailGuidElemet);

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateConfirmEmailAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetConfirmEmailData(XmlElement element, out Guid emailGuid)
        {
            emailGuid = Guid.Empty;
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == TagLibrary.GuidTag)
                {
                    // There is no TryParse fallback here: malformed text makes the Guid
                    // constructor throw a FormatException, while a missing element leaves
                    // Guid.Empty. If the element appears twice, the later one overwrites the
                    // earlier.
                    emailGuid = new Guid(childElement.InnerText);
                }
            }
        }

        /// <summary>
        /// Uses the same flattened email layout as the confirm message, but has no SMTP server or
        /// template fields; GetAddEmailToGroupByAliasData reads it back.
        /// </summary>
        public static Message CreateAddEmailToGroupByAliasMessage(string serverId, string messageId, int groupAlias, Email email)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, AddEmailToGroupByAliasTag);
            var document = messageDataElement.OwnerDocument;

            var groupAliasElemet = document.CreateElement("GroupAlias");
            groupAliasElemet.InnerText = groupAlias.ToString();
            messageDataElement.AppendChild(groupAliasElemet);

            var emailElements = email.SerializeObject(document, false);
            // Each child is cloned before appending, for the same reason as in
            // CreateAddEmailToConfirmMessage: appending the original would move it out of the list
            // being enumerated.
            foreach (XmlElement item in emailElements)
            {
                messageDataElement.AppendChild(item.CloneNode(true));
            }
            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateAddEmailToGroupByAliasAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// The email is read from the body itself with the partial flag; alias stays 0 if
        /// GroupAlias is missing or not numeric.
        /// </summary>
        public static void GetAddEmailToGroupByAliasData(XmlElement element, out int alias, out Email email)
        {
            alias = 0;
            email = Email.DeSerializeObject(element, false);
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == "GroupAlias")
                {
                    int.TryParse(childElement.InnerText, out alias);
                }
            }
        }

        /// <summary>
        /// Here the email is appended as one complete element instead of being flattened. A null
        /// email, or a null serialization, gives a body with no email element, which
        /// GetAddEmailToGroupData reads back as null.
        /// </summary>
        public static Message CreateAddEmailToGroupMessage(string serverId, string messageId, Email email)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, AddEmailToGroupTag);
            var document = messageDataElement.OwnerDocument;

            if (email != null)
            {
                var emailElement = email.SerializeObject(document, true);

                if (emailElement != null)
                    messageDataElement.AppendChild(emailElement);
            }
            return new Message(serverId, messageId, document.InnerXml);
        }

        /// <summary>
        /// Replies in the same shape as a get answer under AddEmailToGroupTag, wrapping the single
        /// email in a one-item list.
        /// </summary>
        public static Message CreateAddEmailToGroupAnswer(string serverId, string messageId, Email email)
        {
            return CreateGetEmailsAnswer(serverId, messageId, AddEmailToGroupTag, new List<Email> { email });
        }

        public static void GetAddEmailToGroupData(XmlElement element, out Email email)
        {
            email = null;

            // Only children named "E-mail" count. If several are present the last one wins; with
            // none, email stays null.
            foreach (XmlElement childElement in element.Cast<XmlElement>().Where(childElement => childElement.Name == "E-mail"))
            {
                email = Email.DeSerializeObject(childElement);
            }
        }

        /// <summary>
        /// GroupId is written first, then one complete element for each email; a null list produces
        /// only the GroupId.
        /// </summary>
        public static Message CreateAddEmailListToGroupMessage(string serverId, string messageId, int groupId, List<Email> emailList)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, AddEmailListToGroupTag);
            var document = messageDataElement.OwnerDocument;

            var groupIdElemet = document.CreateElement("GroupId");
            groupIdElemet.InnerText = groupId.ToString();
            messageDataElement.AppendChild(groupIdElemet);

            if (emailList != null)
            {
                foreach (var item in emailList)
                {
                    var emailElement = item.SerializeObject(document, true);
                    if (emailElement != null)
                        messageDataElement.AppendChild(emailElement);
                }
            }

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateAddEmailListToGroupAnswer(string serverId, string messageId, List<Email> emailList)
        {
            return CreateGetEmailsAnswer(serverId, messageId, AddEmailListToGroupTag, emailList);
        }

        /// <summary>
        /// Reads GroupId and every "E-mail" child in document order, ignores other names and drops
        /// emails that deserialize to null. Example: &lt;GroupId&gt;7&lt;/GroupId&gt; followed by
        /// two email elements gives groupId 7 and a two-item list.
        /// </summary>
        public static void GetAddEmailListToGroupData(XmlElement element, out int groupId, out List<Email> emailList)
        {
            groupId = 0;
            emailList = new List<Email>();

            foreach (XmlElement childElement in element)
            {
                switch (childElement.Name)
                {
                    case "GroupId":
                        int.TryParse(childElement.InnerText, out groupId);
                        break;
                    case "E-mail":
                        var email = Email.DeSerializeObject(childElement);
                        if (email != null)
                        {
                            emailList.Add(email);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Identifies the address by site id and plain text rather than by an Email object;
        /// GetAddEmailToSiteData reads the three elements back.
        /// </summary>
        public static Message CreateAddEmailToSiteMessage(string serverId, string messageId, int msSiteId, string emailAddress, string description)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, AddEmailToSiteTag);
            var document = messageDataElement.OwnerDocument;

            var msSiteIdElemet = document.CreateElement("MSSiteId");
            msSiteIdElemet.InnerText = msSiteId.ToString();
            messageDataElement.AppendChild(msSiteIdElemet);

            var emailAddressElemet = document.CreateElement("EmailAddress");
            emailAddressElemet.InnerText = emailAddress;
            messageDataElement.AppendChild(emailAddressElemet);

            var descriptionElemet = document.CreateElement("Description");
            descriptionElemet.InnerText = description;
            messageDataElement.AppendChild(descriptionElemet);

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateAddEmailToSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Each field keeps its default (0 or "") when its element is absent. A repeated element
        /// overwrites the earlier value, because the checks run on every child.
        /// </summary>
        public static void GetAddEmailToSiteData(XmlElement element, out int msSiteId, out string emailAddress, out string description)
        {
            emailAddress = "";
            description = "";
            msSiteId = 0;
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == "MSSiteId")
                {
                    int.TryParse(childElement.InnerText, out msSiteId);
                }
                if (childElement.Name == "EmailAddress")
                {
                    emailAddress = childElement.InnerText;
                }
                if (childElement.Name == "Description")
                {
                    description = childElement.InnerText;
                }
            }
        }

        /// <summary>
        /// The GroupAliasListTag wrapper is written only when there is at least one alias. With a
        /// null or empty list the body holds just EmailAddress, and the receiver then gets an empty
        /// alias list.
        /// </summary>
        public static Message CreateDeleteEmailByGroupAliasAndEmailAddressMessage(string serverId, string messageId, List<int> groupAliases, string emailAddress)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, DeleteEmailByGroupAliasesAndEmailAddressTag);
            var document = messageDataElement.OwnerDocument;
            XmlElement aliasListElement;
            if (groupAliases != null && groupAliases.Count > 0)
            {
                aliasListElement = document.CreateElement(TagLibrary.GroupAliasListTag);
                messageDataElement.AppendChild(aliasListElement);
                foreach (var groupAlias in groupAliases)
                {
                    var aliasElemet = document.CreateElement("GroupAlias");
                    aliasElemet.InnerText = groupAlias.ToString();
                    aliasListElement.AppendChild(aliasElemet);
                }
            }

            var emailAddressElemet = document.CreateElement("EmailAddress");
            emailAddressElemet.InnerText = emailAddress;
            messageDataElement.AppendChild(emailAddressElemet);

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateDeleteEmailByGroupIdAndEmailAddressAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Despite the GroupId in its name, this reads the alias-list layout written by
        /// CreateDeleteEmailByGroupAliasAndEmailAddressMessage, looking for
        /// TagLibrary.GroupAliasListTag. Entries under the list are taken whatever their element
        /// name, and entries that are not integers are skipped. emailAddress stays null when
        /// absent.
        /// </summary>
        public static void GetDeleteEmailByGroupIdAndEmailAddressData(XmlElement bodyElement, out List<int> groupAliasList, out string emailAddress)
        {
            groupAliasList = new List<int>();
            emailAddress = null;
            foreach (XmlElement childElement in bodyElement)
            {
                if (childElement.Name == TagLibrary.GroupAliasListTag)
                {
                    foreach (XmlElement aliasElement in childElement)
                    {
                        int alias;
                        if (int.TryParse(aliasElement.InnerText, out alias))
                        {
                            groupAliasList.Add(alias);
                        }
                    }
                }
                if (childElement.Name == "EmailAddress")
                {
                    emailAddress = childElement.InnerText;
                }
            }
        }

        /// <summary>
        /// Same layout as the alias version, with a GroupIdListTag wrapper around GroupId entries;
        /// the wrapper is left out for a null or empty list.
        /// </summary>
        public static Message CreateDeleteEmailByGroupIdsAndEmailAddressMessage(string serverId, string messageId, List<int> groupIds, string emailAddress)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, DeleteEmailByGroupIdsAndEmailAddressTag);
            var document = messageDataElement.OwnerDocument;
            XmlElement idListElement;
            if (groupIds != null && groupIds.Count > 0)
            {
                idListElement = document.CreateElement(TagLibrary.GroupIdListTag);
                messageDataElement.AppendChild(idListElement);
                foreach (var groupId in groupIds)
                {
                    var idElemet = document.CreateElement("GroupId");
                    idElemet.InnerText = groupId.ToString();
                    idListElement.AppendChild(idElemet);
                }
            }

            var emailAddressElemet = document.CreateElement("EmailAddress");
            emailAddressElemet.InnerText = emailAddress;
            messageDataElement.AppendChild(emailAddressElemet);

            return new Message(serverId, messageId, document.InnerXml);
        }

        /// <summary>
        /// Mirrors the alias parser for TagLibrary.GroupIdListTag: entry names are not checked,
        /// non-numeric entries are dropped, and emailAddress stays null when absent.
        /// </summary>
        public static void GetDeleteEmailByGroupIdsAndEmailAddressData(XmlElement bodyElement, out List<int> groupIdList, out string emailAddress)
        {
            groupIdList = new List<int>();
            emailAddress = null;
            foreach (XmlElement childElement in bodyElement)
            {
                if (childElement.Name == TagLibrary.GroupIdListTag)
                {
                    foreach (XmlElement aliasElement in childElement)
                    {
                        int id;
                        if (int.TryParse(aliasElement.InnerText, out id))
                        {
                            groupIdList.Add(id);
                        }
                    }
                }
                if (childElement.Name == "EmailAddress")
                {
                    emailAddress = childElement.InnerText;
                }
            }
        }
        
        /// <summary>
        /// The address is identified by site id and plain text only; GetDeleteEmailFromSiteData
        /// reads it back.
        /// </summary>
        public static Message CreateDeleteEmailFromSiteMessage(string serverId, string messageId, int msSiteId, string emailAddress)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, DeleteEmailFromSiteTag);
            var document = messageDataElement.OwnerDocument;

            var msSiteIdElemet = document.CreateElement("MSSiteId");
            msSiteIdElemet.InnerText = msSiteId.ToString();
            messageDataElement.AppendChild(msSiteIdElemet);

            var emailAddressElemet = document.CreateElement("EmailAddress");
            emailAddressElemet.InnerText = emailAddress;
            messageDataElement.AppendChild(emailAddressElemet);

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateDeleteEmailFromSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// msSiteId stays 0 and emailAddress stays "" when their elements are missing or, for the
        /// id, not numeric.
        /// </summary>
        public static void GetDeleteEmailFromSiteData(XmlElement element, out int msSiteId, out string emailAddress)
        {
            msSiteId = 0;
            emailAddress = "";
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == "MSSiteId")
                {
                    int.TryParse(childElement.InnerText, out msSiteId);
                }
                if (childElement.Name == "EmailAddress")
                {
                    emailAddress = childElement.InnerText;
                }
            }
        }

        public static Message CreateGetEmailsFromSiteMessage(string serverId, string messageId, int msSiteId)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, GetEmailsFromSiteTag);
            var document = messageDataElement.OwnerDocument;

            var msSiteIdElemet = document.CreateElement("MSSiteId");
            msSiteIdElemet.InnerText = msSiteId.ToString();
            messageDataElement.AppendChild(msSiteIdElemet);

            return new Message(serverId, messageId, document.InnerXml);
        }

        /// <summary>
        /// The reply uses the same GetEmailsFromSiteTag as the request. The Ok result is written
        /// before the emails, and complete chooses full or partial serialization for every email.
        /// This is the same shape as CreateGetEmailsAnswer, except that the flag is exposed.
        /// </summary>
        public static Message CreateGetEmailsFromSiteAnswer(string serverId, string messageId, IList<Email> emailList, bool complete)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, GetEmailsFromSiteTag);
            var document = messageDataElement.OwnerDocument;

            StandardAnswerMessage.AddErrorInfo(messageDataElement, AnswerResult.Ok, null);

            if (emailList != null)
            {
                // Emails whose serialization is null are skipped, so the answer can hold fewer
                // elements than emailList.
                foreach (var emailElemet in emailList.Select(item => item.SerializeObject(document, complete)).Where(emailElemet => emailElemet != null))
                {
                    messageDataElement.AppendChild(emailElemet);
                }
            }
            return new Message(serverId, messageId, document.InnerXml);
        }

        public static void GetGetEmailsFromSiteData(XmlElement element, out int msSiteId)
        {
            msSiteId = 0;
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == "MSSiteId")
                {
                    int.TryParse(childElement.InnerText, out msSiteId);
                }
            }
        }

        /// <summary>
        /// Group ids are written as sibling GroupId elements directly under the body, with no
        /// wrapper. StartIndex and Count are written only when they have a value, and
        /// GetGetEmailListByGroupIdListData turns an absent element back into null.
        /// </summary>
        public static Message CreateGetEmailListByGroupIdListMessage(string serverId, string messageId, List<int> groupIdList, int? startIndex, int? count)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, GetEmailListByGroupIdListTag);
            var document = messageDataElement.OwnerDocument;
            
            if (groupIdList != null)
            {
                foreach (int id in groupIdList)
                {
                    var idElemet = document.CreateElement("GroupId");
                    idElemet.InnerText = id.ToString();
                    messageDataElement.AppendChild(idElemet);
                }
            }

            if (startIndex.HasValue)
            {
                var startIndexElemet = document.CreateElement(TagLibrary.StartIndexTag);
                // ToString on a nullable that has a value gives the plain integer text, so 20
                // becomes "20".
                startIndexElemet.InnerText = startIndex.ToString();
                messageDataElement.AppendChild(startIndexElemet);
            }

            if (count.HasValue)
            {
                var countElemet = document.CreateElement(TagLibrary.CountTag);
                countElemet.InnerText = count.ToString();
                messageDataElement.AppendChild(countElemet);
            }

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateGetEmailListByGroupIdListAnswer(string serverId, string messageId, IList<Email> emailList)
        {
            return CreateGetEmailsAnswer(serverId, messageId, GetEmailListByGroupIdListTag, emailList);
        }

        /// <summary>
        /// Each child is checked against all three names. Non-numeric group ids are skipped, and
        /// startIndex and count stay null unless present and numeric. Example: children GroupId
        /// "3", GroupId "x" and Count "10" give [3], null and 10.
        /// </summary>
        public static void GetGetEmailListByGroupIdListData(XmlElement element, out List<int> groupIdList, out int? startIndex, out int? count)
        {
            groupIdList = new List<int>();
            startIndex = null;
            count = null;
            foreach (XmlElement childElement in element)
            {
                int id;
                if (childElement.Name == "GroupId" && int.TryParse(childElement.InnerText, out id))
                {
                    groupIdList.Add(id);
                }
                int startIndexValue;
                if (childElement.Name == TagLibrary.StartIndexTag && int.TryParse(childElement.InnerText, out startIndexValue))
                {
                    startIndex = startIndexValue;
                }
                int countValue;
                if (childElement.Name == TagLibrary.CountTag && int.TryParse(childElement.InnerText, out countValue))
                {
                    count = countValue;
                }
            }
        }
        
        /// <summary>
        /// Unlike the group-id request, the email ids are wrapped in an EmailList element, which is
        /// written even when the list is null or empty.
        /// </summary>
        public static Message CreateGetEmailListMessage(string serverId, string messageId, List<int> emailIdList)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, GetEmailListTag);
            var document = messageDataElement.OwnerDocument;

            var listElement = document.CreateElement("EmailList");
            messageDataElement.AppendChild(listElement);

            if (emailIdList != null)
            {
                foreach (var emailId in emailIdList)
                {
                    var emailElemet = document.CreateElement("Id");
                    emailElemet.InnerText = emailId.ToString();
                    listElement.AppendChild(emailElemet);
                }
            }

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateGetEmailListAnswer(string serverId, string messageId, IList<Email> emailList)
        {
            return CreateGetEmailsAnswer(serverId, messageId, GetEmailListTag, emailList);
        }

        /// <summary>
        /// Reads Id entries only inside EmailList children; several EmailList wrappers are merged,
        /// and non-numeric ids are skipped.
        /// </summary>
        public static void GetGetEmailListData(XmlElement element, out List<int> emailIdList)
        {
            emailIdList = new List<int>();
            foreach (XmlElement childElement in element.Cast<XmlElement>().Where(child => child.Name == "EmailList"))
            {
                foreach (var idElement in childElement.Cast<XmlElement>().Where(child => child.Name == "Id"))
                {
                    int id;
                    if (int.TryParse(idElement.InnerText, out id))
                    {
                        emailIdList.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Each id is written as an "E-mail" element whose text is just the number, with no
        /// serialized email inside.
        /// </summary>
        public static Message CreateDeleteEmailsMessage(string serverId, string messageId, List<int> emailIdList)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, DeleteEmailsTag);
            var document = messageDataElement.OwnerDocument;

            if (emailIdList != null)
            {
                foreach (var emailId in emailIdList)
                {
                    var emailElemet = document.CreateElement("E-mail");
                    emailElemet.InnerText = emailId.ToString();
                    messageDataElement.AppendChild(emailElemet);
                }
            }

            return new Message(serverId, messageId, document.InnerXml);
        }

        public static Message CreateDeleteEmailsAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Every "E-mail" child adds exactly one entry. Text that is not an integer is added as 0,
        /// because TryParse writes 0 on failure and its result is not checked.
        /// </summary>
        public static void GetDeleteEmailsData(XmlElement element, out List<int> emailIdList)
        {
            emailIdList = new List<int>();
            foreach (XmlElement childElement in element)
            {
                if (childElement.Name == "E-mail")
                {
                    int emailId;
                    int.TryParse(childElement.InnerText, out emailId);
                    emailIdList.Add(emailId);
                }
            }
        }

        /// <summary>
        /// Delegates to the private overload with UpdateEmailTag, which appends the email in
        /// complete form.
        /// </summary>
        public static Message CreateUpdateEmailMessage(string serverId, string messageId, Email email)
        {
            return CreateUpdateEmailMessage(serverId, messageId, UpdateEmailTag, email);
        }

        /// <summary>
        /// A null email gives an Ok answer with no email element, rather than passing a null entry
        /// to the serializer.
        /// </summary>
        public static Message CreateUpdateEmailAnswer(string serverId, string messageId, Email email)
        {
            var emails = new List<Email>();
            if (email != null)
            {
                emails.Add(email);
            }
            return CreateGetEmailsAnswer(serverId, messageId, UpdateEmailTag, emails);
        }

        /// <summary>
        /// Deserializes every child whatever its name, and the last one wins; with no children,
        /// email stays null.
        /// </summary>
        public static void GetUpdateEmailData(XmlElement element, out Email email)
        {
            email = null;
            foreach (XmlElement childElement in element)
            {
                email = Email.DeSerializeObject(childElement);
            }
        }

        /// <summary>
        /// Reuses the get-emails answer shape under GetEmailTag.
        /// </summary>
        public static Message CreateGetEmailAnswer(string serverId, string messageId, List<Email> emailList)
        {
            return CreateGetEmailsAnswer(serverId, messageId, GetEmailTag, emailList);
        }

        /// <summary>
        /// Reuses the same answer shape under CreateEmailTag.
        /// </summary>
        public static Message CreateCreateEmailAnswer(string serverId, string messageId, List<Email> emailList)
        {
            return CreateGetEmailsAnswer(serverId, messageId, CreateEmailTag, emailList);
        }

        #region Help methodes

        /// <summary>
        /// Shared builder for update messages, with the message name passed in. The email is
        /// serialized in complete form and appended only when the result is not null.
        /// </summary>
        private static Message CreateUpdateEmailMessage(string serverId, string messageId, string messageName, Email email)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, messageName);
            var document = messageDataElement.OwnerDocument;
            var emailElemet = email.SerializeObject(document, true);
            if (emailElemet != null)
            {
                messageDataElement.AppendChild(emailElemet);
            }
            return new Message(serverId, messageId, document.InnerXml);
        }

        /// <summary>
        /// Common answer builder: it writes an Ok result through StandardAnswerMessage.AddErrorInfo
        /// first, then one element per email serialized with complete (true by default), skipping
        /// null results. A null list gives an answer that holds only the result info. Callers pass
        /// their own tag, so each answer carries the tag of its operation.
        /// </summary>
        private static Message CreateGetEmailsAnswer(string serverId, string messageId, string messageName, IEnumerable<Email> emailList, bool complete = true)
        {
            var messageDataElement = Message.CreateMessageElement(serverId, messageId, messageName);
            var document = messageDataElement.OwnerDocument;
            StandardAnswerMessage.AddErrorInfo(messageDataElement, AnswerResult.Ok, null);

            if (emailList != null)
            {
                foreach (var emailElemet in emailList.Select(email => email.SerializeObject(document, complete)).Where(element => element != null))
                {
                    messageDataElement.AppendChild(emailElemet);
                }
            }

            return new Message(serverId, messageId, document.InnerXml);
        }
        #endregion
    }
}
