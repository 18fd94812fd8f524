/*
 * Builds and reads the XML messages used to create, update, delete and list smartphone apps and to
 * announce changes to the app list. Each Create method streams into a StringWriter through the
 * XmlWriter from Message.CreateXmlWriter. It writes a header with its tag, then the payload, then
 * Message.CloseMessageHeader, and wraps the text in a Message with the same server and message
 * ids. Each Get method walks an XmlReader forward to its end. It collects SmartphoneApp elements,
 * deserialized from their subtrees, or the integer text of SmartPhoneAppId elements. Failures
 * while handling a single node are logged and that node is skipped, so one bad entry does not lose
 * the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    /// <summary>
    /// Although not declared static, the class holds only constants and static methods.
    /// </summary>
    [ComVisible(false)]
    public class SmartphoneAppMessageLibrary
    {
        /// <summary>
        /// Each tag is handed to the header writer of its message; the Get methods here never check
        /// the tag, so the caller must pick the matching reader.
        /// </summary>
        public const string SmartphoneAppListChangedTag = "SmartphoneAppListChanged";
        public const string CreateSmartphoneAppTag = "CreateSmartphoneApp";
        public const string DeleteSmartphoneAppsTag = "DeleteSmartphoneApps";
        public const string UpdateSmartphoneAppTag = "UpdateSmartphoneApp";
        public const string GetSmartphoneAppListTag = "GetSmartphoneAppList";

        #region SmartphoneAppListChanged

        /// <summary>
        /// Wraps the apps in one element named for the change kind: ItemAdded gives Added,
        /// ItemChanged gives Changed, ItemDeleted gives Removed and Reset gives Reset, the same
        /// names GetSmartphoneAppListChangedData maps back. A null list or null entries give an
        /// empty wrapper.
        /// </summary>
        public static Message CreateSmartphoneAppListChangedMessage(string serverId, string messageId, List<SmartphoneApp> smartphoneAppList, ListChangedType type)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            // If no writer could be created, nothing is written and the returned Message carries
            // no XML body.
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, SmartphoneAppListChangedTag, ref xmlWriter);

                // The type checks exclude each other, so for these four values exactly one wrapper
                // element is opened.
                if (type == ListChangedType.ItemAdded)
                {
                    xmlWriter.WriteStartElement("Added");
                }

                if (type == ListChangedType.ItemChanged)
                {
                    xmlWriter.WriteStartElement("Changed");
                }

                if (type == ListChangedType.ItemDeleted)
                {
                    xmlWriter.WriteStartElement("Removed");
                }

                if (type == ListChangedType.Reset)
                {
                    xmlWriter.WriteStartElement("Reset");
                }

                if (smartphoneAppList != null)
                {
                    foreach (SmartphoneApp smartphoneApp in smartphoneAppList)
                    {
                        if (smartphoneApp != null)
                        {
                            smartphoneApp.SerializeObject(xmlWriter);
                        }
                    }
                }

                // Closes the change-kind wrapper before the header, so the apps end up nested
                // inside the wrapper and the wrapper inside the message.
                xmlWriter.WriteEndElement();
                Message.CloseMessageHeader(ref xmlWriter);
                // Closing flushes the writer into stringWriter; ToString must come after this to
                // see the complete document.
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Adds every app element to the list, and sets type from the last Added, Removed, Changed
        /// or Reset element seen; type stays Reset if none appears. For example, a Removed wrapper
        /// holding two apps yields two apps and ItemDeleted.
        /// </summary>
        public static void GetSmartphoneAppListChangedData(XmlReader xmlReader, out List<SmartphoneApp> smartphoneAppList, out ListChangedType type)
        {
            smartphoneAppList = new List<SmartphoneApp>();
            type = ListChangedType.Reset;

            // Read() sits outside the try, so an XML error while advancing goes to the caller;
            // only errors while handling a node are caught and logged.
            while (xmlReader.Read())
            {
                try
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string name = xmlReader.Name;
                            if (name == DataModel.TagLibrary.SmartphoneAppTag)
                            {
                                // ReadSubtree limits Deserialize to this one app element; a null
                                // result is dropped rather than added.
                                SmartphoneApp smartphoneApp = SmartphoneApp.Deserialize(xmlReader.ReadSubtree());
                                if (smartphoneApp != null)
                                {
                                    smartphoneAppList.Add(smartphoneApp);
                                }
                            }
                            else if (name == "Added")
                            {
                                type = ListChangedType.ItemAdded;
                            }
                            else if (name == "Removed")
                            {
                                type = ListChangedType.ItemDeleted;
                            }
                            else if (name == "Changed")
                            {
                                type = ListChangedType.ItemChanged;
                            }
                            else if (name == "Reset")
                            {
                                type = ListChangedType.Reset;
                            }
                            // Only element nodes are examined; text, end tags and other node types
                            // are passed over.
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        #endregion

        #region CreateSmartphoneApp

        /// <summary>
        /// A null app gives a message with a header and no payload.
        /// </summary>
        public static Message CreateCreateSmartphoneAppMessage(string serverId, string messageId, SmartphoneApp smartphoneApp)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, CreateSmartphoneAppTag, ref xmlWriter);

                if (smartphoneApp != null)
                {
                    smartphoneApp.SerializeObject(xmlWriter);
                }

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Each app element found overwrites smartphoneApp, so only the last one counts. The value
        /// stays null if there is no app element, or becomes null if the last one fails to
        /// deserialize.
        /// </summary>
        public static void GetCreateSmartphoneAppData(XmlReader xmlReader, out SmartphoneApp smartphoneApp)
        {
            smartphoneApp = null;
            // The outer catch handles failures of Read() itself. Such a failure ends the scan but
            // keeps whatever app was already read.
            try
            {
                while (xmlReader.Read())
                {
                    // The inner catch logs a failure for one node and lets the scan go on to the
                    // next.
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xmlReader.Name == DataModel.TagLibrary.SmartphoneAppTag)
                                {
                                    smartphoneApp = SmartphoneApp.Deserialize(xmlReader.ReadSubtree());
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

        #region DeleteSmartphoneApp

        /// <summary>
        /// Writes one SmartPhoneAppId element per id, in list order and with duplicates kept. For
        /// example, ids 7 and 12 give two elements with texts 7 and 12; a null list gives no ids.
        /// </summary>
        public static Message CreateDeleteSmartphoneAppsMessage(string serverId, string messageId, List<int> smartphoneAppIdList)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, DeleteSmartphoneAppsTag, ref xmlWriter);

                if (smartphoneAppIdList != null)
                {
                    foreach (int smartphoneAppId in smartphoneAppIdList)
                    {
                        xmlWriter.WriteElementString("SmartPhoneAppId", smartphoneAppId.ToString());
                    }
                } 

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Remembers the name of the most recent start element and parses each text or CDATA node
        /// under SmartPhoneAppId as an integer. So the two elements 7 and 12 come back as [7, 12].
        /// </summary>
        public static void GetDeleteSmartphoneAppsData(XmlReader xmlReader, out List<int> smartphoneAppIdList)
        {
            smartphoneAppIdList = new List<int>();
            try
            {
                string element = null;
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // The name is only replaced at the next start element, not cleared
                                // at end tags; text nodes read later keep being judged by this
                                // name.
                                element = xmlReader.Name;
                                break;
                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                switch (element)
                                {
                                    case "SmartPhoneAppId":
                                        // XmlConvert.ToInt32 throws on non-numeric or out-of-range
                                        // text; the inner catch logs it, leaves that id out and
                                        // keeps reading the others.
                                        int id = XmlConvert.ToInt32(xmlReader.Value);
                                        smartphoneAppIdList.Add(id);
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

        #region UpdateSmartphoneApp

        /// <summary>
        /// Same layout as the create message but under UpdateSmartphoneAppTag; a null app likewise
        /// leaves the payload empty.
        /// </summary>
        public static Message CreateUpdateSmartphoneAppMessage(string serverId, string messageId, SmartphoneApp smartphoneApp)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, UpdateSmartphoneAppTag, ref xmlWriter);

                if (smartphoneApp != null)
                {
                    smartphoneApp.SerializeObject(xmlWriter);
                }

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Unlike GetCreateSmartphoneAppData, this keeps every deserialized app in a list instead
        /// of only the last one; null results are dropped.
        /// </summary>
        public static void GetUpdateSmartphoneAppData(XmlReader xmlReader, out List<SmartphoneApp> smartphoneAppList)
        {
            smartphoneAppList = new List<SmartphoneApp>();
            try
            {
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xmlReader.Name == DataModel.TagLibrary.SmartphoneAppTag)
                                {
                                    SmartphoneApp smartphoneApp = SmartphoneApp.Deserialize(xmlReader.ReadSubtree());
                                    if (smartphoneApp != null)
                                    {
                                        smartphoneAppList.Add(smartphoneApp);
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

        #region GetSmartphoneAppListTag

        /// <summary>
        /// Uses the same SmartPhoneAppId layout as the delete message, so
        /// GetGetSmartphoneAppListData reads it the same way; a null list gives a request with no
        /// ids.
        /// </summary>
        public static Message CreateGetSmartphoneAppListMessage(string serverId, string messageId, List<int> idList)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, GetSmartphoneAppListTag, ref xmlWriter);

                if (idList != null)
                {
                    foreach (int id in idList)
                    {
                        xmlWriter.WriteElementString("SmartPhoneAppId", id.ToString());
                    }
                }

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// The answer header carries answerResult and errorList from
        /// StandardAnswerMessage.CreateAnswerHeader. Each app follows, and the header is closed
        /// with Message.CloseMessageHeader as in the requests.
        /// </summary>
        public static Message CreateGetSmartphoneAppListAnswer(string serverId, string messageId, AnswerResult answerResult, List<string> errorList, IList<SmartphoneApp> smartphoneList)
        {
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = Message.CreateXmlWriter(stringWriter);

            if (xmlWriter != null)
            {
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetSmartphoneAppListTag, answerResult, errorList, ref xmlWriter);

                if (smartphoneList != null)
                {
                    // Entries are serialized without a null check, so each element of
                    // smartphoneList must be non-null.
                    foreach (SmartphoneApp smartphone in smartphoneList)
                    {
                        smartphone.SerializeObject(xmlWriter);
                    }
                }

                Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Message(serverId, messageId, stringWriter.ToString());
        }

        /// <summary>
        /// Extracts ids like GetDeleteSmartphoneAppsData, but only plain Text nodes are read, not
        /// CDATA. There is no outer catch, so errors from Read() reach the caller.
        /// </summary>
        public static void GetGetSmartphoneAppListData(XmlReader reader, out List<int> idList)
        {
            idList = new List<int>();
            string element = null;
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        element = reader.Name;
                    }
                    else if (reader.NodeType == XmlNodeType.Text && element == "SmartPhoneAppId")
                    {
                        // A bad number is logged by the catch below and skipped.
                        int id = XmlConvert.ToInt32(reader.Value);
                        idList.Add(id);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        #endregion
    }
}
