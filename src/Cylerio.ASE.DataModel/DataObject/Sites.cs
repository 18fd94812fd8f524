/*
 * Models message-server sites and e-mail settings with hand-written XML conversion.
 * SiteListChangedObject gathers MessageServerSite entries, one per site id, together with the kind
 * of list change they describe. MessageServerSite treats two sites as equal when their SiteId
 * matches. Its SerializeObject and DeSerializeObject pair use the element names SiteId, DomainId
 * and Name. EmailSettings writes its values into a caller-named wrapper element and reads them
 * back from an XmlReader by element name.
 */
namespace Cylerio.ASE.DataModel.DataObject
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Cylerio.ASE.CommonLibrary;
    using Cylerio.ASE.DataModel.Interfaces;
    using Cylerio.CommonLibrary.Logging;
    #endregion

    [ComVisible(false)]
    public class SiteListChangedObject : ISiteListChangedObject
    {
        private readonly List<MessageServerSite> _siteList = new List<MessageServerSite>();
        private readonly ListChangedType _listChangedType;

        public SiteListChangedObject(ListChangedType listChangedType)
        {
            _listChangedType = listChangedType;
        }

        /// <summary>
        /// Works as an upsert keyed on SiteId: an existing entry gets the new name and domain in
        /// place, otherwise a new site is appended. Both paths return true, so the result carries
        /// no information.
        /// </summary>
        public bool AddSite(int id, int domainId, string name)
        {
            foreach (MessageServerSite site in _siteList)
            {
                if (site.SiteId == id)
                {
                    site.Name = name;
                    site.DomainId = domainId;
                    return true;
                }
            }
            var mss = new MessageServerSite(id, name, domainId);
            _siteList.Add(mss);
            return true;
        }

        /// <summary>
        /// Returns the internal list itself, so callers that modify it bypass the id de-duplication
        /// in AddSite.
        /// </summary>
        public List<MessageServerSite> SiteList
        {
            get
            {
                return _siteList;
            }
        }

        public ListChangedType ListChangedType
        {
            get
            {
                return _listChangedType;
            }
        }
    }

    [ComVisible(false)]
    public class MessageServerSite : IMessageServerSite
    {
        #region Fields

        private int siteId;
        private int domainId;
        private string name;

        #endregion

        #region Constructor

        public MessageServerSite()
        {
        }

        public MessageServerSite(int siteId, string siteName, int domainId)
        {
            name = siteName;
            this.domainId = domainId;
            this.siteId = siteId;
        }
        #endregion
        #region Getters & Setters

        public int SiteId
        {
            get { return siteId; }
            set
            {
                if (siteId != value)
                {
                    siteId = value;
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                }
            }
        }

        public int DomainId
        {
            get { return domainId; }
            set
            {
                if (domainId != value)
                {
                    domainId = value;
                }
            }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Identity is the SiteId alone and name and domain are ignored, so site 5 named "A" equals
        /// site 5 named "B". The exact type check stops a subclass instance from equalling a base
        /// instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var site = obj as MessageServerSite;
            if (site != null)
            {
                return SiteId == site.SiteId;
            }
            return false;
        }

        /// <summary>
        /// Hashes the same field that Equals compares, which keeps hash-based collections
        /// consistent. Changing SiteId while a site is stored in one of them would make it
        /// unreachable there.
        /// </summary>
        public override int GetHashCode()
        {
            return SiteId.GetHashCode();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds a site element holding SiteId, an optional DomainId and Name. Any exception is
        /// logged and the method returns null, so callers must check the result.
        /// </summary>
        public XmlElement SerializeObject(XmlDocument document, bool includeDomainId)
        {
            try
            {
                XmlElement element = document.CreateElement(TagLibrary.MessageServerSiteTag);
                XmlSerializerHelper.SerializeObject(element, "SiteId", siteId);
                if (includeDomainId)
                {
                    XmlSerializerHelper.SerializeObject(element, "DomainId", domainId);
                }
                XmlSerializerHelper.SerializeObject(element, "Name", name);
                return element;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Reads the child elements SiteId, DomainId and Name in any order. A missing id or domain
        /// stays -1, and a missing name stays empty. A null element, or any exception while
        /// reading, gives null.
        /// </summary>
        public static MessageServerSite DeSerializeObject(XmlElement element)
        {
            try
            {
                if (element != null)
                {
                    string nameStr = "";
                    int id = -1;
                    int domainIdValue = -1;
                    // The loop casts every child node to XmlElement, so a child that is not an
                    // element throws and lands in the catch.
                    foreach (XmlElement itemElement in element)
                    {
                        if (itemElement.Name == "SiteId")
                        {
                            id = XmlSerializerHelper.DeserializeObject(itemElement);
                        }
                        if (itemElement.Name == "DomainId")
                        {
                            domainIdValue = XmlSerializerHelper.DeserializeObject(itemElement);
                        }
                        if (itemElement.Name == "Name")
                        {
                            nameStr = itemElement.InnerText;
                        }
                    }
                    return new MessageServerSite(id, nameStr, domainIdValue);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        #endregion
    }


    [ComVisible(false)]
    public class EmailSettings
    {
        public string Template { get; set; }
        public string SubjectPrefix { get; set; }

        // Serialize EmailSettings
        public void SerializeObject(XmlWriter writer, string emailSettingsName)
        {
            // Empty or null values are left out entirely, and DeSerializeObject then leaves those
            // properties untouched.
            writer.WriteStartElement(emailSettingsName);
            if (!string.IsNullOrEmpty(Template))
            {
                writer.WriteElementString("Template", Template);
            }
            if (!string.IsNullOrEmpty(SubjectPrefix))
            {
                writer.WriteElementString("SubjectPrefix", SubjectPrefix);
            }
            writer.WriteEndElement();
        }

        // DeSerialize EmailSettings
        public void DeSerializeObject(XmlReader xmlReader)
        {
            // Reads until the reader is exhausted, so anything after the settings element is also
            // scanned. Text or CDATA is assigned according to the most recent element name, and
            // unknown names are ignored. A failure on one node is logged before reading continues.
            string tagName = null;
            while (xmlReader.Read())
            {
                try
                {
                    XmlNodeType settingsNodeType = xmlReader.NodeType;
                    switch (settingsNodeType)
                    {
                        case XmlNodeType.Element:
                            tagName = xmlReader.Name;
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                            switch (tagName)
                            {
                                case "Template":
                                    Template = (xmlReader.Value);
                                    break;
                                case "SubjectPrefix":
                                    SubjectPrefix = (xmlReader.Value);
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
    }
}
