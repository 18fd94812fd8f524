/*
 * Builds and parses the request and answer for fetching GIS information objects of one output
 * kind, optionally limited to a set of kind ids. Both builders stream through an XmlWriter into a
 * StringWriter between the Message header calls and CloseMessageHeader. The parser walks an
 * XmlReader and uses the name of the last start element to decide what each text node means.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.CommonLibrary.Logging;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
  [ComVisible(false)]
  public class GisInformationObjectMessageLibrary
  {
    public const string GetGisInformationObjectListByKindTag = "GetGisInformationObjectListByKind";

    /// <summary>
    /// Writes the KindIds wrapper only when kindIds is not null, then Kind; the parser returns an
    /// empty list both for a null list and for an empty one.
    /// </summary>
    public static Message CreateGetGisInformationObjectListByKindMessage(string serverId,
                                                                         string messageId,
                                                                         OutputType kind,
                                                                         List<int> kindIds)
    {
      StringWriter stringWriter = new StringWriter();
      XmlWriter messageWriter = Message.CreateXmlWriter(stringWriter);

      if (messageWriter != null)
      {
        Message.CreateMessageHeader(serverId, messageId, GetGisInformationObjectListByKindTag, ref messageWriter);

        if (kindIds != null)
        {
          messageWriter.WriteStartElement(DataModel.TagLibrary.KindIdsTag);
          foreach (int kindId in kindIds)
          {
            messageWriter.WriteElementString("KindId", kindId.ToString());
          }
          messageWriter.WriteEndElement();
        }

        messageWriter.WriteElementString("Kind", OutputTypeConverter.OutputTypeToString(kind));

        Message.CloseMessageHeader(ref messageWriter);
        messageWriter.Close();
      }

      return new Message(serverId, messageId, stringWriter.ToString());
    }

    /// <summary>
    /// Each object writes itself with SerializeObject directly after the answer header; a null
    /// collection gives a header-only answer.
    /// </summary>
    public static Message CreateGetGisInformationObjectListByKindAnswer(string serverId,
                                                                        string messageId,
                                                                        IList<GisInformationObject> gisInformationObjects)
    {
      StringWriter stringWriter = new StringWriter();
      XmlWriter messageWriter = Message.CreateXmlWriter(stringWriter);

      if (messageWriter != null)
      {
        StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetGisInformationObjectListByKindTag, ref messageWriter);

        if (gisInformationObjects != null)
        {
          foreach (GisInformationObject gisInformationObject in gisInformationObjects)
          {
            gisInformationObject.SerializeObject(messageWriter);
          }
        }
        Message.CloseMessageHeader(ref messageWriter);
        messageWriter.Close();
      }

      return new Message(serverId, messageId, stringWriter.ToString());
    }

    /// <summary>
    /// Kind defaults to Smartphone when no Kind text is found. Only Text nodes are read, keyed by
    /// the last start element's name, so
    /// &lt;KindId&gt;4&lt;/KindId&gt;&lt;KindId&gt;9&lt;/KindId&gt; adds 4 and then 9.
    /// </summary>
    public static void GetGetGisInformationObjectListByKindData(XmlReader reader,
                                                                out OutputType kind,
                                                                out List<int> kindIds)
    {
      kindIds = new List<int>();
      kind = OutputType.Smartphone;
      string tag = null;
      while (reader.Read())
      {
        try
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            tag = reader.Name;
          }
          else if (reader.NodeType == XmlNodeType.Text)
          {
            if (tag == "KindId")
            {
              int kindId = XmlConvert.ToInt32(reader.Value);
              kindIds.Add(kindId);
            }

            if (tag == "Kind")
            {
              kind = OutputTypeConverter.StringToOutputType(reader.Value);
            }
          }
        }
        catch (Exception exc)
        {
          // A failure on one node, such as a non-integer KindId, is logged and that value skipped,
          // and reading continues with the next node.
          Logger.LogException(exc);
        }
      }
    }
  }
}
