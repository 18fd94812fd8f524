/*
 * Builds and reads the XML messages for group operations: listing, creating, updating and deleting
 * groups, change notifications, and linking groups to sites. Each request builder gets a named
 * element from Message.CreateMessageElement, appends child elements to that element's owner
 * document, and wraps the whole document's InnerXml in a new Message. Answers are either
 * Message.CreateStandardAnswer or a named element carrying an Ok result followed by serialized
 * groups. The matching Get*Data readers walk only the direct children of a received element, skip
 * names they don't know and return the values through out parameters. Requests and their answers
 * share the tag constants, and several public methods delegate to shared private builders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    using Message = Cylerio.ASE.DataModel.Communication.Message;

    /// <summary>
    /// Keeps this class out of COM exposure.
    /// </summary>
    [ComVisible(false)]
    public static class GroupMessageLibrary
    {
        /// <summary>
        /// Names of the message elements. A request and its data-carrying answer use the same tag;
        /// for example, GetGroupsTag names both the CreateGetGroupsMessage request and the
        /// CreateGetGroupsAnswer reply.
        /// </summary>
        public const string GetGroupsTag = "GetGroups";
        public const string GetGroupsByMsDomainIdsTag = "GetGroupsByMsDomainIds";
        public const string GetGroupsByMsSiteIdsTag = "GetGroupsByMsSiteIds";
        public const string GroupListChangedTag = "GroupListChanged";
        public const string CreateGroupTag = "CreateGroup";
        /// <summary>
        /// Its value differs from the constant's name. It is used both for the create-and-add
        /// request and for the answer that carries groups from CreateCreateGroupAnswer.
        /// </summary>
        public const string CreateAndAddGroupTag = "CreateGroupAndAddToSiteByMsSiteId";
        public const string UpdateGroupTag = "UpdateGroup";
        public const string DeleteGroupTag = "DeleteGroup";
        public const string GetAvailableGroupsTag = "GetAvailableGroups";
        public const string GetAvailableGroupsByMsSiteIdTag = "GetAvailableGroupsByMsSiteId";
        public const string AddGroupsToSiteTag = "AddGroupsToSite";
        public const string AddGroupsToSiteByMsSiteIdsTag = "AddGroupsToSiteByMsSiteIds";
        public const string RemoveGroupsFromSiteTag = "RemoveGroupsFromSite";
        public const string RemoveGroupsFromSiteByMsSiteIdsTag = "RemoveGroupsFromSiteByMsSiteIds";

        /// <summary>
        /// Writes one GroupId element per id. A null list writes none, and ProgramType is written
        /// as All.
        /// </summary>
        public static Message CreateGetGroupsMessage(string serverId, string messageId, IList<int> groupIdList = null)
        {
            return CreateGetGroupsMessage(serverId, messageId, GetGroupsTag, "GroupId", groupIdList);
        }
        /// <summary>
        /// Same shape as the group-id request, but each id goes into an MsDomainId element and the
        /// caller supplies the program type.
        /// </summary>
        public static Message CreateGetGroupsByMsDomainIdsMessage(string serverId, string messageId, IList<int> msDomainIdList, ProgramType programType)
        {
            return CreateGetGroupsMessage(serverId, messageId, GetGroupsByMsDomainIdsTag, "MsDomainId", msDomainIdList, programType);
        }
        public static Message CreateGetGroupsByMsSiteIdsMessage(string serverId, string messageId, IList<int> msSiteIdList, ProgramType programType)
        {
            // The element name is spelled "MSSiteId" here, matching the case that GetGetGroupsData
            // and the site readers look for.
            return CreateGetGroupsMessage(serverId, messageId, GetGroupsByMsSiteIdsTag, "MSSiteId", msSiteIdList, programType);
        }

        public static Message CreateGetGroupsAnswer(string serverId, string messageId, List<Group> groupList)
        {
            return CreateGetGroupsAnswer(serverId, messageId, groupList, GetGroupsTag);
        }
        public static Message CreateGetGroupsByMsDomainIdsAnswer(string serverId, string messageId, List<Group> groupList)
        {
            return CreateGetGroupsAnswer(serverId, messageId, groupList, GetGroupsByMsDomainIdsTag);
        }
        public static Message CreateGetGroupsByMsSiteIdsAnswer(string serverId, string messageId, List<Group> groupList)
        {
            return CreateGetGroupsAnswer(serverId, messageId, groupList, GetGroupsByMsSiteIdsTag);
        }
        /// <summary>
        /// Reads all three request variants. MSSiteId, MsDomainId and GroupId values all land in
        /// the same idList, so the caller must know from the message tag which kind of id it
        /// received.
        /// </summary>
        public static void GetGetGroupsData(XmlElement element, out List<int> idList, out ProgramType programType)
        {
            // Defaults apply when the elements are missing: ProgramType.All and an empty list.
            programType = ProgramType.All;
            idList = new List<int>();
            foreach (XmlElement xmlElement in element)
            {
                switch (xmlElement.Name)
                {
                    case "MSSiteId":
                    case "MsDomainId":
                    case "GroupId":
                        int value;
                        // Text that is not a valid int, such as "abc" or an empty element, is
                        // skipped silently instead of throwing.
                        if (int.TryParse(xmlElement.InnerText, out value))
                        {
                            idList.Add(value);
                        }
                        break;
                    case "ProgramType":
                        // If several ProgramType elements appear, the last one wins.
                        programType = ProgramTypeConvertor.ToEnum(xmlElement.InnerText);
                        break;
                }
            }
        }


        /// <summary>
        /// Wraps the groups in one section element named after the change type. For example,
        /// ItemAdded with two groups gives an Added element holding two serialized groups.
        /// </summary>
        public static Message CreateGroupListChangedMessage(string serverId, string messageId, List<Group> groupList, ListChangedType type, bool complete)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, GroupListChangedTag);

            var ownerDocument = messageElement.OwnerDocument;

            // Only four ListChangedType values are mapped. Any other value leaves changedElement
            // null, so the message is sent with no section and no groups.
            XmlElement changedElement = null;
            if (type == ListChangedType.ItemAdded)
                changedElement = ownerDocument.CreateElement("Added");
            if (type == ListChangedType.ItemChanged)
                changedElement = ownerDocument.CreateElement("Changed");
            if (type == ListChangedType.ItemDeleted)
                changedElement = ownerDocument.CreateElement("Removed");
            if (type == ListChangedType.Reset)
                changedElement = ownerDocument.CreateElement("Reset");

            if (changedElement != null)
            {
                messageElement.AppendChild(changedElement);

                if (groupList != null)
                {
                    foreach (var group in groupList)
                    {
                        // Null entries in the list and groups that serialize to null are skipped
                        // instead of appended.
                        if (group == null) continue;

                        var groupElement = group.SerializeObject(ownerDocument);
                        if (groupElement != null)
                            changedElement.AppendChild(groupElement);
                    }
                }

            }            
            // InnerXml serializes the entire owner document, so the section appended above goes
            // into the message text.
            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }
        public static Message CreateGroupListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
        /// <summary>
        /// Reverses CreateGroupListChangedMessage. Each direct child is treated as a section, and
        /// every element inside it is passed to Group.DeSerializeObject, whatever the section's
        /// name.
        /// </summary>
        public static void GetGroupListChangedData(XmlElement element, out List<Group> groupList, out ListChangedType type)
        {
            groupList = new List<Group>();
            // Reset is the result when no recognized section name is found.
            type = ListChangedType.Reset;
            foreach (XmlElement xmlElement in element)
            {
                // Results are added as Group.DeSerializeObject returns them, with no null check.
                // This differs from the create and update readers.
                groupList.AddRange(xmlElement.Cast<XmlElement>().Select(Group.DeSerializeObject));
                
                // With several sections, the type comes from the last recognized name, while the
                // groups from all sections end up in one list.
                if (xmlElement.Name == "Added") type = ListChangedType.ItemAdded;
                if (xmlElement.Name == "Removed") type = ListChangedType.ItemDeleted;
                if (xmlElement.Name == "Changed") type = ListChangedType.ItemChanged;
                if (xmlElement.Name == "Reset") type = ListChangedType.Reset;
            }
        }

        /// <summary>
        /// A plain create request: it uses CreateGroupTag and never writes an MSSiteId element.
        /// </summary>
        public static Message CreateCreateGroupMessage(string serverId, string messageId, Group group)
        {
            return CreateCreateGroupMessage(serverId, messageId, CreateGroupTag, group, null);
        }
        /// <summary>
        /// Always uses CreateAndAddGroupTag, even when msSiteId is null. In that case the request
        /// carries only the group.
        /// </summary>
        public static Message CreateCreateGroupMessage(string serverId, string messageId, Group group, int? msSiteId)
        {
            return CreateCreateGroupMessage(serverId, messageId, CreateAndAddGroupTag, group, msSiteId);
        }
        public static Message CreateCreateGroupAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);           
        }
        /// <summary>
        /// Answer for the create-and-add request. It carries the resulting groups under
        /// CreateAndAddGroupTag after an Ok result.
        /// </summary>
        public static Message CreateCreateGroupAnswer(string serverId, string messageId, List<Group> groupList)
        {
            return CreateGetGroupsAnswer(serverId, messageId, groupList, CreateAndAddGroupTag);
        }
        /// <summary>
        /// Handles both create variants: msSiteId stays null when no parseable MSSiteId element
        /// exists. Every Group element is collected, not just the first.
        /// </summary>
        public static void GetCreateGroupData(XmlElement element, out List<Group> groupList, out int? msSiteId)
        {
            msSiteId = null;
            groupList = new List<Group>();
            foreach (XmlElement xmlElement in element)
            {
                switch (xmlElement.Name)
                {
                    case "Group":
                        var group = Group.DeSerializeObject(xmlElement);
                        // A group that deserializes to null is dropped, so the list can be shorter
                        // than the number of Group elements.
                        if (group != null)
                            groupList.Add(group);
                        
                        break;
                    case "MSSiteId":
                        int value;
                        if (int.TryParse(xmlElement.InnerText, out value))
                            msSiteId = value;
                        break;
                }
            }
        }

        /// <summary>
        /// GroupId elements go directly under the message element. This differs from the add and
        /// remove site messages, which nest their ids in a list element.
        /// </summary>
        public static Message CreateDeleteGroupMessage(string serverId, string messageId, IList<int> groupIdList)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, DeleteGroupTag);

            var ownerDocument = messageElement.OwnerDocument;

            // A null list gives a DeleteGroup message with no ids.
            if (groupIdList != null)
            {
                foreach (var id in groupIdList)
                {
                    var idElement = ownerDocument.CreateElement("GroupId");
                    idElement.InnerText = id.ToString();
                    messageElement.AppendChild(idElement);
                }
            }         
            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }

        public static Message CreateDeleteGroupAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Unparseable GroupId text is skipped, and other element names are ignored.
        /// </summary>
        public static void GetDeleteGroupData(XmlElement element, out List<int> groupIdList)
        {
            groupIdList = new List<int>();
            foreach (XmlElement xmlElement in element)
            {
                switch (xmlElement.Name)
                {
                    case "GroupId":
                        int groupId;
                        if (int.TryParse(xmlElement.InnerText, out groupId))
                            groupIdList.Add(groupId);
                        break;
                }
            }
        }

        /// <summary>
        /// The answer uses the same UpdateGroupTag and carries the updated groups.
        /// </summary>
        public static Message CreateUpdateGroupMessage(string serverId, string messageId, Group group)
        {
	        return CreateUpdateGroupMessage(serverId, messageId, UpdateGroupTag, group);
        }

        public static Message CreateUpdateGroupAnswer(string serverId, string messageId, List<Group> groupList)
        {
	        return CreateGetGroupsAnswer(serverId, messageId, groupList, UpdateGroupTag);
        }

        /// <summary>
        /// Only children named exactly "Group" (case-sensitive) are deserialized. Null results are
        /// dropped.
        /// </summary>
        public static void GetUpdateGroupData(XmlElement element, out List<Group> groupList)
        {
	        groupList = new List<Group>();
	        foreach (var xmlElement in element.Cast<XmlElement>().Where(e => e.Name.Equals("Group")))
	        {
		        var group = Group.DeSerializeObject(xmlElement);
		        if (group != null)
			        groupList.Add(group);
	        }
        }

        public static Message CreateGetAvailableGroupsMessage(string serverId, string messageId, int siteId, ProgramType programType)
        {
            // Reuses the list request builder with a one-element list, so the request holds
            // exactly one SiteId and one ProgramType.
            return CreateGetGroupsMessage(serverId, messageId, GetAvailableGroupsTag, "SiteId", new List<int> { siteId }, programType);
        }
        public static Message CreateGetAvailableGroupsByMsSiteIdMessage(string serverId, string messageId, int msSiteId, ProgramType programType)
        {
            // Writes the id as MSSiteId, which GetGetAvailableGroupsData reads into the same
            // siteId output as SiteId.
            return CreateGetGroupsMessage(serverId, messageId, GetAvailableGroupsByMsSiteIdTag, "MSSiteId", new List<int> { msSiteId }, programType);
        }

        public static Message CreateGetAvailableGroupsAnswer(string serverId, string messageId, List<Group> groupList)
        {
            return CreateGetGroupsAnswer(serverId, messageId, groupList, GetAvailableGroupsTag);
        }
        public static Message CreateGetAvailableGroupsByMsSiteIdAnswer(string serverId, string messageId, List<Group> groupList)
        {
            return CreateGetGroupsAnswer(serverId, messageId, groupList, GetAvailableGroupsByMsSiteIdTag);
        }
        /// <summary>
        /// siteId is 0 when no parseable SiteId or MSSiteId exists. Either element name fills the
        /// same output, so the tag tells the caller which kind of id it is.
        /// </summary>
        public static void GetGetAvailableGroupsData(XmlElement element, out int siteId, out ProgramType programType)
        {
            siteId = 0;
            programType = ProgramType.All;
            foreach (XmlElement xmlElement in element)
            {
                switch (xmlElement.Name)
                {
                    case "MSSiteId":
                    case "SiteId":
                        int value;
                        if (int.TryParse(xmlElement.InnerText, out value))
                        {
                            // With repeated id elements, the last parseable value wins.
                            siteId = value;
                        }
                        break;
                    case "ProgramType":
                        programType = ProgramTypeConvertor.ToEnum(xmlElement.InnerText);
                        break;
                }
            }
        }

        public static Message CreateAddGroupsToSiteMessage(string serverId, string messageId, int siteId, List<int> groupIds)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, AddGroupsToSiteTag);

            var ownerDocument = messageElement.OwnerDocument;
            // false makes the helper write the id as SiteId. The ByMsSiteIds variant passes true
            // to get MSSiteId instead.
            CreateSiteGroupsData(messageElement, siteId, groupIds, false);
            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }
        public static Message CreateAddGroupsToSiteByMsSiteIdsMessage(string serverId, string messageId, int msSiteId, List<int> groupIds)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, AddGroupsToSiteByMsSiteIdsTag);

            var ownerDocument = messageElement.OwnerDocument;
            CreateSiteGroupsData(messageElement, msSiteId, groupIds, true);
            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }

        public static Message CreateAddGroupsToSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
        /// <summary>
        /// Same layout as the remove request. Both go through GetSiteGroupsData, so either site id
        /// element name is accepted.
        /// </summary>
        public static void GetAddGroupsToSiteData(XmlElement element, out int siteId, out List<int> groupIds)
        {
            GetSiteGroupsData(element, out siteId, out groupIds);
        }

        public static Message CreateRemoveGroupsFromSiteMessage(string serverId, string messageId, int siteId, List<int> groupIds)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, RemoveGroupsFromSiteTag);

            var ownerDocument = messageElement.OwnerDocument;
            // The remove request has the same body as the add request; only the tag distinguishes
            // them.
            CreateSiteGroupsData(messageElement, siteId, groupIds, false);
            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }
        public static Message CreateRemoveGroupsFromSiteByMsSiteIdsMessage(string serverId, string messageId, int msSiteId, List<int> groupIds)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, RemoveGroupsFromSiteByMsSiteIdsTag);

            var ownerDocument = messageElement.OwnerDocument;
            CreateSiteGroupsData(messageElement, msSiteId, groupIds, true);
            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }

        public static Message CreateRemoveGroupsFromSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }
        /// <summary>
        /// Unlike the TryParse readers above, GetSiteGroupsData uses XmlConvert.ToInt32, which
        /// throws on text that is not a valid integer.
        /// </summary>
        public static void GetRemoveGroupsFromSiteData(XmlElement element, out int siteId, out List<int> groupIds)
        {
            GetSiteGroupsData(element, out siteId, out groupIds);
        }


        /// <summary>
        /// The shared body of both create requests: the serialized group first, then MSSiteId only
        /// when a value is given. A group that serializes to null is left out, but the message is
        /// still built.
        /// </summary>
        private static Message CreateCreateGroupMessage(string serverId, string messageId, string messageName, Group group, int? msSiteId)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, messageName);

            var ownerDocument = messageElement.OwnerDocument;
            var groupElement = group.SerializeObject(ownerDocument);
            if (groupElement != null)
                messageElement.AppendChild(groupElement);

            if (msSiteId != null)
            {
                var siteIdElement = ownerDocument.CreateElement("MSSiteId");
                siteIdElement.InnerText = msSiteId.Value.ToString();
                messageElement.AppendChild(siteIdElement);
            }

            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }

        /// <summary>
        /// idName sets the element name for every id, so one builder serves group, domain, site and
        /// MS site lookups. Order is all ids first, then exactly one ProgramType.
        /// </summary>
        private static Message CreateGetGroupsMessage(string serverId, string messageId, string messageName, string idName, IEnumerable<int> groupIdList,
            ProgramType programType = ProgramType.All)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, messageName);

            var ownerDocument = messageElement.OwnerDocument;

            if (groupIdList != null)
            {
                foreach (var id in groupIdList)
                {
                    var idElement = ownerDocument.CreateElement(idName);
                    idElement.InnerText = id.ToString();
                    messageElement.AppendChild(idElement);
                }
            }
            {
                var programTypeElement = ownerDocument.CreateElement("ProgramType");
                // The default parameter makes this "All" for plain GetGroups requests.
                // GetGetGroupsData also falls back to All when the element is missing.
                programTypeElement.InnerText = ProgramTypeConvertor.ToString(programType);
                messageElement.AppendChild(programTypeElement);
            }

            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }
        /// <summary>
        /// The shared body of every answer that carries groups. The message tag is passed in, so
        /// one layout serves get, get-available, create-and-add and update answers.
        /// </summary>
        private static Message CreateGetGroupsAnswer(string serverId, string messageId, IEnumerable<Group> groupList, string messageName)
        {
            var messageElement = Message.CreateMessageElement(serverId, messageId, messageName);

            var ownerDocument = messageElement.OwnerDocument;
            // The Ok result info is added before the groups, so it precedes them in the element.
            StandardAnswerMessage.AddErrorInfo(messageElement, AnswerResult.Ok, null);

            if (groupList != null)
            {
                // Every group is serialized and appended in list order. Unlike the request
                // builders, this loop has no null filter.
                foreach (var group in groupList)
                {
                    var groupElement = group.SerializeObject(ownerDocument);
                    messageElement.AppendChild(groupElement);
                }
            }
            return new Message(serverId, messageId, ownerDocument.InnerXml);
        }


        /// <summary>
        /// Like the create builder without the site id. A group that serializes to null yields a
        /// message with no group element.
        /// </summary>
        private static Message CreateUpdateGroupMessage(string serverId, string messageId, string messageName, Group group)
        {
	        var messageElement = Message.CreateMessageElement(serverId, messageId, messageName);

	        var ownerDocument = messageElement.OwnerDocument;
	        var groupElement = group.SerializeObject(ownerDocument);
	        if (groupElement != null)
		        messageElement.AppendChild(groupElement);

	        return new Message(serverId, messageId, ownerDocument.InnerXml);
        }


        /// <summary>
        /// Layout: the site id element first, then, when groupIds is not null, one list element
        /// named by TagLibrary.GroupIdListTag that holds a GroupId element per id. The list is
        /// appended to the command before it is filled; both orders give the same XML.
        /// </summary>
        private static void CreateSiteGroupsData(XmlNode commandElement, int siteId, IEnumerable<int> groupIds, bool isMsSiteId)
        {
            var messageDocument = commandElement.OwnerDocument;
            var siteIdName = isMsSiteId ? "MSSiteId" : "SiteId";
            var siteIdElement = messageDocument.CreateElement(siteIdName);
            siteIdElement.InnerText = siteId.ToString();
            commandElement.AppendChild(siteIdElement);

            // A null groupIds writes no list element at all. An empty list writes an empty list
            // element, and the reader treats both as no groups.
            if (groupIds == null)
                return;

            var groupIdListElement = messageDocument.CreateElement(TagLibrary.GroupIdListTag);
            commandElement.AppendChild(groupIdListElement);

            foreach (var groupId in groupIds)
            {
                var groupIdElement = messageDocument.CreateElement("GroupId");
                groupIdElement.InnerText = groupId.ToString();
                groupIdListElement.AppendChild(groupIdElement);
            }
        }
        /// <summary>
        /// siteId keeps its previous value, 0 at first, when an id is negative. For example, SiteId
        /// "-1" leaves siteId at 0, and SiteId "5" followed by SiteId "-2" leaves it at 5.
        /// </summary>
        private static void GetSiteGroupsData(XmlElement element, out int siteId, out List<int> groupIds)
        {
            siteId = 0;
            groupIds = new List<int>();
            foreach (XmlElement xmlElement in element)
            {
                if (xmlElement.Name == "SiteId" || xmlElement.Name == "MSSiteId")
                {
                    int id = XmlConvert.ToInt32(xmlElement.InnerText);
                    if (id >= 0) siteId = id;
                }
                if (xmlElement.Name == TagLibrary.GroupIdListTag)
                {
                    // Every child of the list element is parsed whatever its name, and negative
                    // ids are dropped. For example, children "3", "-1" and "7" give [3, 7].
                    groupIds.AddRange(xmlElement.Cast<XmlElement>().Select(groupIdElement =>
                            XmlConvert.ToInt32(groupIdElement.InnerText)).Where(id => id >= 0));
                }
            }
        }

    }
}
