/*
 * Builds and reads the XML messages for creating, deleting, updating and listing social media
 * apps. Each Create method writes into a StringWriter through an XmlWriter from
 * Message.CreateXmlWriter. It opens either a request header (Message.CreateMessageHeader) or an
 * answer header (StandardAnswerMessage.CreateAnswerHeader) under one of the tag constants, writes
 * its payload, closes the header and writer, and wraps the text in a Message. Each Get method is
 * the matching reader: it walks an XmlReader to the end and collects either SocialMediaApp objects
 * deserialized from subtrees or integer ids taken from SocialMediaAppId text. Exceptions raised
 * while handling a node are logged and reading goes on with the next node. No state is kept
 * between calls; writers and readers depend only on agreeing on the tag constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylerio.ASE.DataModel.Communication;
using System.Xml;
using Cylerio.ASE.DataModel.SocialMedia;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    /// <summary>
    /// Library for building and reading social media app messages
    /// </summary>
    [ComVisible(false)]
    public class SocialMediaAppMessageLibrary
    {
        /// <summary>
        /// Message tag for the create social media app message
        /// </summary>
        public const string CreateSocialMediaAppTag = "CreateSocialMediaApp";
        /// <summary>
        /// Message tag for the delete social media apps message
        /// </summary>
        public const string DeleteSocialMediaAppsTag = "DeleteSocialMediaApps";
        /// <summary>
        /// Message tag for the update social media app message
        /// </summary>
        public const string UpdateSocialMediaAppTag = "UpdateSocialMediaApp";
        /// <summary>
        /// Message tag for the social media app list message
        /// </summary>
        public const string GetSocialMediaAppListTag = "GetSocialMediaAppList";
        /// <summary>
        /// Element tag for a social media app id
        /// </summary>
        public const string SocialMediaAppIdTag = "SocialMediaAppId";

        #region Create SocialMedia App

        /// <summary>
        /// Create a message with a social media app to be send to the administration server
        /// </summary>
        public static Message CreateCreateSocialMediaAppMessage(string serverId, string messageId, SocialMediaApp smartphoneApp, bool includeResult = false)
        {
            // The StringWriter collects the whole message text; if CreateXmlWriter returns null,
            // nothing is written into it and the returned Message still wraps its contents.
            System.IO.StringWriter writer = new System.IO.StringWriter();
            System.Xml.XmlWriter xmlWriter = Message.CreateXmlWriter(writer);
            if (xmlWriter != null)
            {
                // includeResult only chooses the header kind; both branches use
                // CreateSocialMediaAppTag, so the same reader handles a request and its answer.
                if (includeResult == false)
                {
                    Message.CreateMessageHeader(serverId, messageId, CreateSocialMediaAppTag, ref xmlWriter);
                }
                else
                {
                    StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, CreateSocialMediaAppTag, ref xmlWriter);
                }

                // A null app gives a message that holds only the header.
                if (smartphoneApp != null)
                {
                    smartphoneApp.SerializeObject(xmlWriter);
                }

                // The header is closed before the writer, and the writer is closed before
                // writer.ToString() is read, because Close flushes the buffered XML into the
                // StringWriter.
                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();

            }
            // The Message is built even when xmlWriter was null, from whatever text the writer
            // holds.
            return new Message(serverId, messageId, writer.ToString());
        }

        /// <summary>
        /// Read from a xml reader the social media app to be created
        /// </summary>
        public static void GetCreateSocialMediaAppData(XmlReader xmlReader, out SocialMediaApp smartphoneApp)
        {
            // Stays null when no SocialMediaAppTag element is found or when every deserialization
            // attempt throws.
            smartphoneApp = null;
            try
            {
                // The reader is read to the end; if several app elements are present, each one
                // overwrites smartphoneApp, so the last one that deserializes wins.
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xmlReader.Name == Cylerio.ASE.DataModel.TagLibrary.SocialMediaAppTag)
                                {
                                    // ReadSubtree hands Deserialize a reader scoped to this
                                    // element and its children, so it cannot read past the app.
                                    smartphoneApp = SocialMediaApp.Deserialize(xmlReader.ReadSubtree());
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Logging here, inside the loop, lets one bad node be skipped while the
                        // loop keeps reading later nodes.
                        Cylerio.CommonLibrary.Logging.Logger.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch handles exceptions from Read itself, which end the loop;
                // smartphoneApp keeps any value already assigned.
                Cylerio.CommonLibrary.Logging.Logger.LogException(e);
            }
        }

        #endregion

        #region Delete SocialMedia Apps

        /// <summary>
        /// Create a message with a list of ids of the social media apps to be deleted
        /// </summary>
        public static Message CreateDeleteSocialMediaAppsMessage(string serverId, string messageId, List<int> smartphoneAppIdList)
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();
            System.Xml.XmlWriter xmlWriter = Message.CreateXmlWriter(writer);
            if (xmlWriter != null)
            {
                Message.CreateMessageHeader(serverId, messageId, DeleteSocialMediaAppsTag, ref xmlWriter);

                // A null list gives a header-only message; otherwise each id becomes its own
                // element, e.g. [3, 7] writes two SocialMediaAppId elements with text "3" and "7".
                if (smartphoneAppIdList != null)
                {
                    foreach (int smartphoneAppId in smartphoneAppIdList)
                    {
                        xmlWriter.WriteElementString(SocialMediaAppIdTag, smartphoneAppId.ToString());
                    }
                }

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();

            }
            return new Message(serverId, messageId, writer.ToString());
        }

        /// <summary>
        /// Read from the xmlreader the ids of the social media apps to be deleted
        /// </summary>
        public static void GetDeleteSocialMediaAppsData(XmlReader xmlReader, out List<int> smartphoneAppIdList)
        {
            // The list is created before any reading, so the caller always gets a non-null list,
            // empty when no ids were found.
            smartphoneAppIdList = new List<int>();
            try
            {
                // The id text comes as a separate Text or CDATA node after its Element node, so
                // the last element name is remembered to know what the text belongs to.
                string currentTag = null;
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentTag = xmlReader.Name;
                                break;
                            // Both plain text and CDATA sections are accepted as id content.
                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                switch (currentTag)
                                {
                                    case SocialMediaAppIdTag:
                                        // XmlConvert.ToInt32 parses invariant integer text, e.g.
                                        // "12" becomes 12; text such as "abc" or a value beyond
                                        // Int32 throws, the catch below logs it, and that id is
                                        // left out while later ids are still read.
                                        int smartphoneAppId = XmlConvert.ToInt32(xmlReader.Value);
                                        smartphoneAppIdList.Add(smartphoneAppId);
                                        break;
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Cylerio.CommonLibrary.Logging.Logger.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                Cylerio.CommonLibrary.Logging.Logger.LogException(e);
            }
        }
        #endregion

        #region Update SocialMedia App

        /// <summary>
        /// Create a message with a list of social media apps to be updated
        /// </summary>
        public static Message CreateUpdateSocialMediaAppMessage(string serverId, string messageId, List<SocialMediaApp> socialMediaApps)
        {
            // Thin wrapper that fixes isAnswer to false, giving a request header.
            return CreateUpdateSocialMediaAppMessage_Answer(serverId, messageId, socialMediaApps, false);
        }

        /// <summary>
        /// Create an answer with a list of updated social media apps
        /// </summary>
        public static Message CreateUpdateSocialMediaAppAnswer(string serverId, string messageId, List<SocialMediaApp> socialMediaApps)
        {
            // Thin wrapper that fixes isAnswer to true, giving an answer header with the same tag.
            return CreateUpdateSocialMediaAppMessage_Answer(serverId, messageId, socialMediaApps, true);
        }

        /// <summary>
        /// Create a message or answer with a list of social media apps
        /// </summary>
        public static Message CreateUpdateSocialMediaAppMessage_Answer(string serverId, string messageId, List<SocialMediaApp> socialMediaApps, bool isAnswer = false)
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();
            System.Xml.XmlWriter xmlWriter = Message.CreateXmlWriter(writer);
            if (xmlWriter != null)
            {
                // isAnswer only changes the header; the payload is the same for requests and
                // answers.
                if (isAnswer)
                {
                    StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, UpdateSocialMediaAppTag, ref xmlWriter);
                }
                else
                {
                    Message.CreateMessageHeader(serverId, messageId, UpdateSocialMediaAppTag, ref xmlWriter);
                }

                if (socialMediaApps != null)
                {
                    // Apps are serialized in list order, and the reader below collects them back
                    // in document order.
                    foreach (SocialMediaApp smartphoneApp in socialMediaApps)
                    {
                        smartphoneApp.SerializeObject(xmlWriter);
                    }
                }

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();

            }
            return new Message(serverId, messageId, writer.ToString());
        }

        /// <summary>
        /// Read from a xml reader a list of social media apps to be updated
        /// </summary>
        public static void GetUpdateSocialMediaAppData(XmlReader xmlReader, out List<SocialMediaApp> smartphoneAppList)
        {
            // Always returns a list, empty when no app element deserializes.
            smartphoneAppList = new List<SocialMediaApp>();
            try
            {
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xmlReader.Name == Cylerio.ASE.DataModel.TagLibrary.SocialMediaAppTag)
                                {
                                    var smartphoneApp = SocialMediaApp.Deserialize(xmlReader.ReadSubtree());
                                    // Null results are dropped, so the list can hold fewer apps
                                    // than the message has app elements.
                                    if (smartphoneApp != null)
                                    {
                                        smartphoneAppList.Add(smartphoneApp);
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Cylerio.CommonLibrary.Logging.Logger.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                Cylerio.CommonLibrary.Logging.Logger.LogException(e);
            }
        }

        #endregion

        #region Get SocialMedia App List

        /// <summary>
        /// Get SocialMedia App List Message
        /// </summary>
        public static Message CreateGetSocialMediaAppListMessage(string serverId, string messageId, List<int> idList)
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();
            System.Xml.XmlWriter xmlWriter = Message.CreateXmlWriter(writer);
            if (xmlWriter != null)
            {
                // Same body as the delete message, but under GetSocialMediaAppListTag, so the two
                // are told apart only by their tag.
                Message.CreateMessageHeader(serverId, messageId, GetSocialMediaAppListTag, ref xmlWriter);

                if (idList != null)
                {
                    foreach (int id in idList)
                    {
                        xmlWriter.WriteElementString(SocialMediaAppIdTag, id.ToString());
                    }
                }

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();

            }
            return new Message(serverId, messageId, writer.ToString());
        }

        /// <summary>
        /// Get SocialMedia App List Answer
        /// </summary>
        public static Message CreateGetSocialMediaAppListAnswer(string serverId, string messageId, AnswerResult answerResult, List<string> errorList, IList<SocialMediaApp> smartphoneList)
        {
            System.IO.StringWriter writer = new System.IO.StringWriter();
            System.Xml.XmlWriter xmlWriter = Message.CreateXmlWriter(writer);
            if (xmlWriter != null)
            {
                // This answer header also carries answerResult and errorList, unlike the answer
                // headers written by the other builders.
                StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetSocialMediaAppListTag, answerResult, errorList, ref xmlWriter);

                // smartphoneList is iterated without a null check, so it must be non-null; an
                // empty list gives an answer that has a header and no apps.
                foreach (SocialMediaApp smartphoneApp in smartphoneList)
                {
                    smartphoneApp.SerializeObject(xmlWriter);
                }

                Message.CloseMessageHeader(ref xmlWriter);

                xmlWriter.Close();

            }
            return new Message(serverId, messageId, writer.ToString());
        }

        /// <summary>
        /// Get SocialMedia App List Data
        /// </summary>
        public static void GetGetSocialMediaAppListData(System.Xml.XmlReader reader, out List<int> idList)
        {
            // Always returns a list, empty when the message has no ids.
            idList = new List<int>();

            string currentTag = null;

            // Read is outside the try here, so an exception from Read itself reaches the caller
            // instead of being logged.
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        currentTag = reader.Name;
                    }
                    else if (reader.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        // Only Text nodes reach this switch; ids written as CDATA are ignored by
                        // this reader, unlike GetDeleteSocialMediaAppsData.
                        switch (currentTag)
                        {
                            case SocialMediaAppIdTag:
                                // Text that is not a valid Int32 throws, is logged by the catch
                                // below, and that id is skipped.
                                int id = XmlConvert.ToInt32(reader.Value);
                                idList.Add(id);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Cylerio.CommonLibrary.Logging.Logger.LogException(e);
                }
            }
        }
        #endregion
    }
}
