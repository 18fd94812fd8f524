using System;
using System.Collections.Generic;
using System.Xml;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary.Logging;
using System.IO;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    /// <summary>
    /// Message Library for the Settings of Domain Email
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DomainEmailSettingsMessageLibrary
    {

        /// <summary>
        /// Constant for Create tag in Emailsettings Library.
        /// </summary>
        public const string CreateDomainEmailSettingsTag = "CreateDomainEmailSettings";

        /// <summary>
        /// Constant for Delete List tag.
        /// </summary>
        public const string DeleteDomainEmailSettingsListTag = "DeleteDomainEmailSettingsList";

        /// <summary>
        /// Constant for Update tag in Emailsettings Library.
        /// </summary>
        public const string UpdateDomainEmailSettingsTag = "UpdateDomainEmailSettings";

        /// <summary>
        /// Constant for Getlist tag in Emailsettings Library.
        /// </summary>
        public const string GetDomainEmailSettingsListTag = "GetDomainEmailSettingsList";

        /// <summary>
        /// Tag that includes email settings Id.
        /// </summary>
        public const string DomainEmailSettingsIdTag = "DomainEmailSettingsId";

        /// <summary>
        /// Creates the create domain email settings message.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="domainEmailSettingsList">List of email settings</param>
        /// <returns></returns>
        public static Message CreateCreateDomainEmailSettingsMessage(string serverId, string messageId, List<DomainEmailSettings> domainEmailSettingsList)
        {
            // Create and update messages share one serializer and differ only by tag.
            return CreateUpdate_CreateDomainEmailSettingsMessage_Answer(serverId, messageId, CreateDomainEmailSettingsTag, domainEmailSettingsList);
        }

        /// <summary>
        /// Gets the create domain email settings data.
        /// </summary>
        /// <param name="xmlReader">The XML reader.</param>
        /// <param name="domainEmailSettingsList">The domain email settings list.</param>
        public static void GetCreateDomainEmailSettingsData(XmlReader xmlReader, out List<DomainEmailSettings> domainEmailSettingsList)
        {
            // Assigned before the try so the out list is never null. It stays empty when nothing
            // matches or parsing fails at once.
            domainEmailSettingsList = new List<DomainEmailSettings>();
            try
            {
                // Reads to the end of the reader, so matching elements are collected at any depth,
                // not only as direct children.
                while (xmlReader.Read())
                {
                    // A failure on one element is logged and the loop moves on, so one bad entry
                    // is dropped instead of the whole list. A failure inside Read itself reaches
                    // the outer catch and ends parsing, leaving only the entries read so far.
                    try
                    {
                        XmlNodeType nodeType = xmlReader.NodeType;
                        // Is this an element object?
                        if (nodeType == XmlNodeType.Element & xmlReader.Name == "DomainEmailSettings")
                        {
                            var domainEmailSettings = new DomainEmailSettings();
                            // ReadSubtree limits the deserializer to this element and its
                            // descendants, so it cannot consume the sibling DomainEmailSettings
                            // elements that follow.
                            domainEmailSettings.DeSerializeObject(xmlReader.ReadSubtree());
                            domainEmailSettingsList.Add(domainEmailSettings);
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

        /// <summary>
        /// Creates the delete domain email settings list message.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="idList">List of ids to delete</param>
        /// <returns></returns>
        public static Message CreateDeleteDomainEmailSettingsListMessage(string serverId, string messageId, List<int> idList)
        {
            // Delete and get requests share the id-list format and differ only by tag. The
            // matching Get…Data method must be given the same tag to read it back.
            return MessageLibraryHelperClass.CreateDelete_GetItemsMessage(serverId, messageId, idList, DeleteDomainEmailSettingsListTag);
        }

        /// <summary>
        /// Gets the delete domain email settingss data.
        /// </summary>
        /// <param name="xmlReader">The XML reader.</param>
        /// <param name="idList">The id list.</param>
        public static void GetDeleteDomainEmailSettingssData(XmlReader xmlReader, out List<int> idList)
        {
            // The tag must match the one used in CreateDeleteDomainEmailSettingsListMessage.
            MessageLibraryHelperClass.GetDelete_GetItemsData(xmlReader, DeleteDomainEmailSettingsListTag, out idList);
        }

        /// <summary>
        /// Creates the update domain email settings message.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="domainEmailSettingsList">The domain email settings list.</param>
        /// <returns></returns>
        public static Message CreateUpdateDomainEmailSettingsMessage(string serverId, string messageId, List<DomainEmailSettings> domainEmailSettingsList)
        {
            return CreateUpdate_CreateDomainEmailSettingsMessage_Answer(serverId, messageId, UpdateDomainEmailSettingsTag, domainEmailSettingsList);
        }

        /// <summary>
        /// Creates the update domain email settings answer.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="domainEmailSettingsList">The domain email settings list.</param>
        /// <returns></returns>
        public static Message CreateUpdateDomainEmailSettingsAnswer(string serverId, string messageId, List<DomainEmailSettings> domainEmailSettingsList)
        {
            // The answer uses the same update tag as the request. Only the header type differs.
            return CreateUpdate_CreateDomainEmailSettingsMessage_Answer(serverId, messageId, UpdateDomainEmailSettingsTag, domainEmailSettingsList, true);
        }

        /// <summary>
        /// Gets the update domain email settings data.
        /// </summary>
        /// <param name="xmlReader">The XML reader.</param>
        /// <param name="domainEmailSettingsList">The domain email settings list.</param>
        public static void GetUpdateDomainEmailSettingsData(XmlReader xmlReader, out List<DomainEmailSettings> domainEmailSettingsList)
        {
            // Same parsing rules as GetCreateDomainEmailSettingsData: the list is never null, and
            // bad entries are logged and skipped.
            domainEmailSettingsList = new List<DomainEmailSettings>();
            try
            {
                while (xmlReader.Read())
                {
                    try
                    {
                        XmlNodeType nodeType = xmlReader.NodeType;
                        // Is this an element object?
                        if (nodeType == XmlNodeType.Element & xmlReader.Name == "DomainEmailSettings")
                        {
                            DomainEmailSettings domainEmailSettings = new DomainEmailSettings();
                            domainEmailSettings.DeSerializeObject(xmlReader.ReadSubtree());
                            domainEmailSettingsList.Add(domainEmailSettings);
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

        /// <summary>
        /// Creates the get domain email settings list message.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="idList">The id list.</param>
        /// <returns></returns>
        public static Message CreateGetDomainEmailSettingsListMessage(string serverId, string messageId, List<int> idList)
        {
            return MessageLibraryHelperClass.CreateDelete_GetItemsMessage(serverId, messageId, idList, GetDomainEmailSettingsListTag);
        }

        /// <summary>
        /// Creates the get domain email settings list answer.
        /// </summary>
        /// <param name="serverId">The server id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="answerResult">The answer result.</param>
        /// <param name="errorList">The error list.</param>
        /// <param name="domainEmailSettingsList">The domain email settings list.</param>
        /// <returns></returns>
        public static Message CreateGetDomainEmailSettingsListAnswer(string serverId, string messageId, AnswerResult answerResult, List<string> errorList, IList<DomainEmailSettings> domainEmailSettingsList)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            // If no writer can be created, a Message is still returned, built from whatever the
            // string writer holds, which contains no XML.
            if (xmlWriter != null)
            {
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetDomainEmailSettingsListTag, answerResult, errorList, ref xmlWriter);
                foreach (DomainEmailSettings DomainEmailSettings in domainEmailSettingsList)
                {
                    DomainEmailSettings.SerializeObject(xmlWriter);
                }
                // Closing the header and the writer here flushes all output into stringWriter
                // before ToString below.
                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }
            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Gets the get domain email settings list data.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="idList">The id list.</param>
        public static void GetGetDomainEmailSettingsListData(XmlReader reader, out List<int> idList)
        {
            // The tag must match the one used in CreateGetDomainEmailSettingsListMessage.
            MessageLibraryHelperClass.GetDelete_GetItemsData(reader, GetDomainEmailSettingsListTag, out idList);
        }


        /// <summary>
        /// Shared builder for the create and update requests and the update answer. The tag names
        /// the operation, and isAnswer picks an answer header instead of a request header.
        /// </summary>
        private static Message CreateUpdate_CreateDomainEmailSettingsMessage_Answer(string serverId, string messageId, string tag, IEnumerable<DomainEmailSettings> domainEmailSettingsList, bool isAnswer = false)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);
            if (xmlWriter != null)
            {
                if (isAnswer)
                {
                    StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, tag, ref xmlWriter);
                }
                else
                {
                    Message.CreateMessageHeader(serverId, messageId, tag, ref xmlWriter);

                }

                // A null list is allowed and yields a message holding only the header.
                if (domainEmailSettingsList != null)
                {
                    foreach (DomainEmailSettings DomainEmailSettings in domainEmailSettingsList)
                    {
                        DomainEmailSettings.SerializeObject(xmlWriter);
                    }
                }
                // The header must be closed and the writer closed before the string writer is
                // read, or buffered closing elements would be missing from the message text.
                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }
            return new Message(serverId, messageId, stringWriter.ToString());
        }
    }
}
