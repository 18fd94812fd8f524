namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    #region system using

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Xml;

    using Cylerio.CommonLibrary.Logging;

    #endregion system using

    [ComVisible(false)]
    public static class MessageLibraryHelperClass
    {
        /// <summary>
        /// Writes one element per id, named after the message tag itself, between the header and
        /// its close. A null idList gives a header-only message, and a null writer gives a message
        /// with an empty body.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateDelete_GetItemsMessage(string serverId, string messageId, List<int> idList, string tag)
        {
            var sw = new StringWriter();
            XmlWriter xmlWriter = Cylerio.ASE.DataModel.Communication.Message.CreateXmlWriter(sw);
            if (xmlWriter != null)
            {
                Cylerio.ASE.DataModel.Communication.Message.CreateMessageHeader(serverId, messageId, tag, ref xmlWriter);

                //Fill message with the id list
                if (idList != null)
                {
                    foreach (int id in idList)
                    {
                        xmlWriter.WriteElementString(tag, id.ToString());
                    }
                }

                Cylerio.ASE.DataModel.Communication.Message.CloseMessageHeader(ref xmlWriter);
                xmlWriter.Close();
            }

            return new Cylerio.ASE.DataModel.Communication.Message(serverId, messageId, sw.ToString());
        }

        /// <summary>
        /// Ids are read from text under any element named tag. A bad id is logged and skipped, and
        /// a broken document ends reading with the ids found so far.
        /// </summary>
        public static void GetDelete_GetItemsData(XmlReader xmlReader, string tag, out List<int> idList)
        {
            idList = new List<int>();

            // Interpret message and populate idList
            try
            {
                string nodename = null;
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Not cleared at end tags, so text that follows a closing tag
                                // still counts against the last opened element.
                                nodename = xmlReader.Name;
                                break;
                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                if (nodename == tag)
                                {
                                    int id = XmlConvert.ToInt32(xmlReader.Value);
                                    idList.Add(id);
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
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
    }
}
