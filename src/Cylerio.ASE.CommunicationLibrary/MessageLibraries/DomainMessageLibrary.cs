/*
 * Builds and parses the XML messages that request, create, update, delete and announce changes to
 * domains, plus a query for device counts within a GIS area. Each exchange here comes as a
 * builder, an answer builder and a Get...Data parser that turns the received element back into
 * lists, ids or enums. Most builders start from Message.CreateMessageElement, add children through
 * the element's owning XmlDocument and send that document's InnerXml. The device-count pair
 * instead streams through an XmlWriter into a StringWriter. A builder and its parser must agree on
 * the tag constants and child element names, since the parsers match children purely by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Alerts.Location;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary.Logging;
using Constants = Cylerio.ASE.CommonLibrary.Constants;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
  using Message = Cylerio.ASE.DataModel.Communication.Message;

  [ComVisible(false)]
  public static class DomainMessageLibrary
  {
    /// <summary>
    /// Element names for the per-site counters written by
    /// CreateGetNumberOfDevicesByGisInformationAnswer.
    /// </summary>
    private const string EmailCountTag = "E-mailCount";
    private const string SmsCountTag = "SmsCount";
    private const string SmartphoneCountTag = "SmartphoneCount";
    private const string SocialMediaAccountTag = "SocialMediaAccount";

    /// <summary>
    /// Message type names passed to Message.CreateMessageElement or to the header writers;
    /// DomainListChangedTag is used by both the plain and the As variant of the list-changed
    /// message.
    /// </summary>
    public const string GetDomainsTag = "GetDomains";
    public const string GetAsDomainsTag = "GetASDomains";
    public const string DomainListChangedTag = "DomainListChanged";
    public const string CreateDomainTag = "CreateDomain";
    public const string UpdateDomainTag = "UpdateDomain";
    public const string DeleteDomainTag = "DeleteDomain";
    public const string GetAvailableDomainsTag = "GetAvailableDomains";
    public const string GetNumberOfDevicesByGisInformationTag = "GetNumberOfDevicesByGisInformation";

    /// <summary>
    /// Builds a GetDomains request with one Domain element per requested id, carried in an Id
    /// attribute; a null list yields a request with no Domain children.
    /// </summary>
    public static Message CreateGetDomainsMessage(string serverId,
                                                  string messageId,
                                                  IList<int> domainIdList)
    {
      //Erzeugung des Root-Elements
      XmlElement messageRootElement = Message.CreateMessageElement(serverId, messageId, GetDomainsTag);
      // New elements must be created by the root element's owner document, because AppendChild
      // rejects nodes from another document; the whole document is later serialized through
      // InnerXml.
      XmlDocument root = messageRootElement.OwnerDocument;

      if (domainIdList != null)
      {
        foreach (int domainId in domainIdList)
        {
          XmlElement domainElement = root.CreateElement("Domain");
          domainElement.SetAttribute("Id", domainId.ToString());
          messageRootElement.AppendChild(domainElement);
        }
      }

      return new Message(serverId, messageId, root.InnerXml);
    }

    /// <summary>
    /// Builds the GetDomains answer, always marked Ok with no error text, with each domain
    /// serialized as a child of the root element.
    /// </summary>
    public static Message CreateGetDomainsAnswer(string serverId,
                                                 string messageId,
                                                 List<Domain> domainList,
                                                 int level)
    {
      //Erzeugung des Root-Elements
      XmlElement messageRootElement = Message.CreateMessageElement(serverId, messageId, GetDomainsTag);
      XmlDocument root = messageRootElement.OwnerDocument;
      StandardAnswerMessage.AddErrorInfo(messageRootElement,
                                         AnswerResult.Ok,
                                         null);

      if (domainList != null)
      {
        foreach (Domain domain in domainList)
        {
          // A domain whose serialization returns null is left out, so the answer can hold fewer
          // elements than domainList.
          XmlElement domainElement = domain.SerializeObject(root);

          if (domainElement != null)
          {
            messageRootElement.AppendChild(domainElement);
          }
        }
      }

      return new Message(serverId, messageId, root.InnerXml);
    }

    /// <summary>
    /// Reads back the ids written by CreateGetDomainsMessage: only direct children named Domain are
    /// considered, each is mapped through MessageLibrary.GetId, and any id below zero is dropped,
    /// so ids 3, -1 and 7 give the list [3, 7].
    /// </summary>
    public static void GetGetDomainsData(XmlElement element,
                                         out List<int> domainIdList)
    {
      domainIdList = element.Cast<XmlElement>().
                             Where(xmlElement => 
                                   xmlElement.Name == "Domain").
                             Select(MessageLibrary.GetId).
                             Where(domainId => domainId >= 0).
                             ToList();
    }

    /// <summary>
    /// Wraps the domains in a single child named after the change type: ItemAdded gives Added,
    /// ItemChanged gives Changed, ItemDeleted gives Removed and Reset gives Reset. Any other
    /// ListChangedType, such as ItemMoved, creates no wrapper, and the message then carries no
    /// domains at all.
    /// </summary>
    public static Message CreateDomainListChangedMessage(string serverId,
                                                         string messageId,
                                                         List<Domain> domainList,
                                                         ListChangedType type)
    {
      //Erzeugung des Root-Elements
      XmlElement messageRootElement = Message.CreateMessageElement(serverId, messageId, DomainListChangedTag);
      XmlDocument root = messageRootElement.OwnerDocument;

      XmlElement contentElement = null;

      if (type == ListChangedType.ItemAdded)
      {
        contentElement = root.CreateElement("Added");
      }

      if (type == ListChangedType.ItemChanged)
      {
        contentElement = root.CreateElement("Changed");
      }

      if (type == ListChangedType.ItemDeleted)
      {
        contentElement = root.CreateElement("Removed");
      }

      if (type == ListChangedType.Reset)
      {
        contentElement = root.CreateElement("Reset");
      }

      if (contentElement != null)
      {
        messageRootElement.AppendChild(contentElement);

        if (domainList != null)
        {
          foreach (Domain domain in domainList)
          {
            // Null entries and domains that serialize to null are skipped instead of stopping the
            // whole notification.
            if (domain != null)
            {
              XmlElement domainElement = domain.SerializeObject(root);

              if (domainElement != null)
              {
                contentElement.AppendChild(domainElement);
              }
            }
          }
        }
      }

      return new Message(serverId, messageId, root.InnerXml);
    }

    public static Message CreateDomainListChangedAnswer(string serverId,
                                                        string messageId)
    {
      return Message.CreateStandardAnswer(serverId, messageId);
    }

    /// <summary>
    /// Inverse of CreateDomainListChangedMessage. Domains from every child wrapper are gathered
    /// into one list, and the type comes from the last wrapper whose name is recognised; with no
    /// recognised wrapper it stays Reset. For example, a body holding a Changed wrapper with two
    /// domains yields those two domains and ItemChanged.
    /// </summary>
    public static void GetDomainListChangedData(XmlElement element,
                                                out List<Domain> domainList,
                                                out ListChangedType type)
    {
      domainList = new List<Domain>();
      type = ListChangedType.Reset;

      foreach (XmlElement xmlElement in element)
      {
        // Each grandchild is deserialized on its own and null results are dropped, so one
        // unreadable domain does not remove the others from the list.
        domainList.AddRange(xmlElement.Cast<XmlElement>().
                                       Select(Domain.DeSerializeObject).
                                       Where(domain => domain != null));

        if (xmlElement.Name == "Added")
        {
          type = ListChangedType.ItemAdded;
        }

        if (xmlElement.Name == "Removed")
        {
          type = ListChangedType.ItemDeleted;
        }

        if (xmlElement.Name == "Changed")
        {
          type = ListChangedType.ItemChanged;
        }

        if (xmlElement.Name == "Reset")
        {
          type = ListChangedType.Reset;
        }
      }
    }

    /// <summary>
    /// Variant for the message server: only ItemAdded, ItemChanged and ItemDeleted produce a
    /// wrapper (Added, Changed, Removed), so Reset or any other type gives a message with no
    /// wrapper and no domains. Domains are written with SerializeObjectForMessageServer instead of
    /// SerializeObject.
    /// </summary>
    public static Message CreateAsDomainListChangedMessage(string serverId,
                                                           string messageId,
                                                           DomainListChangedObject domainListChangedObject)
    {
      //Erzeugung des Root-Elements
      XmlElement messageRootElement = Message.CreateMessageElement(serverId, messageId, DomainListChangedTag);
      XmlDocument root = messageRootElement.OwnerDocument;

      XmlElement contentElement = null;

      // domainListChangedObject is dereferenced without a check, so callers must pass a non-null
      // object.
      if (domainListChangedObject.ListChangedType == ListChangedType.ItemAdded)
      {
        contentElement = root.CreateElement("Added");
      }
      else if (domainListChangedObject.ListChangedType == ListChangedType.ItemChanged)
      {
        contentElement = root.CreateElement("Changed");
      }
      else if (domainListChangedObject.ListChangedType == ListChangedType.ItemDeleted)
      {
        contentElement = root.CreateElement("Removed");
      }

      if (contentElement != null)
      {
        messageRootElement.AppendChild(contentElement);

        if (domainListChangedObject.DomainList != null &&
            domainListChangedObject.DomainList.Count > 0)
        {
          foreach (Domain domain in domainListChangedObject.DomainList)
          {
            XmlElement domainElement = domain.SerializeObjectForMessageServer(root);

            if (domainElement != null)
            {
              contentElement.AppendChild(domainElement);
            }
          }
        }
      }

      return new Message(serverId, messageId, root.InnerXml);
    }

    public static Message CreateAsDomainListChangedAnswer(string serverId,
                                                          string messageId)
    {
      return Message.CreateStandardAnswer(serverId, messageId);
    }

    /// <summary>
    /// Splits an As list-changed body into three lists by wrapper name, whereas
    /// GetDomainListChangedData merges everything into one list; wrappers with other names,
    /// including Reset, are ignored, and each domain element is rebuilt through GetDomain.
    /// </summary>
    public static void GetAsDomainListChangedData(XmlElement element,
                                                  out List<Domain> addedDomainList,
                                                  out List<Domain> removedDomainList,
                                                  out List<Domain> changedDomainList)
    {
      addedDomainList = new List<Domain>();
      removedDomainList = new List<Domain>();
      changedDomainList = new List<Domain>();

      foreach (XmlElement xmlElement in element)
      {
        switch (xmlElement.Name)
        {
          case "Added":
            {
              addedDomainList.AddRange(xmlElement.
                Cast<XmlElement>().
                Select(GetDomain).
                Where(site => site != null));
            }
            break;
          case "Removed":
            {
              removedDomainList.AddRange(xmlElement.
                Cast<XmlElement>().
                Select(GetDomain).
                Where(site => site != null));
            }
            break;
          case "Changed":
            {
              changedDomainList.AddRange(xmlElement.
                Cast<XmlElement>().
                Select(GetDomain).
                Where(site => site != null));
            }
            break;
        }
      }
    }

    /// <summary>
    /// Rebuilds a Domain only from its Name and DomainId children: the DomainId value is passed as
    /// parentDomainId and 0 as the first constructor argument. A missing or non-numeric DomainId
    /// keeps Constants.DefaultDomainId and a missing Name leaves the name null; with repeated
    /// children the last parseable DomainId and the last Name win.
    /// </summary>
    private static Domain GetDomain(XmlElement xmlElement)
    {
      int parentDomainId = Constants.DefaultDomainId;
      string domainName = null;

      foreach (XmlElement xmlElementChild in xmlElement)
      {
        if (xmlElementChild.Name == "DomainId")
        {
          int id;
          if (Int32.TryParse(xmlElementChild.InnerText, out id))
          {
            parentDomainId = id;
          }
        }

        if (xmlElementChild.Name == "Name")
        {
          domainName = xmlElementChild.InnerText;
        }
      }

      return new Domain(0, domainName, parentDomainId);
    }

    /// <summary>
    /// Request carrying one serialized domain; domain must not be null, and if it serializes to
    /// null the request goes out without a domain element.
    /// </summary>
    public static Message CreateCreateDomainMessage(string serverId,
                                                    string messageId,
                                                    Domain domain)
    {
      //Erzeugung des Root-Elements
      XmlElement messageRootElement = Message.CreateMessageElement(serverId, messageId, CreateDomainTag);
      XmlDocument root = messageRootElement.OwnerDocument;

      XmlElement domainElement = domain.SerializeObject(root);

      if (domainElement != null)
      {
        messageRootElement.AppendChild(domainElement);
      }

      return new Message(serverId, messageId, root.InnerXml);
    }

    public static Message CreateCreateDomainAnswer(string serverId,
                                                   string messageId)
    {
      return Message.CreateStandardAnswer(serverId, messageId);
    }

    /// <summary>
    /// Deserializes every direct child with Domain.DeSerializeObject and keeps one entry per child
    /// element, whatever DeSerializeObject returns for it.
    /// </summary>
    public static void GetCreateDomainData(XmlElement element,
                                           out List<Domain> domainList)
    {
      domainList = element.Cast<XmlElement>().
                           Select(Domain.DeSerializeObject).
                           ToList();
    }

    /// <summary>
    /// Unlike the GetDomains request, each id is written as the element's text rather than an Id
    /// attribute, which is the form GetDeleteDomainData reads.
    /// </summary>
    public static Message CreateDeleteDomainMessage(string serverId,
                                                    string messageId,
                                                    List<int> domainIdList)
    {
      //Erzeugung des Root-Elements
      XmlElement messageRootElement = Message.CreateMessageElement(serverId, messageId, DeleteDomainTag);
      XmlDocument root = messageRootElement.OwnerDocument;

      if (domainIdList != null)
      {
        foreach (int id in domainIdList)
        {
          XmlElement xmlElement = root.CreateElement("Domain");
          xmlElement.InnerText = id.ToString();
          messageRootElement.AppendChild(xmlElement);
        }
      }

      return new Message(serverId, messageId, root.InnerXml);
    }

    public static Message CreateDeleteDomainAnswer(string serverId,
                                                   string messageId)
    {
      return Message.CreateStandardAnswer(serverId, messageId);
    }

    /// <summary>
    /// Collects the text of each direct Domain child as an int, in document order; children with
    /// other names are ignored.
    /// </summary>
    public static void GetDeleteDomainData(XmlElement element,
                                           out List<int> domainIds)
    {
      domainIds = new List<int>();

      foreach (XmlElement xmlElement in element)
      {
        if (xmlElement.Name == "Domain")
        {
          int id;
          Int32.TryParse(xmlElement.InnerText, out id);
          domainIds.Add(id);
        }
      }
    }

    /// <summary>
    /// Same layout as CreateCreateDomainMessage, sent under the UpdateDomain tag.
    /// </summary>
    public static Message CreateUpdateDomainMessage(string serverId,
                                                    string messageId,
                                                    Domain domain)
    {
      //Erzeugung des Root-Elements
      XmlElement messageRootElement = Message.CreateMessageElement(serverId, messageId, UpdateDomainTag);
      XmlDocument root = messageRootElement.OwnerDocument;

      XmlElement domainElement = domain.SerializeObject(root);

      if (domainElement != null)
      {
        messageRootElement.AppendChild(domainElement);
      }

      return new Message(serverId, messageId, root.InnerXml);
    }

    public static Message CreateUpdateDomainAnswer(string serverId,
                                                   string messageId)
    {
      return Message.CreateStandardAnswer(serverId, messageId);
    }

    /// <summary>
    /// Children that deserialize to null are dropped, so the list only holds domains that could be
    /// read.
    /// </summary>
    public static void GetUpdateDomainData(XmlElement element,
                                           out List<Domain> domainList)
    {
      domainList = element.Cast<XmlElement>().
                           Select(Domain.DeSerializeObject).
                           Where(domain => domain != null).
                           ToList();
    } 
    /// <summary>
    /// Streams the request: header, MsDomainId, ProgramType in its string form, then the Gis block
    /// when present. If CreateXmlWriter returns null, the message is built from the StringWriter's
    /// empty text.
    /// </summary>
    public static Message CreateGetNumberOfDevicesByGisInformationMessage(string serverId,
                                                                  string messageId,
                                                                  int msDomainId,
                                                                  Gis gisInformation,
                                                                  ProgramType programType)
    {
      StringWriter stringWriter = new StringWriter();
      XmlWriter messageWriter = Message.CreateXmlWriter(stringWriter);

      if (messageWriter != null)
      {
        Message.CreateMessageHeader(serverId, messageId, GetNumberOfDevicesByGisInformationTag, ref messageWriter);
        messageWriter.WriteElementString("MsDomainId", msDomainId.ToString());
        messageWriter.WriteElementString("ProgramType", ProgramTypeConvertor.ToString(programType));

        if (gisInformation != null)
        {
          gisInformation.Serialize(ref messageWriter);
        }

        Message.CloseMessageHeader(ref messageWriter);
        // Closing flushes the writer, so stringWriter holds the complete text before ToString
        // reads it.
        messageWriter.Close();
      }

      return new Message(serverId, messageId, stringWriter.ToString());
    }

    /// <summary>
    /// Writes a Sites block with one Site per SiteDeviceCount, each holding MSSiteId and the
    /// e-mail, SMS, smartphone and social media account counts; the answer header carries
    /// answerResult and errorList.
    /// </summary>
    public static Message CreateGetNumberOfDevicesByGisInformationAnswer(string serverId,
                                                                         string messageId,
                                                                         AnswerResult answerResult,
                                                                         List<string> errorList,
                                                                         List<SiteDeviceCount> siteDeviceCounts)
    {
      StringWriter stringWriter = new StringWriter();
      XmlWriter messageWriter = Message.CreateXmlWriter(stringWriter);

      StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetNumberOfDevicesByGisInformationTag, answerResult, errorList, ref messageWriter);

      messageWriter.WriteStartElement("Sites");

      foreach (SiteDeviceCount siteDeviceCount in siteDeviceCounts)
      {
        messageWriter.WriteStartElement("Site");
        messageWriter.WriteElementString("MSSiteId", siteDeviceCount.MsSiteId.ToString());
        messageWriter.WriteElementString(EmailCountTag, siteDeviceCount.EmailCount.ToString());
        messageWriter.WriteElementString(SmsCountTag, siteDeviceCount.SmsCount.ToString());
        messageWriter.WriteElementString(SmartphoneCountTag, siteDeviceCount.SmartphoneCount.ToString());
        messageWriter.WriteElementString(SocialMediaAccountTag, siteDeviceCount.SocialMediaAccountCount.ToString());
        messageWriter.WriteEndElement();
      }
      // Closes Sites before the header is closed so the elements nest correctly.
      messageWriter.WriteEndElement();
      Message.CloseMessageHeader(ref messageWriter);
      messageWriter.Close();

      return new Message(serverId, messageId, stringWriter.ToString());
    }

    /// <summary>
    /// Parses the request by re-reading the element's OuterXml with an XmlReader. The defaults -1,
    /// ProgramType.All and null Gis remain when the matching element is absent. The reader
    /// remembers the name of the last start element and applies following text or CDATA to it, so
    /// &lt;MsDomainId&gt;12&lt;/MsDomainId&gt; sets msDomainId to 12; XmlConvert.ToInt32 throws if
    /// that text is not an integer.
    /// </summary>
    public static void GetGetNumberOfDevicesByGisInformationData(XmlElement element,
                                                               out int msDomainId,
                                                               out Gis gisInformation,
                                                               out ProgramType programType)
    {
      gisInformation = null;
      msDomainId = -1;
      programType = ProgramType.All;

      XmlReader messageReader = XmlReader.Create(new StringReader(element.OuterXml));
      string domainTag = null;

      while (messageReader.Read())
      {
        switch (messageReader.NodeType)
        {
          case XmlNodeType.Element:
                domainTag = messageReader.Name;

                if (domainTag == "Gis")
                {
                  // The Gis element and its descendants are handed to Gis.Deserialize through a
                  // subtree reader.
                  gisInformation = Gis.Deserialize(messageReader.ReadSubtree());
                }
                break;

          case XmlNodeType.Text:
                 case XmlNodeType.CDATA:
                 switch (domainTag)
            {
              case "MsDomainId":
                msDomainId = XmlConvert.ToInt32(messageReader.Value);
                break;
              case "ProgramType":
                programType = ProgramTypeConvertor.ToEnum(messageReader.Value);
                break;
            }
            break;
        }
      }
    }
  }
}
