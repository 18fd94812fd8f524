/*
 * Builds and parses the XML bodies of messages that add, update, move and remove social media
 * accounts. Each builder writes through an XmlWriter from Message.CreateXmlWriter into a
 * StringWriter in a fixed order: a request or answer header, the payload,
 * Message.CloseMessageHeader, then Close. The resulting text becomes the body of a new Message.
 * Each parser reads its XmlReader forward, remembers the name of the latest start element and
 * interprets text under it, passing SocialMediaAccount elements to SocialMediaAccount.Deserialize.
 * Parsers log and skip a failing node rather than stop. The shared tag constants keep builder and
 * parser element names in step.
 */
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.SocialMedia;
using Cylerio.CommonLibrary.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    using Message = Cylerio.ASE.DataModel.Communication.Message;

    /// <summary>
    /// Holds only constants and static methods, so no instance state is shared between calls.
    /// </summary>
    [ComVisible(false)]
    public class SocialMediaAccountMessageLibrary
    {
        #region AddSocialMediaAccountListToGroups

        #region Message

        public const string AddSocialMediaAccountToGroupTag = "AddSocialMediaAccountToGroup";

        public const string UpdateSocialMediaAccountToSiteTag = "UpdateSocialMediaAccountToSite";

        public const string AddSocialMediaAccountListToGroupsTag = "AddSocialMediaAccountListToGroups";

        public const string RemoveSocialMediaAccountFromGroupsTag = "RemoveSocialMediaAccountFromGroups";

        public const string RemoveSocialMediaAccountListFromGroupTag = "RemoveSocialMediaAccountListFromGroup";

        public const string RemoveSocialMediaAccountFromSitesTag = "RemoveSocialMediaAccountFromSites";

        public const string DeleteSocialMediaAccountsTag = "DeleteSocialMediaAccounts";

        public const string DeleteSocialMediaAccountTag = "DeleteSocialMediaAccount";

        /// <summary>
        /// The wire value spells GIS in capitals while the constant's name does not, so compare
        /// against the constant rather than a retyped string.
        /// </summary>
        public const string UpdateSocialMediaAccountGisInformationTag = "UpdateSocialMediaAccountGISInformation";

        public const string UpdateSocialMediaAccountTag = "UpdateSocialMediaAccount";

        public const string GetSocialMediaAccountListByGroupIdListTag = "GetSocialMediaAccountListByGroupIdList";

        /// <summary>
        /// Element name for the optional application name that
        /// CreateAddSocialMediaAccountToGroupMessage writes and GetAddSocialMediaAccountToGroupData
        /// matches.
        /// </summary>
        public const string SocialMediaAccountAppUniqueNameTag = "SocialMediaAccountAppUniqueName";

        /// <summary>
        /// Written once per account id in a remove-list message; it must stay const because the
        /// parser uses it as a switch case label.
        /// </summary>
        public const string SocialMediaAccountIdTag = "SocialMediaAccountId";

        /// <summary>
        /// Writes the group ids inside a GroupIdListTag wrapper and then the accounts inside
        /// SocialMediaAccountList; null accounts are left out. For example, groupIdList [3, 7]
        /// yields two GroupId elements with text 3 and 7. Both lists are enumerated directly, so
        /// neither may be null.
        /// </summary>
        public static Message CreateAddSocialMediaAccountListToGroupsMessage(string serverId, string messageId, List<SocialMediaAccount> socialMediaAccountList, List<int> groupIdList)
        {
            StringWriter stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);
            // When no writer can be created, nothing is written and the returned Message carries
            // an empty body.
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, AddSocialMediaAccountListToGroupsTag, ref xmlWriter);

                xmlWriter.WriteStartElement(DataModel.TagLibrary.GroupIdListTag);

                foreach (int groupId in groupIdList)
                {
                    // The literal GroupId must match the name the parsers compare against.
                    xmlWriter.WriteElementString("GroupId", groupId.ToString());
                }

                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("SocialMediaAccountList");

                foreach (SocialMediaAccount socialMediaAccount in socialMediaAccountList)
                {
                    if (socialMediaAccount != null)
                    {
                        // The parser finds accounts only by an element named SocialMediaAccount,
                        // so a round trip depends on this serialization producing that name.
                        socialMediaAccount.SerializeObject(xmlWriter);
                    }
                }

                xmlWriter.WriteEndElement();

                // The header must be closed before the writer is closed; closing flushes the XML
                // into stringWriter, which is read only afterwards.
                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Both lists are created before any reading, so callers get non-null, possibly empty lists
        /// even when parsing fails. Group ids are taken from text under any GroupId element
        /// regardless of the wrapper around it.
        /// </summary>
        public static void GetAddSocialMediaAccountListToGroupsData(XmlReader xmlReader, out List<int> groupIdList, out List<SocialMediaAccount> socialMediaAccountList)
        {
            socialMediaAccountList = new List<SocialMediaAccount>();
            groupIdList = new List<int>();

            try
            {
                string elementName = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:

                                // Kept until the next start element, so the text cases below know
                                // which element they belong to.
                                elementName = xmlReader.Name;

                                if (elementName == "SocialMediaAccount")
                                {
                                    // Deserialize gets only this element's subtree; a null result
                                    // is dropped instead of added.
                                    SocialMediaAccount _socialMediaAccount = SocialMediaAccount.Deserialize(xmlReader.ReadSubtree());
                                    if (_socialMediaAccount != null)
                                    {
                                        socialMediaAccountList.Add(_socialMediaAccount);
                                    }
                                }

                                break;
                            case XmlNodeType.CDATA:
                            case XmlNodeType.Text:

                                if (elementName == "GroupId")
                                {
                                    // Non-integer text makes XmlConvert.ToInt32 throw; the inner
                                    // catch logs it, this id is skipped and reading goes on. For
                                    // example, GroupId text abc leaves groupIdList unchanged.
                                    int groupId = XmlConvert.ToInt32(xmlReader.Value);
                                    groupIdList.Add(groupId);
                                }

                                break;
                        }
                    }
                    catch (Exception innerEx)
                    {
                        // Catching per node lets one bad value fail without losing the rest of the
                        // message.
                        Logger.LogException(innerEx);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the reader itself throws; the lists keep whatever had been
                // collected up to that point.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Answers the list request with an answer header and the accounts inside
        /// SocialMediaAccountList, skipping null entries. The list is enumerated directly, so it
        /// must not be null.
        /// </summary>
        public static Message CreateAddSocialMediaAccountListToGroupsAnswer(string serverId, string messageId, List<SocialMediaAccount> socialMediaAccounts)
        {
            StringWriter stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                // The answer header is opened here but closed by Message.CloseMessageHeader, just
                // like a request header.
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, AddSocialMediaAccountListToGroupsTag, ref xmlWriter);

                xmlWriter.WriteStartElement("SocialMediaAccountList");

                foreach (SocialMediaAccount socialMediaAccount in socialMediaAccounts)
                {
                    if (socialMediaAccount != null)
                    {
                        socialMediaAccount.SerializeObject(xmlWriter);
                    }
                }

                xmlWriter.WriteEndElement();

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }   

        #endregion

        #endregion

        #region AddSocialMediaAccountToGroup

        #region Message

        /// <summary>
        /// Sends one account, an optional application name and the target group ids. The ids go
        /// inside a GroupListTag wrapper, not GroupIdListTag; the parser reads GroupId elements at
        /// any depth, so either wrapper parses. groupIdList must not be null.
        /// </summary>
        public static Message CreateAddSocialMediaAccountToGroupMessage(string serverId, string messageId, SocialMediaAccount socialMediaAccount, string socialMediaAccountUniqueAppName, List<int> groupIdList)
        {
            var stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);
            
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, AddSocialMediaAccountToGroupTag, ref xmlWriter);

                if (socialMediaAccount != null)
                {
                    socialMediaAccount.SerializeObject(xmlWriter);
                }

                // The element is left out for null or empty names, so the parser then reports
                // null.
                if (!string.IsNullOrEmpty(socialMediaAccountUniqueAppName))
                {
                    xmlWriter.WriteElementString(SocialMediaAccountAppUniqueNameTag, socialMediaAccountUniqueAppName);
                }

                xmlWriter.WriteStartElement(DataModel.TagLibrary.GroupListTag);

                foreach (int groupId in groupIdList)
                {
                    xmlWriter.WriteElementString("GroupId", groupId.ToString());
                }

                xmlWriter.WriteEndElement();


                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// All outputs start as null or an empty list, so absent elements simply leave them at
        /// those values.
        /// </summary>
        public static void GetAddSocialMediaAccountToGroupData(XmlReader xmlReader, out SocialMediaAccount socialMediaAccount, out string socialMediaAccountUniqueAppName, out List<int> groupIdList)
        {
            socialMediaAccount = null;
            socialMediaAccountUniqueAppName = null;
            groupIdList = new List<int>();

            try
            {
                string elementName = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:

                                elementName = xmlReader.Name;

                                if (elementName == "SocialMediaAccount")
                                {
                                    // If several account elements arrive, each overwrites the
                                    // previous one and only the last is returned.
                                    socialMediaAccount = SocialMediaAccount.Deserialize(xmlReader.ReadSubtree());
                                }

                                break;
                            case XmlNodeType.CDATA:
                            case XmlNodeType.Text:

                                if (elementName == SocialMediaAccountAppUniqueNameTag)
                                {
                                    // Compared against the same constant the builder writes, so
                                    // renaming the tag changes both sides together.
                                    socialMediaAccountUniqueAppName = xmlReader.Value;
                                }
                                else if (elementName == "GroupId")
                                {
                                    int groupId = XmlConvert.ToInt32(xmlReader.Value);
                                    groupIdList.Add(groupId);
                                }
                                break;
                        }
                    }
                    catch (Exception innerEx)
                    {
                        Logger.LogException(innerEx);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Echoes the account back under an answer header; a null account gives an answer with only
        /// the header.
        /// </summary>
        public static Message CreateAddSocialMediaAccountToGroupAnswer(string serverId, string messageId, SocialMediaAccount socialMediaAccount)
        {
            var stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, AddSocialMediaAccountToGroupTag, ref xmlWriter);

                if (socialMediaAccount != null)
                {
                    socialMediaAccount.SerializeObject(xmlWriter);
                }

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }
        #endregion

        #endregion

        #region UpdateSocialMediaAccountToSite

        #region Message

        /// <summary>
        /// Writes the account followed by one Site element per entry in msSiteIdList.Sites, each
        /// holding MSSiteId from the entry's key and ProgramType from its value. For example, an
        /// entry with key 12 gives MSSiteId text 12 inside its Site. msSiteIdList must not be null.
        /// </summary>
        public static Message CreateUpdateSocialMediaAccountToSiteMessage(string serverId, string messageId, SocialMediaAccount socialMediaAccount, SiteList msSiteIdList)
        {
            StringWriter stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, UpdateSocialMediaAccountToSiteTag, ref xmlWriter);


                if (socialMediaAccount != null)
                {
                    socialMediaAccount.SerializeObject(xmlWriter);
                }

                xmlWriter.WriteStartElement("SiteList");

                foreach (var msSiteThatIsPlaced in msSiteIdList.Sites)
                {
                    xmlWriter.WriteStartElement("Site");
                    xmlWriter.WriteElementString("MSSiteId", msSiteThatIsPlaced.Key.ToString());
                    xmlWriter.WriteElementString("ProgramType", msSiteThatIsPlaced.Value.ToString());
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }
            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// msSiteId and programType act as a buffer for the current Site, starting at 0 and
        /// ProgramType.All. The pair is added only when a Site end tag is reached.
        /// </summary>
        public static void GetUpdateSocialMediaAccountToSiteData(XmlReader xmlReader, out SocialMediaAccount socialMediaAccount, out SiteList msSiteIdList)
        {
            socialMediaAccount = null;
            msSiteIdList = new SiteList();
            int msSiteId = 0;
            // The buffer is never reset between sites, so a Site missing a child element reuses
            // the value from the previous Site. A first Site without those elements gets 0 and
            // All.
            ProgramType programType = ProgramType.All;

            try
            {
                string elementName = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:

                                elementName = xmlReader.Name;

                                if (elementName == "SocialMediaAccount")
                                {
                                    socialMediaAccount = SocialMediaAccount.Deserialize(xmlReader.ReadSubtree());
                                }

                                break;
                            case XmlNodeType.CDATA:
                            case XmlNodeType.Text:
                                if (elementName == "MSSiteId")
                                {
                                    msSiteId = XmlConvert.ToInt32(xmlReader.Value);
                                }
                                else if (elementName == "ProgramType")
                                {
                                    // The text is turned back into the enum through
                                    // ProgramTypeConvertor.ToEnum, the counterpart of the ToString
                                    // used when writing.
                                    programType = ProgramTypeConvertor.ToEnum(xmlReader.Value);
                                }
                                break;
                            // The end tag is what commits a site; a site whose value failed to
                            // parse is still added with the buffered values.
                            case XmlNodeType.EndElement:
                                if (xmlReader.Name == "Site")
                                {
                                    msSiteIdList.Sites.Add(new KeyValuePair<int, ProgramType>(msSiteId, programType));
                                }
                                break;
                        }
                    }
                    catch (Exception innerEx)
                    {
                        Logger.LogException(innerEx);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static Message CreateUpdateSocialMediaAccountToSiteAnswer(string serverId, string messageId, SocialMediaAccount socialMediaAccount)
        {
            var stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, UpdateSocialMediaAccountToSiteTag, ref xmlWriter);

                if (socialMediaAccount != null)
                {
                    socialMediaAccount.SerializeObject(xmlWriter);
                }

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }
        #endregion

        #endregion

        #region RemoveSocialMediaAccountListFromGroup

        #region Message
        /// <summary>
        /// Places a single GroupId directly under the header, then the account ids inside
        /// SocialMediaAccountList. socialMediaAccountIdList must not be null.
        /// </summary>
        public static Message CreateRemoveSocialMediaAccountListFromGroupMessage(string serverId, string messageId, List<int> socialMediaAccountIdList, int groupId)
        {
            StringWriter stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, RemoveSocialMediaAccountListFromGroupTag, ref xmlWriter);
                
                xmlWriter.WriteElementString("GroupId", groupId.ToString());

                xmlWriter.WriteStartElement("SocialMediaAccountList");

                foreach (int socialMediaAccountId in socialMediaAccountIdList)
                {
                    xmlWriter.WriteElementString(SocialMediaAccountIdTag, socialMediaAccountId.ToString());
                }

                xmlWriter.WriteEndElement();

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// groupId stays 0 when no GroupId element is present; if several appear, the last one
        /// wins.
        /// </summary>
        public static void GetRemoveSocialMediaAccountListFromGroupData(XmlReader xmlReader, out List<int> socialMediaAccountIdList, out int groupId)
        {
            groupId = 0;
            socialMediaAccountIdList = new List<int>();

            try
            {
                string elementName = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:

                                elementName = xmlReader.Name;

                                break;
                            case XmlNodeType.CDATA:
                            case XmlNodeType.Text:
                                // Because both ids are plain integers, the element name alone
                                // decides whether a value is an account id or the group id.
                                switch (elementName)
                                {
                                    case SocialMediaAccountIdTag:
                                        int socialMediaAccountId = XmlConvert.ToInt32(xmlReader.Value);
                                        socialMediaAccountIdList.Add(socialMediaAccountId);
                                        break;
                                    case "GroupId":
                                        groupId = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
                                }
                                break;
                        }
                    }
                    catch (Exception innerEx)
                    {
                        Logger.LogException(innerEx);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #endregion

        #region UpdateSocialMediaAccount

        #region Message
        /// <summary>
        /// Request and answer share one body format; they differ only in the header type chosen by
        /// isAnswer.
        /// </summary>
        public static Message CreateUpdateSocialMediaAccountMessage(string serverId, string messageId, List<SocialMediaAccount> socialMediaAccounts)
        {
            return CreateUpdateSocialMediaAccountMessage_Answer(serverId, messageId, socialMediaAccounts);
        }

        public static Message CreateUpdateSocialMediaAccountAnswer(string serverId, string messageId, List<SocialMediaAccount> socialMediaAccounts)
        {
            return CreateUpdateSocialMediaAccountMessage_Answer(serverId, messageId, socialMediaAccounts, true);
        }

        /// <summary>
        /// A null list produces a message with only the header; otherwise every account is
        /// serialized in list order.
        /// </summary>
        public static Message CreateUpdateSocialMediaAccountMessage_Answer(string serverId, string messageId, 
                                                                             List<SocialMediaAccount> socialMediaAccounts,
                                                                             bool isAnswer = false)
        {
            StringWriter stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                if (isAnswer)
                {
                    StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, UpdateSocialMediaAccountTag, ref xmlWriter);
                }
                else
                {
                    Message.CreateMessageHeader(serverId, messageId, UpdateSocialMediaAccountTag, ref xmlWriter);
                }

                if (socialMediaAccounts != null)
                {
                    foreach (SocialMediaAccount s in socialMediaAccounts)
                    {
                        s.SerializeObject(xmlWriter);
                    }
                }                

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());                        
        }

        /// <summary>
        /// Collects every SocialMediaAccount element in the reader, whatever header or wrapper
        /// surrounds it, and drops null results from Deserialize.
        /// </summary>
        public static void GetUpdateSocialMediaAccountData(XmlReader xmlReader, out List<SocialMediaAccount> socialMediaAccountList)
        {
            socialMediaAccountList = new List<SocialMediaAccount>();
            try
            {
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xmlReader.Name == "SocialMediaAccount")
                                {
                                    var socialMediaAccount = SocialMediaAccount.Deserialize(xmlReader.ReadSubtree());
                                    if (socialMediaAccount != null)
                                    {
                                        socialMediaAccountList.Add(socialMediaAccount);
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion
        #endregion

        #region GetSocialMediaAccountListByGroupIdList

        #region Message
        /// <summary>
        /// Writes the group ids directly under the header with no wrapper, then the paging values.
        /// StartIndex and Count are each written only when they have a value. For example,
        /// startIndex 20 with a null count writes a single StartIndexTag element with text 20 and
        /// no CountTag element.
        /// </summary>
        public static Message CreateGetSocialMediaAccountListByGroupIdListMessage(string serverId, string messageId, IList<int> groupIdList, int? startIndex, int? count)
        {
            var stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, GetSocialMediaAccountListByGroupIdListTag, ref xmlWriter);

                // Unlike the other builders, a null group list is accepted and just produces no
                // GroupId elements.
                if (groupIdList != null)
                {
                    foreach (int groupId in groupIdList)
                    {
                        xmlWriter.WriteElementString("GroupId", groupId.ToString());
                    }
                }

                if (startIndex != null)
                {
                    xmlWriter.WriteElementString(DataModel.TagLibrary.StartIndexTag, startIndex.ToString());
                }

                if (count != null)
                {
                    xmlWriter.WriteElementString(DataModel.TagLibrary.CountTag, count.ToString());
                }

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }
            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Passes answerResult and errorList to the answer header overload so the caller can report
        /// failure along with any accounts.
        /// </summary>
        public static Message CreateGetSocialMediaAccountListByGroupIdListAnswer(string serverId, string messageId, 
                                                                                   AnswerResult answerResult, List<string> errorList, 
                                                                                   IList<SocialMediaAccount> socialMediaAccountList)
        {
            StringWriter stringWriter = new StringWriter();
            var xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetSocialMediaAccountListByGroupIdListTag, answerResult, errorList, ref xmlWriter);
                // A null list gives an answer with only the header and its result details.
                if (socialMediaAccountList != null)
                {
                    foreach (SocialMediaAccount socialMediaAccount in socialMediaAccountList)
                    {
                        socialMediaAccount.SerializeObject(xmlWriter);
                    }
                }                
                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }
            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// startIndex and count stay null when absent, which keeps an unspecified value distinct
        /// from 0. Only Text nodes are read here, not CDATA as in the other parsers, so CDATA
        /// values are ignored.
        /// </summary>
        public static void GetGetSocialMediaAccountListByGroupIdListData(XmlReader reader, 
                                                                           out List<int> groupIdList, 
                                                                           out int? startIndex, out int? count)
        {

            groupIdList = new List<int>();
            string elementName = null;

            startIndex = null;
            count = null;

            // There is no outer catch here, so an exception thrown by Read itself reaches the
            // caller.
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        elementName = reader.Name;
                    }
                    else if (reader.NodeType == XmlNodeType.Text)
                    {
                        if (elementName == "GroupId")
                        {
                            int groupId = XmlConvert.ToInt32(reader.Value);
                            groupIdList.Add(groupId);
                        }

                        // These checks are independent ifs, but at most one can match, since
                        // elementName holds one value at a time.
                        if (elementName == DataModel.TagLibrary.StartIndexTag)
                        {
                            startIndex = XmlConvert.ToInt32(reader.Value);
                        }
                        if (elementName == DataModel.TagLibrary.CountTag)
                        {
                            count = XmlConvert.ToInt32(reader.Value);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }
        #endregion               
        #endregion
    }
}
