/*
 * Builds and parses the XML messages for smartphone operations: for each operation a
 * Create...Message method writes a request, a Get...Data method reads its values back from an
 * XmlReader, and most operations also have a Create...Answer. Every writer follows the same order:
 * a StringWriter, an XmlWriter from Message.CreateXmlWriter, a header naming the operation, the
 * body elements, Message.CloseMessageHeader, Close, and finally a Message wrapping the text. Every
 * reader walks the nodes, remembers the name of the last start element and interprets the text
 * that follows by that name, so wrapper elements and nesting do not matter. A reader logs a value
 * that fails and goes on, so its outputs may be partly filled. Answers that return smartphones all
 * pass through one private helper that drops null entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Communication;
using System.Xml;
using System.Runtime.InteropServices;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary.Logging;
using Cylerio.ASE.DataModel.Alerts;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    using Message = Cylerio.ASE.DataModel.Communication.Message;

    /// <summary>
    /// Stateless static helpers with no fields, so concurrent calls share nothing;
    /// ComVisible(false) keeps this type hidden from COM.
    /// </summary>
    [ComVisible(false)]
    public class SmartphoneMessageLibrary
    {
        /// <summary>
        /// These strings are passed as the message name to the header helpers, and
        /// SmartphoneAppUniqueNameTag is also used as a body element name; writers and readers both
        /// compare against them, so changing a value changes the format on both ends.
        /// </summary>
        public const string AddSmartphoneToGroupTag = "AddSmartphoneToGroup";
        public const string UpdateSmartphoneToSiteTag = "UpdateSmartphoneToSite";
        public const string AddSmartphoneListToGroupsTag = "AddSmartphoneListToGroups";
        public const string RemoveSmartphoneListFromGroupTag = "RemoveSmartphoneListFromGroup";
        public const string DeleteSmartphoneTag = "DeleteSmartphone";
        public const string UpdateSmartphoneGisInformationTag = "UpdateSmartphoneGISInformation";
        public const string UpdateSmartphoneTag = "UpdateSmartphone";
        public const string GetSmartphoneListByGroupIdListTag = "GetSmartphoneListByGroupIdList";
        public const string SmartphoneAppUniqueNameTag = "SmartphoneAppUniqueName";
        public const string CreateSmartphoneTag = "CreateSmartphone";
        public const string GetSmartphoneTag = "GetSmartphone";
        public const string AddSiteSmartphoneListTag = "AddSiteSmartphoneList";
        public const string AddGroupSmartphoneListTag = "AddGroupSmartphoneList";

        /// <summary>
        /// Wrapper element around the GIS objects in the UpdateSmartphoneGisInformation request;
        /// GetUpdateSmartphoneGisInformationData never checks it and only reacts to the
        /// GisInformation elements inside.
        /// </summary>
        private const string LocationsTag = "Locations";

        /// <summary>
        /// Answer holding a single smartphone, built by the shared list helper; a null smartphone
        /// gives an answer with only the header, because the helper skips null entries.
        /// </summary>
        public static Message CreateCreateSmartphoneAnswer(
            string serverId,
            string messageId,
            Smartphone smartphone
            )
        {
            return CreateReturnSmartphoneListAnswer(
                serverId,
                messageId,
                new List<Smartphone>(){smartphone},
                CreateSmartphoneTag);
        }

        #region AddSmartphoneListToGroups
        
        /// <summary>
        /// The body holds the group ids inside a GroupIdList wrapper and then the smartphones
        /// inside a SmartphoneList wrapper; null smartphone entries are left out, and both list
        /// arguments must be non-null because they are enumerated.
        /// </summary>
        public static Message CreateAddSmartphoneListToGroupsMessage(
            string serverId,
            string messageId,
            List<Smartphone> smartphoneList,
            List<int> groupIdList
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            // When Message.CreateXmlWriter returns null nothing is written, and the Message below
            // wraps whatever the untouched StringWriter holds.
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, AddSmartphoneListToGroupsTag, ref xmlWriter);

                xmlWriter.WriteStartElement(TagLibrary.GroupIdListTag);
                foreach (int groupId in groupIdList)
                {
                    xmlWriter.WriteElementString(TagLibrary.GroupIdTag, groupId.ToString());
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("SmartphoneList");
                foreach (Smartphone smartphone in smartphoneList)
                {
                    if (smartphone != null)
                    {
                        smartphone.SerializeObject(xmlWriter);
                    }
                }
                xmlWriter.WriteEndElement();


                Message.CloseMessageHeader(ref xmlWriter);

                // Close flushes the writer's buffered output into stringWriter, so ToString below
                // must run after it or the body could come out cut short.
                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Fills the smartphone list by handing each Smartphone element to Smartphone.Deserialize,
        /// and the group id list from the text of any GroupId element under any wrapper. Both
        /// outputs are created before parsing starts, so they are never null, but they can be empty
        /// or only partly filled.
        /// </summary>
        public static void GetAddSmartphoneListToGroupsData(
            XmlReader xmlReader,
            out List<int> groupIdList,
            out List<Smartphone> smartphoneList)
        {
            smartphoneList = new List<Smartphone>();
            groupIdList = new List<int>();


            try
            {
                // Holds the name of the most recent start element; it is not cleared at end tags,
                // so a text node is matched to the last element opened before it.
                string currentNode = null;

                while (xmlReader.Read())
                {
                    // Per-node catch: text such as "abc" in a GroupId makes XmlConvert.ToInt32
                    // throw; the exception is logged, that value is dropped, and reading goes on
                    // with the next node.
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentNode = xmlReader.Name;

                                switch (currentNode)
                                {
                                    case TagLibrary.SmartphoneTag:
                                        // ReadSubtree limits Deserialize to this one element and
                                        // its children; a null result is not added to the list.
                                        Smartphone smartphone = Smartphone.Deserialize(xmlReader.ReadSubtree());
                                        if (smartphone != null)
                                        {
                                            smartphoneList.Add(smartphone);
                                        }
                                        break;
                                }

                                break;

                             case XmlNodeType.Text:
                            case XmlNodeType.CDATA:

                                switch (currentNode)
                                {
                                    case TagLibrary.GroupIdTag:
                                        // XmlConvert parses without regard to culture, so "12"
                                        // gives 12; text out of Int32 range, such as "3000000000",
                                        // throws OverflowException and is skipped by the inner
                                        // catch.
                                        int groupId = XmlConvert.ToInt32(xmlReader.Value);
                                        groupIdList.Add(groupId);
                                        break;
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
                // Outer catch: an exception from Read itself, for example on malformed XML, ends
                // the loop, and the outputs keep what was collected up to that point.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Passes the list to the helper unchanged; it must be non-null because the helper
        /// enumerates it.
        /// </summary>
        public static Message CreateAddSmartphoneListToGroupsAnswer(
            string serverId,
            string messageId,
            List<Smartphone> smartphones
            )
        {
            return CreateReturnSmartphoneListAnswer(
                serverId,
                messageId,
                smartphones,
                AddSmartphoneListToGroupsTag);
        }

        #endregion

        #region AddSmartphoneToGroup

        /// <summary>
        /// The body is the smartphone (if not null), then the app unique name (only if non-empty),
        /// then a GroupList wrapper holding one GroupId per entry; groupIdList must be non-null.
        /// </summary>
        public static Message CreateAddSmartphoneToGroupMessage(
            string serverId,
            string messageId,
            Smartphone smartphone,
            string smartphoneUniqueAppName,
            List<int> groupIdList
            )
        {
            
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, AddSmartphoneToGroupTag, ref xmlWriter);

                if (smartphone != null)
                {
                    smartphone.SerializeObject(xmlWriter);
                }

                // A null name and an empty name both write nothing, and in both cases the reader
                // leaves its output as null.
                if (!string.IsNullOrEmpty(smartphoneUniqueAppName))
                {
                    xmlWriter.WriteElementString(SmartphoneAppUniqueNameTag, smartphoneUniqueAppName);
                }

                // The wrapper here differs from the GroupIdList wrapper used by
                // AddSmartphoneListToGroups; the readers ignore wrappers and collect GroupId text
                // under either.
                xmlWriter.WriteStartElement(TagLibrary.GroupListTag);
                foreach (int groupId in groupIdList)
                {
                    xmlWriter.WriteElementString(TagLibrary.GroupIdTag, groupId.ToString());
                }
                xmlWriter.WriteEndElement();


                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Reads a single smartphone, the app unique name and the group ids. The smartphone stays
        /// null when no Smartphone element is present or Deserialize returns null.
        /// </summary>
        public static void GetAddSmartphoneToGroupData(
            XmlReader xmlReader,
            out Smartphone smartphone,
            out string smartphoneUniqueAppName,
            out List<int> groupIdList)
        {
            smartphone = null;
            smartphoneUniqueAppName = null; 
            groupIdList = new List<int>();

            try
            {
                string currentNode = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentNode = xmlReader.Name;

                                switch (currentNode)
                                {
                                    case TagLibrary.SmartphoneTag:
                                        // Each Smartphone element overwrites the previous one, so
                                        // only the last one is kept.
                                        smartphone = Smartphone.Deserialize(xmlReader.ReadSubtree());
                                        break;
                                }

                                break;

                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:

                                switch (currentNode)
                                {
                                    case SmartphoneAppUniqueNameTag:
                                        // An empty element produces no text node, so the name
                                        // stays null when the element is present but blank.
                                        smartphoneUniqueAppName = xmlReader.Value;
                                        break;

                                    case TagLibrary.GroupIdTag:
                                        int groupId = XmlConvert.ToInt32(xmlReader.Value);
                                        groupIdList.Add(groupId);
                                        break;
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

        public static Message CreateAddSmartphoneToGroupAnswer(
            string serverId,
            string messageId,
            Smartphone smartphone
            )
        {
            return CreateReturnSmartphoneListAnswer(
                serverId,
                messageId,
                new List<Smartphone>(){smartphone},
                AddSmartphoneToGroupTag);
        }
        
        #endregion

        #region UpdateSmartphoneToSite

        /// <summary>
        /// The body is the smartphone, the app unique name, then a SiteList with one Site element
        /// per entry of msSiteIdList.Sites, each holding the site id and the ProgramType member
        /// name; msSiteIdList must be non-null.
        /// </summary>
        public static Message CreateUpdateSmartphoneToSiteMessage(
            string serverId,
            string messageId,
            Smartphone smartphone,
            string smartphoneUniqueAppName,
            SiteList msSiteIdList
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, UpdateSmartphoneToSiteTag, ref xmlWriter);

                if (smartphone != null)
                {
                    smartphone.SerializeObject(xmlWriter);
                }

                // Unlike AddSmartphoneToGroup, this element is always written; a null name gives
                // an empty element, which the reader turns back into null.
                xmlWriter.WriteElementString(SmartphoneAppUniqueNameTag, smartphoneUniqueAppName);

                xmlWriter.WriteStartElement("SiteList");
                foreach (KeyValuePair<int, ProgramType> site in msSiteIdList.Sites)
                {
                    xmlWriter.WriteStartElement(TagLibrary.SiteTag);
                    xmlWriter.WriteElementString(TagLibrary.MSSiteIdTag, site.Key.ToString());
                    // Enum ToString writes the member name, and the reader converts it back with
                    // ProgramTypeConvertor.ToEnum.
                    xmlWriter.WriteElementString(TagLibrary.ProgramTypeTag, site.Value.ToString());
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Site id and program type are gathered from text nodes and added to the list as a pair
        /// only when the Site end tag is reached.
        /// </summary>
        public static void GetUpdateSmartphoneToSiteData(
            XmlReader xmlReader,
            out Smartphone smartphone,
            out string smartphoneUniqueAppName,
            out SiteList msSiteIdList)
        {
            smartphone = null;
            smartphoneUniqueAppName = null;
            msSiteIdList = new SiteList();

            // Pending values for the current Site. They are not reset after a pair is added, so a
            // Site without one of the two fields repeats the previous Site's value, or 0 and
            // ProgramType.All for the first Site.
            int msSiteId = 0;
            ProgramType programType = ProgramType.All;

            try
            {
                string currentNode = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentNode = xmlReader.Name;

                                switch (currentNode)
                                {
                                    case TagLibrary.SmartphoneTag:
                                        smartphone = Smartphone.Deserialize(xmlReader.ReadSubtree());
                                        break;
                                }

                                break;

                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:

                                switch (currentNode)
                                {
                                    case SmartphoneAppUniqueNameTag:
                                        smartphoneUniqueAppName = xmlReader.Value;
                                        break;

                                    case TagLibrary.MSSiteIdTag:
                                        msSiteId = XmlConvert.ToInt32(xmlReader.Value);
                                        break;

                                    case TagLibrary.ProgramTypeTag:
                                        programType = ProgramTypeConvertor.ToEnum(xmlReader.Value);
                                        break;
                                }
                                break;

                            // Adding happens only on an end tag: a self-closing Site element
                            // produces no EndElement and adds nothing. Example: a Site with
                            // MSSiteId 5 and a ProgramType text adds the pair (5, the converted
                            // type) when its closing tag is read.
                            case XmlNodeType.EndElement:
                                if (xmlReader.Name == TagLibrary.SiteTag)
                                {
                                    msSiteIdList.Sites.Add(new KeyValuePair<int,ProgramType>(msSiteId, programType));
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

        public static Message CreateUpdateSmartphoneToSiteAnswer(
            string serverId,
            string messageId,
            Smartphone smartphone
            )
        {
            return CreateReturnSmartphoneListAnswer(
                serverId,
                messageId,
                new List<Smartphone>(){smartphone},
                UpdateSmartphoneToSiteTag);
        }
        #endregion

        #region DeleteSmartphone

        /// <summary>
        /// The body is a single UniqueIdentifier element; a null identifier writes an empty
        /// element, which the reader returns as null.
        /// </summary>
        public static Message CreateDeleteSmartphoneMessage(
            string serverId,
            string messageId,
            string uniqueIdentifier
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, DeleteSmartphoneTag, ref xmlWriter);

                xmlWriter.WriteElementString(TagLibrary.UniqueIdentifierTag, uniqueIdentifier);

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Only UniqueIdentifier text is read, and a later occurrence overwrites an earlier one;
        /// the output is null when none is present.
        /// </summary>
        public static void GetDeleteSmartphoneData(
            XmlReader xmlReader,
            out string uniqueIdentifier)
        {
            uniqueIdentifier = null;

            try
            {
                string currentNode = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentNode = xmlReader.Name;

                                break;

                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:

                                switch (currentNode)
                                {
                                    case TagLibrary.UniqueIdentifierTag:
                                        uniqueIdentifier = xmlReader.Value;
                                        break;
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

        #region RemoveSmartphoneListFromGroup

        /// <summary>
        /// GroupId follows the header directly, then a SmartphoneList wrapper with one SmartphoneId
        /// per entry; smartphoneIdList must be non-null.
        /// </summary>
        public static Message CreateRemoveSmartphoneListFromGroupMessage(
            string serverId,
            string messageId,
            List<int> smartphoneIdList,
            int groupId
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, RemoveSmartphoneListFromGroupTag, ref xmlWriter);

                xmlWriter.WriteElementString(TagLibrary.GroupIdTag, groupId.ToString());

                xmlWriter.WriteStartElement("SmartphoneList");
                foreach (int smartphoneId in smartphoneIdList)
                {
                    xmlWriter.WriteElementString(TagLibrary.SmartphoneIdTag, smartphoneId.ToString());
                }
                xmlWriter.WriteEndElement();

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// groupId stays 0 when no GroupId text is found; each SmartphoneId is appended in document
        /// order, and a value that fails to parse is logged and left out.
        /// </summary>
        public static void GetRemoveSmartphoneListFromGroupData(
            XmlReader xmlReader,
            out List<int> smartphoneIdList,
            out int groupId)
        {
            groupId = 0;
            smartphoneIdList = new List<int>();

            try
            {
                string currentNode = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentNode = xmlReader.Name;

                                break;

                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:

                                switch (currentNode)
                                {
                                    case TagLibrary.SmartphoneIdTag:
                                        int smartphoneId = XmlConvert.ToInt32(xmlReader.Value);
                                        smartphoneIdList.Add(smartphoneId);
                                        break;

                                    case TagLibrary.GroupIdTag:
                                        groupId = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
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
        
        #region UpdateSmartphone

        /// <summary>
        /// Body is a single smartphone; a null smartphone gives a message that holds only the
        /// header.
        /// </summary>
        public static Message CreateUpdateSmartphoneMessage(
            string serverId,
            string messageId,
            Smartphone smartphone
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, UpdateSmartphoneTag, ref xmlWriter);

                if (smartphone != null)
                {
                    smartphone.SerializeObject(xmlWriter);
                }

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Collects every Smartphone element, not only the first, so a body with several
        /// smartphones also parses; it switches on reader.Name directly because no text values are
        /// needed.
        /// </summary>
        public static void GetUpdateSmartphoneData(
            XmlReader xmlReader,
            out List<Smartphone> smartphoneList)
        {
            smartphoneList = new List<Smartphone>();

            
            try
            {
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                

                                switch (xmlReader.Name)
                                {
                                    case TagLibrary.SmartphoneTag:
                                        Smartphone smartphone = Smartphone.Deserialize(xmlReader.ReadSubtree());
                                        if (smartphone != null)
                                        {
                                            smartphoneList.Add(smartphone); 
                                        }

                                        break;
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

        #region UpdateSmartphoneGisInformation

        /// <summary>
        /// The body is the UniqueIdentifier, then the Locations wrapper in which each
        /// GisInformationObject writes itself; locationList must be non-null.
        /// </summary>
        public static Message CreateUpdateSmartphoneGisInformationMessage(
            string serverId,
            string messageId,
            string uniqueIdentifier,
            LocationList locationList
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, UpdateSmartphoneGisInformationTag, ref xmlWriter);

                xmlWriter.WriteElementString(TagLibrary.UniqueIdentifierTag, uniqueIdentifier);

                xmlWriter.WriteStartElement(LocationsTag);
                foreach (GisInformationObject gisInformationObject in locationList.GisInformationObjects)
                {
                    gisInformationObject.SerializeObject(xmlWriter);

                }
                xmlWriter.WriteEndElement();
                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// This answer opens with Message.CreateMessageHeader rather than
        /// StandardAnswerMessage.CreateAnswerHeader, and writes the GIS objects straight after the
        /// header without a wrapper element.
        /// </summary>
        public static Message CreateUpdateSmartphoneGisInformationAnswer(
            string serverId,
            string messageId,
            List<GisInformationObject> gisInformationObjects
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, UpdateSmartphoneGisInformationTag, ref xmlWriter);
                
                foreach (GisInformationObject gisInformationObject in gisInformationObjects)
                {
                    gisInformationObject.SerializeObject(xmlWriter);

                }
                
                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Each GisInformation element is deserialized from its subtree and added to the location
        /// list; the UniqueIdentifier text gives the identifier, which is null when absent.
        /// </summary>
        public static void GetUpdateSmartphoneGisInformationData(
            XmlReader xmlReader,
            out string uniqueIdentifier,
            out LocationList locationList)
        {
            uniqueIdentifier = null;
            locationList = new LocationList();
            try
            {
                string currentNode = null;

                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentNode = xmlReader.Name;

                                if (currentNode == TagLibrary.GisInformationTag)
                                {
                                    GisInformationObject gisInformationObject = GisInformationObject.Deserialize(xmlReader.ReadSubtree());
                                    // Kind is set to OutputType.Smartphone no matter what the
                                    // serialized object held.
                                    gisInformationObject.Kind = OutputType.Smartphone;
                                    locationList.GisInformationObjects.Add(gisInformationObject);
                                }

                                break;

                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:

                                switch (currentNode)
                                {
                                    case TagLibrary.UniqueIdentifierTag:
                                        uniqueIdentifier = xmlReader.Value;
                                        break;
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
        
        #region GetSmartphoneListByGroupIdList

        /// <summary>
        /// GroupId elements follow the header directly, with no wrapper; a null list, startIndex or
        /// count is left out. Example: groups {3, 7}, startIndex 0 and count null write GroupId 3,
        /// GroupId 7 and StartIndex 0, with no Count element.
        /// </summary>
        public static Message CreateGetSmartphoneListByGroupIdListMessage(
            string serverId,
            string messageId,
            IList<int> groupIdList,
            int? startIndex,
            int? count)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, GetSmartphoneListByGroupIdListTag, ref xmlWriter);
                if (groupIdList != null)
                {
                    foreach (int groupId in groupIdList)
                    {
                        xmlWriter.WriteElementString(TagLibrary.GroupIdTag, groupId.ToString());
                    }
                }
                if (startIndex != null)
                {
                    xmlWriter.WriteElementString(TagLibrary.StartIndexTag, startIndex.ToString());
                }
                if (count != null)
                {
                    xmlWriter.WriteElementString(TagLibrary.CountTag, count.ToString());
                }
                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Uses the CreateAnswerHeader overload that also carries answerResult and errorList; the
        /// smartphones follow the header, and a null list writes none.
        /// </summary>
        public static Message CreateGetSmartphoneListByGroupIdListAnswer(
            string serverId,
            string messageId,
            AnswerResult answerResult,
            List<string> errorList,
            IList<Smartphone> smartphoneList
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetSmartphoneListByGroupIdListTag, answerResult,
                                                         errorList, ref xmlWriter);

                if (smartphoneList != null)
                {
                    foreach (Smartphone smartphone in smartphoneList)
                    {
                        smartphone.SerializeObject(xmlWriter);
                    }
                }

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }

        /// <summary>
        /// Reverses CreateGetSmartphoneListByGroupIdListMessage: a missing StartIndex or Count
        /// stays null, so the caller can tell "not given" apart from 0. Only Text nodes are read,
        /// not CDATA, and there is no outer try, so an exception thrown by Read reaches the caller.
        /// </summary>
        public static void GetGetSmartphoneListByGroupIdListData(XmlReader reader, out List<int> groupIdList,
                                                                out int? startIndex, out int? count)
        {
            groupIdList = new List<int>();
            string currentNode = null;

            startIndex = null;
            count = null;
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        currentNode = reader.Name;
                    }
                    else if (reader.NodeType == XmlNodeType.Text)
                    {
                        if (currentNode == TagLibrary.GroupIdTag)
                        {
                            int groupId = XmlConvert.ToInt32(reader.Value);
                            groupIdList.Add(groupId);
                        }
                        // These are separate ifs, but at most one matches because currentNode
                        // holds a single name.
                        if (currentNode == TagLibrary.StartIndexTag)
                        {
                            startIndex = XmlConvert.ToInt32(reader.Value);
                        }
                        if (currentNode == TagLibrary.CountTag)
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

        #region UpdateSmartphone

        /// <summary>
        /// Reply to UpdateSmartphone holding the one smartphone; a null smartphone gives a
        /// header-only answer.
        /// </summary>
        public static Message CreateUpdateSmartphoneAnswer(
            string serverId,
            string messageId,
            Smartphone smartphone
            )
        {
            return CreateReturnSmartphoneListAnswer(
                serverId,
                messageId,
                new List<Smartphone>(){smartphone},
                UpdateSmartphoneTag);
        }
        #endregion

        #region GetSmartphoneList
        
        /// <summary>
        /// Passes the list to the helper unchanged; it must be non-null.
        /// </summary>
        public static Message CreateGetSmartphoneAnswer(
            string serverId,
            string messageId,
            List<Smartphone> smartphoneList
            )
        {
            return CreateReturnSmartphoneListAnswer(
                serverId,
                messageId,
                smartphoneList,
                GetSmartphoneTag);
        }

        #endregion

        #region Private
        /// <summary>
        /// Shared by every answer that returns smartphones: it writes the answer header with
        /// messageName, serializes each non-null smartphone and closes with the same
        /// CloseMessageHeader that requests use. Example: the list {a, null, b} gives two
        /// Smartphone elements.
        /// </summary>
        private static Message CreateReturnSmartphoneListAnswer(
            string serverId,
            string messageId,
            IEnumerable<Smartphone> smartphones,
            string messageName
            )
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                // This overload takes no result or error list, unlike the one used by
                // CreateGetSmartphoneListByGroupIdListAnswer.
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, messageName, ref xmlWriter);
                foreach(Smartphone smartphone in smartphones)
                {
                    if (smartphone != null)
                    {
                        smartphone.SerializeObject(xmlWriter);
                    }
                }
                Message.CloseMessageHeader(ref xmlWriter);
                
                xmlWriter.Close();
            }

            return new Message(serverId,
                       messageId,
                       stringWriter.ToString());
        }
        #endregion
    }
}
