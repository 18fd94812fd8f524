/*
 * Builds and parses the XML messages exchanged about sites: lookups by several kinds of id,
 * site-list change notifications, create, update and delete requests, and their answers. Each
 * Create…Message or Create…Answer method starts from Message.CreateMessageElement, appends child
 * elements to that element's owner document, and wraps the document's InnerXml in a new Message.
 * The matching Get…Data method takes the received element and returns its contents through out
 * parameters. Many public methods only pass a root tag and an id element name to shared private
 * helpers, so the sender and the receiver of one exchange must use the same tag and id name. The
 * class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using MessageServerSite = Cylerio.ASE.DataModel.DataObject.MessageServerSite;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Communication;
using System.IO;
using System.Runtime.InteropServices;
using Cylerio.ASE.CommonLibrary;
using Cylerio.CommonLibrary.Logging;
using Cylerio.ASE.DataModel.DataObject;
using System.ComponentModel;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    [ComVisible(false)]
    public static class SiteMessageLibrary
    {
        #region Messages and answers for Site Information

        /// <summary>
        /// The tag for getting site
        /// </summary>
        public const string GetSitesTag = "GetSites";

        /// <summary>
        /// Root tags for requests that carry a list of ids as repeated child elements. Each is
        /// paired with its own id element name in the wrappers below: SiteId, MsDomainId and
        /// MSSiteId.
        /// </summary>
        public const string GetSitesBySiteIdsTag = "GetSitesBySiteIds";
        public const string GetSitesByMsDomainIdsTag = "GetSitesByMsDomainIds";
        public const string GetSitesByMsSiteIdsTag = "GetSitesByMsSiteIds";


        /// <summary>
        /// The tag for getting site
        /// </summary>
        public const string GetAsSitesTag = "GetASSites";

        /// <summary>
        /// AssiteListChanged tag
        /// </summary>
        public const string AsSiteListChangedTag = "ASSiteListChanged";
        /// <summary>
        /// The SiteListChanged tag
        /// </summary>
        public const string SiteListChangedTag = "SiteListChanged";
        /// <summary>
        /// Tag for Create Site
        /// </summary>
        public const string CreateSiteTag = "CreateSite";
        /// <summary>
        /// Tag for Update Site
        /// </summary>
        public const string UpdateSiteTag = "UpdateSite";
        /// <summary>
        /// Tag for delete Site
        /// </summary>
        public const string DeleteSiteTag = "DeleteSite";
        /// <summary>
        /// Tag for getting the available sites
        /// </summary>
        public const string GetAvailableSitesTag = "GetAvailableSites";
        /// <summary>
        /// Tag for the GetMsStructure
        /// </summary>
        public const string GetMsStructureTag = "GetMsStructure";

        /// <summary>
        /// Element name used for the domain id entries in a GetSites request and for the domain
        /// entries of a GetMsStructure answer.
        /// </summary>
        public const string DomainTag = "Domain";

        /// <summary>
        /// Produces a GetSitesBySiteIds request with one SiteId element per id, holding the number
        /// as text. For ids [3, 8] the root gets
        /// &lt;SiteId&gt;3&lt;/SiteId&gt;&lt;SiteId&gt;8&lt;/SiteId&gt;, and a null list yields a
        /// request with no ids.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesBySiteIdsMessage(string serverId, string messageId, IList<int> idList)
        {
            return CreateGetSitesBySiteIdsMessage(serverId, messageId, GetSitesBySiteIdsTag, "SiteId", idList);
        }

        /// <summary>
        /// Because siteList is a List&lt;Site&gt;, this call resolves to the helper overload that
        /// serializes full Site objects, not the SiteInfo overload used by the other GetSites
        /// answers.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesBySiteIdsAnswer(string serverId, string messageId, List<Site> siteList)
        {
            return CreateGetSitesBySiteIdsAnswer(serverId, messageId, GetSitesBySiteIdsTag, siteList);
        }

        /// <summary>
        /// Reads back what CreateGetSitesBySiteIdsMessage wrote; an id whose text is not an integer
        /// is logged and dropped rather than failing the whole call.
        /// </summary>
        public static void GetGetSitesBySiteIdsData(XmlElement element, out List<int> siteIdList)
        {
            GetGetSitesBySiteIdsData(element, "SiteId", out siteIdList);
        }

        /// <summary>
        /// Unlike the shared id-list helper, this puts each id in an Id attribute rather than in
        /// element text. Each element is named Site or Domain depending on isSiteId, so one request
        /// holds only one kind of id. For example, ids [5] with isSiteId false give &lt;Domain
        /// Id="5"/&gt;. GetGetSitesData reads this form.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesMessage(string serverId, string messageId, IList<int> idList, bool isSiteId)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, GetSitesTag);

            XmlDocument xmlDocument = baseElement.OwnerDocument;

            if (idList != null)
            {
                foreach (int id in idList)
                {
                    XmlElement idElement = xmlDocument.CreateElement(isSiteId ? "Site" : DomainTag);
                    idElement.SetAttribute("Id", id.ToString());
                    baseElement.AppendChild(idElement);
                }
            }

            // The whole owner document is serialized, not just baseElement, so anything
            // CreateMessageElement put into the document is part of the message.
            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// siteList is a List&lt;SiteInfo&gt;, so this resolves to the overload that writes each
        /// site as an MSSiteId plus True/False flag elements.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesAnswer(string serverId, string messageId, List<SiteInfo> siteList)
        {
            return CreateGetSitesBySiteIdsAnswer(serverId, messageId, GetSitesTag, siteList);
        }

        /// <summary>
        /// Parses a GetSites request by streaming over a copy of the element's XML. Every element
        /// named Site or Domain anywhere in the subtree adds its Id attribute to the matching list.
        /// Both lists are always created, so callers get empty lists rather than null when nothing
        /// matches.
        /// </summary>
        public static void GetGetSitesData(XmlElement element, out List<int> siteIdList, out List<int> domainIdList)
        {
            siteIdList = new List<int>();
            domainIdList = new List<int>();

            // Re-reading OuterXml with an XmlReader visits nested elements at any depth, not only
            // direct children.
            XmlReader reader = XmlReader.Create(new StringReader(element.OuterXml));

            while (reader.Read())
            {
                // The try sits inside the loop, so a bad Id on one element is logged and reading
                // goes on with the next node. A missing Id attribute makes GetAttribute return
                // null, which XmlConvert.ToInt32 rejects with an exception, so such elements are
                // skipped the same way.
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        string tag = reader.Name;
                        if (tag == "Site")
                        {
                            int id = XmlConvert.ToInt32(reader.GetAttribute("Id"));
                            siteIdList.Add(id);
                        }
                        if (tag == DomainTag)
                        {
                            int dId = XmlConvert.ToInt32(reader.GetAttribute("Id"));
                            domainIdList.Add(dId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Same id-list pattern as the SiteId request, but with MSSiteId elements. The answer takes
        /// SiteInfo, so it is written in the per-site flag format.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesByMsSiteIdsMessage(string serverId, string messageId, IList<int> idList)
        {
            return CreateGetSitesBySiteIdsMessage(serverId, messageId, GetSitesByMsSiteIdsTag, "MSSiteId", idList);
        }

        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesByMsSiteIdsAnswer(string serverId, string messageId, List<SiteInfo> siteList)
        {
            return CreateGetSitesBySiteIdsAnswer(serverId, messageId, GetSitesByMsSiteIdsTag, siteList);
        }

        public static void GetGetSitesByMsSiteIdsData(XmlElement element, out List<int> siteIdList)
        {
            GetGetSitesBySiteIdsData(element, "MSSiteId", out siteIdList);
        }

        /// <summary>
        /// Same id-list pattern with MsDomainId elements. The answer also uses the SiteInfo flag
        /// format, and the reader passes the same MsDomainId name so the ids round-trip.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesByMsDomainIdsMessage(string serverId, string messageId, IList<int> idList)
        {
            return CreateGetSitesBySiteIdsMessage(serverId, messageId, GetSitesByMsDomainIdsTag, "MsDomainId", idList);
        }

        public static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesByMsDomainIdsAnswer(string serverId, string messageId, List<SiteInfo> siteList)
        {
            return CreateGetSitesBySiteIdsAnswer(serverId, messageId, GetSitesByMsDomainIdsTag, siteList);
        }

        public static void GetGetSitesByMsDomainIdsData(XmlElement element, out List<int> siteIdList)
        {
            GetGetSitesBySiteIdsData(element, "MsDomainId", out siteIdList);
        }

        #region AS Sites

        /// <summary>
        /// Builds a GetASSites request with no ids. The only variation is an optional Version
        /// attribute set to the fixed value 2 when includeVersion is true.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetASSitesMessage(
            string serverId,
            string messageId,
            bool includeVersion)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, GetAsSitesTag);
            if (includeVersion)
            {
                baseElement.SetAttribute("Version", "2");
            }
            XmlDocument xmlDocument = baseElement.OwnerDocument;
            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// includeDomains picks both the root tag and the layout. With it, the root is
        /// GetMsStructure and each site is nested under the Domain element whose Id equals
        /// site.DomainId. Without it, the root is GetASSites, sites are appended flat and
        /// domainList is ignored. The matching readers are GetGetMsStructureData and
        /// GetGetASSitesData.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetASSitesAnswer(
            string serverId,
            string messageId,
            List<Domain> domainList,
            List<Site> siteList,
            bool includeDomains)
        {
            XmlElement baseElement;
            if (includeDomains)
            {
                baseElement = Message.CreateMessageElement(serverId, messageId, GetMsStructureTag);
            }
            else
            {
                baseElement = Message.CreateMessageElement(serverId, messageId, GetAsSitesTag);
            }

            XmlDocument xmlDocument = baseElement.OwnerDocument;

            if (includeDomains)
            {
                if (domainList != null)
                {
                    // The whole site list is scanned once per domain, so the cost is domains times
                    // sites. A site whose DomainId matches no domain's MsgServerDomainId is not
                    // written in this layout. Example: domains {1, 2} and sites with DomainId 1, 1
                    // and 3 give domain 1 two sites, domain 2 none, and the third site is left
                    // out.
                    foreach (Domain domain in domainList)
                    {
                        XmlElement domainElement = xmlDocument.CreateElement(DomainTag);
                        domainElement.SetAttribute("Id", domain.MsgServerDomainId.ToString());
                        domainElement.SetAttribute("Name", domain.Name);
                        baseElement.AppendChild(domainElement);
                        if (siteList != null)
                        {
                            foreach (Site site in siteList)
                            {
                                if (site.DomainId == domain.MsgServerDomainId)
                                {
                                    XmlElement siteElement = site.SerializeMsSiteObject(xmlDocument);
                                    // SerializeMsSiteObject may return null for a site; that site
                                    // is then skipped instead of appending a null child.
                                    if (siteElement != null)
                                    {
                                        domainElement.AppendChild(siteElement);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (siteList != null)
                {
                    foreach (Site site in siteList)
                    {
                        XmlElement siteElement = site.SerializeMsSiteObject(xmlDocument);
                        if (siteElement != null)
                        {
                            baseElement.AppendChild(siteElement);
                        }
                    }
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// Reads a flat GetASSites answer: each direct child named TagLibrary.MessageServerSiteTag
        /// becomes a Site built from its SiteId and Name children, and other children are ignored.
        /// A missing or non-numeric SiteId leaves -1 and a missing Name leaves null. Every site
        /// gets Constants.DefaultDomainId, because this layout carries no domains.
        /// </summary>
        public static void GetGetASSitesData(XmlElement parentElement, out List<Site> siteList)
        {
            siteList = new List<Site>();

            // foreach casts each child node to XmlElement, so the element must contain only
            // element children; a text or comment child would throw InvalidCastException here.
            foreach (XmlElement element in parentElement)
            {
                if (element.Name == TagLibrary.MessageServerSiteTag)
                {
                    int siteId = -1;
                    string siteName = null;
                    foreach (XmlElement tag in element)
                    {
                        if (tag.Name == "SiteId")
                        {
                            int id;
                            if (int.TryParse(tag.InnerText, out id))
                            {
                                siteId = id;
                            }
                        }
                        if (tag.Name == "Name")
                        {
                            siteName = tag.InnerText;
                        }
                    }

                    Site site = new Site(0, siteId, siteName, 0, 0, 0, Constants.DefaultDomainId, false, false, false, false);
                    siteList.Add(site);
                }
            }
        }

        /// <summary>
        /// Reads a GetMsStructure answer, treating every direct child as a domain whatever its
        /// name. The Id attribute becomes the domain id, falling back to Constants.DefaultDomainId
        /// when it is absent or not an integer. Name falls back to Constants.DefaultDomainName.
        /// Sites nested under a domain are given that domain's id.
        /// </summary>
        public static void GetGetMsStructureData(XmlElement parentElement, out List<Domain> domainList, out List<Site> siteList)
        {
            domainList = new List<Domain>();
            siteList = new List<Site>();

            foreach (XmlElement domainElement in parentElement)
            {
                int domainId = Constants.DefaultDomainId;
                string domainName = Constants.DefaultDomainName;

                string domainIdString = domainElement.GetAttribute("Id");
                if (!string.IsNullOrEmpty(domainIdString))
                {
                    if (!int.TryParse(domainIdString, out domainId))
                    {
                        domainId = Constants.DefaultDomainId;
                    }
                }

                // domainIdString is reused here to hold the Name attribute, not an id.
                domainIdString = domainElement.GetAttribute("Name");
                if (!string.IsNullOrEmpty(domainIdString))
                {
                    domainName = domainIdString;
                }

                Domain domain;
                // Only an id above zero adds a Domain to domainList. Otherwise the domain is not
                // listed, but its nested sites are still collected below with that id. Example:
                // Id="0" adds no Domain, yet its sites come back with domain id 0.
                if (domainId > 0)
                {
                    domain = new Domain(0, domainName, domainId);
                    domainList.Add(domain);
                }

                foreach (XmlElement element in domainElement)
                {
                    if (element.Name == TagLibrary.MessageServerSiteTag)
                    {
                        int siteId = -1;
                        string siteName = null;
                        foreach (XmlElement tag in element)
                        {
                            if (tag.Name == "SiteId")
                            {
                                int id;
                                if (int.TryParse(tag.InnerText, out id))
                                {
                                    siteId = id;
                                }
                            }
                            if (tag.Name == "Name")
                            {
                                siteName = tag.InnerText;
                            }
                        }

                        Site site = new Site(0, siteId, siteName, 0, 0, 0, domainId, false, false, false, false);
                        siteList.Add(site);
                    }
                }
            }
        }

        #endregion

        #region AS Site List Changed

        /// <summary>
        /// Wraps one change in an ASSiteListChanged notification. ItemAdded, ItemChanged and
        /// ItemDeleted map to an Added, Changed or Removed child, and each MessageServerSite is
        /// serialized into it with SerializeObject(xmlDocument, true). Any other change type, such
        /// as Reset, adds no child, so the message holds only the base element.
        /// siteListChangedObject is dereferenced and must not be null.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateAsSiteListChangedMessage(
            string serverId,
            string messageId,
            SiteListChangedObject siteListChangedObject)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, AsSiteListChangedTag);
            XmlDocument xmlDocument = baseElement.OwnerDocument;

            XmlElement changeTagElement = null;
            if (siteListChangedObject.ListChangedType == ListChangedType.ItemAdded)
            {
                changeTagElement = xmlDocument.CreateElement("Added");
            }
            else if (siteListChangedObject.ListChangedType == ListChangedType.ItemChanged)
            {
                changeTagElement = xmlDocument.CreateElement("Changed");
            }
            else if (siteListChangedObject.ListChangedType == ListChangedType.ItemDeleted)
            {
                changeTagElement = xmlDocument.CreateElement("Removed");
            }

            if (changeTagElement != null)
            {
                baseElement.AppendChild(changeTagElement);
                if (siteListChangedObject.SiteList != null && 
                    siteListChangedObject.SiteList.Count > 0)
                {
                    foreach (MessageServerSite site in siteListChangedObject.SiteList)
                    {
                        XmlElement siteElement = site.SerializeObject(xmlDocument, true);
                        if (siteElement != null)
                        {
                            changeTagElement.AppendChild(siteElement);
                        }
                    }
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// The notification is acknowledged with a plain standard answer that carries no payload.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateASSiteListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Splits a notification into three lists by the name of each direct child.
        /// CreateAsSiteListChangedMessage writes one child, so normally only one list is filled. A
        /// message with several Added, Removed or Changed children fills several, and repeated
        /// names append to the same list. Sites are rebuilt by GetSite, which reads only SiteId,
        /// DomainId and Name.
        /// </summary>
        public static void GetASSiteListChangedData(XmlElement element, 
            out List<Site> addedSiteList, out List<Site> removedSiteList, out List<Site> changedSiteList)
        {
            addedSiteList = new List<Site>();
            removedSiteList = new List<Site>();
            changedSiteList = new List<Site>();

            foreach (XmlElement listElement in element)
            {
                if (listElement.Name == "Added")
                {
                    foreach (XmlElement siteElement in listElement)
                    {
                        Site site = GetSite(siteElement);
                        if (site != null)
                        {
                            addedSiteList.Add(site);
                        }
                    }
                }
                if (listElement.Name == "Removed")
                {
                    foreach (XmlElement siteElement in listElement)
                    {
                        Site site = GetSite(siteElement);
                        if (site != null)
                        {
                            removedSiteList.Add(site);
                        }
                    }
                }
                if (listElement.Name == "Changed")
                {
                    foreach (XmlElement siteElement in listElement)
                    {
                        Site site = GetSite(siteElement);
                        if (site != null)
                        {
                            changedSiteList.Add(site);
                        }
                    }
                }

            }
        }

        #endregion

        #region Select Site Changed

        /// <summary>
        /// Same shape as the AS notification but for Site objects, serialized with the false flag,
        /// and Reset is also mapped, to a Reset child. Only one of the four checks can match
        /// because type is a single value; other types add no child. Null entries in siteList are
        /// skipped.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateSiteListChangedMessage(
            string serverId,
            string messageId, List<Site> siteList,
            ListChangedType type)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, SiteListChangedTag);
            XmlDocument xmlDocument = baseElement.OwnerDocument;

            XmlElement changeTagElement = null;
            if (type == ListChangedType.ItemAdded)
            {
                changeTagElement = xmlDocument.CreateElement("Added");
            }
            if (type == ListChangedType.ItemChanged)
            {
                changeTagElement = xmlDocument.CreateElement("Changed");
            }
            if (type == ListChangedType.ItemDeleted)
            {
                changeTagElement = xmlDocument.CreateElement("Removed");
            }
            if (type == ListChangedType.Reset)
            {
                changeTagElement = xmlDocument.CreateElement("Reset");
            }

            if (changeTagElement != null)
            {
                baseElement.AppendChild(changeTagElement);
                if (siteList != null)
                {
                    foreach (Site site in siteList)
                    {
                        if (site != null)
                        {
                            XmlElement siteElement = site.SerializeObject(xmlDocument, false);
                            if (siteElement != null)
                            {
                                changeTagElement.AppendChild(siteElement);
                            }
                        }
                    }
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Cylerio.ASE.DataModel.Communication.Message CreateSiteListChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Collects sites from every direct child through Site.DeSerializeObject and takes the
        /// change type from the child's name. When several children exist, their sites are merged
        /// into one list and the last recognized name decides the type. Example:
        /// &lt;Added&gt;…&lt;/Added&gt;&lt;Removed&gt;…&lt;/Removed&gt; returns all sites with
        /// ItemDeleted. With no recognized child, type stays Reset.
        /// </summary>
        public static void GetSiteListChangedData(XmlElement element, out List<Site> siteList, out ListChangedType type)
        {
            siteList = new List<Site>();
            type = ListChangedType.Reset;

            foreach (XmlElement listElement in element)
            {
                // Sites are read before the name is checked, so sites under a child with an
                // unrecognized name are still collected.
                foreach (XmlElement siteElement in listElement)
                {
                    Site site = Site.DeSerializeObject(siteElement);
                    if (site != null)
                    {
                        siteList.Add(site);
                    }
                }
                if (listElement.Name == "Added")
                {
                    type = ListChangedType.ItemAdded;
                }
                if (listElement.Name == "Removed")
                {
                    type = ListChangedType.ItemDeleted;
                }
                if (listElement.Name == "Changed")
                {
                    type = ListChangedType.ItemChanged;
                }
                if (listElement.Name == "Reset")
                {
                    type = ListChangedType.Reset;
                }
            }
        }

        #endregion

        #region Create Site

        /// <summary>
        /// Sends one site as the only child of CreateSite; site is dereferenced and must not be
        /// null. If SerializeObject returns null, the request goes out with no site.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateCreateSiteMessage(
            string serverId,
            string messageId, Site site)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, CreateSiteTag);
            XmlDocument xmlDocument = baseElement.OwnerDocument;

            XmlElement siteElement = site.SerializeObject(xmlDocument, false);
            if (siteElement != null)
            {
                baseElement.AppendChild(siteElement);
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Cylerio.ASE.DataModel.Communication.Message CreateCreateSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Deserializes every direct child as a Site, so the list can hold more than one entry even
        /// though CreateCreateSiteMessage writes one. Unlike GetSiteListChangedData, any null from
        /// DeSerializeObject is added as is.
        /// </summary>
        public static void GetCreateSiteData(XmlElement element, out List<Site> siteList)
        {
            siteList = new List<Site>();

            foreach (XmlElement siteElement in element)
            {
                Site site = Site.DeSerializeObject(siteElement);
                siteList.Add(site);
            }
        }
        #endregion

        #region Delete Site

        /// <summary>
        /// Each id goes into the text of its own Site element, not into an attribute as in
        /// GetSites. A null list produces a delete request with no ids.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateDeleteSiteMessage(
            string serverId,
            string messageId, List<int> siteIdList)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, DeleteSiteTag);
            XmlDocument xmlDocument = baseElement.OwnerDocument;

            if (siteIdList != null)
            {
                foreach (int siteId in siteIdList)
                {
                    XmlElement siteElement = xmlDocument.CreateElement("Site");
                    siteElement.InnerText = siteId.ToString();
                    baseElement.AppendChild(siteElement);
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Cylerio.ASE.DataModel.Communication.Message CreateDeleteSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        /// <summary>
        /// Only direct children named Site are read; other children are ignored.
        /// </summary>
        public static void GetDeleteSiteData(XmlElement element, out List<int> siteIds)
        {
            siteIds = new List<int>();
            foreach (XmlElement siteElement in element)
            {
                if (siteElement.Name == "Site")
                {
                    int i;
                    int.TryParse(siteElement.InnerText, out i);
                    siteIds.Add(i);
                }
            }
        }

        #endregion

        #region Update Site

        /// <summary>
        /// Same layout as the create request under the UpdateSite tag. GetUpdateSiteData reads it
        /// the same way GetCreateSiteData does.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateUpdateSiteMessage(
            string serverId,
            string messageId, Site site)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, UpdateSiteTag);
            XmlDocument xmlDocument = baseElement.OwnerDocument;

            XmlElement siteElement = site.SerializeObject(xmlDocument, false);
            if (siteElement != null)
            {
                baseElement.AppendChild(siteElement);
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        public static Cylerio.ASE.DataModel.Communication.Message CreateUpdateSiteAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetUpdateSiteData(XmlElement element, out List<Site> siteList)
        {
            siteList = new List<Site>();

            foreach (XmlElement siteElement in element)
            {
                Site site = Site.DeSerializeObject(siteElement);
                siteList.Add(site);
            }
        }

        #endregion

        #region Get Availabe Sites

        /// <summary>
        /// Reuses the id-list helper with a single GroupId element. For example, groupId 12 gives
        /// &lt;GroupId&gt;12&lt;/GroupId&gt;.
        /// </summary>
        public static Cylerio.ASE.DataModel.Communication.Message CreateGetAvailableSitesMessage(
            string serverId,
            string messageId, int groupId)
        {
            return CreateGetSitesBySiteIdsMessage(serverId, messageId, GetAvailableSitesTag, "GroupId", new List<int> { groupId });
        }

        public static Cylerio.ASE.DataModel.Communication.Message CreateGetAvailableSitesAnswer(
            string serverId,
            string messageId, 
            List<Site> siteList)
        {
            return CreateGetSitesBySiteIdsAnswer(serverId, messageId, GetAvailableSitesTag, siteList);
        }

        /// <summary>
        /// Takes the first GroupId found and ignores any others. The id reader drops bad values
        /// instead of failing, so an absent or unparseable GroupId shows up as an empty list and is
        /// turned into an ArgumentException here.
        /// </summary>
        public static void GetSiteListAvailableSitesData(XmlElement element, out int groupId)
        {
            List<int> list;
            GetGetSitesBySiteIdsData(element, "GroupId", out list);
            if (list != null && list.Count > 0)
            {
                groupId = list[0];
            }
            else
            {
                throw new ArgumentException("No group id found");
            }
        }
        #endregion
        #endregion

        #region Helpers

        /// <summary>
        /// Builds a lightweight Site from its SiteId, DomainId and Name children only. The defaults
        /// -1, Constants.DefaultDomainId and null stay when a child is missing or its number does
        /// not parse. A child that appears twice uses its last value. The result is never null.
        /// </summary>
        private static Site GetSite(XmlElement xmlElement)
        {
            int siteId = -1;
            int domainId = Constants.DefaultDomainId;
            string siteName = null;
            foreach (XmlElement element in xmlElement)
            {
                if (element.Name == "SiteId")
                {
                    int i;
                    if (int.TryParse(element.InnerText, out i))
                    {
                        siteId = i;
                    }
                }
                if (element.Name == "DomainId")
                {
                    int i;
                    if (int.TryParse(element.InnerText, out i))
                    {
                        domainId = i;
                    }
                }
                if (element.Name == "Name")
                {
                    siteName = element.InnerText;
                }
            }
            return new Site(0, siteId, siteName, 0, 0, 0, domainId, false, false, false, false);
        }

        /// <summary>
        /// Shared builder for every id-list request: a root named messageName with one child per
        /// id, named idName, holding the number as text. GetGetSitesBySiteIdsData called with the
        /// same idName reverses it.
        /// </summary>
        private static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesBySiteIdsMessage(
            string serverId,
            string messageId,
            string messageName,
            string idName,
            IList<int> idList)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, messageName);

            XmlDocument xmlDocument = baseElement.OwnerDocument;

            if (idList != null)
            {
                foreach (int id in idList)
                {
                    XmlElement idElement = xmlDocument.CreateElement(idName);
                    idElement.InnerText = id.ToString();
                    baseElement.AppendChild(idElement);
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// Shared answer builder for Site lists. It marks the answer Ok through
        /// StandardAnswerMessage.AddErrorInfo, then appends each site's
        /// SerializeObject(xmlDocument, false) output and skips nulls. A null list gives an Ok
        /// answer with no sites.
        /// </summary>
        private static Cylerio.ASE.DataModel.Communication.Message CreateGetSitesBySiteIdsAnswer(
            string serverId,
            string messageId,
            string messageName,
            List<Site> siteList)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, messageName);

            XmlDocument xmlDocument = baseElement.OwnerDocument;

            StandardAnswerMessage.AddErrorInfo(baseElement, AnswerResult.Ok, null);

            if (siteList != null)
            {
                foreach (Site site in siteList)
                {
                    XmlElement element = site.SerializeObject(xmlDocument, false);
                    if (element != null)
                    {
                        baseElement.AppendChild(element);
                    }
                }
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// SiteInfo overload: writes each site as a Site element holding MSSiteId followed by six
        /// flag elements named from TagLibrary. The fragment is written to a string with an
        /// XmlWriter and then parsed into baseElement. Example: MsSiteId 7 gives
        /// &lt;Site&gt;&lt;MSSiteId&gt;7&lt;/MSSiteId&gt; followed by the flags.
        /// </summary>
        private static Message CreateGetSitesBySiteIdsAnswer(
            string serverId,
            string messageId,
            string messageName,
            List<SiteInfo> siteList)
        {
            XmlElement baseElement = Message.CreateMessageElement(serverId, messageId, messageName);

            XmlDocument xmlDocument = baseElement.OwnerDocument;

            StandardAnswerMessage.AddErrorInfo(baseElement, AnswerResult.Ok, null);
            if (siteList != null)
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                // Fragment conformance is needed because the output has several top-level Site
                // elements and no single root; the default document level would reject the second
                // one.
                xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;

                StringWriter sw = new StringWriter();

                XmlWriter writer = XmlWriter.Create(sw, xmlSettings);

                if (writer != null)
                {
                    foreach (SiteInfo info in siteList)
                    {
                        writer.WriteStartElement("Site");
                        writer.WriteStartElement("MSSiteId");
                        writer.WriteValue(info.MsSiteId);
                        writer.WriteEndElement();
                        writer.WriteStartElement(TagLibrary.HasEmailTag);
                        // Flags are written as the literal strings True and False, not in the
                        // lowercase form XmlConvert would give a bool.
                        writer.WriteValue(info.HasEmail ? "True" : "False");
                        writer.WriteEndElement();
                        writer.WriteStartElement(TagLibrary.HasMsEmailTag);
                        writer.WriteValue(info.HasMSEmail ? "True" : "False");
                        writer.WriteEndElement();
                        writer.WriteStartElement(TagLibrary.HasMSnewsletterTag);
                        writer.WriteValue(info.HasMSNewsletter ? "True" : "False");
                        writer.WriteEndElement();
                        writer.WriteStartElement(TagLibrary.HasSmsTag);
                        writer.WriteValue(info.HasSms ? "True" : "False");
                        writer.WriteEndElement();
                        writer.WriteStartElement(TagLibrary.HasSmartphoneTag);
                        writer.WriteValue(info.HasSmartphone ? "True" : "False");
                        writer.WriteEndElement();
                        writer.WriteStartElement(TagLibrary.HasSocialMediaTag);
                        writer.WriteValue(info.HasSocialMedia ? "True" : "False");
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                    }
                    writer.Flush();
                    writer.Close();
                }
                sw.Flush();
                // Setting InnerXml parses the fragment and replaces the element's existing child
                // nodes with it, while baseElement's attributes stay. This only happens when
                // siteList is not null.
                baseElement.InnerXml = sw.ToString();
            }

            return new Message(serverId, messageId, xmlDocument.InnerXml);
        }

        /// <summary>
        /// Generic reader for id-list messages. It streams over a copy of the element, remembers
        /// the name of the last element opened, and parses each text or CDATA node while that name
        /// equals idTag, at any depth. Values XmlConvert.ToInt32 rejects are logged and skipped, so
        /// the list holds only valid ints and may be empty. Example: idTag SiteId with
        /// &lt;SiteId&gt;4&lt;/SiteId&gt;&lt;SiteId&gt;x&lt;/SiteId&gt;&lt;Other&gt;9&lt;/Other&gt;
        /// gives [4].
        /// </summary>
        public static void GetGetSitesBySiteIdsData(XmlElement element, string idTag, out List<int> idList)
        {
            idList = new List<int>();
            XmlReader reader = XmlReader.Create(new StringReader(element.OuterXml));
            string nodeName = null;

            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // nodeName is not cleared at end elements; it only changes when the next
                        // element starts.
                        nodeName = reader.Name;
                    }
                    else if (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text)
                    {
                        if (nodeName == idTag)
                        {
                            int id = XmlConvert.ToInt32(reader.Value);
                            idList.Add(id);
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
    }
}
